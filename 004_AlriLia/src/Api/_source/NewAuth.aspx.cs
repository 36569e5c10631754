/*
 * Handles authentication API requests by reading the request parameters under "Auth" and
 * dispatching on their mode. Only GETSVCKEY is recognized, and every failure leaves DoWork as an
 * ApiWebAppPageException that wraps the original exception.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class NewAuth : ApiWebAppPage
    {
        public NewAuth()
        {
            PageName = "NewAuth.aspx";
        }

        protected override System.Xml.XmlDocument DoWork()
        {
            System.Xml.XmlDocument retXml = null;
            try
            {
                ReqParamWrapper reqParam = GetRequestParamWrapper("Auth");                

                // 호출 서비스 별 분기
                switch (reqParam.Mode) {
                    case "GETSVCKEY":
                        retXml = ProcGetSvcKey(); 
                        break;
                    default: 
                        // Any other mode, including an empty one, ends here, and the catch below
                        // wraps this exception as well.
                        throw new ApiWebAppPageException("알 수 없는 요청 모드 파라미터 입니다.");
                }
            }
            catch (Exception ex)
            {
                throw new ApiWebAppPageException("", ex);
            }
            return retXml;
        }
    }
}
