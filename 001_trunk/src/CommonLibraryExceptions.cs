using System;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// 공용 라이브러리에서 발생하는 예외의 기본 형태
    /// </summary>
    public class CommonLibraryException : ApplicationException
    {
        /// <summary>
        /// Every library method here that wraps a failure throws this type with the original
        /// exception as InnerException, so ExceptionLib.GetAllMessage can list the whole chain.
        /// </summary>
        public CommonLibraryException() { }
        public CommonLibraryException(string message) : base(message) { }
        public CommonLibraryException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// DB 연결에 실패 한 경우
    /// </summary>
    public class DBConnectionException : CommonLibraryException
    {
        public DBConnectionException() { }
        public DBConnectionException(string message) : base(message) { }
        public DBConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// 공용 라이브러리 MSSQL DB 처리 관련 예외의 기본 형태
    /// </summary>
    [Serializable]
    public class MssqlDBException : Exception
    {
        /// <summary>
        /// This type derives from Exception, not CommonLibraryException, so a catch for
        /// CommonLibraryException does not catch MssqlDB errors.
        /// </summary>
        public MssqlDBException(string message, Exception innerException) : base(message, innerException) { }
        public MssqlDBException(string message) : base(message) { }
        public MssqlDBException() { }
    }

    /// <summary>
    /// MSSQL DB 에 연결되지 않은 상황에서 SQL 실행 등을 시도하려 할 경우
    /// </summary>
    [Serializable]
    public class DBConnectionFailedException : MssqlDBException
    {
        /// <summary>
        /// MssqlDB's constructor throws this when the connection is not Open after Open(), then
        /// wraps it in MssqlDBException.
        /// </summary>
        public DBConnectionFailedException(string message, Exception innerException) : base(message, innerException) { }
        public DBConnectionFailedException(string message) : base(message) { }
        public DBConnectionFailedException() { }
    }

    /// <summary>
    /// MSSQL DB 에 연결 되었으나 SQL 실행 결과 예상하지 못한 수의 행이 영향 받은 경우
    /// </summary>
    [Serializable]
    public class DBUnexpectedAffectedRowCountException : MssqlDBException
    {
        public DBUnexpectedAffectedRowCountException(string message, Exception innerException) : base(message, innerException) { }
        public DBUnexpectedAffectedRowCountException(string message) : base(message) { }
        public DBUnexpectedAffectedRowCountException() { }
    }
}
