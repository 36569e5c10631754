namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 서비스.
    /// </summary>
    public class AlriLiaService
    {
        /// <summary>
        /// 상위 AlriLia 시스템.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// 서비스 정보를 갱신할 때 기본으로 사용할 서비스 패키지.
        /// </summary>
        public AlriLiaServicePackage ServicePackage { get; private set; }


        /// <summary>
        /// 서비스 고유번호를 가져옵니다.
        /// </summary>
        public string SinchNo { get; private set; }

        /// <summary>
        /// 서비스 사업자번호를 가져옵니다.
        /// </summary>
        public string SaupNo { get; private set; }


        /// <summary>
        /// 현재 상태.
        /// </summary>
        public ServiceState CurrState { get; private set; }


        /// <summary>
        /// 지불 상태.
        /// </summary>
        public ServicePayState PayState { get; private set; }


        /// <summary>
        /// 지정된 AlriLia System 으로 AlriLiaService 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        internal AlriLiaService(AlriLiaSystem parentAlriLiaSystem)
        {
            // Only the parent is set. ServicePackage, SinchNo, SaupNo, CurrState and PayState have
            // private setters and are not assigned, so they keep their defaults: null strings and
            // zero enum values.
            ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
