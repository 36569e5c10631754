using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLiaServiceSinchLog 클래스의 강력한 형식의 컬렉션입니다.
    /// </summary>
    public class AlriLiaServiceSinchLogCollection : List<AlriLiaServiceSinchLog>
    {
        /// <summary>
        /// Unlike the other collections, the setter is internal, so code in this assembly can
        /// change the parent after construction.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; set; }


        /// <summary>
        /// 지정한 상위 AlriLia System 으로 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        public AlriLiaServiceSinchLogCollection(AlriLiaSystem parentAlriLiaSystem)
        {
            ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
