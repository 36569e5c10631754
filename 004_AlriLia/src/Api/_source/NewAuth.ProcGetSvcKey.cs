using System.Collections;
using System.Data;
using System.Xml;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class NewAuth
    {
        /// <summary>
        /// 서비스키 조회 (GETSVCKEY). _auth.aspx 의 procGETSVCKEY 와 같이 마스터 DB 에서 clsAuth.GetSvcKey 로 가져옵니다.
        /// </summary>
        /// <returns>서비스키 정보(svc_key, mng_gubn 등) 한 행을 담은 리턴 XML</returns>
        private XmlDocument ProcGetSvcKey()
        {
            ReqParamWrapper reqParam = GetRequestParamWrapper("Auth");

            // clsAuth.GetSvcKey(drabetroHashtable) 가 읽는 값: sinch_no(없으면 saup_no 로 조회), mng_id, mng_pwd
            drabetroHashtable hReqData = new drabetroHashtable();
            hReqData.Add("sinch_no", reqParam.SinchNo ?? "");
            hReqData.Add("saup_no", reqParam.SaupNo ?? "");
            hReqData.Add("mng_id", reqParam.MngId ?? "");
            hReqData.Add("mng_pwd", reqParam.MngPwd ?? "");

            clsAuth auth = new clsAuth(WebAppSettings.MasterDbHost, WebAppSettings.MasterDbPort, WebAppSettings.MasterDbUser,
                WebAppSettings.MasterDbPwd, WebAppSettings.MasterDbName, WebAppSettings.IsWritingEventLog, WebAppSettings.MailTemplatePath,
                WebAppSettings.SiteUrl, WebAppSettings.UserDbTimeout, WebAppSettings.LogFilePath, WebAppSettings.DbCommandTimeout,
                WebAppSettings.SmtpHost, WebAppSettings.SmtpUserName, WebAppSettings.SmtpUserPwd);
            try
            {
                ProcReturnInfo returnInfo = auth.GetSvcKey(hReqData);

                // 관리자 인증 실패, 해지된 계정 등은 사용자에게 알릴 메시지로 돌려줍니다.
                if (returnInfo.IsError)
                    throw new UserNotifiableException(returnInfo.ReturnMessage);

                DataRow svcKeyRow = (DataRow)((ArrayList)returnInfo.ReturnValue)[0];

                return new ReturnXml(ApiReturnResult.OK, "", svcKeyRow).ToXmlDocument();
            }
            finally
            {
                auth.DisposeClass();
            }
        }
    }
}
