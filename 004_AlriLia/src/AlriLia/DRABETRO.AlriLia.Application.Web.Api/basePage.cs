/*
 * Serves as the shared base page for the API endpoints: it gathers the request's form and
 * query-string parameters into a hashtable, settles the request mode and subscriber number, and
 * builds the auth, function and XML-response helpers from the application settings. It then runs
 * service and login checks chosen by the mode, and opens a SQL connection to either the user
 * database or the master database. Derived pages must call SetDefaultData or SetMasterDefaultData
 * before they use m_hParamData, auth, function, xmlCmd or sqlConn. Check failures send a "FAIL"
 * XML response through xmlCmd and end the request. Page_Unload closes the connection and disposes
 * the helpers.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace DRABETRO.AlriLia.Application.Web.Api
{
	public class basePage : System.Web.UI.Page
	{
        /// <summary>
        /// Separator that GetParamData uses to split a single "ARRAY:"-prefixed value into several
        /// elements.
        /// </summary>
        const string CNST_SP = "~,";
        const string CNST_SP_LF = "~I~";

        //파라미터 정보
        protected string m_sMODE;
        /// <summary>
        /// Comes from "sinch_no", falling back to "svcno", and is replaced by the value resolved
        /// from "acckey" in *_ACCKEY modes; drives the service check and the user DB lookup.
        /// </summary>
        protected string m_sSinchNo;
        /// <summary>
        /// Holds every request parameter, keyed without any "[]" suffix; a value is a string for
        /// one occurrence and a string[] when the key repeats or uses the "ARRAY:" form.
        /// </summary>
        protected drabetroHashtable m_hParamData;
        /// <summary>
        /// Points at the user DB after SetDefaultData (except in GETASPEMAILLIST mode, where it
        /// stays null) or at the master DB after SetMasterDefaultData; closed in Page_Unload.
        /// </summary>
        protected SqlConnection sqlConn;

        protected clsAuth auth;
        protected clsFunction function;
        protected XmlCmd xmlCmd;

        /// <summary>
        /// Set only by doCheckAuth, so it stays null whenever the mode skips the login check or
        /// IsAuthChk is false.
        /// </summary>
        protected UserInfo userinfo;

        //프로그램 내에서 참조할 변수
        protected string m_sApiReqGubn;        
        protected System.Xml.XmlDocument configXmlDoc;

        /// <summary>
        /// Created in the constructor so that settings are available before either SetDefaultData
        /// variant runs.
        /// </summary>
        protected ApiWebAppSettings Settings;

        public basePage()
        {
            // Create App Config Setting Info Object
            Settings = new ApiWebAppSettings();
        }

        //기본 데이터 셋팅
        protected void SetDefaultData()
        {
            // Defaults to running the login check for modes that are not exempt from it.
            SetDefaultData(true);
        }

        //기본 데이터 셋팅
        protected void SetDefaultData(bool IsAuthChk)
        {
            // 기본 데이터 셋팅
            m_sMODE = GetReqData("mode");
            // An empty "sinch_no" falls back to "svcno"; GetReqData never returns null, so Trim is
            // safe here.
            m_sSinchNo = GetReqData("sinch_no");
            if (m_sSinchNo.Trim() == "")
            {
                m_sSinchNo = GetReqData("svcno");
            }

            // 파라미터 데이터 셋팅
            m_hParamData = ParseParamData();

            //사용자 데이터 셋팅
            if (m_hParamData.GetString("sinch_no") == "" && m_sSinchNo != "")
            {
                // Copies the subscriber number into the hashtable so that doCheckAuth, which reads
                // "sinch_no" from the hashtable, sees it even when it arrived as "svcno".
                m_hParamData["sinch_no"] = m_sSinchNo;
            }

            // Yields "1" when the caller's REMOTE_HOST equals the configured Web UI IP, otherwise
            // "2".
            m_sApiReqGubn = doCheckWebUIIP();

            // 라이브러리 셋팅
            auth = new clsAuth(Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.IsWritingEventLog, Settings.MailTemplatePath, Settings.SiteUrl, Settings.UserDbTimeout, Settings.LogFilePath, Settings.DbCommandTimeout, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd);
            function = new clsFunction(Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.MailTemplatePath, Settings.SiteUrl, Settings.IsWritingEventLog, Settings.UserDbTimeout, Settings.LogFilePath, Settings.DbCommandTimeout, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd);
            xmlCmd = new XmlCmd();

            // For modes ending in "_ACCKEY" (case-insensitive), the subscriber number comes from
            // the document access key rather than from the request; a failed key check throws an
            // Exception with the returned message instead of sending a FAIL response.
            if (m_sMODE.Trim().ToUpper().EndsWith("_ACCKEY"))
            {
                string sRegKey = m_hParamData.GetString("acckey");
                string sSinchNo = string.Empty;
                string sSvcKey = string.Empty;
                string sExCompSeq = string.Empty;
                string sError = string.Empty;

                bool result = clsDocument.CheckDocAccKey(sRegKey, out sSinchNo, out sSvcKey, out sExCompSeq, out sError);

                if (!result)
                {
                    throw new Exception(sError);
                }
                
                // Only m_sSinchNo is replaced; the "sinch_no" entry set in the hashtable above
                // keeps the value from the request.
                m_sSinchNo = sSinchNo;
            }

            // Passed to doCheckAuth as its IsCheck flag; ACCEPT and ACCEPT_C pass false.
            bool IsLogin = true;
            if (((m_sMODE.Trim().ToUpper() == "ACCEPT") || (m_sMODE.Trim().ToUpper() == "ACCEPT_C")))
            {
                IsLogin = false;
            }
                        
            // GETASPEMAILLIST skips both the service check and the user DB connection below.
            if (m_sMODE.Trim().ToUpper() != "GETASPEMAILLIST")
            {
                //전자계약 서비스 체크함.
                doCheckService(ref auth, m_sSinchNo);
            }

            //로그인 기능을 체크함.
            if (( //파일 업로드/다운로드/계약 문서보기/전달 기능에서 MemberInfo 정보가 있을 경우만 체크함.
                m_sMODE.Trim().ToUpper() != "PRINT" && m_sMODE.Trim().ToUpper() != "PRINT_C"
                && m_sMODE.Trim().ToUpper() != "PRINTOUT" && m_sMODE.Trim().ToUpper() != "PRINTOUT_C"
                && m_sMODE.Trim().ToUpper() != "CONFIRM" && m_sMODE.Trim().ToUpper() != "CONFIRM_C"
                && m_sMODE.Trim().ToUpper() != "REJECT" && m_sMODE.Trim().ToUpper() != "REJECT_C"
                && m_sMODE.Trim().ToUpper() != "AGREEMENT" && m_sMODE.Trim().ToUpper() != "AGREEMENT_C"
                && m_sMODE.Trim().ToUpper() != "SELECTATTACHFILE"                
                && m_sMODE.Trim().ToUpper() != "RECVRECEIPT"
                && m_sMODE.Trim().ToUpper() != "RECVRESULT"
                && m_sMODE.Trim().ToUpper() != "GETOKFAILMSG"
                && m_sMODE.Trim().ToUpper() != "GETSENDERINFO"
                && m_sMODE.Trim().ToUpper() != "GETASPEMAILLIST"
                && !m_sMODE.Trim().ToUpper().EndsWith("_ACCKEY")
                )
             )
            {
                // The login check runs only when the mode is not in the exempt list above and
                // IsAuthChk is true; for example, mode "print" upper-cases to "PRINT" and skips
                // it, while a mode such as "LIST" runs it.
                if (IsAuthChk)
                {
                    doCheckAuth(ref auth, IsLogin);
                }               
            }

            /**
              MasterDb의 ALRILIA_SERVICE.svc_key와 사용자DB master db의 MASTER_INFO.svc_key의 값이 서로 다를 경우가 존재함.
              이에 따라 계약서 Html 형식으로 바로 보기 기능, 계약 수락/거절 체크 시 MasterDb에서 가저온 svckey 정보를 잘못 사용할 경우
              사용자 DB에 접근할 수 없어짐. 이에 따라 사용자 DB 접속 정보 가져올 때 사용자 DB에서 가져오도록 수정함.
            */

            if ( m_sMODE.Trim().ToUpper() != "GETASPEMAILLIST" )
            {
                // 사용자 DB 정보 가져오기
                ProcReturnInfo pri = auth.GetDbInfo(m_sSinchNo);

                // 사용자 DB 정보를 가져오다가 오류가 발생한 경우 Excetion 처리함.
                if (pri.IsError)
                {
                    // A DB lookup failure throws rather than going through doCheckError, so no XML
                    // FAIL response is written here.
                    throw new Exception(pri.ReturnMessage);
                }

                // The connection details come from the user DB info returned by auth.GetDbInfo for
                // the current subscriber number.
                sqlConn = function.InitUserDbConn((UserDbInfo)pri.ReturnValue, Settings.UserDbTimeout);
            }



            // The XML response charset is overridden only when "xml_charset" is non-blank;
            // otherwise XmlCmd keeps its own default.
            if (GetReqData("xml_charset").Trim() != "")
            {
                xmlCmd.sCharset = GetReqData("xml_charset");
            }
        }

        /// <summary>
        /// 마스터 DB 를 기본 데이터 셋팅
        /// </summary>
        protected void SetMasterDefaultData()
        {
            // 기본 데이터 셋팅
            m_sMODE = GetReqData("mode");

            // 파라미터 데이터 셋팅
            m_hParamData = ParseParamData();

            // 라이브러리 셋팅
            auth = new clsAuth(Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.IsWritingEventLog, Settings.MailTemplatePath, Settings.SiteUrl, Settings.UserDbTimeout, Settings.LogFilePath, Settings.DbCommandTimeout, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd);
            // Unlike SetDefaultData, this path reads no subscriber number and runs no service or
            // login check; it connects straight to the master DB using the settings' credentials.
            function = new clsFunction(Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.MailTemplatePath, Settings.SiteUrl, Settings.IsWritingEventLog, Settings.UserDbTimeout, Settings.LogFilePath, Settings.DbCommandTimeout, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd);
            xmlCmd = new XmlCmd();


            // 계약 DB에 왭을 연동함.
            sqlConn = function.InitMasterDbConn(Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName);


            if (GetReqData("xml_charset").Trim() != "")
            {
                xmlCmd.sCharset = GetReqData("xml_charset");
            }
        }

        /// <summary>
        /// Releases the resources opened by either SetDefaultData variant; each step checks for
        /// null because a request can end before they are created.
        /// </summary>
        protected void Page_Unload(Object sender, EventArgs e)
        {
            //SQL 연결 해제
            if (sqlConn != null)
            {
                sqlConn.Close();
                sqlConn.Dispose();
            }

            if (auth != null)
            {
                auth.DisposeClass();
            }

            if (function != null)
            {
                function.DisposeClass();
            }
        }

        /// <summary>
        /// Form 값 조회
        /// </summary>
        /// <param name="sParamName">폼 값 변수명</param>
        /// <returns>폼 값 데이터</returns>
        protected string GetReqData(string sParamName)
        {
            // Looks in the form first and uses the query string only when the form value is
            // missing or blank; both are trimmed, and the result is "" rather than null when
            // neither has the key.
            string sResult = "";

            if (Request.Form[sParamName] != null)
            {
                    sResult = Request.Form[sParamName].Trim();
            }

            if (sResult.Trim() == "" && Request.QueryString[sParamName] != null)
            {
                    sResult = Request.QueryString[sParamName].Trim();
            }

            return sResult;
        }

        /// <summary>
        /// 파라미터 데이터를 Hashtable Object 에 Setting 처리함.
        /// </summary>        
        protected drabetroHashtable ParseParamData()
        {
            // Query-string keys are merged first and form keys second, so when a key appears in
            // both, the form values end up appended after the query values in a string[].
            drabetroHashtable hResult = new drabetroHashtable();

            string[] aParamValue;
            foreach (string sParamKey in Request.QueryString.Keys)
            {
                // Unnamed query or form entries show up as null keys and are skipped.
                if (sParamKey != null)
                {
                    aParamValue = Request.QueryString.GetValues(sParamKey);
                    GetParamData(ref hResult, sParamKey, aParamValue);
                }
            }

            foreach (string sParamKey in Request.Form.Keys)
            {
                if (sParamKey != null)
                {
                    aParamValue = Request.Form.GetValues(sParamKey);
                    GetParamData(ref hResult, sParamKey, aParamValue);
                }
            }

            // 서명값과 계약데이터 값 변환 처리
            if (hResult.GetString("signature").Trim() != "")
            {
                // Standard form decoding turns '+' into a space, so spaces are turned back into
                // '+' for these encoded fields.
                hResult["signature"] = hResult.GetString("signature").Replace(" ", "+");
            }

            if (hResult.GetString("accountdata").Trim() != "")
            {
                if (hResult.GetString("accountdata").Length != hResult.GetString("accountdata").Trim().Length)
                {
                    hResult["accountdata"] = hResult.GetString("accountData").Trim() + "+";
                }
                hResult["accountdata"] = hResult.GetString("accountdata").Replace(" ", "+");
            }

            if (hResult.GetString("confirmkey").Trim() != "")
            {
                // Any value whose trimmed length differs from its full length gets a '+' appended
                // after trimming before spaces are replaced; e.g. "k1 2 " becomes "k1 2+" and then
                // "k1+2+".
                if (hResult.GetString("confirmkey").Length != hResult.GetString("confirmkey").Trim().Length)
                {
                    hResult["confirmkey"] = hResult.GetString("confirmkey").Trim() + "+";
                }

                hResult["confirmkey"] = hResult.GetString("confirmkey").Replace(" ", "+");
            }


            if (hResult.GetString("subsignature").Trim() != "")
            {
                hResult["subsignature"] = hResult.GetString("subsignature").Replace(" ", "+");
            }

            if (hResult.GetString("subaccountdata").Trim() != "")
            {
                if (hResult.GetString("subaccountdata").Length != hResult.GetString("subaccountdata").Trim().Length)
                {
                    hResult["subaccountdata"] = hResult.GetString("subaccountdata").Trim() + "+";
                }

                hResult["subaccountdata"] = hResult.GetString("subaccountdata").Replace(" ", "+");
            }

            if (hResult.GetString("subconfirmkey").Trim() != "")
            {
                if (hResult.GetString("subconfirmkey").Length != hResult.GetString("subconfirmkey").Trim().Length)
                {
                    hResult["subconfirmkey"] = hResult.GetString("subconfirmkey").Trim() + "+";
                }

                hResult["subconfirmkey"] = hResult.GetString("subconfirmkey").Replace(" ", "+");
            }

            return hResult;
        }
        /// <summary>
        /// Normalises one request key into the hashtable. Every value is escaped ('%' to "%25", '+'
        /// to "%2B") before Server.UrlDecode, which turns those back, so each value is kept exactly
        /// as received and no second round of percent or plus decoding happens.
        /// </summary>
        private void GetParamData(ref drabetroHashtable hParamData, string sParamKey, string[] aParamValue)
        {
            string sHashKey = (sParamKey.EndsWith("[]") ? sParamKey.Substring(0, sParamKey.Length - 2) : sParamKey);
            string[] aReqValue = aParamValue;
            // A single value starting with "ARRAY:" is expanded into elements, e.g. "ARRAY:a~I~b"
            // becomes ["a","b"].
            if (aReqValue.Length == 1 && aReqValue[0].Trim().StartsWith("ARRAY:"))   // Array 데이터 타입 처리를 위한 부분 처리
            {
                string sArrValue = aReqValue[0].Substring(6);
                aReqValue = Regex.Split(sArrValue, CNST_SP_LF);
            }

            if (hParamData.ContainsKey(sHashKey))
            {
                object oData = hParamData[sHashKey];

                int iDataSize = 0;
                string[] arrData = new string[0];

                // An existing entry may already be a string[] from an earlier key; its elements
                // are copied first and the new values follow.
                if (oData.GetType() == typeof(string[]))
                {
                    int arrDataSize = ((string[])oData).Length;
                    iDataSize = arrDataSize + aReqValue.Length;
                    arrData = new string[iDataSize];
                    for (int i = 0; i < ((string[])oData).Length; i++)
                    {
                        arrData[i] = Server.UrlDecode(((string[])oData)[i].Replace("%", @"%25").Replace(@"+", @"%2B"));
                    }
                    for (int i = 0; i < aReqValue.Length; i++)
                    {
                        arrData[arrDataSize + i] = Server.UrlDecode(aReqValue[i].Replace("%", @"%25").Replace(@"+", @"%2B"));
                    }
                }
                else
                {
                    // An existing single string becomes the first element, e.g. existing "x" plus
                    // new ["y"] gives ["x","y"].
                    iDataSize = aReqValue.Length + 1;
                    arrData = new string[iDataSize];
                    arrData[0] = Server.UrlDecode(((string)oData).Replace("%", @"%25").Replace(@"+", @"%2B"));
                    for (int i = 0; i < aReqValue.Length; i++)
                    {
                        arrData[i + 1] = Server.UrlDecode(aReqValue[i].Replace("%", @"%25").Replace(@"+", @"%2B"));
                    }
                }

                hParamData[sHashKey] = arrData;
            }
            else
            {
                object oData = null;
                // A single value is stored as a plain trimmed string; several values are stored
                // untrimmed as a string[].
                if (aReqValue.Length == 1)
                {
                    oData = Server.UrlDecode(aReqValue[0].Trim().Replace("%", @"%25").Replace(@"+", @"%2B"));
                }
                else
                {
                    string[] arrData = new string[aReqValue.Length];
                    for (int i = 0; i < aReqValue.Length; i++)
                    {
                        arrData[i] = Server.UrlDecode(aReqValue[i].Replace("%", @"%25").Replace(@"+", @"%2B"));
                    }
                    oData = arrData;
                }

                hParamData.Add(sHashKey, oData);
            }
        }

        /// <summary>
        /// Checks only that each listed parameter name is present, not its value; the first missing
        /// one sends a FAIL response with that entry's ValidMessage and ends the request.
        /// </summary>
        protected void ProcParameterVaild(List<ParameterValidList> paramList)
        {
            foreach (ParameterValidList param in paramList)
            {
                if (!m_hParamData.ContainsKey(param.ParameterName))
                {
                    xmlCmd.sendResponse("FAIL", param.ValidMessage, null, string.Empty);
                    Response.End();
                    break;
                }
            }
        }

        /// <summary>
        /// 회원 사번 및 고객 ID 및 간편계약 포맷 ID 가 유효한지 체크
        /// </summary>
        /// <param name="auth">인증 클래스 인스턴스 객체</param>
        protected void doCheckAuth(ref clsAuth auth)
        {
            // Defaults IsCheck to true.
            doCheckAuth(ref auth, true);
        }

        /// <summary>
        /// Reads the identifiers from m_hParamData rather than from m_sSinchNo; if GetUserInfo
        /// reports an error, doCheckError ends the request before userinfo is set. On success the
        /// sender manager fields from the request are copied onto the returned UserInfo.
        /// </summary>
        protected void doCheckAuth(ref clsAuth auth, bool IsCheck)
        {
            //회원 사번 및 고객 ID, 간편계약 포맷 ID 가 유효한지 체크함.        
            string sSinchNo = m_hParamData.GetString("sinch_no").Trim();
            string sSvcKey = m_hParamData.GetString("svc_key").Trim();
            string sMstKey = m_hParamData.GetString("mst_key").Trim();
            string sMngId = m_hParamData.GetString("mng_id").Trim();

            ProcReturnInfo pri = auth.GetUserInfo(sSinchNo, sSvcKey, sMstKey, sMngId, IsCheck);
            doCheckError(ref pri);

            //회원 정보 반환함.
            UserInfo userData = (UserInfo)pri.ReturnValue;
            userData.SendMngId = m_hParamData.GetString("send_mng_id");
            userData.SendMngName = m_hParamData.GetString("send_mng_name");
            userData.SendMngDept = m_hParamData.GetString("send_mng_dept");
            pri.ReturnValue = userData;

            userinfo = (UserInfo)pri.ReturnValue;
        }
        protected void doCheckMasterAuth(ref clsAuth auth)
        {
            //회원 사번 및 고객 ID, 간편계약 포맷 ID 가 유효한지 체크함.        
            string sMstKey = m_hParamData.GetString("mst_key").Trim();

            // Validates only the "mst_key" parameter; an error ends the request through
            // doCheckError.
            ProcReturnInfo pri = auth.CheckMasterAuth(sMstKey);
            doCheckError(ref pri);
        }
        /// <summary>
        /// 전자계약 서비스 체크함.
        /// </summary>
        /// <param name="auth">인증 클래스 인스턴스 객체</param>
        protected void doCheckService(ref clsAuth auth, string sSinchNo)
        {
            // A service lookup error for the subscriber number sends a FAIL response and ends the
            // request.
            ProcReturnInfo pri = auth.GetServiceInfo(sSinchNo, false);
            doCheckError(ref pri);
        }

        /// <summary>
        /// 오류 체크함.
        /// </summary>
        /// <param name="ProcReturn">처리 결과 정보</param>
        protected void doCheckError(ref ProcReturnInfo ProcReturn)
        {
            // Uses the returned message rather than a custom one.
            doCheckError(ref ProcReturn, "");
        }

        /// <summary>
        /// Does nothing when there is no error. Otherwise a null ErrCode is treated as empty, and a
        /// non-blank code is wrapped as an element: " E01 " becomes "&lt;ERR&gt;E01&lt;/ERR&gt;". A
        /// non-blank sResturnMsg replaces the returned message, and the response is then ended.
        /// </summary>
        protected void doCheckError(ref ProcReturnInfo ProcReturn, string sResturnMsg)
        {
            if (ProcReturn.IsError)
            {
                string sErrCode = "";

                if (ProcReturn.ErrCode == null) { ProcReturn.ErrCode = string.Empty; }

                string strTemp = ProcReturn.ErrCode.Trim();
                if (strTemp.Trim() != "") sErrCode = "<ERR>" + strTemp.Trim() + "</ERR>";

                xmlCmd.sendResponse("FAIL", (sResturnMsg.Trim() != "" ? sResturnMsg : ProcReturn.ReturnMessage), null, sErrCode);
                Response.End();
            }
        }

        //관리자 Web 통해서 연동되었는지 체크함.
        protected string doCheckWebUIIP()
        {
            // Exact string comparison: no trimming or case handling of the configured value, and
            // no range or subnet matching.
            String sWebUIIP = Settings.WebUiIp;
            String sRemote_Host = Request.ServerVariables["REMOTE_HOST"].Trim();

            //로컬 아이피에서 왔는지 체크함.
            if (sWebUIIP == sRemote_Host)
            {
                // 계약 API 연동에 따라 처리함.
                return "1";
            }
            else
            {
                return "2";
            }
        }

        /// <summary>
        /// 요청 정보를 로그에 남김.
        /// 로컬 / 테스트 / 개발 서버에서 주로 사용함.
        /// </summary>
        protected void WriteRequestLog(string pageName)
        {
            // Logs only when the setting is exactly "1"; the message is cut to 20000 characters
            // and written to the Windows event log under the "AlriLiaApi" source.
            if (Settings.IsWritingEventLog != null && Settings.IsWritingEventLog == "1")
            {
                String sAbsoluteUri = Request.Url.AbsoluteUri;
                String sRemote_Host = Request.ServerVariables["REMOTE_HOST"].Trim();
                String sParams = Request.Params.ToString();

                String sMsg = "";
                sMsg += "Remote_Host : " + sRemote_Host + "\n";
                sMsg += "Request_Page : " + pageName + "\n";
                sMsg += "Request_Mode : " + GetReqData("mode") + "\n";
                sMsg += "AbsoluteUri : " + sAbsoluteUri + "\n";
                sMsg += "Params : " + sParams + "\n";

                if (sMsg.Length > 20000) sMsg = sMsg.Substring(0, 20000);

                EventLog.WriteEntry("AlriLiaApi", sMsg);
            }
        }
    }
}
