/*
 * Sends templated notification mails chosen by the request mode. Page_Load logs the request and
 * loads request data with SetMasterDefaultData. It then builds a clsMailTemplate from the SMTP
 * host, user, password, log path and command timeout settings, and stops when that template
 * reports no MailSender. doExecuteCommand maps each mode to one sender method. Each sender first
 * runs a parameter check on m_hParamData, then calls the matching clsMailTemplate method with the
 * whole request data and returns its ReturnMessage in an OK reply. A missing parameter ends the
 * request through Response.End; Page_Load ignores the resulting ThreadAbortException, so the FAIL
 * reply already written is the only output.
 */
using System;
using System.Text;
using System.Data;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    /// <summary>
    /// 메일템플릿
    /// </summary>
    public partial class _mailsend : basePage
    {
        /// <summary>
        /// Built once per request in Page_Load and used by every sender method.
        /// </summary>
        private clsMailTemplate mailtemplate;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                WriteRequestLog("_mailsend.aspx");
                SetMasterDefaultData();
                mailtemplate = new clsMailTemplate(sqlConn, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd, Settings.LogFilePath, Settings.DbCommandTimeout);
                // An empty MailSender means no sender name or address is set. The request is
                // answered with FAIL, and no mode runs.
                if (mailtemplate.MailSender.Equals(string.Empty))
                {
                    xmlCmd.sendResponse("FAIL", "메일 발송자명, 발송자 메일주소가 지정되어 있지 않습니다.(다이렉트빌CRM 지정)", null, string.Empty);
                    return;
                }
                doExecuteCommand();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                xmlCmd.sendResponse("FAIL", ex.Message, null, null);
            }
        }
        private void doExecuteCommand()
        {
            // The mode is trimmed and upper-cased before matching. A mode that is not listed gets
            // no reply from here.
            switch (m_sMODE.Trim().ToUpper())
            {
                case "SENDMAILMEMBERAUTHINFO": SendMailMemberAuthInfo(); break;    // 회원인가정보
                case "SENDMAILMANAGERAUTHINFO": SendMailManagerAuthInfo(); break;  // 회원별담당자인가정보	
                case "SENDMAILJOINMEMBER": SendMailJoinMember(); break; // 회원가입정보
                case "SENDMAILMEMBEREND": SendMailMemberEnd(); break; // 회원해지	
                case "SENDMAILSINCHSERVICECOMMIT": SendMailSinchServiceCommit(); break; // 커밋지연 서비스신청
                case "SENDMAILSERVICEEND": SendMailServiceEnd(); break;   // 서비스해지
                case "SENDMAILSERVICEPREEXPIRE": SendMailServicePreExpire(); break; // D+7목록(서비스이용종료예정안내)
                case "SENDMAILSERVICEEXPIRE": SendMailServiceExpire(); break; // D+30일 서비스이용종료안내
                case "SENDMAILSERVICEASKPAY": SendMailServiceAskPay(); break; // 커밋지연 직권해지 30일경과 임박남은목록
            }
        }
        /// <summary>
        /// Member-based mails need mem_no and send_type. When send_type is "2" the addresses are
        /// given directly, so user_emails is also required. Each failed check writes FAIL and calls
        /// Response.End, which stops the request at the first missing key.
        /// </summary>
        private void MemberParameterCheck()
        {
            if (m_hParamData.ContainsKey("mem_no") == false)
            {
                xmlCmd.sendResponse("FAIL", "회원번호(mem_no) 지정은 필수 입니다.", null, string.Empty);
                Response.End();
            }
            if (m_hParamData.ContainsKey("send_type") == false)
            {
                xmlCmd.sendResponse("FAIL", "메일발송 형식(send_type) 지정은 필수 입니다.", null, string.Empty);
                Response.End();
            }
            else
            {
                // Only send_type "2" demands user_emails; any other value passes with no further
                // check.
                if (m_hParamData.GetString("send_type") == "2")
                {
                    if (m_hParamData.ContainsKey("user_emails") == false)
                    {
                        xmlCmd.sendResponse("FAIL", "직접지정 메일 주소(user_emails)가 없습니다.", null, string.Empty);
                        Response.End();
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same rules as MemberParameterCheck, keyed on sinch_no instead of mem_no. The
        /// senders that work from a sinch_no use it.
        /// </summary>
        private void SinchParameterCheck()
        {
            if (m_hParamData.ContainsKey("sinch_no") == false)
            {
                xmlCmd.sendResponse("FAIL", "신청번호(sinch_no) 지정은 필수 입니다.", null, string.Empty);
                Response.End();
            }
            if (m_hParamData.ContainsKey("send_type") == false)
            {
                xmlCmd.sendResponse("FAIL", "메일발송 형식(send_type) 지정은 필수 입니다.", null, string.Empty);
                Response.End();
            }
            else
            {
                if (m_hParamData.GetString("send_type") == "2")
                {
                    if (m_hParamData.ContainsKey("user_emails") == false)
                    {
                        xmlCmd.sendResponse("FAIL", "직접지정 메일 주소(user_emails)가 없습니다.", null, string.Empty);
                        Response.End();
                    }
                }
            }
        }
        /// <summary>
        /// Only checks that paysid is present. SendMailServiceAskPay runs it together with
        /// SinchParameterCheck.
        /// </summary>
        private void PayParameterCheck()
        {
            if (m_hParamData.ContainsKey("paysid") == false)
            {
                xmlCmd.sendResponse("FAIL", "결제번호(paysid)는 필수 입니다.", null, string.Empty);
                Response.End();
            }
        }


        /// <summary>
        /// The member mails (auth info, join and end) validate with MemberParameterCheck before the
        /// template call, because the template receives m_hParamData unchanged.
        /// </summary>
        private void SendMailMemberAuthInfo()
        {
            MemberParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailMemberAuthInfo(m_hParamData);
            doCheckError(ref PRInfo);
            // On success the caller receives the template's ReturnMessage, not a data set.
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailManagerAuthInfo()
        {
            // Manager auth info is keyed by sinch_no rather than mem_no, so it uses
            // SinchParameterCheck.
            SinchParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailManagerAuthInfo(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailJoinMember()
        {
            MemberParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailJoinMember(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailMemberEnd()
        {
            MemberParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailMemberEnd(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailSinchServiceCommit()
        {
            SinchParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailSinchServiceCommit(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailServiceEnd()
        {
            SinchParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailServiceEnd(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailServicePreExpire()
        {
            SinchParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailServicePreExpire(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailServiceExpire()
        {
            SinchParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailServiceExpire(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        private void SendMailServiceAskPay()
        {
            // Both sinch_no/send_type and paysid are required. The sinch check runs first, so a
            // request missing both reports the sinch_no error.
            SinchParameterCheck();
            PayParameterCheck();
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            PRInfo = mailtemplate.SendMailServiceAskPay(m_hParamData);
            doCheckError(ref PRInfo);
            xmlCmd.sendResponse("OK", PRInfo.ReturnMessage, null, string.Empty);
        }
        public void SendMailServicePayCommit()
        {
        }
    }
}
