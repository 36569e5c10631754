/*
 * Builds and sends billing-document notification emails, with optional SMS, for a subscriber, then
 * writes a log row for each send into that subscriber's own database. SendBillMail drives the
 * flow. It reads the supplier row with GetBizInf and fills two placeholder tables. It renders an
 * XML template through MakeMailContent, GetMailData and ReplaceMetaTag, then sends the mail
 * through clsMail. It may then call doSmsSend, which posts form data through GetRequest, and it
 * finishes with ProcLogUnit. Every master-database query opens the inherited sqlMstDbConn field
 * only when it is null, and always closes and nulls it in finally, so no master connection
 * outlives a call.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Web;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// FunctionDescription
    /// ***********************************************************************************************************************************
    /// 전송시스템 Class
    /// </summary>
    /// 
    /// <remarks>
    /// Class : clsFunction
    /// </remarks>
    public class clsFunction : clsCommon
    {

        #region 클래스 전역변수
        /// <summary>
        /// Master database settings, kept as given and passed to InitMasterDbConn each time a
        /// method opens the master connection; ProcLogUnit also forwards them to clsAuth.
        /// </summary>
        private string m_MasterDbHost = null;           //마스터DB 호스트
        private string m_MasterDbPort = null;           //마스터DB 포트
        private string m_MasterDbUser = null;           //마스터DB 유저명
        private string m_MasterDbPwd = null;            //마스터DB 암호
        private string m_MasterDbName = null;           //마스터DB명
        /// <summary>
        /// Timeout string handed to InitUserDbConn when ProcLogUnit opens the subscriber database.
        /// </summary>
        private string m_UserDbTimeout = null;          //사용자DB 타임아웃
        /// <summary>
        /// Folder holding the BillMail_*.xml templates. GetMailData and GetSmsData append a
        /// backslash to this field when it lacks one, so the change persists for later calls.
        /// </summary>
        private string m_MailTempletPath = null;        //메일템플릿경로
        /// <summary>
        /// Becomes the &lt;$$$SiteUrl$$$&gt; placeholder value in SendBillMail; the constructor
        /// strips one trailing slash.
        /// </summary>
        private string m_SiteUrl = null;                //사이트주소
        /// <summary>
        /// Only the exact string "1" turns on event-log writes; null or any other value leaves them
        /// off.
        /// </summary>
        private string m_IsWriteEventLog = null;        //이벤트로그 기록여부
        private string m_LogFilePath = null;            //로그파일 경로
        /// <summary>
        /// Passed as a string to the DbUtil scalar and command helpers, not parsed here.
        /// </summary>
        private string m_DbCommandTimeout = null;       //DB명령의 타임아웃
        /// <summary>
        /// SMTP settings, handed unchanged to clsMail and clsAuth.
        /// </summary>
        private string m_SmtpServer = null;             //SMTP 접속 및 인증
        private string m_SmtpUserName = null;
        private string m_SmtpUserPwd = null;
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// 생성자
        /// </summary>
        public clsFunction(string masterDbHost, string masterDbPort, string masterDbUser, string masterDbPwd, string masterDbName, string mailTemplatePath, string siteUrl, string isWriteEventLog, string userDbTimeout, string logFilePath, string dbCommandTimeout, string smtpServer, string smtpUserName, string smtpUserPwd)
        {
            this.m_MasterDbHost = masterDbHost;
            this.m_MasterDbPort = masterDbPort;
            this.m_MasterDbUser = masterDbUser;
            this.m_MasterDbPwd = masterDbPwd;
            this.m_MasterDbName = masterDbName;
            this.m_UserDbTimeout = userDbTimeout;
            this.m_MailTempletPath = mailTemplatePath;
            this.m_LogFilePath = logFilePath;
            this.m_SiteUrl = siteUrl;
            // Only one trailing slash is removed, so a value ending in "//" keeps one slash. A
            // null siteUrl throws here.
            if (this.m_SiteUrl.EndsWith("/"))
            {
                this.m_SiteUrl = this.m_SiteUrl.Substring(0, this.m_SiteUrl.Length - 1);
            }
            this.m_IsWriteEventLog = isWriteEventLog;
            this.m_DbCommandTimeout = dbCommandTimeout;
            this.m_SmtpServer = smtpServer;
            this.m_SmtpUserName = smtpUserName;
            this.m_SmtpUserPwd = smtpUserPwd;
        }

        /// <summary>
        /// 소멸자
        /// </summary>
        ~clsFunction()
        {
            // The finalizer defers to the inherited DisposeClass, so that cleanup also runs when
            // the garbage collector finalizes the object.
            this.DisposeClass();
        }
        #endregion



        #region 인터페이스


        #region 사업자정보를 조회 한다.
        /// <summary>
        /// 사업자정보를 조회 한다.
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo GetBizInf(string sSinchNo)
        {
            ProcReturnInfo procReturnInfo = this.InitProcReturnInfo();

            // Joins the subscriber master row to its business info and mail-sender settings.
            // Because the joins are LEFT OUTER, a row comes back whenever sinchmst matches, with
            // missing business or setting columns as DBNull. ToString turns DBNull into an empty
            // string, which the blank checks in SendBillMail rely on. The key is trimmed and
            // passed through AddQuotation before it is quoted.
            string strSql = "SELECT a.mng_id , A.saup_no, A.mng_name, A.mng_tel, A.mng_htel, A.mng_fax, A.mng_email,  B.owner_name, B.bupin_name, B.bupin_no, B.zip_no, B.zip_addr, B.upte, B.jongmok, B.saup_gubn,  C.tm_refer_email, C.tm_sender_email, C.tm_sender_name, B.jong_mng_no, C.apidoc_modify_yn  FROM sinchmst A LEFT OUTER JOIN bizinf B ON A.sinch_no = B.sinch_no AND A.saup_no = B.saup_no                  LEFT OUTER JOIN sinchsetinfo C ON A.sinch_no = C.sinch_no  WHERE A.sinch_no = '" + DRABETRO.CommonLibrary.StringLib.AddQuotation(sSinchNo.Trim()) + "'";
            DataSet ds = new DataSet();
            string strDBResult = string.Empty;

            try
            {
                // The connection is opened lazily; the finally block below always resets it to
                // null, so each call opens its own.
                if (this.sqlMstDbConn == null)
                {
                    this.sqlMstDbConn = this.InitMasterDbConn(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName);
                }

                // fnGetDataSet reports success as the string "1"; any other return is kept as the
                // database error text.
                strDBResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strSql, ref ds);
            }
            catch (Exception ex)
            {
                // The exception is rewrapped with the same message, and the finally block still
                // closes the connection first.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (this.sqlMstDbConn != null)
                {
                    this.sqlMstDbConn.Close();
                    this.sqlMstDbConn = null;
                }
            }

            // There are three outcomes. A failed query sets IsError and keeps the query and DB
            // message. No matching row sets IsError and keeps the query. Otherwise Result is true
            // and ReturnValue holds the first DataRow; any extra rows are ignored.
            if (strDBResult.Trim() != "1")
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "사업자정보 조회 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = strSql;
                procReturnInfo.SqlMessage = strDBResult;
            }
            else if (ds.Tables[0].Rows.Count <= 0)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "사업자정보가 존재하지 않습니다.";
                procReturnInfo.SqlQuery = strSql;
            }
            else
            {
                procReturnInfo.Result = true;
                procReturnInfo.ReturnValue = ds.Tables[0].Rows[0];
            }

            return procReturnInfo;
        }
        #endregion

        #region 사업자정보를 조회(세금계산서) 한다.
        /// <summary>
        /// 사업자정보를 조회(세금계산서) 한다.
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo GetProvider(string sSinchNo, string sPrefix)
        {
            ProcReturnInfo procReturnInfo = this.InitProcReturnInfo();

            // Uses the same joins as GetBizInf, but every column is aliased with sPrefix. With the
            // prefix "s_", the columns come out as s_regist_no, s_firm_name, s_addr and so on. The
            // email comes from rct_email rather than mng_email. sPrefix is concatenated directly
            // into the alias names.
            string strSql = "SELECT  A.saup_no AS " + sPrefix + "regist_no,  A.mng_name AS " + sPrefix + "mng_name,  A.mng_tel AS " + sPrefix + "mng_tel,  A.mng_htel AS " + sPrefix + "mng_htel,  A.mng_fax AS " + sPrefix + "mng_fax,  A.rct_email AS " + sPrefix + "mng_email,  B.owner_name AS " + sPrefix + "owner_name,  B.bupin_name AS " + sPrefix + "firm_name,  B.bupin_no AS " + sPrefix + "bupin_no,  B.zip_no AS " + sPrefix + "zip_no,  B.zip_addr AS " + sPrefix + "addr,  B.jong_mng_no AS " + sPrefix + "jong_mng_no,  B.upte AS " + sPrefix + "upte,  B.jongmok AS " + sPrefix + "jongmok,  B.saup_gubn AS " + sPrefix + "saup_gubn,  C.tm_refer_email AS " + sPrefix + "tm_refer_email,  C.tm_sender_email AS " + sPrefix + "tm_sender_email,  C.tm_sender_name AS " + sPrefix + "tm_sender_name  FROM sinchmst A LEFT OUTER JOIN bizinf B ON A.sinch_no = b.sinch_no AND A.saup_no = B.saup_no                  LEFT OUTER JOIN sinchsetinfo C ON A.sinch_no = C.sinch_no  WHERE A.sinch_no = '" + DRABETRO.CommonLibrary.StringLib.AddQuotation(sSinchNo.Trim()) + "'";
            DataSet ds = new DataSet();
            string strDBResult = string.Empty;

            try
            {
                if (this.sqlMstDbConn == null)
                {
                    this.sqlMstDbConn = this.InitMasterDbConn(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName);
                }

                strDBResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strSql, ref ds);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (this.sqlMstDbConn != null)
                {
                    this.sqlMstDbConn.Close();
                    this.sqlMstDbConn = null;
                }
            }

            // Success and error handling are the same as in GetBizInf: query failure, no row, or
            // the first DataRow.
            if (strDBResult.Trim() != "1")
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "사업자정보 조회 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = strSql;
                procReturnInfo.SqlMessage = strDBResult;
            }
            else if (ds.Tables[0].Rows.Count <= 0)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "사업자정보가 존재하지 않습니다.";
                procReturnInfo.SqlQuery = strSql;
            }
            else
            {
                procReturnInfo.Result = true;
                procReturnInfo.ReturnValue = ds.Tables[0].Rows[0];
            }

            return procReturnInfo;
        }
        #endregion



        #region 청구서 당월 미발행 건수를 조회 한다.
        /// <summary>
        /// 청구서 당월 미발행 건수를 조회 한다.
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo ProcGetRemandCnt(string sSinchNo)
        {
            ProcReturnInfo procReturnInfo = this.InitProcReturnInfo();

            string strSqlResult = string.Empty;
            // Selects a scalar SQL function for the trimmed subscriber number, and the count comes
            // back as text.
            string strQuery = "SELECT dbo.TaxBillRemandCnt('" + StringLib.AddQuotation(sSinchNo.Trim()) + "')";

            try
            {
                if (this.sqlMstDbConn == null)
                {
                    this.sqlMstDbConn = this.InitMasterDbConn(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName);
                }

                strSqlResult = DbUtil.fnGetScalarValue(ref this.sqlMstDbConn, strQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                // ReturnValue holds the count as the unparsed string from fnGetScalarValue.
                procReturnInfo.IsError = false;
                procReturnInfo.ReturnValue = strSqlResult;

            }
            catch (Exception ex)
            {
                // Failures are only written to the event log and are not rethrown. On error the
                // caller gets the object as InitProcReturnInfo left it.
                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string eventLogMessage = "clsFunction>ProcGetRemandCnt : \nSqlQuery : " + strQuery + "\nExMessage : " + ex.Message;
                    EventLog.WriteEntry("AlriLiaApi", eventLogMessage);
                }
            }
            finally
            {
                if (this.sqlMstDbConn != null)
                {
                    this.sqlMstDbConn.Close();
                    this.sqlMstDbConn = null;
                }
            }

            return procReturnInfo;
        }
        #endregion

        #region 세금계산서 1건차감 처리 프로시져를 실행 한다.
        /// <summary>
        /// 세금계산서 1건차감 처리 프로시져를 실행 한다.
        /// </summary>
        /// <returns></returns>
        public string ProcTaxBillOneCount(string sinch_no)
        {
            // The shortest overload deducts one unit with an empty remark; the next one adds a
            // remark.
            return ProcTaxBillOneCount(sinch_no, 1, "");
        }

        public string ProcTaxBillOneCount(string sinch_no, string remark)
        {
            return ProcTaxBillOneCount(sinch_no, 1, remark);
        }
        public string ProcTaxBillOneCount(string sinch_no, int nCount, string remark)
        {
            string strReturn = string.Empty;

            // The batch stores the stored procedure's return code in @RC and selects it, so the
            // scalar read yields that code as a string. nCount goes in as an unquoted number; the
            // subscriber number and remark are quoted.
            string strProcQuery = " DECLARE @RC int " +
                        Environment.NewLine + " EXECUTE @RC = dbo.spDiscountTaxVolume '" + StringLib.AddQuotation(sinch_no) + "', " + nCount.ToString() + ", '" + StringLib.AddQuotation(remark) + "' " +
                        Environment.NewLine + " SELECT @RC";
            try
            {
                if (this.sqlMstDbConn == null)
                {
                    this.sqlMstDbConn = this.InitMasterDbConn(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName);
                }

                strReturn = DbUtil.fnGetScalarValue(ref this.sqlMstDbConn, strProcQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
            }
            catch (Exception ex)
            {
                // On failure the exception is logged when enabled and swallowed, so the method
                // returns string.Empty.
                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string eventLogMessage = "clsFunction>ProcTaxBillOneCount : \nSqlQuery : " + strProcQuery + "\nExMessage : " + ex.Message;
                    EventLog.WriteEntry("AlriLiaApi", eventLogMessage);
                }   //end if
            }
            finally
            {
                if (this.sqlMstDbConn != null)
                {
                    this.sqlMstDbConn.Close();
                    this.sqlMstDbConn = null;
                }
            }

            return strReturn;
        }
        #endregion

        #region 발행로그를 저장한다.
        /// <summary>
        /// 발행로그를 저장한다.
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo ProcLogUnit(BillMailParam pbillMailParam, bool pIsCompleteSendMail, bool pIsCompleteSendSms)
        {
            ProcReturnInfo procReturnInfo = this.InitProcReturnInfo();

            string strSendState = string.Empty;
            string strSqlQuery = string.Empty;


            // Each case gets a send state. No SMS with mail sent gives "7". Mail failed gives "1"
            // whatever the SMS flag. SMS with both sent gives "7". SMS with mail sent and SMS
            // failed gives "2". The last branch is reached only with mail sent and SMS failed, so
            // every combination gets a state.
            if (!pbillMailParam.IsSmsSendYn && pIsCompleteSendMail == true)
            {
                strSendState = "7"; //성공
            }
            else if (pIsCompleteSendMail == false)
            {
                strSendState = "1"; //이메일 실패
            }
            else if (pbillMailParam.IsSmsSendYn && pIsCompleteSendMail == true && pIsCompleteSendSms == true)
            {
                strSendState = "7"; //성공
            }
            else if (pbillMailParam.IsSmsSendYn)
            {
                if (pIsCompleteSendMail && pIsCompleteSendSms == false)
                strSendState = "2"; //SMS실패
            }


            // Only DocKeys[0] is logged, and stime comes from the database clock via getdate().
            // Commas are stripped from the total, so "1,100,000" is stored as "1100000".
            // sendsms_yn is "Y" or "N" from IsSmsSendYn.
            strSqlQuery = "INSERT INTO sendtaxlog " +
                           "(stime,send_state,doc_key,doc_gubn,proc_state,item,dp_date,regist_no,firm_name,tot_amt,mng_name,mng_htel,mng_email,send_mng_id,send_mng_name,send_mng_dept,sendsms_yn)" +
                          "VALUES " +
                            "(getdate(), " +
                            "'" + StringLib.AddQuotation(strSendState) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.DocKeys[0]) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.DocGubn) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.ProcState) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.Item) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.DpDate) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.RegistNo) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.FirmName) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.TotAmt.Replace(",", "")) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.RcptName) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.RcptHtel) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.RcptEmail) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.UserInfo.SendMngId) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.UserInfo.SendMngName) + "'," +
                            "'" + StringLib.AddQuotation(pbillMailParam.UserInfo.SendMngDept) + "','" + (pbillMailParam.IsSmsSendYn ? "Y" : "N") + "')";

            clsAuth pAuth = new clsAuth(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName, this.m_IsWriteEventLog, this.m_MailTempletPath, this.m_SiteUrl, this.m_UserDbTimeout, this.m_LogFilePath, this.m_DbCommandTimeout, this.m_SmtpServer, this.m_SmtpUserName, this.m_SmtpUserPwd);

            // The log row goes to the subscriber's own database, whose connection details clsAuth
            // looks up by subscriber number. A lookup error is thrown here, outside the try, so it
            // reaches the caller instead of the returned object.
            ProcReturnInfo callReturn = pAuth.GetDbInfo(pbillMailParam.UserInfo.SinchNo);
            if (callReturn.IsError)
            {
                throw new Exception(callReturn.ReturnMessage);
            }

            SqlConnection sqlDbConn = null;
            try
            {
                sqlDbConn = this.InitUserDbConn((UserDbInfo)callReturn.ReturnValue, this.m_UserDbTimeout);

                // Zero affected rows is turned into an exception so it takes the same catch path
                // as a database error.
                int intResult = DbUtil.fnExecuteCommand(ref sqlDbConn, strSqlQuery, this.m_DbCommandTimeout);
                if (intResult <= 0)
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through the returned object, not rethrown, together with the
                // query and exception text.
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "발행로그 기록 중 에러가 발생하였습니다.";
                procReturnInfo.SqlQuery = strSqlQuery;
                procReturnInfo.SqlMessage = ex.Message;

                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string eventLogMessage = "clsFunction>ProcLogUnit : \nReturnMessage : " + procReturnInfo.ReturnMessage + "\nSqlQuery : " + procReturnInfo.SqlQuery + "\nSqlMessage : " + procReturnInfo.SqlMessage;
                    EventLog.WriteEntry("AlriLiaApi", eventLogMessage);
                }
            }
            finally
            {
                // The finally block closes the subscriber connection and releases clsAuth's
                // resources whether or not the insert succeeded.
                if (sqlDbConn != null)
                {
                    sqlDbConn.Close();
                    sqlDbConn = null;
                }

                if (pAuth != null)
                {
                    pAuth.DisposeClass();
                }
            }

            return procReturnInfo;
        }
        #endregion



        #region 메일발송을 한다.
        /// <summary>
        /// 메일발송을 한다.
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo SendBillMail(BillMailParam BMailParam)
        {
            // Result starts false and becomes true only after the log step has run.
            ProcReturnInfo procReturnInfo = new ProcReturnInfo(false, false, "");


            try
            {
                // A blank BuyGubn defaults to "0", the value GetDocMailCode later receives. A null
                // BuyGubn throws here and ends in the outer catch.
                if (BMailParam.BuyGubn.Trim() == "")
                {
                    BMailParam.BuyGubn = "0";
                }

                // 공급자정보 조회
                ProcReturnInfo callReturn_biz = this.GetBizInf(BMailParam.UserInfo.SinchNo);
                // If the supplier lookup fails, the method returns early with no mail, SMS or log
                // row. A thrown lookup exception instead lands in the outer catch.
                if (callReturn_biz.IsError)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = callReturn_biz.ReturnMessage;
                    procReturnInfo.SqlQuery = callReturn_biz.SqlQuery;

                    return procReturnInfo;
                }   //end if
                DataRow drBizInfo = callReturn_biz.ReturnValue as DataRow;


                // 공급자 가데이타 설정
                drabetroHashtable hProviderData = new drabetroHashtable();
                // Provider placeholders use the <$$name$$> form and the site URL uses three dollar
                // signs. Template text must match these keys exactly.
                hProviderData.Add("<$$$SiteUrl$$$>", this.m_SiteUrl);
                hProviderData.Add("<$$corp_name$$>", drBizInfo["bupin_name"].ToString());
                hProviderData.Add("<$$corp_zipno$$>", drBizInfo["zip_no"].ToString());
                hProviderData.Add("<$$corp_addr$$>", drBizInfo["zip_addr"].ToString());
                hProviderData.Add("<$$corp_saup_no$$>", drBizInfo["saup_no"].ToString());
                hProviderData.Add("<$$corp_mng_tel$$>", drBizInfo["mng_tel"].ToString());
                hProviderData.Add("<$$corp_mng_fax$$>", drBizInfo["mng_fax"].ToString());
                hProviderData.Add("<$$corp_mng_htel$$>", drBizInfo["mng_htel"].ToString());
                // The sender email and name come from the mail-sender settings when those are set,
                // and otherwise fall back to the manager's own values.
                hProviderData.Add("<$$corp_mng_email$$>", (drBizInfo["tm_sender_email"].ToString().Trim() == "" ? drBizInfo["mng_email"].ToString() : drBizInfo["tm_sender_email"].ToString().Trim()));
                hProviderData.Add("<$$corp_mng_name$$>", (drBizInfo["tm_sender_name"].ToString().Trim() == "" ? drBizInfo["mng_name"].ToString() : drBizInfo["tm_sender_name"].ToString().Trim()));


                // With no working user given, the work-user placeholders copy the corporate values
                // already added above, so those Adds must come first.
                if (BMailParam.UserInfo.WorkUserId.Trim() == "")
                {
                    hProviderData.Add("<$$work_user_name$$>", hProviderData.GetString("<$$corp_mng_name$$>"));
                    hProviderData.Add("<$$work_user_dept$$>", "");
                    hProviderData.Add("<$$work_user_tel$$>", hProviderData.GetString("<$$corp_mng_tel$$>"));
                    hProviderData.Add("<$$work_user_email$$>", hProviderData.GetString("<$$corp_mng_email$$>"));
                }
                else
                {
                    hProviderData.Add("<$$work_user_name$$>", BMailParam.UserInfo.WorkUserName);
                    hProviderData.Add("<$$work_user_dept$$>", BMailParam.UserInfo.WorkUserDept);
                    hProviderData.Add("<$$work_user_tel$$>", BMailParam.UserInfo.WorkUserTel);
                    hProviderData.Add("<$$work_user_email$$>", BMailParam.UserInfo.WorkUserEmail);
                }

                hProviderData.Add("<$$user_firm_name$$>", BMailParam.FirmName);
                hProviderData.Add("<$$user_rcpt_name$$>", BMailParam.RcptName);



                // Document placeholders use the <$name$> form, and only the first document key is
                // exposed.
                drabetroHashtable hData = new drabetroHashtable();
                hData.Add("<$dockey$>", BMailParam.DocKeys[0]);
                hData.Add("<$item$>", BMailParam.Item);
                hData.Add("<$svc_amt$>", BMailParam.SvcAmt);
                hData.Add("<$tax_amt$>", BMailParam.TaxAmt);
                hData.Add("<$tot_amt$>", BMailParam.TotAmt);
                // The timestamp uses the server's local clock, formatted with Korean year, month,
                // day, hour and minute markers.
                hData.Add("<$sendtimestamp$>", DateTime.Now.ToString("yyyy년 MM월 dd일 HH시 mm분"));
                hData.Add("<$doc_gubn$>", GetDocGubnName(BMailParam.DocGubn));
                hData.Add("<$doc_gubn_code$>", BMailParam.DocGubn);

                string strMailSubject = string.Empty;
                // DocState "U" produces the modification subject and "D" the cancellation subject;
                // any other value, including empty, gets the plain subject.
                if (BMailParam.DocState == "U")
                {
                    strMailSubject = "[" + drBizInfo["bupin_name"].ToString() + "]에서 [" + BMailParam.RcptName + "(" + BMailParam.FirmName + ")]님에게 보내온 전자" + GetDocGubnName(BMailParam.DocGubn) + " 수정 교부 메일입니다.";
                }
                else if (BMailParam.DocState == "D")
                {
                    strMailSubject = "[" + drBizInfo["bupin_name"].ToString() + "]에서 [" + BMailParam.RcptName + "(" + BMailParam.FirmName + ")]님에게 보내온 전자" + GetDocGubnName(BMailParam.DocGubn) + " 교부 취소 메일입니다.";
                }
                else
                {
                    strMailSubject = "[" + drBizInfo["bupin_name"].ToString() + "]에서 [" + BMailParam.RcptName + "(" + BMailParam.FirmName + ")]님에게 보내온 전자" + GetDocGubnName(BMailParam.DocGubn) + " 입니다.";
                }

                // 첨부파일 만들기
                drabetroHashtable hAttach1 = null;   // 전자세금계산서 첨부파일
                drabetroHashtable hAttach2 = null;   // 샘플 첨부파일
                // An XML attachment is added only when TaxInvoiceXml is not blank. It is named
                // from IssueId, so an IssueId of "A1" gives "A1.xml". hAttach2 stays null.
                if (BMailParam.TaxInvoiceXml.Trim() != "")
                {
                    hAttach1 = new drabetroHashtable();
                    hAttach1.Add("content", BMailParam.TaxInvoiceXml.Trim());
                    hAttach1.Add("filename", BMailParam.IssueId + ".xml");
                }


                // GetDocMailCode picks one template code from BuyGubn and DocState, and the SMS
                // text below uses that same code.
                string sMailCode = GetDocMailCode(BMailParam.BuyGubn, BMailParam.DocState);

                // Memo and send key must be in hData before MakeMailContent runs, or their
                // placeholders would stay in the body.
                hData.Add("<$memo$>", BMailParam.Memo);
                hData.Add("<$sendkey$>", BMailParam.SendKey);

                // 메일내용 만들기
                string content = MakeMailContent(sMailCode, hProviderData, hData);

                // 발송
                clsMail clsMail = new clsMail(this.m_SmtpServer, this.m_SmtpUserName, this.m_SmtpUserPwd, this.m_LogFilePath);

                // The sender address falls back to mng_email when tm_sender_email is blank. In
                // that case the display name is cleared rather than replaced by the manager name
                // the placeholders use.
                string sMailFromName = drBizInfo["tm_sender_name"].ToString();
                string sMailFromEmail = drBizInfo["tm_sender_email"].ToString();
                string sReferEmail = drBizInfo["tm_refer_email"].ToString();

                if (sMailFromEmail.Trim() == "")
                {
                    sMailFromName = "";
                    sMailFromEmail = drBizInfo["mng_email"].ToString();
                }

                ProcReturnInfo retCode = clsMail.doMailSend(sMailFromName, sMailFromEmail, BMailParam.RcptEmail, "", sReferEmail, strMailSubject, content, true, hAttach1, hAttach2);


                bool isCompleteSendMail = true;
                bool isCompleteSendSms = true;

                // A mail error returns at once, so no SMS is sent and no log row is written for
                // that attempt.
                if (retCode.IsError)
                {
                    procReturnInfo.IsError = true;
                    isCompleteSendMail = false;
                    procReturnInfo.ReturnMessage = retCode.ReturnMessage;
                    return procReturnInfo;
                }
                else
                {
                    // SMS is sent only when IsSmsSendYn is set. Its text is built per DocState
                    // from the supplier name, the document type name and the send key.
                    if (BMailParam.IsSmsSendYn)
                    {
                        // SMS 내용 만들기
                        string smsContent = MakeSmsContent(sMailCode, hProviderData, hData);
                        if (BMailParam.DocState == "U")
                        {
                            smsContent = "[" + drBizInfo["bupin_name"].ToString() + "]가 보낸 " + GetDocGubnName(BMailParam.DocGubn) + "가 수정되었습니다[" + BMailParam.SendKey + "]";
                        }
                        else if (BMailParam.DocState == "D")
                        {
                            smsContent = "[" + drBizInfo["bupin_name"].ToString() + "]가 보낸" + GetDocGubnName(BMailParam.DocGubn) + "가 취소되었습니다[" + BMailParam.SendKey + "]";
                        }
                        else
                        {
                            smsContent = "[" + drBizInfo["bupin_name"].ToString() + "]가 보낸 " + GetDocGubnName(BMailParam.DocGubn) + "가 도착했습니다[" + BMailParam.SendKey + "]";
                        }

                        // 발송
                        string smsResult = this.doSmsSend(smsContent, BMailParam.UserInfo.SinchNo, BMailParam.RcptHtel, BMailParam.UserInfo.MngHtel);

                        // doSmsSend signals success only with "OK". Any other text sets IsError,
                        // but the method still logs with state "2" and sets Result true, so both
                        // flags can be true.
                        if (smsResult != "OK")
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = smsResult;
                            isCompleteSendSms = false;
                        }
                    }
                }


                //발행로그를 기록한다.
                this.ProcLogUnit(BMailParam, isCompleteSendMail, isCompleteSendSms);
                procReturnInfo.Result = true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from ProcLogUnit's database lookup, becomes IsError
                // with its message. The stack trace goes to the event log only when logging is
                // enabled.
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = ex.Message;
                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string eventLogMessage = "clsFunction>SendBillMail_Exception : \nExMessage : " + ex.Message + "\nExStackTrace : " + ex.StackTrace;
                    EventLog.WriteEntry("AlriLiaApi", eventLogMessage);
                }   //end if
            }

            return procReturnInfo;
        }
        #endregion




        #region 환경설정 정보를 조회 한다.
        /// <summary>
        /// 환경설정 정보를 조회 한다.
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo GetEnvSetInf()
        {
            ProcReturnInfo procReturnInfo = this.InitProcReturnInfo();

            // TOP 1 without ORDER BY takes whichever envset row the server returns first.
            string strSql = "SELECT TOP 1  logo_filename, logo_url, copyright, copyright_url, corp_name, owner_name, corp_addr, corp_tel, corp_email, corp_fax, svr_code, system_code, system_code_smsyn  FROM envset ";
            DataSet ds = new DataSet();
            string strDBResult = string.Empty;

            try
            {
                if (this.sqlMstDbConn == null)
                {
                    this.sqlMstDbConn = this.InitMasterDbConn(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName);
                }

                strDBResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strSql, ref ds);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (this.sqlMstDbConn != null)
                {
                    this.sqlMstDbConn.Close();
                    this.sqlMstDbConn = null;
                }
            }

            // Outcomes match GetBizInf: query failure, no row, or the first DataRow as
            // ReturnValue.
            if (strDBResult.Trim() != "1")
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "환경설정정보 조회 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = strSql;
                procReturnInfo.SqlMessage = strDBResult;
            }
            else if (ds.Tables[0].Rows.Count <= 0)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "환경설정정보가 존재하지 않습니다.";
                procReturnInfo.SqlQuery = strSql;
            }
            else
            {
                procReturnInfo.Result = true;
                procReturnInfo.ReturnValue = ds.Tables[0].Rows[0];
            }

            return procReturnInfo;
        }
        #endregion


        #region EMAIL 템플릿 관련 메소드

        /// <summary>
        /// 첨부파일 내용을 생성한다.
        /// </summary>
        /// <returns></returns>
        public drabetroHashtable MakeAttachment(drabetroHashtable hProviderData, drabetroHashtable hUserDefineData, string sBuyGubn, string sDocGubn, string sWDate, string sProviderName)
        {
            // A BuyGubn of "0" uses template "001", and any other value uses the inherited
            // MAIL_ATTACHMENT_TEMPLATE_1. Both read the same mail_content element through
            // GetMailData.
            string sMailCode = this.GetMailData((sBuyGubn == "0" ? "001" : MAIL_ATTACHMENT_TEMPLATE_1));

            // Provider values are substituted first, then the user-defined ones.
            string content = this.ReplaceMetaTag(sMailCode, hProviderData);
            content = this.ReplaceMetaTag(content, hUserDefineData);

            // Dots are removed from sWDate, so a date written as yyyy.MM.dd becomes yyyyMMdd in a
            // name like yyyyMMdd_provider_type.html.
            return new drabetroHashtable() { { "content", content }, { "filename", (sWDate.Replace(".", "") + "_" + sProviderName + "_" + GetDocGubnName(sDocGubn) + ".html") } };
        }   //end function
        /// <summary>
        /// 메일내용을 생성한다.
        /// </summary>
        /// <returns></returns>
        public string MakeMailContent(string sMailCode, drabetroHashtable hProviderData, drabetroHashtable hUserDefineData)
        {
            // Because provider values are replaced before user-defined ones, a user tag that
            // appears inside a provider value is still replaced in the second pass.
            string content = this.GetMailData(sMailCode);

            // 공급자 데이타 치환
            content = this.ReplaceMetaTag(content, hProviderData);


            // 수요자 데이타 치환
            content = this.ReplaceMetaTag(content, hUserDefineData);

            return content;
        }   //end function

        /// <summary>
        /// 메일 본문을 가져온다.
        /// </summary>
        /// <returns></returns>
        public string GetMailData(string sMailCode)
        {
            // The backslash check makes repeated calls safe: it appends only when the path does
            // not already end with one.
            if (!this.m_MailTempletPath.Trim().EndsWith(@"\"))
            {
                this.m_MailTempletPath += @"\";
            }

            string sTemplatePath = "";

            // HttpContext.Current is null outside an ASP.NET request, so this method needs a live
            // web request.
            string hostUrl = HttpContext.Current.Request.Url.Host.ToString();
            

            // For two specific request hosts, template code "002" reads BillMail_002v2.xml. Every
            // other host or code reads BillMail_<code>.xml.
            if (hostUrl == "v3.billing.example" || hostUrl == "dev.billing.example")
            {
                if (sMailCode == "002")
                {
                    sTemplatePath = this.m_MailTempletPath + @"BillMail_" + sMailCode + "v2.xml";
                }
                else
                {
                    sTemplatePath = this.m_MailTempletPath + @"BillMail_" + sMailCode + ".xml";
                }
            }
            else
            {
                sTemplatePath = this.m_MailTempletPath + @"BillMail_" + sMailCode + ".xml";
            }


            // The parsed template's mail_content entry is the body returned; the same file also
            // holds sms_content for GetSmsData.
            drabetroHashtable hContent = XmlParser.fnParseMailXml(sTemplatePath);

            return hContent["mail_content"].ToString();
        }   //end function


        #endregion


        #region SMS 관련 메소드

        /// <summary>
        /// SMS 내용을 생성한다.
        /// </summary>
        /// <returns></returns>
        public string MakeSmsContent(string sMailCode, drabetroHashtable hProviderData, drabetroHashtable hUserDefineData)
        {
            string smsContent = this.GetSmsData(sMailCode);

            // 공급자 데이타 치환
            smsContent = this.ReplaceMetaTag(smsContent, hProviderData);

            // 수요자 데이타 치환
            smsContent = this.ReplaceMetaTag(smsContent, hUserDefineData);

            return smsContent;
        }   //end function

        /// <summary>
        /// SMS 본문을 가져온다.
        /// </summary>
        /// <returns></returns>
        public string GetSmsData(string sMailCode)
        {
            if (!this.m_MailTempletPath.Trim().EndsWith(@"\"))
            {
                this.m_MailTempletPath += @"\";
            }

            // Uses the same file name as GetMailData but without the host-dependent variant, and
            // reads its sms_content entry.
            string sTemplatePath = this.m_MailTempletPath + @"BillMail_" + sMailCode + ".xml";


            drabetroHashtable hContent = XmlParser.fnParseMailXml(sTemplatePath);

            return hContent["sms_content"].ToString();
        }   //end function





        /// <summary>
        /// 메일을 발송한다.
        /// </summary>
        /// <returns></returns>
        private void doMailSend(string sMailSubject, string sMailContent, string sMailFrom, string sMailTo, drabetroHashtable hAttach1, drabetroHashtable hAttach2)
        {
        }   //end function



        /// <summary>
        /// SMS를 발송한다.
        /// </summary>
        /// <returns></returns>
        private string doSmsSend(string sSmsContent, string cid, string receiveNum, string sendNum)
        {
            string sReturnMsg = "";


            //마스터DB에서 SMS 서비스번호와 키를 가져온다.
            string strDbQuery = "SELECT (SELECT TOP 1 system_code from envset) as system_code, (SELECT TOP 1 system_code_smsyn from envset) as system_code_smsyn, ";
            // The query takes the system code and its flag from the first envset row, alongside
            // the subscriber's SMS service number and key.
            strDbQuery += " sms_svc_no as sms_svc_no, sms_key ";
            strDbQuery += " FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(cid.Trim()) + "'";
            DataSet ds = new DataSet();
            string strDBResult = string.Empty;

            try
            {
                if (this.sqlMstDbConn == null)
                {
                    this.sqlMstDbConn = this.InitMasterDbConn(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName);
                }

                strDBResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strDbQuery, ref ds);
            }
            catch
            {
                // A query exception is returned as a message rather than thrown, and the finally
                // block still closes the connection.
                sReturnMsg = "시스템 코드를 가져오는 도중 오류가 발생하였습니다.";
                return sReturnMsg;
            }
            finally
            {
                if (this.sqlMstDbConn != null)
                {
                    this.sqlMstDbConn.Close();
                    this.sqlMstDbConn = null;
                }
            }

            if (strDBResult.Trim() != "1")
            {
                sReturnMsg = "SMS 관련정보를 조회할 수 없습니다.";
                return sReturnMsg;
            }

            // Values are read from the first result row, and each one is trimmed.
            string syscode_smsyn = ds.Tables[0].Rows[0]["system_code_smsyn"].ToString().Trim();
            string syscode = ds.Tables[0].Rows[0]["system_code"].ToString().Trim();
            string smsSvcNo = ds.Tables[0].Rows[0]["sms_svc_no"].ToString().Trim();
            string smsKey = ds.Tables[0].Rows[0]["sms_key"].ToString().Trim();

            // When the flag is "Y", the system code is prefixed to the service number and the
            // result must be 12 characters. A 4-character code plus an 8-character number passes;
            // 4 plus 7 returns an error.
            if (syscode_smsyn.Trim() == "Y")
            {
                smsSvcNo = syscode + smsSvcNo;

                if (smsSvcNo.Length != 12)
                {
                    sReturnMsg = "SMS 서비스키의 자리수가 일치하지 않습니다.";
                    return sReturnMsg;
                }
            }


            //SMS 발송을 위한 URL
            string smsURL = "http://sms.example/link/send_cid_check.php";

            //전송파람
            string sendData = "stran_phone=" + receiveNum + "&stran_callback=" + sendNum;
            // The phone numbers, message text, service number and key are joined into the form
            // body as they are.
            sendData += "&stran_msg=" + sSmsContent + "&guest_no=" + smsSvcNo + "&guest_key=" + smsKey;

            ProcReturnInfo retCode = this.GetRequest(smsURL, sendData);

            //기본값으로 OK(성공)를 넘겨준다.
            sReturnMsg = "OK";

            // The log copy masks the key by replacing "&guest_key=" plus the key with asterisks.
            // Any exception while logging is swallowed so it cannot change the result.
            try
            {
                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string logData = sendData.Replace("&guest_key=" + smsKey, "&guest_key=****");
                    string eventLogMessage = "clsFunction>doSmsSend Log : \nsmsURL : " + smsURL + "\nSendData : " + logData + "\nIsError : " + (retCode.IsError == true ? "TRUE" : "FALSE") + "\nReturnMessage : " + retCode.ReturnMessage.Trim() + "\nResult : " + retCode.ReturnValue.ToString();
                    EventLog.WriteEntry("AlriLiaApi", eventLogMessage);
                }   //end if
            }
            catch
            {
            }

            //ERR[999] Unauthorized caller ID 메세지가 들어오면 상세 정보를 반환한다.
            if (retCode.ReturnValue.ToString().IndexOf("ERR[999] Unauthorized caller ID") != -1)
            {
                sReturnMsg = "msg=ERR[999] Unauthorized caller ID&svc_no=" + smsSvcNo + "&guest_key=" + smsKey + "&sender_num=" + sendNum + "&receiveNum=" + receiveNum;
            }

            return sReturnMsg;
        }   //end function




        /// <summary>
        /// 유니크한 발행번호를 생성한다.
        /// </summary>
        /// <param name="sBuyGubn">구매발행여부</param>
        /// <returns></returns>
        public drabetroHashtable GenSendKey(ref SqlConnection sqlConn, string sBuyGubn, string sPrefix)
        {
            // A BuyGubn of "0" checks DOC_MASTER_TABLE for collisions; any other value checks
            // BUYDOC_MASTER_TABLE.
            string strTargetTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
            string strBuyGubn = (sBuyGubn == "0" ? "0" : "1");

            string genKey = this.GenRandNum(sPrefix);

            bool isComplete = false;
            int tryCnt = 0;

            // The loop keeps drawing keys until one is not already present in the target table.
            while (isComplete == false)
            {
                tryCnt += 1;

                string strQuery = "SELECT COUNT(*) AS is_exists ";
                strQuery += " FROM " + strTargetTable + " ";
                strQuery += " WHERE sendkey = '" + StringLib.AddQuotation(genKey) + "' ";

                // Runs on the caller's connection, which this method neither opens nor closes.
                string strCheckResult = DbUtil.fnGetScalarValue(ref sqlConn, strQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                // Any result other than exactly "0" counts as taken and draws a new key.
                if (strCheckResult != "0")
                {
                    genKey = this.GenRandNum(sPrefix);
                }
                else
                {
                    isComplete = true;

                    break;
                }
            }   //end while

            // The count is the number of lookups made, so 1 means the first key was free.
            return new drabetroHashtable() { { "key", genKey }, { "count", tryCnt } };
        }   //end function

        /// <summary>
        /// SendKey를 생성한다.
        /// </summary>
        /// <returns></returns>
        public string GenRandNum(string sPrefix)
        {
            // Draws four cryptographically random bytes, read below as an unsigned 32-bit integer.
            byte[] randomBytes = new byte[4];
            using (RNGCryptoServiceProvider gen = new RNGCryptoServiceProvider())
            {
                gen.GetBytes(randomBytes);
            }
            // Modulo 99999999 gives 0 to 99999998, which always fits in an int.
            int sred = (int)(BitConverter.ToUInt32(randomBytes, 0) % 99999999);
            // Padding applies only below six digits. 1234 becomes "001234", while 12345678 stays
            // eight digits, so a "T" prefix gives "T001234" or "T12345678".
            string sRes = sred.ToString().PadLeft(6, '0');

            sRes = sPrefix + sRes;

            return sRes;
        }   //end function

        #endregion





        /// <summary>
        /// 메타 문자열을 치환한다.
        /// </summary>
        /// <returns></returns>
        public string ReplaceMetaTag(string sSrcStr, drabetroHashtable hUserDefineData)
        {
            string sRes = sSrcStr;

            // Each key is replaced with its value's ToString using ordinal, case-sensitive
            // matching. A null value throws.
            foreach (string strUserDefineKey in hUserDefineData.Keys)
            {
                sRes = sRes.Replace(strUserDefineKey, hUserDefineData[strUserDefineKey].ToString());
            }

            return sRes;
        }   //end function

        /// <summary>
        /// DataRow의 컬럼명으로 치환한다.
        /// </summary>
        /// <returns></returns>
        public string ReplaceMetaTag(string sSrcStr, DataRow drUserDefineData)
        {
            string sRes = sSrcStr;

            int intIdx = 0;

            // Column names act as the placeholders. intIdx follows the foreach, so s always equals
            // dcTemp.ColumnName, and DBNull values become empty strings.
            foreach (DataColumn dcTemp in drUserDefineData.Table.Columns)
            {
                string s = drUserDefineData.Table.Columns[intIdx].ColumnName;
                string s1 = drUserDefineData[dcTemp].ToString();

                // Columns are applied in table order, so a column name contained in a later
                // column's name alters that longer placeholder before its own turn comes.
                sRes = sRes.Replace(s, s1);
                intIdx++;
            }

            return sRes;
        }   //end function

        public void sendresponse(string sRetCode, string sRetMsg)
        {
        }   //end function

        public void GoBack(string sMsg)
        {
            // A depth of -1 sends the browser back one page.
            GoBack(sMsg, -1);
        }    //end funciton

        public void GoBack(string sMsg, int nDepth)
        {
            string sResultHtml = "<script language=\"javascript\">\n";
            sResultHtml += "<!--\n";
            // A blank message skips the alert and only navigates.
            if (sMsg.Trim() != "")
            {
                sResultHtml += "  alert(\"" + sMsg + "\");\n";
            }

            sResultHtml += "  history.go(" + nDepth.ToString() + ");\n";
            sResultHtml += "//-->\n";
            sResultHtml += "</script>\n";

            // The script is written into the current response, so this also needs an ASP.NET
            // request context.
            System.Web.HttpContext.Current.Response.Write(sResultHtml);
        }    //end funciton

        /// <summary>
        /// Request를 전송하고 결과를 반환받는다.
        /// </summary>
        /// <returns></returns>
        private ProcReturnInfo GetRequest(string sUrl, string sParam)
        {
            ProcReturnInfo retCode = this.InitProcReturnInfo();

            BinaryWriter writer = null;
            WebResponse response = null;
            Stream sResponse = null;
            StreamReader rd = null;

            string sResult = "";

            try
            {
                // Request 객체생성
                Uri uri = new Uri(sUrl);
                // The request is a form-encoded POST whose body is written before the response is
                // read.
                WebRequest request = WebRequest.Create(uri);

                // Post 방식 지정
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                // Post 바이너리 데이터 얻기
                byte[] byteArray = System.Text.Encoding.Default.GetBytes(sParam);
                // The body is encoded with Encoding.Default, the system code page on .NET
                // Framework. ContentLength is the byte count, which for Korean text exceeds the
                // character count.
                request.ContentLength = byteArray.Length;

                // Post 데이터를 전송
                writer = new BinaryWriter(request.GetRequestStream());
                writer.Write(byteArray, 0, byteArray.Length);
                // The request stream is closed before GetResponse, which is needed for the POST to
                // complete.
                writer.Close();


                // reponse 객체를 얻기
                response = request.GetResponse();
                sResponse = response.GetResponseStream();
                rd = new StreamReader(sResponse);
                sResult = rd.ReadToEnd();
                rd.Close();
                response.Close();

                //결과 반환
                retCode.Result = true;
                retCode.ReturnValue = sResult;
            }
            catch
            {
                // Any exception sets IsError only, and Result and ReturnValue keep the values
                // InitProcReturnInfo gave them.
                retCode.IsError = true;
            }


            return retCode;
        }   //end function
        #endregion
    }   //end Class
}
