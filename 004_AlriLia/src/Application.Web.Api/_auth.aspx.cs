/*
 * Answers administrative and account requests selected by the mode value m_sMODE. Page_Load logs
 * the call, runs SetMasterDefaultData, and then doExecuteCommand sends the trimmed, upper-cased
 * mode to one handler. Each handler calls an auth or clsFunction method and passes the result to
 * doCheckError. It then replies through xmlCmd.sendResponse with OK and either a message or a list
 * of rows. Any exception other than the ThreadAbortException raised by Response.End becomes a FAIL
 * reply that carries its message.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DRABETRO.AlriLia.ClassLibrary;
using System.Text;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{	
	public partial class _auth : basePage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				WriteRequestLog("_auth.aspx");
				SetMasterDefaultData();

				doExecuteCommand();
			}
            catch (System.Threading.ThreadAbortException)
            {
                //Response.End등에 의해 발생하는 익셉션은 Catch하지 않습니다.
			}
			catch (Exception ex)
			{
                xmlCmd.sendResponse("FAIL", ex.Message, null, null);
			}
		}

		private void doExecuteCommand()
		{
			// Matching ignores case and surrounding spaces, so authadmin reaches procAUTHADMIN;
			// FINDLOGIN and unknown modes send no reply from this switch.
			switch (m_sMODE.Trim().ToUpper())
			{
				case "AUTHADMIN":
					// 관리자 인증
					procAUTHADMIN();
					break;
				case "FINDLOGIN":
					break;
				case "GETSVCKEY":
					// 사용자 보안키 가져오기
					procGETSVCKEY();
					break;
				case "GETSINCHNO":
					//사업자번호로 신청번호 검색
					procGETSINCHNO();
					break;
				case "GETSERVICEINFO":
					// 서비스 사업자 기본정보 가져오기
					procGETSERVICEINFO();
					break;
				case "GETMAILINFO":
					// 메일정보 가져오기
					procGETMAILINFO();
					break;
				case "UPDATEMAILINFO":
					// 메일정보 수정
					procUPDATEMAILINFO();
					break;
				case "UPDATEAUTHINFO":
					// 사용자 권한정보 수정
					procUPDATEAUTHINFO();
					break;
				case "GETREMANDCNT":
					// 사용기간 경과건수 가져오기
					procGETREMANDCNT();
					break;
				case "GETSVCINFO":
					// 서비스관련 정보 가져오기
					procGETSVCINFO();
					break;
				case "GETENVSET":
					// 정부구매 환경설정 정보
					procGETENVSET();
					break;
			}
		}

		private void procAUTHADMIN()
		{
			// admin_id and admin_pwd are declared as required, each with its own message, and
			// ProcParameterVaild checks them before authentication.
			List<ParameterValidList> parameterValidLists = new List<ParameterValidList>();

			parameterValidLists.Add(new ParameterValidList("admin_id", "관리자아이디(admin_id)는 필수입니다."));
			parameterValidLists.Add(new ParameterValidList("admin_pwd", "관리자패스워드(admin_pwd)는 필수입니다."));
			this.ProcParameterVaild(parameterValidLists);

			ProcReturnInfo returnInfo = new ProcReturnInfo();
            returnInfo = auth.AuthAdmin(m_hParamData);
            doCheckError(ref returnInfo);

            // Only the message text of the result is returned, with no rows.
            xmlCmd.sendResponse("OK", returnInfo.ReturnMessage);
		}

        private void procGETSVCKEY()
        {
            ProcReturnInfo returnInfo = new ProcReturnInfo();
            returnInfo = auth.GetSvcKey(m_hParamData);
            doCheckError(ref returnInfo);

            ArrayList arrResult = returnInfo.ReturnValue as ArrayList;

            xmlCmd.sendResponse("OK", "", arrResult);
        }

        private void procGETSINCHNO()
        {
            ProcReturnInfo returnInfo = new ProcReturnInfo();
            // GetSinchNo receives only saup_no, and the reply is a single row that echoes saup_no
            // next to the sinch_no that was found.
            returnInfo = auth.GetSinchNo(m_hParamData.GetString("saup_no"));
            doCheckError(ref returnInfo);

            drabetroHashtable hashResult = new drabetroHashtable();
            hashResult.Add("saup_no", m_hParamData.GetString("saup_no"));
            hashResult.Add("sinch_no", returnInfo.ReturnValue.ToString());

            ArrayList arrResult = new ArrayList();
            arrResult.Add(hashResult);

            xmlCmd.sendResponse("OK", "", arrResult);
        }

        private void procGETSERVICEINFO()
        {
            ProcReturnInfo returnInfo = new ProcReturnInfo();

            // saup_no takes precedence: when it is not empty the lookup uses it with the flag
            // true, otherwise it uses sinch_no with the flag false.
            if (m_hParamData.GetString("saup_no") != "")
            {
                returnInfo = auth.GetServiceInfo(m_hParamData.GetString("saup_no"), true);
            }
            else
            {
                returnInfo = auth.GetServiceInfo(m_hParamData.GetString("sinch_no"), false);
            }

            doCheckError(ref returnInfo);

            drabetroHashtable returnValue = returnInfo.ReturnValue as drabetroHashtable;

            ArrayList arrResult = new ArrayList();
            arrResult.Add(returnValue);

            xmlCmd.sendResponse("OK", "", arrResult);
        }

        private void procGETMAILINFO()
        {
            ProcReturnInfo returnInfo = new ProcReturnInfo();
            returnInfo = auth.GetMailInfo(m_hParamData);
            doCheckError(ref returnInfo);

            ArrayList arrResult = returnInfo.ReturnValue as ArrayList;
  
            xmlCmd.sendResponse("OK", "", arrResult);
        }

        private void procUPDATEMAILINFO()
        {
            ProcReturnInfo returnInfo = new ProcReturnInfo();
            returnInfo = auth.UpdateMailInfo(m_hParamData);
            doCheckError(ref returnInfo);

            xmlCmd.sendResponse("OK", returnInfo.ReturnValue.ToString());
        }

        private void procUPDATEAUTHINFO()
        {
            ProcReturnInfo returnInfo = new ProcReturnInfo();
            returnInfo = auth.UpdateAuthInfo(m_hParamData);
            doCheckError(ref returnInfo);

            xmlCmd.sendResponse("OK", returnInfo.ReturnValue.ToString());
        }

        private void procGETREMANDCNT()
        {
            // A missing sinch_no sends FAIL, and Response.End then aborts the thread; the
            // ThreadAbortException catch in Page_Load keeps a second reply from being sent.
            if (!m_hParamData.ContainsKey("sinch_no"))
            {
                xmlCmd.sendResponse("FAIL", "신청번호(sinch_no)은 필수입니다.");
                Response.End();
            }


            ProcReturnInfo returnInfo = new ProcReturnInfo();
            // Uses the inherited function member, and the result value is returned as text.
            returnInfo = function.ProcGetRemandCnt(m_hParamData.GetString("sinch_no"));    
        	
            doCheckError(ref returnInfo);

            xmlCmd.sendResponse("OK", returnInfo.ReturnValue.ToString());
        }

        private void procGETSVCINFO()
        {
            if (!m_hParamData.ContainsKey("sinch_no"))
            {
                xmlCmd.sendResponse("FAIL", "신청번호(sinch_no)은 필수입니다.");
                Response.End();
            }

            ProcReturnInfo returnInfo = new ProcReturnInfo();
            returnInfo = auth.GetSvcInfo(m_hParamData.GetString("sinch_no"));   
            doCheckError(ref returnInfo);

            ArrayList arrResult = returnInfo.ReturnValue as ArrayList;

            xmlCmd.sendResponse("OK", "", arrResult);
        }

        private void procGETENVSET()
        {
            ProcReturnInfo returnInfo = new ProcReturnInfo();
            // This local clsFunction, built from the master settings, hides the function member
            // for the rest of the method.
            clsFunction function = new clsFunction(Settings.MasterDbHost, Settings.MasterDbPort,
                Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.MailTemplatePath,
                Settings.SiteUrl, Settings.IsWritingEventLog, Settings.UserDbTimeout, Settings.LogFilePath,
                Settings.DbCommandTimeout, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd);            

            returnInfo = function.GetEnvSetInf();
            doCheckError(ref returnInfo);

            ArrayList arrResult = new ArrayList();
            // The single DataRow is wrapped in a list so that sendResponse gets the same shape as
            // in the other handlers.
            DataRow drEnvSetInf = returnInfo.ReturnValue as DataRow;
            arrResult.Add(drEnvSetInf);

            xmlCmd.sendResponse("OK", "", arrResult);      
        }
    }
}
