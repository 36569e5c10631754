/*
 * Builds SQL Server connection strings, opens connections, and runs text queries or stored
 * procedures on a connection the caller supplies. Results come back as a DataTable, SqlDataReader,
 * affected-row count or scalar. Execute methods build their command through GetQuerySqlCommand or
 * GetStoredProcedureSqlCommand, which attach the parameters. Argument checks placed before a try
 * block throw unchanged. Failures inside a try block are rethrown as CommonLibraryException, with
 * the original kept as the inner exception. Nothing here closes or disposes the connections,
 * commands or readers it creates, so the caller owns them.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// 데이터베이스와 관련된 라이브러리 메서드를 정의 합니다.
    /// </summary>
    public static class DBLib
    {
        /// <summary>
        /// DB 연결문자열 을 가져옵니다(포트 지정하지 않는경우 기본 포트 사용)
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="initCatalog"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string GetConnectionString(string dataSource, string initCatalog, string userId, string password)
        {
            // This overload only builds SQL logins with a user ID and password, so all four values
            // must be non-empty. The exception for an empty data source carries the parameter name
            // host, the name used by the port overload that calls this one.
            if(string.IsNullOrEmpty(dataSource))
            {
                throw new ArgumentNullException("host");
            }

            if(string.IsNullOrEmpty(initCatalog))
            {
                throw new ArgumentNullException("initCatalog");
            }

            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("userId");
            }

            // An empty password is rejected as well, so this method cannot produce a string with a
            // blank password or one that relies on integrated security.
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            string _ret = "";

            try
            {
                // The builder formats and quotes each value itself. A value containing a semicolon
                // therefore stays inside its own key instead of starting a new key in the string.
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder();
                sqlConnectionStringBuilder.DataSource = dataSource;
                sqlConnectionStringBuilder.InitialCatalog = initCatalog;
                sqlConnectionStringBuilder.UserID = userId;
                sqlConnectionStringBuilder.Password = password;
                _ret = sqlConnectionStringBuilder.ConnectionString;
            }
            catch (ArgumentException ex)
            {
                // The builder's property setters report bad values with ArgumentException, which
                // is rewrapped here so callers only have to catch CommonLibraryException.
                throw new CommonLibraryException("SQL 연결 문자열을 가져오는 도중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("SQL 연결 문자열을 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// DB 연결문자열 을 가져옵니다(UID 패스워드가 필요한 경우)
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="initCatalog"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string GetConnectionString(string host, int port, string initCatalog, string userId, string password)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            // Port 0 gets its own message, separate from the negative case, but both are rejected.
            // Together with the check below, the accepted range is 1 to 65535.
            if (port == 0)
            {
                throw new ArgumentOutOfRangeException("port", port, "사용할 수 없는 값이 지정 되었습니다.");
            }

            if (port < 0)
            {
                throw new ArgumentOutOfRangeException("port", port, "음수는 사용 될 수 없습니다.");
            }

            if (port > 65535)
            {
                throw new ArgumentOutOfRangeException("port", port, "값은 65535 를 초과 할 수 없습니다.");
            }

            // SQL Server reads a Data Source of the form host,port as a TCP address with an
            // explicit port. For example, host "db" with port 1433 becomes "db,1433". The catalog
            // and credentials are checked by the overload this delegates to.
            return GetConnectionString(host + "," + port, initCatalog, userId, password);
        }

        /// <summary>
        /// Sql 서버 연결 인스턴스를 구합니다.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="initCatalog"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static SqlConnection GetSqlConnection(string host, int port, string initCatalog, string userId, string password)
        {
            // These checks repeat the ones inside GetConnectionString so that bad arguments throw
            // here as plain argument exceptions, outside the try block, rather than wrapped ones.
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            // A single combined test covers the same 1 to 65535 range as the port overload,
            // without a message.
            if (port <= 0 || port > 65535)
            {
                throw new ArgumentOutOfRangeException("port");
            }

            if (string.IsNullOrEmpty(initCatalog))
            {
                throw new ArgumentNullException("initCatalog");
            }

            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("userId");
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            SqlConnection _ret;

            try
            {
                // A failure in GetConnectionString arrives already as CommonLibraryException. The
                // CommonLibraryException handler below wraps it once more, so the root cause then
                // sits two levels down in InnerException.
                string connectionString = GetConnectionString(host, port, initCatalog, userId, password);
                _ret = new SqlConnection(connectionString);
                // Open reports unreachable servers and failed logins as SqlException, and a bad
                // connection state as InvalidOperationException. Each has its own handler below.
                _ret.Open();

                // If Open returns without throwing, the connection is still required to report
                // Open before it is handed out.
                if (_ret.State != ConnectionState.Open)
                {
                    // This is thrown inside the try block, so it is caught by the
                    // DBConnectionException handler below and reaches the caller wrapped in
                    // CommonLibraryException.
                    throw new DBConnectionException("데이터베이스 연결을 확보하는데 실패했습니다.");
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("SQL 연결 인스턴스를 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 오류가 발생 했습니다", ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new CommonLibraryException("SQL 연결 인스턴스를 가져오는 도중 호출된 메서드에서 정의된 허용 가능한 값 범위 밖에 인수 값이 있는 오류가 발생 했습니다", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("SQL 연결 인스턴스를 가져오는 도중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 오류가 발생 했습니다", ex);
            }
            catch (SqlException ex)
            {
                throw new CommonLibraryException("SQL 연결 인스턴스를 가져오는 도중 SQL Server 가 경고나 오류를 반환하는 오류가 발생 했습니다", ex);
            }
            catch (DBConnectionException ex)
            {
                throw new CommonLibraryException("SQL 연결 인스턴스를 가져오는 도중 데이터베이스 연결에 문제가 생기는 오류가 발생 했습니다", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("SQL 연결 인스턴스를 가져오는 도중 공용 라이브러리에서 내부 오류가 발생 했습니다", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("SQL 연결 인스턴스를 가져오는 도중 알 수 없는 오류가 발생 했습니다", ex);
            }

            // The returned connection is already open. It stays open until the caller closes or
            // disposes it.
            return _ret;
        }

        /// <summary>
        /// 쿼리를 실행 하고 그 결과를 데이터테이블 형식으로 가져옵니다.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dbConn"></param>
        /// <returns></returns>
        public static DataTable ExecuteQueryAsDataTable(string query, SqlConnection dbConn)
        {
            // An explicit null passed to a params parameter becomes a null array rather than an
            // array holding null, so the command is built with no parameters.
            return ExecuteQueryAsDataTable(query, dbConn, null);
        }

        /// <summary>
        /// 쿼리를 실행 하고 그 결과를 데이터테이블 형식으로 가져옵니다.(쿼리 파라메터가 추가된 상태)
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dbConn"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static DataTable ExecuteQueryAsDataTable(string query, SqlConnection dbConn, params SqlParameter[] sqlParameters)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("query");
            }

            if (dbConn == null)
            {
                throw new ArgumentNullException("dbConn");
            }

            // A closed or broken connection is rejected here with an unwrapped
            // DBConnectionException. This method never opens the connection itself.
            if (dbConn.State != ConnectionState.Open)
            {
                throw new DBConnectionException();
            }

            DataTable _ret = new DataTable();

            try
            {
                // A CommonLibraryException from the command builder falls through to the general
                // Exception handler and is wrapped again with the "unknown error" message.
                SqlCommand command = GetQuerySqlCommand(query, dbConn, sqlParameters);
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                // Fill adds the result's columns and rows to the new table. A query that returns
                // no rows yields a table with its columns but zero rows.
                sqlDataAdapter.Fill(_ret);
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("쿼리를 실행 하고 그 결과를 데이터테이블 형식으로 가져오는 도중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("쿼리를 실행 하고 그 결과를 데이터테이블로 형식으로 가져오는 도중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("쿼리를 실행 하고 그 결과를 데이터테이블로 형식으로 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 저장프로시저를 실행 하고 그 결과를 리더 형식으로 가져옵니다.
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <returns></returns>
        public static SqlDataReader ExecuteStoredProcedureAsReader(string storedProcedureName, SqlConnection dbConn)
        {
            // Null is forwarded as the parameter array, so the procedure is called with no
            // parameters.
            return ExecuteStoredProcedureAsReader(storedProcedureName, dbConn, null);
        }

        /// <summary>
        /// 저장프로시저를 실행 하고 그 결과를 리더 형식으로 가져옵니다.(매개변수 추가 된 상태)
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static SqlDataReader ExecuteStoredProcedureAsReader(string storedProcedureName, SqlConnection dbConn, params SqlParameter[] sqlParameters)
        {
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentNullException("storedProcedureName");
            }

            if (dbConn == null)
            {
                throw new ArgumentNullException("dbConn");
            }

            if (dbConn.State != ConnectionState.Open)
            {
                throw new DBConnectionException();
            }

            SqlDataReader _ret = null;

            try
            {
                SqlCommand command = GetStoredProcedureSqlCommand(storedProcedureName, dbConn, sqlParameters);
                // The reader keeps the connection busy until the caller closes it. Without MARS,
                // no other command can run on that connection until then.
                _ret = command.ExecuteReader();
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과와 연결된 SqlDataReader 인스턴스를 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달 되는 오류가 발생 했습니다.", ex);
            }
            catch (SqlException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과와 연결된 SqlDataReader 인스턴스를 가져오는 도중 SQL Server 가 경고나 오류를 반환하는 오류가 발생 했습니다.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과와 연결된 SqlDataReader 인스턴스를 가져오는 도중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과와 연결된 SqlDataReader 인스턴스를 가져오는 도중 공용 라이브러리에서 내부 오류가 발생 하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과와 연결된 SqlDataReader 인스턴스를 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 저장프로시저를 실행 하고 영향을 받는 행의 개수를 가져옵니다.
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <returns></returns>
        public static int ExecuteStoredProcedureAsNonQuery(string storedProcedureName, SqlConnection dbConn)
        {
            return ExecuteStoredProcedureAsNonQuery(storedProcedureName, dbConn, null);
        }

        /// <summary>
        /// 저장프로시저를 실행 하고 영향을 받는 행의 개수를 가져옵니다.(매개변수 추가 된 상태)
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static int ExecuteStoredProcedureAsNonQuery(string storedProcedureName, SqlConnection dbConn, params SqlParameter[] sqlParameters)
        {
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentNullException("storedProcedureName");
            }

            if (dbConn == null)
            {
                throw new ArgumentNullException("dbConn");
            }

            if (dbConn.State != ConnectionState.Open)
            {
                throw new DBConnectionException();
            }

            int _ret = 0;

            try
            {
                SqlCommand command = GetStoredProcedureSqlCommand(storedProcedureName, dbConn, sqlParameters);
                // ExecuteNonQuery returns the rows affected by the procedure. If the procedure
                // runs with SET NOCOUNT ON, it returns -1 instead.
                _ret = command.ExecuteNonQuery();
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 영향을 받는 행의 개수를 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달 되는 오류가 발생 했습니다.", ex);
            }
            catch (SqlException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 영향을 받는 행의 개수를 가져오는 도중 SQL Server 가 경고나 오류를 반환하는 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 영향을 받는 행의 개수를 가져오는 도중 공용 라이브러리에서 내부 오류가 발생 하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 영향을 받는 행의 개수를 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 저장프로시저를 실행 하고 그 결과를 데이터테이블 형식으로 가져옵니다.
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <returns></returns>
        public static DataTable ExecuteStoredProcedureAsDataTable(string storedProcedureName, SqlConnection dbConn)
        {
            return ExecuteStoredProcedureAsDataTable(storedProcedureName, dbConn, null);
        }

        /// <summary>
        /// 저장프로시저를 실행 하고 그 결과를 데이터테이블 형식으로 가져옵니다.(쿼리 파라메터가 추가된 상태)
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static DataTable ExecuteStoredProcedureAsDataTable(string storedProcedureName, SqlConnection dbConn, params SqlParameter[] sqlParameters)
        {
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentNullException("storedProcedureName");
            }

            if (dbConn == null)
            {
                throw new ArgumentNullException("dbConn");
            }

            if (dbConn.State != ConnectionState.Open)
            {
                throw new DBConnectionException();
            }

            DataTable _ret = new DataTable();

            try
            {
                SqlCommand command = GetStoredProcedureSqlCommand(storedProcedureName, dbConn, sqlParameters);
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                sqlDataAdapter.Fill(_ret);
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과를 데이터테이블 형식으로 가져오는 도중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과를 데이터테이블로 형식으로 가져오는 도중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행 하고 그 결과를 데이터테이블로 형식으로 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 저장프로시저를 실행하고 결과를 스칼라 형식으로 가져옵니다.
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <returns></returns>
        public static object ExecuteStoredProcedureAsScalar(string storedProcedureName, SqlConnection dbConn)
        {
            return ExecuteStoredProcedureAsScalar(storedProcedureName, dbConn, null);
        }

        /// <summary>
        /// 저장프로시저를 실행하고 결과를 스칼라 형식으로 가져옵니다.(매개변수 추가 된 상태)
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static object ExecuteStoredProcedureAsScalar(string storedProcedureName, SqlConnection dbConn, params SqlParameter[] sqlParameters)
        {
            // Unlike the other Execute methods, this one has no check that the connection is open.
            // A closed connection reaches ExecuteScalar, which throws InvalidOperationException.
            // No handler names that type, so it ends up in the general Exception handler and is
            // reported as an unknown error.
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentNullException("storedProcedureName");
            }

            if (dbConn == null)
            {
                throw new ArgumentNullException("dbConn");
            }
            
            object _ret;

            try
            {
                SqlCommand command = GetStoredProcedureSqlCommand(storedProcedureName, dbConn, sqlParameters);
                // ExecuteScalar returns the first column of the first row. The result is null when
                // there are no rows, and DBNull.Value when that column holds SQL NULL.
                _ret = command.ExecuteScalar();
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행하고 결과를 스칼라 형식으로 가져오는 중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달 되는 오류가 발생 했습니다.", ex);
            }
            catch (SqlException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행하고 결과를 스칼라로 형식으로 가져오는 중 SQL Server 가 경고나 오류를 반환하는 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행하고 결과를 스칼라로 형식으로 가져오는 중 공용 라이브러리에서 내부 오류가 발생하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("저장프로시저를 실행하고 결과를 스칼라로 형식으로 가져오는 중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// SQL 명령어 인스턴스를 가져옵니다(쿼리형)
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dbConn"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static SqlCommand GetQuerySqlCommand(string query, SqlConnection dbConn, params SqlParameter[] sqlParameters)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("query");
            }

            if (dbConn == null)
            {
                throw new ArgumentNullException("dbConn");
            }

            SqlCommand _ret = null;

            try
            {
                _ret = new SqlCommand(query, dbConn);
                // With CommandType.Text, the string is sent as SQL. Values should be passed as
                // @-named parameters rather than joined into the text.
                _ret.CommandType = CommandType.Text;

                // A null array is skipped and an empty array adds nothing, so both give a command
                // without parameters.
                if (sqlParameters != null)
                {
                    foreach (SqlParameter editParameter in sqlParameters)
                    {
                        // Parameters.Add throws ArgumentException if the same SqlParameter already
                        // belongs to another command's collection. Reusing one parameter instance
                        // across two calls therefore fails unless the first command's parameters
                        // are cleared. A null element raises ArgumentNullException. Both are
                        // handled below.
                        _ret.Parameters.Add(editParameter);
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달 되는 오류가 발생 했습니다.", ex);
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (InvalidCastException ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 잘못된 캐스팅 또는 명시적 변환 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// SQL 명령어 인스턴스를 가져옵니다(저장프로시저형)
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="dbConn"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public static SqlCommand GetStoredProcedureSqlCommand(string storedProcedureName, SqlConnection dbConn, params SqlParameter[] sqlParameters)
        {
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentNullException("storedProcedureName");
            }

            if (dbConn == null)
            {
                throw new ArgumentNullException("dbConn");
            }

            SqlCommand _ret = null;

            try
            {
                _ret = new SqlCommand(storedProcedureName, dbConn);
                // With CommandType.StoredProcedure, the text is treated as a procedure name and
                // the parameters are bound by name. No SQL is written around the name.
                _ret.CommandType = CommandType.StoredProcedure;

                if (sqlParameters != null)
                {
                    foreach (SqlParameter editParameter in sqlParameters)
                    {
                        _ret.Parameters.Add(editParameter);
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달 되는 오류가 발생 했습니다.", ex);
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (InvalidCastException ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 잘못된 캐스팅 또는 명시적 변환 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("SQL 명령어 인스턴스를 가져오는 중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }
    }
}
