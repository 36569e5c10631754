namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 서비스 패키지.
    /// </summary>
    public class AlriLiaServicePackage
    {
        /// <summary>
        /// 패키지 코드.
        /// </summary>
        public string PackageCode { get; set; }

        /// <summary>
        /// 패키지명.
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// 설치비.
        /// </summary>
        public string InstallAmt { get; set; }

        /// <summary>
        /// 사용여부.
        /// </summary>
        public string UseYn { get; set; }

        /// <summary>
        /// 패키지 등록일.
        /// </summary>
        public string RegDate { get; set; }
    }
}
