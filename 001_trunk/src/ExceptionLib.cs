using System;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// 예외 처리에 관한 라이브러리 함수들을 모아놓은 클래스 입니다.
    /// </summary>
    public static class ExceptionLib
    {
        /// <summary>
        /// Exception.InnerException 에 포함된 모든 예외를 반환합니다 (예외의 Message 만 반환합니다).
        /// </summary>
        /// <param name="exception">Exception.InnerException 에 포함된 최대 깊이의 예외</param>
        /// <returns>지정한 예외까지 포함된 모든 예외(예외의 Message 만 반환합니다)</returns>
        /// <remarks>구분자는 " > " 입니다.</remarks>
        public static string GetAllMessage(Exception exception)
        {
            // A null exception throws NullReferenceException. Messages run from the outermost to
            // the innermost; for example, outer "A" with inner "B" gives "A > B".
            string allMessage = null;

            // 먼저 지정한 예외 값의 Message 할당
            allMessage = exception.Message;

            // InnerException 이 있다면 InnerException 의 Message 를 재귀적으로 가져옴
            if (exception.InnerException != null)
            {
                string innerMessage = GetAllMessage(exception.InnerException);

                // 재귀적으로 가져온 Message 기입
                if (innerMessage != null)
                {
                    allMessage = allMessage + " > " + innerMessage;
                }
            }

            // 누적된 모든 예외 Message 반환
            return allMessage;
        }

        /// <summary>
        /// 지정한 예외의 형식과 일치하는 Exception.InnerException(자기 자신 포함) 만 반환합니다.
        /// </summary>
        /// <param name="exception">Exception.InnerException 에 포함된 최대 깊이의 신규 예외</param>
        /// <param name="exceptionType">반환하고자 하는 예외 형식</param>
        /// <returns>지정한 예외 형식과 일치하는 예외 Message 가 연결된 문자열</returns>
        /// <remarks>구분자는 " > " 입니다.</remarks>
        public static string GetAllMessage(Exception exception, Type exceptionType)
        {
            // 메서드의 반환 값은 블록의 마지막에 return 합니다.
            string allMessage = null;

            // 현재 예외가 지정한 예외 타입과 일치한 경우
            if (exceptionType.Equals(exception.GetType()))
            {
                // Only an exact type match counts; derived types do not. If only the inner
                // exception "B" matches, the null outer part joins as empty, and the result is " >
                // B".
                allMessage = exception.Message;
            }

            // InnerException이 null이 아닐 때, 즉 상위 예외가 존재할 경우 재귀함수로 예외가 null 일 때까지 찾아 들어감
            if (exception.InnerException != null)
            {
                // 재귀적으로 자기 형식과 맞는 예외 Message를 가져옴
                string innerMessage = GetAllMessage(exception.InnerException, exceptionType);

                // 재귀적으로 가져온 Message 기입
                if (innerMessage != null)
                {
                    allMessage = allMessage + " > " + innerMessage;
                }
            }

            return allMessage;
        }

        /// <summary>
        /// 지정한 예외의 StackTrace 를 Exception.InnerException 까지 포함하여 반환합니다.
        /// </summary>
        /// <param name="exception">StackTrace 값을 반환할 Exception.InnerException 이 포함된 예외</param>
        /// <returns>모든 InnerException 의 StackTrace 가 연결된 문자열</returns>
        /// <remarks>구분자는 개행 문자입니다.</remarks>
        public static string GetAllStackTrace(Exception exception)
        {
            string rtnStackTrace = null;

            try
            {
                // StackTrace is null for an exception that was never thrown; null joins as an
                // empty string.
                rtnStackTrace = exception.StackTrace;

                // exception의 InnerException이 null이 아닐 때, 즉 상위 예외가 존재할 경우 재귀함수로 예외가 null 일때까지 찾아 들어감
                if (exception.InnerException != null)
                {
                    // 재귀적으로 InnerException 의 StackTrace 를 가져옴
                    string innerExceptionStackTrace = GetAllStackTrace(exception.InnerException);

                    // 재귀적으로 가져온 StackTrace 기입
                    if (innerExceptionStackTrace != null)
                    {
                        rtnStackTrace = rtnStackTrace + "\n" + innerExceptionStackTrace;
                    }
                }
            }
            catch (Exception ex)
            {
                // Each recursion level wraps a failure again, so the chain grows by one level per
                // inner exception.
                throw new CommonLibraryException("지정한 예외에 포함된 모든 StackTrace 를 가져오는 도중 예상하지 못한 예외가 발생 했습니다.", ex);
            }

            return rtnStackTrace;
        }
    }
}
