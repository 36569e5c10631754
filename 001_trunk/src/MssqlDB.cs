using System;
using System.Data;
using System.Data.SqlClient;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// 공용 라이브러리에서 사용 할 MSSQL 데이터베이스 연결 객체입니다.
    /// </summary>
    public class MssqlDB
    {
        /// <summary>
        /// MSSQL 데이터베이스 연결 및 쿼리 라이브러리 생성자 함수
        /// </summary>
        /// <param name="connectionString">MSSQL 데이터베이스 연결 문자열</param>
        public MssqlDB(string connectionString)
        {
            // 생성자 함수가 호출됐을 때 DB 에 바로 연결 시도
            // 공용 라이브러리에서 DB 연결 에러에 대비하여 예외처리하기로 결정하여 함수 사용자 입장에서 DB 연결 오류에 대한 처리를 할 필요가 없도록 함
            if (string.IsNullOrEmpty(connectionString))
            {
                // 인수가 유효하지 않을 경우 예외 throw
                throw new ArgumentNullException("connectionString");
            }

            // The connection is opened in the constructor, so an instance exists only with an
            // opened connection. Failures, including SqlException, come out as MssqlDBException,
            // which is not a CommonLibraryException.
            try
            {
                this.Connection = new SqlConnection(connectionString);
                this.Connection.Open();

                // DB 연결에 실패할 경우 실패 메시지 예외 throw
                if (this.Connection.State != ConnectionState.Open)
                {
                    // This is thrown inside the try on purpose, so the catch below wraps it with a
                    // connection-specific message.
                    throw new DBConnectionFailedException("데이터베이스 연결에 실패했습니다.");
                }
            }
            catch (DBConnectionFailedException ex)
            {
                // DB 연결에 실패할 경우 실패 메시지가 포함된 예외 throw
                throw new MssqlDBException("MSSQL 데이터베이스 인스턴스를 초기화 하는 도중 DB 연결에 실패하는 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                // DB 연결에 실패할 경우 예외 throw
                throw new MssqlDBException("MSSQL 데이터베이스 인스턴스를 초기화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
        }

        /// <summary>
        /// DB 연결 객체의 읽기 전용 속성
        /// </summary>
        protected SqlConnection Connection { get; private set; }
    }
}
