namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// Database 접속 정보.
    /// </summary>
    public class DbConnData
    {
        /// <summary>
        /// 접속할 서버.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 접속할 포트.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 로그인 사용자.
        /// </summary>
        public string LoginUser { get; set; }

        /// <summary>
        /// 로그인 비밀번호.
        /// </summary>
        public string LoginPwd { get; set; }

        /// <summary>
        /// 접속할 Database 이름.
        /// </summary>
        public string DbName { get; set; }
    }
}
