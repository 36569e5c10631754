namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 서비스 갱신 로그.
    /// </summary>
    public class AlriLiaServiceSinchLog
    {
        /// <summary>
        /// 상위 AlriLia 시스템 객체.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// UNIQUE 필드 값.
        /// </summary>
        public string Sid { get; private set; }

        /// <summary>
        /// 갱신일시.
        /// </summary>
        public string SinchTime { get; private set; }

        /// <summary>
        /// 서비스 고유번호.
        /// </summary>
        public string SinchNo { get; private set; }

        /// <summary>
        /// 갱신 작업.
        /// </summary>
        public string SinchGubn { get; private set; }

        /// <summary>
        /// 실제 서비스 시작 날짜.
        /// </summary>
        public string StartDate { get; private set; }

        /// <summary>
        /// 실제 서비스 종료 날짜.
        /// </summary>
        public string EndDate { get; private set; }

        /// <summary>
        /// 변경 전 서비스 패키지 코드.
        /// </summary>
        public string FormerPackageCode { get; private set; }

        /// <summary>
        /// 변경 후 서비스 패키지 코드.
        /// </summary>
        public string AfterPackageCode { get; private set; }


        /// <summary>
        /// 지정된 AlriLia System 으로 AlriLiaServiceSinchLog 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        public AlriLiaServiceSinchLog(AlriLiaSystem parentAlriLiaSystem)
        {
            // Only the parent is set. Every log field has a private setter that no code in this
            // class assigns, so all of them stay null after construction.
            ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
