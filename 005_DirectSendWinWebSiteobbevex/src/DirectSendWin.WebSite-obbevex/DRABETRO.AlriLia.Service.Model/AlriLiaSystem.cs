using DRABETRO.AlriLia.ClassLibrary;


namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLia 시스템 클래스.
    /// </summary>
    public class AlriLiaSystem
    {

        /// <summary>
        /// 시스템 Master 정보를 가지고 있는 Database 관련 클래스.
        /// </summary>
        internal AlriLiaMasterDb MasterDb { get; set; }

        /// <summary>
        /// 서비스.
        /// </summary>
        public AlriLiaServiceCollection Services { get; set; }

        /// <summary>
        /// 사용자측 관리자
        /// </summary>
        public AlriLiaUserAdminCollection UserAdmins { get; set; }

        /// <summary>
        /// 이 AlriLia System 에서 사용하는 Database Server.
        /// </summary>
        public AlriLiaDbServerCollection DbServers { get; set; }

        /// <summary>
        /// 회원정보.
        /// </summary>
        public AlriLiaMemberCollection Members { get; set; }

        /// <summary>
        /// 서비스 갱신 로그.
        /// </summary>
        public AlriLiaServiceSinchLogCollection SinchLogs { get; set; }

        /// <summary>
        /// 결제정보.
        /// </summary>
        public AlriLiaPaymentCollection Payments { get; set; }

        /// <summary>
        /// 시스템 안내 이메일 템플릿.
        /// </summary>
        public AlriLiaSystemMailTemplateCollection SystemMailTemplates { get; set; }

        /// <summary>
        /// 서비스 패키지.
        /// </summary>
        public AlriLiaServicePackageCollection ServicePackages { get; set; }


        #region AlriLia 시스템의 공통 사용 설정.

        /// <summary>
        /// 시스템 코드.
        /// </summary>
        public string SystemCode { get; set; }

        /// <summary>
        /// 난수화 키.
        /// </summary>
        public string MasterKey { get; set; }

        /// <summary>
        /// 로고 파일명.
        /// </summary>
        public string LogoFileName { get; set; }

        /// <summary>
        /// 로고 URL.
        /// </summary>
        public string LogoUrl { get; set; }

        /// <summary>
        /// Copyrights.
        /// </summary>
        public string CopyRights { get; set; }

        /// <summary>
        /// Copyrights URL.
        /// </summary>
        public string CopyRightsUrl { get; set; }

        /// <summary>
        /// 회사명.
        /// </summary>
        public string CorpName { get; set; }


        /// <summary>
        /// 대표자 이름.
        /// </summary>
        public string OwnerName { get; set; }

        /// <summary>
        /// 회사 주소.
        /// </summary>
        public string CorpAddress { get; set; }

        /// <summary>
        /// 시스템 전화번호.
        /// </summary>
        public string CorpTel { get; set; }

        /// <summary>
        /// 시스템 이메일 주소.
        /// </summary>
        public string CorpEmail { get; set; }

        /// <summary>
        /// 시스템 팩스번호.
        /// </summary>
        public string CorpFax { get; set; }

        #endregion -AlriLia 시스템의 공통 사용 설정.

        #region 현재 WebSite의 설정 값.

        /// <summary>
        /// 현재 AlriLia 시스템의 대표 서버 코드.
        /// </summary>
        public string CurrSvrCode { get; set; }

        #endregion -현재 WebSite의 설정 값.


        /// <summary>
        /// master db 정보로 AlriLiaSystem 객체를 초기화합니다.
        /// </summary>
        /// <param name="masterDbConnData"></param>
        public AlriLiaSystem(DbConnData masterDbConnData)
        {
            // Only MasterDb is created here. Every collection property and every setting string
            // stays null until assigned. MasterDb must exist before an AlriLiaUserAdminCollection
            // is built, because that constructor loads from it.
            this.MasterDb = new AlriLiaMasterDb(masterDbConnData);
        }
    }
}
