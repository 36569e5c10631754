namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLia System 에서 사용하는 Database Server.
    /// </summary>
    public class AlriLiaDbServer
    {
        /// <summary>
        /// 상위 AlriLia 시스템 객체.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// 지정한 상위 AlriLia System 으로 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        public AlriLiaDbServer(AlriLiaSystem parentAlriLiaSystem)
        {
            // Only the back-reference to the parent is stored; this object carries no other state.
            ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
