namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 시스템 안내 이메일 템플릿.
    /// </summary>
    public class AlriLiaSystemMailTemplate
    {
        /// <summary>
        /// 상위 AlriLia 시스템 객체.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// 일련번호.
        /// </summary>
        public string Sid { get; set; }

        /// <summary>
        /// 메일 타이틀.
        /// </summary>
        public string MailSubject { get; set; }

        /// <summary>
        /// 메일 내용.
        /// </summary>
        public string MailContent { get; set; }

        /// <summary>
        /// 메일 종류(코드)
        /// </summary>
        public string MailClass { get; set; }

        /// <summary>
        /// 메일 종류(표시장, MailClass에 표시될 값)
        /// </summary>
        public string MailClassName { get; set; }

        /// <summary>
        /// 수신자 이메일 주소.
        /// </summary>
        public string RecvName { get; set; }
    }
}
