/*
 * Reads values out of DataTable rows: the first row of a table, a field by column name, and that
 * field converted to string, DateTime, int or an enum. It also checks a row count against expected
 * values and checks that named columns exist. The typed readers build on each other: each
 * converter calls GetFieldValueByColumnNameAsString, which calls GetFieldValueByColumnName. Each
 * layer wraps what fails below it in a new CommonLibraryException, so a deep failure arrives
 * nested several levels.
 */
using System;
using System.Linq;
using System.Data;
using System.Web.Security;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// 데이터 테이블 및 데이터 행과 관련된 라이브러리 메서드를 정의 합니다.
    /// </summary>
    public static class DataLib
    {
        /// <summary>
        /// 데이터테이블에 담긴 데이터행 중 첫번째 항목을 가져옵니다.
        /// </summary>
        /// <param name="dataTable">데이터행을 보유한 데이터테이블 인스턴스</param>
        /// <returns></returns>
        public static DataRow GetFirstRow(DataTable dataTable)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }

            // An empty table is reported as CommonLibraryException instead of returning null, and
            // it is thrown directly, outside the try block. Callers must check Rows.Count first if
            // an empty table is normal for them.
            if (dataTable.Rows.Count == 0)
            {
                throw new CommonLibraryException("지정한 DataTable 에 행이 존재하지 않습니다.");
            }

            DataRow _ret = null;

            try
            {
                _ret = dataTable.Rows[0];
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new CommonLibraryException("DataTable 에서 첫번째 행을 가져오는 도중 해당 배열 범위 외부에 있는 인덱스를 사용하여 배열의 요소에 액세스하려고 하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("DataTable 에서 첫번째 행을 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 데이터베이스에서 조회된 데이타행의 개별 필드값을 지정한 컬럼명으로 가져옵니다.
        /// </summary>
        /// <param name="dataRow">DB 쿼리 결과 행</param>
        /// <param name="columnName">컬럼명</param>
        /// <seealso cref="DataRow"/>
        /// <returns></returns>
        public static object GetFieldValueByColumnName(DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            object _ret = null;

            try
            {
                // The DataRow indexer throws ArgumentException for a column name not in the table,
                // and DeletedRowInaccessibleException for a deleted row. For SQL NULL it returns
                // DBNull.Value, not null.
                _ret = dataRow[columnName];
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("DataRow 에서 지정한 이름의 컬럼에 해당하는 필드의 값을 가져오는 도중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (DeletedRowInaccessibleException ex)
            {
                throw new CommonLibraryException("DataRow 에서 지정한 이름의 컬럼에 해당하는 필드의 값을 가져오는 도중 삭제된 System.Data.DataRow에서 작업을 시도하는 오류가 발생 했습니다.", ex);
            }
            catch (InvalidCastException ex)
            {
                throw new CommonLibraryException("DataRow 에서 지정한 이름의 컬럼에 해당하는 필드의 값을 가져오는 도중 잘못된 캐스팅 또는 명시적 변환 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("DataRow 에서 지정한 이름의 컬럼에 해당하는 필드의 값을 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 데이터베이스에서 조회된 데이타행의 개별 필드값을 지정한 컬럼명으로 가져옵니다.
        /// </summary>
        /// <param name="dataRow">DB 쿼리 결과 행</param>
        /// <param name="columnName">컬럼명</param>
        /// <seealso cref="DataRow"/>
        /// <returns></returns>
        public static string GetFieldValueByColumnNameAsString(DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            string _ret = null;

            try
            {
                object _fieldValue = GetFieldValueByColumnName(dataRow, columnName);
                // DBNull.Value.ToString() is the empty string, so a NULL field comes back as "".
                // Every typed reader below sees NULL in this form.
                _ret = _fieldValue.ToString();
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("DataRow 에서 지정한 컬럼명을 가진 필드의 값을 string 형으로 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("DataRow 에서 지정한 컬럼명을 가진 필드의 값을 string 형으로 가져오는 도중 공용 라이브러리에서 내부 오류가 발생하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("DataRow 에서 지정한 컬럼명을 가진 필드의 값을 string 형으로 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 데이터행에 담긴 컬럼중 지정한 컬럼명의 값을 DateTime 형으로 가져옵니다.
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static DateTime GetFieldValueByColumnNameAsDateTime(DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DateTime _ret = DateTime.MinValue;

            try
            {
                string _strVal = GetFieldValueByColumnNameAsString(dataRow, columnName);

                // An empty string, which covers a NULL column, leaves the result at
                // DateTime.MinValue instead of throwing. Callers cannot tell NULL apart from a
                // stored MinValue.
                if (!string.IsNullOrEmpty(_strVal))
                {
                    // DateTime.Parse uses the current culture, so the same stored text can parse
                    // differently, or fail, on machines with different regional settings.
                    _ret = DateTime.Parse(_strVal);
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 DateTime 형식으로 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 오류가 발생 했습니다.", ex);
            }
            catch (FormatException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 DateTime 형식으로 가져오는 도중 인수 형식이 호출된 메서드의 매개 변수 사양에 맞지 않는 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 DateTime 형식으로 가져오는 도중 다이렉트빌 비즈니스로직 상에서 내부 로직 오류가 발생 하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 DateTime 형식으로 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 데이터행에 담긴 컬럼중 지정한 컬럼명의 값을 int 형으로 가져옵니다.
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static int GetFieldValueByColumnNameAsInt(DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            int _ret = 0;

            try
            {
                string _strVal = GetFieldValueByColumnNameAsString(dataRow, columnName);
                // Unlike the DateTime reader, there is no empty-string guard here. A NULL column
                // gives "", and int.Parse throws FormatException. Decimal text such as "5.00" from
                // a decimal column also throws FormatException. Text beyond the int range, such as
                // "3000000000", throws OverflowException.
                _ret = int.Parse(_strVal);
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 int 형으로 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 오류가 발생 했습니다.", ex);
            }
            catch (FormatException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 int 형으로 가져오는 도중 인수 형식이 호출된 메서드의 매개 변수 사양에 맞지 않는 오류가 발생 했습니다.", ex);
            }
            catch (OverflowException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 int 형으로 가져오는 도중 checked 컨텍스트의 산술, 캐스팅 또는 변환 연산으로 인해 오버플로가 발생하는 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 int 형으로 가져오는 도중 공용 라이브러리에서 내부오류가 발생 하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 int 형으로 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 데이터행에 담긴 컬럼중 지정한 컬럼명의 값을 지정한 Enum 형으로 가져옵니다.
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="columnName"></param>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static object GetFieldValueByColumnNameAsEnum(DataRow dataRow, string columnName, Type enumType)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            object _ret = null;

            try
            {
                string _strVal = GetFieldValueByColumnNameAsString(dataRow, columnName);
                // Enum.Parse accepts a member name, which must match case exactly, or a numeric
                // string. A number that no member defines still parses without error. An empty
                // string from a NULL column, an unknown name, or a non-enum type gives
                // ArgumentException. A null enumType gives ArgumentNullException.
                _ret = Enum.Parse(enumType, _strVal);
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 Enum식 형으로 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 오류가 발생 했습니다.", ex);
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 Enum식 형으로 가져오는 도중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 Enum식 형으로 가져오는 도중 다이렉트빌 비즈니스로직 상에서 내부 로직 오류가 발생 하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("지정한 DataRow 에서 지정한 컬럼명의 값을 지정한 Enum식 형으로 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 지정한 열 컬렉션 이 기대하는 갯수 중 하나를 충족하는지 확인
        /// </summary>
        /// <param name="dataRows"></param>
        /// <param name="expectedRowCounts"></param>
        /// <returns></returns>
        public static bool CheckRowCount(DataRowCollection dataRows, params int[] expectedRowCounts)
        {
            if (dataRows == null)
            {
                throw new ArgumentNullException("dataRows");
            }

            if (expectedRowCounts == null)
            {
                throw new ArgumentNullException("expectedRowCounts");
            }

            // An empty list of expected counts is rejected with ArgumentNullException. A call
            // needs at least one count to compare against.
            if (expectedRowCounts.Length == 0)
            {
                throw new ArgumentNullException("expectedRowCounts");
            }

            if (expectedRowCounts.Length < 1)
            {
                throw new ArgumentOutOfRangeException("expectedRowCounts");
            }

            bool _ret = false;

            try
            {
                // Returns true on the first expected value equal to the row count. For example, 3
                // rows with expected {0, 1} gives false, while {1, 3} stops at 3 and gives true.
                foreach (int expected in expectedRowCounts)
                {
                    if (dataRows.Count == expected)
                    {
                        _ret = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("열 컬렉션 의 행 갯수가 기대하는 수치 중 하나에 부합 되는지 여부를 확인하는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return _ret;
        }

        /// <summary>
        /// 지정한 컬럼 컬렉션 이 지정한 모든 컬럼명을 포함 하고 있는지 확인
        /// </summary>
        /// <param name="dataColumns"></param>
        /// <param name="columnNames"></param>
        /// <returns></returns>
        public static bool CheckColumnsExist(DataColumnCollection dataColumns, params string[] columnNames)
        {
            if (dataColumns == null)
            {
                throw new ArgumentNullException("dataColumns");
            }

            if (columnNames == null)
            {
                throw new ArgumentNullException("columnNames");
            }

            // An empty list of names is rejected, so the method never reports true for an empty
            // request.
            if (columnNames.Length == 0)
            {
                throw new ArgumentNullException("columnNames");
            }

            if (columnNames.Length < 1)
            {
                throw new ArgumentOutOfRangeException("columnNames");
            }

            // The result starts true and the loop stops at the first missing name. For example,
            // columns {Id, Name} checked against {Id, Age} gives false at Age.
            bool _ret = true;

            try
            {
                foreach (string column in columnNames)
                {
                    if (!dataColumns.Contains(column))
                    {
                        _ret = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("DataColumnCollection 에 지정한 모든 컬럼이 존재하는지 여부를 확인하는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }
            return _ret;
        }
    }
}
