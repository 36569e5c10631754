namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 결제정보.
    /// </summary>
    public class AlriLiaPayment
    {
        /// <summary>
        /// 객체를 초기화합니다.
        /// </summary>
        public AlriLiaPayment()
        {
        }
    }
}
