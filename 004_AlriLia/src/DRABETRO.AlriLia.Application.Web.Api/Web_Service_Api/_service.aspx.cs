/*
 * Serves account and service-subscription API calls from one page. Page_Load logs the request,
 * loads GET and POST values into m_hParamData, runs doCheckMasterAuth, then builds one clsService
 * from the master database, SMTP, log and script settings and hands control to doExecuteCommand.
 * doExecuteCommand picks a handler by the MODE value. Most handlers check required keys with
 * ProcParameterVaild, call the matching clsService method with m_hParamData or one value from it,
 * pass the ProcReturnInfo through doCheckError, and write an OK reply through xmlCmd.sendResponse.
 * Every handler uses the service field, so it must run only after Page_Load has assigned it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    /// <summary>
    /// 전산직불 API 서비스 관련 WEB 프로젝트 (회원가입, 신청정보변경, 해지, 서비스관련 등등)
    /// </summary>
    public class _service : basePage
    {
        /// <summary>
        /// Set once per request in Page_Load, after the auth call. Every handler reached from
        /// doExecuteCommand calls it without checking for null.
        /// </summary>
        private clsService service;

        /// <summary>
        /// Any exception other than ThreadAbortException becomes a FAIL reply carrying only
        /// ex.Message. Response.End, which several handlers call right after writing a FAIL reply,
        /// raises ThreadAbortException in ASP.NET. That is why this type is caught and left silent
        /// here: the reply has already been written.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The order of steps matters. Parameters must be loaded before doCheckMasterAuth and
            // the handlers read them. Dispatch runs only after the auth call has returned and
            // service has been built, so an exception from any earlier step skips every handler.
            try
            {
                //로그를 남기는 함수-기타:로그기록(세로)에 남는다 (삭제 금지)
                WriteRequestLog("_service.aspx");

                //0.SetMasterDefaultData()를 호출한다.(GET,POST방식으로 넘어오는 값을 m_hParamData에 담는 함수)
                SetMasterDefaultData();

                //0.1 doCheckMasterAuth --> service 함수 호출 전 중요한 보안 함수
                doCheckMasterAuth(ref auth);

                //0.3 메모리 로딩
                service = new clsService(sqlConn,
                    Settings.MasterDbHost,
                    Settings.MasterDbPort,
                    Settings.MasterDbUser,
                    Settings.MasterDbPwd,
                    Settings.MasterDbName,
                    Settings.SmtpHost,
                    Settings.SmtpUserName,
                    Settings.SmtpUserPwd,
                    Settings.LogFilePath,
                    Settings.CreateTableScriptFile,
                    Settings.SpScriptFilePath,
                    Settings.DbSelectYn,
                    Settings.DbSelectId,
                    Settings.IsWritingEventLog,
                    Settings.DbCommandTimeout
                );
                

                //0.2 doExecuteCommand메서드들 호출 - GET,POST방식 MODE값에 따라서 서비스 호출
                doExecuteCommand();

            }
            catch (System.Threading.ThreadAbortException)
            {
                //Server.Transfer를 호출 하면 오류가 발생하는것을 대비한 처리
            }
            catch (System.Exception ex)
            {
                // The fourth argument is null here, while the handlers pass an empty string in the
                // same slot.
                xmlCmd.sendResponse("FAIL", ex.Message, null, null);
            }
        }

        #region doExecuteCommand
        /// <summary>
        /// A MODE that matches none of the cases falls through the switch with no default branch,
        /// so in that case this method writes no reply at all. MODIFYSERVICE is answered with a
        /// fixed FAIL message and reaches no service call.
        /// </summary>
        private void doExecuteCommand()
        {
            // Matching ignores case and surrounding spaces. For example, a MODE of " getSinchList
            // " becomes "GETSINCHLIST" and reaches GetSinchList.
            switch (m_sMODE.Trim().ToUpper())
            {
                case "FINDLOGIN":
                    procFINDLOGIN();
                    break;
                case "GETPACKAGELIST":
                    GetPackageList();
                    break;
                case "GETSINCHINFO":
                    GetSinchSvcInfo();
                    break;
                case "GETSINCHLIST":
                    GetSinchList();
                    break;
                case "REGSERVICE":
                    RegService();
                    break;
                case "SINCHSERVICE":
                    SinchService();
                    break;
                case "SMSSINCHSERVICE":
                    SMSSinchService();
                    break;
                case "SMSEXTENDSERVICE":
                    SMSExtendService();
                    break;
                case "EXTENDSERVICE":
                    ExtendService();
                    break;
                case "CONVERTSERVICE":
                    ConvertService();
                    break;
                case "GETPAYMSTLIST":
                    GetPaymstList();
                    break;
                case "ENDSERVICE":
                    EndService();
                    break;
                case "REQAUTOPAY":
                    ReqAutoPay();
                    break;
                case "MODIFYSERVICE":
                    xmlCmd.sendResponse("FAIL", "사용하지 않는 API 입니다", null, String.Empty);
                    break;
                case "MODIFYSAUPINFO":
                    ModifySaupInfo();
                    break;
                case "MODIFYSINCHINFO":
                    ModifySinchInfo();
                    break;
                case "MODIFYMNGINFO":
                    ModifyMngInfo();
                    break;
                case "CREATEUSERDB":
                    CreateUserDb();
                    break;
                case "GETSAUPNOLIST":
                    GetSaupNoList();
                    break;
                /*선택정산 서비스 API 업데이트 */
                case "UPDATESELUSERPWD":
                    UpdateSelUserPwd();
                    break;
                case "GETSELUSERLIST":
                    GetSelUserList();
                    break;
                case "ADDSELUSER":
                    AddSelUser();
                    break;
                case "DELSELUSER":
                    DelSelUser();
                    break;
                case "ADDSELUSERALL":
                    AddSelUserAll();
                    break;
                case "DELSELUSERALL":
                    DelSelUserAll();
                    break;
            }
        }
        #endregion doExecuteCommand

        #region procFINDLOGIN : 아이디 비밀번호 찾기
        /// <summary>
        /// 아이디 찾기 :프로시저 dbf_login_check 호출
        /// 비밀번호 찾기 : 프로시저 dbf_login_check 호출
        /// </summary>
        private void procFINDLOGIN()
        {
            // The required keys depend on type. "1" adds firm_name and saup_no, "2" adds mng_id
            // and saup_no, and any other value leaves type as the only required key.
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("type", "type은 필수입니다."));
            if (m_hParamData.GetString("type").Equals("1"))//아이디찾기
            {
                ivl.Add(new ParameterValidList("firm_name", "상호/법인명(firm_name)는 필수입니다."));
                ivl.Add(new ParameterValidList("saup_no", "사업자번호(saup_no)는 필수입니다."));
            }
            else if (m_hParamData.GetString("type").Equals("2"))//비밀번호찾기
            {
                ivl.Add(new ParameterValidList("mng_id", "아이디(mng_id)는 필수입니다."));
                ivl.Add(new ParameterValidList("saup_no", "사업자번호(saup_no)는 필수입니다."));
            }
            // Validation runs before the range check below. A type of "3" therefore passes this
            // step with only type checked, and is then rejected by the next block.
            ProcParameterVaild(ivl);

            if (m_hParamData.GetString("type") != "1" && m_hParamData.GetString("type") != "2")
            {
                xmlCmd.sendResponse("FAIL", "type은 1 아이디찾기, 2 비밀번호 찾기 두가지입니다.", null, "");
                // Response.End stops the request by raising ThreadAbortException, which Page_Load
                // swallows. FindLogin is therefore never reached after this FAIL reply.
                Response.End();
            }

            ProcReturnInfo p = new ProcReturnInfo();
            clsMailTemplate mailtemplate = new clsMailTemplate(sqlConn, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd, Settings.LogFilePath, Settings.DbCommandTimeout);

            // The whole parameter table goes to FindLogin, so the key set checked above is all
            // this page enforces for either kind of lookup.
            p = service.FindLogin(m_hParamData);
            doCheckError(ref p);

            // On success only ReturnMessage is sent, in the message slot, with no data.
            xmlCmd.sendResponse("OK", p.ReturnMessage, null, "");
        }//end procFINDLOGIN()
        #endregion

        #region GetPackageList : 패키지 리스트 호출--완료
        /// <summary>
        /// 패키지 리스트 SELECT :프로시저 GetPackageList 호출
        /// </summary>
        private void GetPackageList()
        {
            // No parameters are read here. The package list is fetched the same way for every
            // caller.
            ProcReturnInfo p = new ProcReturnInfo();
            p = service.GetPackageList();
            doCheckError(ref p);
            // The list comes back as ReturnValue and is sent as a string in the last argument,
            // with an empty message. ToString is called on it, so a null ReturnValue would throw
            // here and end as a FAIL reply from Page_Load.
            xmlCmd.sendResponse("OK", "", null, p.ReturnValue.ToString());
        }//end GetPackageList()
        #endregion

        #region GetPaymstList : 결제수단 리스트 호출
        private void GetPaymstList()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("mem_no", "회원번호(mem_no)는 필수입니다."));

            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();
            // Only mem_no is passed on, not the whole parameter table, so any other request values
            // are ignored by this call.
            p = service.GetPaymstList(m_hParamData.GetString("mem_no"));
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", string.Empty, null, p.ReturnValue.ToString());
        }//end GetPaymstList()
        #endregion

        #region RegService : 서비스신청저장
        /// <summary>
        /// 서비스신청 :프로시저 RegService 호출
        /// </summary>
        private void RegService()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("mem_id", "회원아이디(mem_id)는 필수입니다."));
            ivl.Add(new ParameterValidList("sinch_no", "신청번호(sinch_no)는 필수입니다."));
            ivl.Add(new ParameterValidList("mng_id", "관리자 아이디(mng_id)는 필수입니다."));
            ivl.Add(new ParameterValidList("mng_pwd", "관리자 패스워드(mng_pwd)는 필수입니다."));

            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();

           
            // RegService receives every request value. Fields beyond the four required ones are
            // forwarded as they arrived.
            p = service.RegService(m_hParamData);
            doCheckError(ref p);
            // Unlike the list calls, this puts ReturnValue in the message slot of the reply and
            // leaves the last argument empty.
            xmlCmd.sendResponse("OK", p.ReturnValue.ToString(), null, String.Empty);
        }//end RegService()
        #endregion

        #region SinchService : 서비스신청(신청번호필요)
        /// <summary>
        /// 서비스신청 :프로시저 SinchService 호출
        /// </summary>
        private void SinchService()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("bill_recv_mode_yn", "매입열람전용구분(bill_recv_mode_yn)는 필수입니다."));
            ivl.Add(new ParameterValidList("mem_no", "회원번호(mem_no)는 필수입니다."));

            // The comparison is exact and case-sensitive. Only "N" makes pay_method, use_amt,
            // pack_code and svcunit_code required; "Y", "n" or any other value skips them.
            if (m_hParamData.GetString("bill_recv_mode_yn").Equals("N"))
            {
                ivl.Add(new ParameterValidList("pay_method", "결제수단(pay_method)는 필수입니다."));
                ivl.Add(new ParameterValidList("use_amt", "서비스이용료 (use_amt)는 필수입니다."));
                ivl.Add(new ParameterValidList("pack_code", "패키지 코드(pack_code)는 필수입니다."));
                ivl.Add(new ParameterValidList("svcunit_code", "서비스유닛 코드(svcunit_code)는 필수입니다."));
            }

            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();
            // The full parameter table is forwarded, so the four payment fields are passed through
            // when present, even if bill_recv_mode_yn did not require them.
            p = service.SinchService(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnValue.ToString(), null, String.Empty);
        }//end SinchService()
        #endregion

        #region ModifySaupInfo : 사업자 정보 변경
        /// <summary>
        /// 사업자 정보 변경
        /// </summary>
        private void ModifySaupInfo()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("sinch_no", "신청번호(sinch_no)는 필수입니다."));
            ivl.Add(new ParameterValidList("saup_no", "사업자번호(mem_no)는 필수입니다."));

            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();

            p = service.ModifySaupInfo(m_hParamData);
            doCheckError(ref p);
            // Like RegService, the result is sent as the message text rather than as data.
            xmlCmd.sendResponse("OK", p.ReturnValue.ToString(), null, String.Empty);
        }//end ModifySaupInfo()
        #endregion

        #region SMSSinchService : 무료SMS부가서비스 신청
        /// <summary>
        /// SMS부가서비스 신청
        /// </summary>
        private void SMSSinchService()
        {
            // Any sinch_no other than the empty string is refused before the required-field check.
            // Response.End then ends the request through the ThreadAbortException handler in
            // Page_Load, so SMSSinchService is not called.
            if(m_hParamData.GetString("sinch_no") != "")
            {
                xmlCmd.sendResponse("FAIL", "신청번호(sinch_no)는 사용하지 않는 파라미터입니다.", null, String.Empty);
                Response.End();
            }

            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("pack_code", "패키지 코드(pack_code)는 필수입니다."));
            ivl.Add(new ParameterValidList("svcunit_code", "서비스유닛 코드(svcunit_code)는 필수입니다."));
            ivl.Add(new ParameterValidList("pay_method", "결제수단(pay_method)는 필수입니다."));
            ivl.Add(new ParameterValidList("use_amt", "서비스이용료 (use_amt)는 필수입니다."));
            ivl.Add(new ParameterValidList("tax_sinch_no", "SMS를 사용할 세금계산서 대상 서비스 신청번호(tax_sinch_no)는 필수입니다."));
            ivl.Add(new ParameterValidList("tax_saup_no", "SMS를 사용할 세금계산서 대상 서비스 사업번호(tax_saup_no)는 필수입니다."));
            ivl.Add(new ParameterValidList("mem_no", "회원번호(mem_no)는 필수입니다."));
            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();
            // The new SMS subscription is tied to another service through tax_sinch_no and
            // tax_saup_no, which are checked above and forwarded inside m_hParamData.
            p = service.SMSSinchService(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnValue.ToString(), null, String.Empty);
        }//end SMSSinchService()
        #endregion

        #region SMSExtendService : SMS부가서비스 연장
        /// <summary>
        /// SMS부가서비스 연장
        /// </summary>
        private void SMSExtendService()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            // Here sinch_no is required, the opposite of SMSSinchService, which refuses it.
            ivl.Add(new ParameterValidList("sinch_no", "SMS서비스 신청번호(sinch_no)는 필수입니다."));
            ivl.Add(new ParameterValidList("pack_code", "패키지 코드(pack_code)는 필수입니다."));
            ivl.Add(new ParameterValidList("svcunit_code", "서비스유닛 코드(svcunit_code)는 필수입니다."));
            ivl.Add(new ParameterValidList("pay_method", "결제수단(pay_method)는 필수입니다."));
            ivl.Add(new ParameterValidList("use_amt", "서비스이용료 (use_amt)는 필수입니다."));
            // host_ip must be sent by the caller as a request parameter; it is checked like any
            // other field.
            ivl.Add(new ParameterValidList("host_ip", "신청측 호스트IP(host_ip)는 필수입니다."));
            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();
            p = service.SMSExtendService(m_hParamData);
            doCheckError(ref p);
            // Unlike SMSSinchService, the reply carries ReturnMessage rather than ReturnValue.
            xmlCmd.sendResponse("OK", p.ReturnMessage, null, String.Empty);
        }//end SMSExtendService()
        #endregion

        #region ExtendService : 이용기인연장
        /// <summary>
        /// Requires the same four fields as ConvertService; the two differ only in which clsService
        /// method receives the parameter table.
        /// </summary>
        private void ExtendService()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("sinch_no", "서비스 신청번호(sinch_no)는 필수입니다."));
            ivl.Add(new ParameterValidList("svcunit_code", "서비스유닛 코드(svcunit_code)는 필수입니다."));
            ivl.Add(new ParameterValidList("pay_method", "결제수단(pay_method)는 필수입니다."));
            ivl.Add(new ParameterValidList("use_amt", "서비스이용료 (use_amt)는 필수입니다."));
            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();
            // Both this call and ConvertService reply with ReturnMessage in the message slot.
            p = service.ExtendService(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage, null, String.Empty);
        }//end ExtendService()
        #endregion

        #region ConvertService : 이용기간 변경
        private void ConvertService()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("sinch_no", "서비스 신청번호(sinch_no)는 필수입니다."));
            ivl.Add(new ParameterValidList("svcunit_code", "서비스유닛 코드(svcunit_code)는 필수입니다."));
            ivl.Add(new ParameterValidList("pay_method", "결제수단(pay_method)는 필수입니다."));
            ivl.Add(new ParameterValidList("use_amt", "서비스이용료 (use_amt)는 필수입니다."));
            ProcParameterVaild(ivl);
            ProcReturnInfo p = new ProcReturnInfo();
            // svcunit_code, pay_method and use_amt are checked here, but the whole table is
            // forwarded, so any extra keys reach ConvertService too.
            p = service.ConvertService(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage, null, String.Empty);
        }//end ConvertService()
        #endregion

        #region EndService : 서비스해지API
        /// <summary>
        /// No keys are checked on this page before the whole parameter table goes to EndService.
        /// </summary>
        private void EndService()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            // Any outcome that doCheckError lets through is reported as OK with the service's
            // message.
            p = service.EndService(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage, null, String.Empty);
        }
        #endregion

        #region ModifyService : 서비스정보변경(서비스유닛)
        private void ModifyService()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            p = service.ModifyService(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnValue.ToString(), null, String.Empty);
        }
        #endregion

        #region CloseService : 서비스 해지(일반)
        private void CloseService()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            p = service.CloseService(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnValue.ToString(), null, String.Empty);
        }
        #endregion

        #region GetSinchList : 서비스리스트 불러오기
        private void GetSinchList()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            // No keys are checked here; filtering depends only on what GetSinchList reads from the
            // table.
            p = service.GetSinchList(m_hParamData);
            doCheckError(ref p);
            // The list is sent as a string in the last argument, the same way as GetPackageList.
            xmlCmd.sendResponse("OK", string.Empty, null, p.ReturnValue.ToString());
        }
        #endregion

        #region GetSinchSvcInfo : 환경설정 서비스정보 3가지 데이터
        private void GetSinchSvcInfo()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            p = service.GetSinchInfo(m_hParamData);
            doCheckError(ref p);

            // If ReturnValue is not an ArrayList, the as cast yields null and the reply goes out
            // as OK with no rows instead of failing.
            ArrayList ar = null;
            ar = p.ReturnValue as ArrayList;
            // This is the only handler on this page that sends rows through the list argument
            // rather than as a string.
            xmlCmd.sendResponse("OK", string.Empty, ar, string.Empty);
        }//end GetSinchSvcInfo()
        #endregion

        #region ModifySinchInfo : 환경설정내 서비스정보 변경
        private void ModifySinchInfo()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            // The result is used only for the error check; on success the reply has an empty
            // message and no data.
            p = service.ModifySinchInfo(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", string.Empty, null, string.Empty);
        }//end ModifySinchInfo()
        #endregion

        #region ModifyMngInfo : 환경설정내 관리자정보 변경
        private void ModifyMngInfo()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            // Same pattern as ModifySinchInfo: no keys are checked here and nothing from the
            // result is returned.
            p = service.ModifyMngInfo(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", "", null, string.Empty);
        }//end ModifyMngInfo()
        #endregion

        #region ReqAutoPay : 자동출금 신청
        private void ReqAutoPay()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            // No keys are checked on this page; the reply carries ReturnMessage.
            p = service.ReqAutoPay(m_hParamData);
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage, null, String.Empty);
        }//end ReqAutoPay()
        #endregion

        #region CreateUserDb
        private void CreateUserDb()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("sinch_no", "서비스 신청번호(sinch_no)는 필수입니다."));
            // Only sinch_no is required, and only that value is passed to CreateUserDb.
            ProcParameterVaild(ivl);

            ProcReturnInfo p = new ProcReturnInfo();
            p = service.CreateUserDb(m_hParamData.GetString("sinch_no"));

            doCheckError(ref p);
            // The success message is fixed text, not taken from the result.
            xmlCmd.sendResponse("OK", "DB 생성이 완료되었습니다.", null, string.Empty);
        }//end CreateUserDb
        #endregion

        #region GetSaupNoList
        private void GetSaupNoList()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            // Takes no request values; the whole list is returned as a string in the last
            // argument.
            p = service.GetSaupNoList();
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", String.Empty, null, p.ReturnValue.ToString());
        }
        #endregion

        //선택정산 API 업데이트 부분
        #region UpdateSelUserPwd : 선택정산 유저 비밀번호 변경
        private void UpdateSelUserPwd()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("password", "비밀번호(password)는 필수입니다."));
            // Only password is required and forwarded; no sinch_no or other key selects whose
            // password changes on this page.
            ProcParameterVaild(ivl);

            ProcReturnInfo p = new ProcReturnInfo();
            p = service.UpdateSelUserPwd(m_hParamData.GetString("password"));

            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage.ToString(), null, string.Empty);
        }//end UpdateSelUserPwd
        #endregion

        #region GetSelUserList : 선택정산유저리스트 불러오기
        private void GetSelUserList()
        {
            ProcReturnInfo p = new ProcReturnInfo();
            // The branch depends on whether sinch_no is empty. For example, "" calls the
            // no-argument overload, while "123" calls GetSelUserList("123").
            if(!m_hParamData.GetString("sinch_no").Equals(""))
            {
                p = service.GetSelUserList(m_hParamData.GetString("sinch_no"));
            }
            else
            {
                p = service.GetSelUserList();
            }
            
            doCheckError(ref p);
            // Both overloads reply the same way, with the list as a string in the last argument.
            xmlCmd.sendResponse("OK", string.Empty, null, p.ReturnValue.ToString());
        }//end GetSelUserList()
        #endregion

        #region AddSelUser : 선택정산 유저 추가 (1명)
        private void AddSelUser()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("sinch_no", "서비스번호(sinch_no)는 필수입니다."));
            ProcParameterVaild(ivl);

            ProcReturnInfo p = new ProcReturnInfo();
            // Adds one user, identified only by sinch_no.
            p = service.AddSelUser(m_hParamData.GetString("sinch_no"));
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage.ToString(), null, string.Empty);
        }//end AddSelUser()
        #endregion

        #region DelSelUser : 선택정산 유저 삭제(1명)
        private void DelSelUser()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ivl.Add(new ParameterValidList("sinch_no", "서비스번호(sinch_no)는 필수입니다."));
            ProcParameterVaild(ivl);

            ProcReturnInfo p = new ProcReturnInfo();
            // Removes one user, identified only by sinch_no, with the same reply shape as
            // AddSelUser.
            p = service.DelSelUser(m_hParamData.GetString("sinch_no"));
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage.ToString(), null, string.Empty);
        }//end DelSelUser()
        #endregion

        #region AddSelUserAll : 선택정산 유저 추가(전수, 최초1회)
        private void AddSelUserAll()
        {
            // The list is empty, so no key is required before the call.
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ProcParameterVaild(ivl);

            ProcReturnInfo p = new ProcReturnInfo();
            // No request value is passed on; AddSelUserAll works on its own data.
            p = service.AddSelUserAll();
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage.ToString(), null, string.Empty);
        }//end AddSelUserAll()
        #endregion

        #region DelSelUserAll : 선택정산 유저 삭제(전수, 최초1회)
        private void DelSelUserAll()
        {
            List<ParameterValidList> ivl = new List<ParameterValidList>();
            ProcParameterVaild(ivl);

            ProcReturnInfo p = new ProcReturnInfo();
            // Like AddSelUserAll, this takes nothing from the request and replies with
            // ReturnMessage.
            p = service.DelSelUserAll();
            doCheckError(ref p);
            xmlCmd.sendResponse("OK", p.ReturnMessage.ToString(), null, string.Empty);
        }//end DelSelUserAll()
        #endregion
    }//end class
}//end namespace
