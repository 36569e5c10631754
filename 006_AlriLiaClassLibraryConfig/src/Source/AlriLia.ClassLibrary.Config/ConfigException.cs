using System;

namespace DRABETRO.AlriLia.ClassLibrary.Config
{
    /// <summary>
    /// 다이렉트빌 설정과 관련하여 throw 되는 예외 클래스입니다.
    /// </summary>
    public class ConfigException
        : ApplicationException
    {
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public ConfigException()
        {
        }

        /// <summary>
        /// 지정한 메시지를 포함하여 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="message">예외에 대해 설명하는 메시지입니다.</param>
        public ConfigException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 지정한 메시지 및 내부 예외에 대한 참조를 포함하여 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="message">예외를 설명하는 메시지입니다.</param>
        /// <param name="innerException">내부 예외입니다.</param>
        public ConfigException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }//end class
}
