using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 서버에서 수행한 프로시저의 결과를 담는 클래스.
    /// </summary>
    public struct ProcReturnInfo
    {
        /// <summary>
        /// 서버에서 문제 발생했었나?
        /// </summary>
        public bool IsError;

        /// <summary>
        /// 실행한 SQL 쿼리문
        /// </summary>
        public string SqlQuery;

        /// <summary>
        /// SQL Server 에서 리턴한 메시지.
        /// </summary>
        public string SqlMessage;

        /// <summary>
        /// 만들어낸 에러 코드.
        /// </summary>
        public string ErrCode;


        /// <summary>
        /// 프로시저 결과를 boolean 으로 리턴합니다.
        /// </summary>
        public bool Result;

        /// <summary>
        /// 결과를 object 형 그대로 반환합니다.
        /// </summary>
        public object ReturnValue;

        /// <summary>
        /// ReturnValue 를 문자열로 나타냅니다.
        /// </summary>
        public string ReturnMessage;

        /// <summary>
        /// 스칼라(Row × Column) 의 결과 값을 Dictionary 형태로 반환합니다.
        /// </summary>
        public Dictionary<string, string> dicReturnValue;

        /// <summary>
        /// 스칼라(Row × Column) 의 결과 값을 다차원 Dictionary 형태로 반환합니다.
        /// </summary>
        public List<Dictionary<string, string>> lstReturnValue;


        /// <summary>
        /// ProcReturnInfo 를 생성할 때 기본 값을 초기화합니다.
        /// </summary>
        public ProcReturnInfo(bool bIsError, bool bResult, object objReturnValue)
        {
            // As a struct, new ProcReturnInfo() or default skips this constructor and leaves the
            // strings and both collections null. Only this constructor guarantees empty non-null
            // values. Copies of the struct share the same dictionary and list objects.
            IsError = bIsError;

            SqlQuery = string.Empty;
            SqlMessage = string.Empty;
            ErrCode = string.Empty;

            Result = bResult;
            ReturnValue = objReturnValue;
            ReturnMessage = string.Empty;

            dicReturnValue = new Dictionary<string, string>();
            lstReturnValue = new List<Dictionary<string, string>>();
        }
    }
}
