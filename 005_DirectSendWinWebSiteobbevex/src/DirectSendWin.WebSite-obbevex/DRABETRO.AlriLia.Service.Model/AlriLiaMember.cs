namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 회원정보
    /// </summary>
    public class AlriLiaMember
    {
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// 지정한 상위 AlriLia System 으로 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        public AlriLiaMember(AlriLiaSystem parentAlriLiaSystem)
        {
            // Holds only the back-reference to its parent system; no member data is stored.
            ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
