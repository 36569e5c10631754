using System.Security.Cryptography;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 각 서비스별 사업자 정보 클래스.
    /// </summary>
    public class AlriLiaTaxBillServiceBusinessInformation
    {
        /// <summary>
        /// 상위 TaxBillService
        /// </summary>
        internal AlriLiaTaxBillService ParentTaxBillService { get; private set; }


        /// <summary>
        /// 사업자 번호
        /// </summary>
        public string SaupNo { get; set; }

        /// <summary>
        /// 대표자 명
        /// </summary>
        public string OwnerName { get; set; }

        /// <summary>
        /// 상호
        /// </summary>
        public string BupinName { get; set; }

        /// <summary>
        /// 사업장 지번
        /// </summary>
        public string BupinNo { get; set; }

        /// <summary>
        /// 우편번호
        /// </summary>
        public string ZipNo { get; set; }

        /// <summary>
        /// 사업장 주소
        /// </summary>
        public string ZipAddress { get; set; }

        /// <summary>
        /// 업태
        /// </summary>
        public string Upte { get; set; }

        /// <summary>
        /// 종목
        /// </summary>
        public string Jongmok { get; set; }

        /// <summary>
        /// 비고
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 사업체구분
        /// </summary>
        public string SaupGubn { get; set; }

        /// <summary>
        /// 사업관리번호
        /// </summary>
        public string JongMngNo { get; set; }


        /// <summary>
        /// 지정한 상위 TaxBillService 로 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentTaxBillService"></param>
        internal AlriLiaTaxBillServiceBusinessInformation(AlriLiaTaxBillService parentTaxBillService)
        {
            // The constructor is internal, so only this assembly can create business information,
            // always tied to one TaxBillService. All fields are settable strings that start null.
            ParentTaxBillService = parentTaxBillService;
        }
    }
}
