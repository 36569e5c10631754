using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLiaDbServer 클래스의 강력한 형식의 컬렉션입니다.
    /// </summary>
    public class AlriLiaDbServerCollection : List<AlriLiaDbServer>
    {
        /// <summary>
        /// 상위 AlriLia 시스템 객체.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// 지정한 상위 AlriLia System 으로 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        public AlriLiaDbServerCollection(AlriLiaSystem parentAlriLiaSystem)
        {
            // Starts empty. Unlike AlriLiaUserAdminCollection, nothing is loaded from the master
            // database when it is created.
            ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
