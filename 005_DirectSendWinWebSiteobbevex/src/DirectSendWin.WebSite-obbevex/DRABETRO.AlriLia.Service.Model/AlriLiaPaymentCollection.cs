using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLiaPayment 클래스의 강력한 형식의 컬렉션입니다.
    /// </summary>
    public class AlriLiaPaymentCollection : List<AlriLiaPayment>
    {
        /// <summary>
        /// The constructor ignores its argument and the setter is private, so this property always
        /// stays null.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        public AlriLiaPaymentCollection(AlriLiaSystem parentAlriLiaSystem)
        {}
    }
}
