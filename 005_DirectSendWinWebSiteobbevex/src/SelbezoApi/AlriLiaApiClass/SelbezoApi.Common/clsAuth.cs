/*
 * Authenticates API callers and reads or updates per-application (sinch_no) records in a master
 * SQL database, through a connection kept on the instance. GetUserInfo first checks either a
 * master key, via CheckMasterAuth, or a service key, which it recomputes through GetSvcKey. It
 * then loads the applicant, business and optional manager data. GetSvcKey also acts as the service
 * gate: it checks manager credentials, application state, payment state and service dates before
 * deriving the key as an MD5 hash. The remaining methods read service status, mail settings,
 * database location and an API-document flag, or update mail and account data, and each reports
 * back through a ProcReturnInfo using IsError, Result and ReturnMessage.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Web.Mail;
using System.Web;
using DRABETRO.CommonLibrary;

using System.Diagnostics;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// One instance holds a single master connection, sqlMstDbConn, which the constructor sets up
    /// and every method reuses. GetApiDocModifyYn, SetApiDocModifyYn and the finalizer all call
    /// DisposeClass, so any code that keeps using the instance after those calls depends on what
    /// DisposeClass leaves in place.
    /// </summary>
    public class clsAuth : ClassLibrary.clsCommon
    {
        /// <summary>
        /// The five master connection settings are kept only so CheckMasterAuth can build a
        /// clsFunction against the same database; the connection itself is created from them once,
        /// in the constructor.
        /// </summary>
        private string m_MasterDbHost;      // 마스터 DB서버주소
        private string m_MasterDbPort;      // 마스터 DB서버 포트번호
        private string m_MasterDbUser;      // 마해터 DB서버 접속 ID
        private string m_MasterDbPwd;       // 마스터 DB서버 접속 패스워드
        private string m_MasterDbName;      // 마스터 DB 명

        /// <summary>
        /// Only the exact string "1" turns on Windows event log writing in GetSvcKey. The same
        /// value is also handed to the DbUtil.fnGetScalarValue calls.
        /// </summary>
        private string m_IsWriteEventLog;
        /// <summary>
        /// This class does not read the mail template path, site URL, user DB timeout or log file
        /// path itself; it only forwards them to clsFunction in CheckMasterAuth.
        /// </summary>
        private string m_MailTemplatePath;
        private string m_SiteUrl;
        private string m_UserDbTimeout;
        private string m_LogFilePath;
        /// <summary>
        /// Passed as a string to the DbUtil scalar and command calls; the fnGetDataSet calls in
        /// this class take no timeout argument.
        /// </summary>
        private string m_DbCommandTimeout;
        /// <summary>
        /// The SMTP settings, like the fields above, are only forwarded to clsFunction.
        /// </summary>
        private string m_SmtpServer;
        private string m_SmtpUserName;
        private string m_SmtpUserPwd;

        /// <summary>
        /// Builds the master connection first, then stores every argument unchanged. Nothing is
        /// validated, so an empty or null setting only shows up once a query or CheckMasterAuth
        /// runs.
        /// </summary>
        public clsAuth(string masterDbHost, string masterDbPort, string masterDbUser,
            string masterDbPwd, string masterDbName, string isWriteEventLog, string mailTemplatePath, string siteUrl,
            string userDbTimeout, string logFilePath, string dbCommandTimeout,
            string smtpServer, string smtpUserName, string smtpUserPwd)
        {
            this.sqlMstDbConn = InitMasterDbConn(masterDbHost, masterDbPort, masterDbUser, masterDbPwd, masterDbName);
            this.m_MasterDbHost = masterDbHost;
            this.m_MasterDbPort = masterDbPort;
            this.m_MasterDbUser = masterDbUser;
            this.m_MasterDbPwd = masterDbPwd;
            this.m_MasterDbName = masterDbName;

            this.m_IsWriteEventLog = isWriteEventLog;
            this.m_MailTemplatePath = mailTemplatePath;
            this.m_SiteUrl = siteUrl;
            this.m_UserDbTimeout = userDbTimeout;
            this.m_LogFilePath = logFilePath;
            this.m_DbCommandTimeout = dbCommandTimeout;
            this.m_SmtpServer = smtpServer;
            this.m_SmtpUserName = smtpUserName;
            this.m_SmtpUserPwd = smtpUserPwd;
        }

        /// <summary>
        /// Releases class resources through DisposeClass when the garbage collector finalizes the
        /// instance, so the timing is up to the collector unless a method that calls DisposeClass
        /// has already run.
        /// </summary>
        ~clsAuth()
        {
            this.DisposeClass();
        }


        /// <summary>
        /// 전자세금계산서 사용자 정보 조회
        /// </summary>
        /// <param name="sSinchNo">신청번호</param>
        /// <param name="IsCheck">인증체크여부</param>
        /// <returns></returns>
        public ProcReturnInfo GetUserInfo(string sSinchNo, string sSvcKey, string sMstKey, bool IsCheck)
        {
            // Passes an empty manager id, so the accountinfo join compares mng_id with '' and the
            // workuser_* fields are filled only when such a row exists.
            return GetUserInfo(sSinchNo, sSvcKey, sMstKey, "", IsCheck);
        }

        /// <summary>
        /// 전자세금계산서 사용자 정보 조회
        /// </summary>
        /// <param name="sSinchNo">신청번호</param>
        /// <param name="IsCheck">인증체크여부</param>
        /// <returns></returns>
        public ProcReturnInfo GetUserInfo(string sSinchNo, string sSvcKey, string sMstKey, string sMngId, bool IsCheck)
        {
            // Validation order: a blank sSinchNo always fails with (004). With IsCheck true, a
            // non-blank sMstKey is tried first and sSvcKey only when sMstKey is blank; if both are
            // blank the call fails with (003). With IsCheck false, no key is checked at all.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();

            #region 인증코드 체크
            try
            {
                if (sSinchNo.Trim() != "")
                {
                    if (IsCheck)
                    {
                        if (sMstKey.Trim() != "")
                        {
                            // Master key path: CheckMasterAuth compares sMstKey with an MD5 hash
                            // of the API key prefix plus the system code. Its detailed message is
                            // copied into SqlMessage, so the caller gets the generic (000) text
                            // and the reason separately.
                            ProcReturnInfo checkResult = this.CheckMasterAuth(sMstKey);

                            if (checkResult.IsError)
                            {
                                ReturnInfo.IsError = true;
                                ReturnInfo.ReturnMessage = "서비스 인증 실패(000)";
                                ReturnInfo.SqlMessage = checkResult.ReturnMessage;
                                return ReturnInfo;
                            }
                        }
                        else if (sSvcKey.Trim() != "")
                        {
                            // Service key path: calling GetSvcKey with no manager id and
                            // bIsMngCheck false recomputes the expected key. It still applies the
                            // state, payment and date checks, so an inactive, unpaid or expired
                            // application fails here as (001) even when the key would match.
                            ProcReturnInfo GetSvcKeyResult = this.GetSvcKey(sSinchNo, false, "", "");
                            if (GetSvcKeyResult.IsError)
                            {
                                ReturnInfo.IsError = true;
                                ReturnInfo.ReturnMessage = "서비스 인증 실패(001)";
                                ReturnInfo.SqlMessage = ReturnInfo.ReturnMessage;
                                return ReturnInfo;
                            }

                            // On success, GetSvcKey returns an ArrayList holding exactly one
                            // DataRow, and that row carries the added svc_key column.
                            ArrayList AuthValues = (ArrayList)GetSvcKeyResult.ReturnValue;
                            DataRow dr = (DataRow)AuthValues[0];

                            // Plain ordinal string comparison of the recomputed key against the
                            // caller's sSvcKey as given; only the blank check above trims it.
                            if (dr["svc_key"].ToString() != sSvcKey)
                            {
                                ReturnInfo.IsError = true;
                                ReturnInfo.ReturnMessage = "서비스 인증 실패(002)";
                                return ReturnInfo;
                            }
                        }
                        else
                        {
                            ReturnInfo.IsError = true;
                            ReturnInfo.ReturnMessage = "서비스 인증 실패(003)";
                            return ReturnInfo;
                        }
                    }
                }
                else
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "서비스 인증 실패(004)";
                    return ReturnInfo;
                }

            }
            catch (Exception ex)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = ex.Message;
            }
            #endregion

            // The left joins keep the sinchmst row even when no bizinf row or matching accountinfo
            // row exists. The missing columns then come back as DBNull, which ToString turns into
            // an empty string in the UserInfo fields below.
            string strQuery = @"SELECT  A.sinch_no, A.saup_no, A.mem_no, A.pack_code, A.mng_name, A.mng_tel, A.mng_fax, A.mng_htel, A.rct_email as mng_email, 
                                        B.owner_name, B.bupin_name, B.bupin_no, B.zip_no, B.zip_addr, B.upte, B.jongmok, B.saup_gubn, 
                                        C.mng_name as workuser_name, C.mng_id as workuser_id, C.mng_dept as workuser_dept, C.mng_tel as workuser_tel, C.mng_email as workuser_email 
                                FROM sinchmst A LEFT OUTER JOIN bizinf B ON a.sinch_no = b.sinch_no AND A.saup_no = B.saup_no 
                                                LEFT OUTER JOIN accountinfo C ON a.sinch_no = C.sinch_no AND C.mng_id = '" + StringLib.AddQuotation(sMngId.Trim()) + @"'
                                 WHERE A.sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "'";

            DataSet ds = new DataSet();
            // The fnGetDataSet result counts as success only when it trims to "1"; any other text
            // is kept in SqlMessage next to the query.
            string strResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);

            if (strResult.Trim() != "1")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "신청정보 조회 도중 오류가 발생했습니다.";
                ReturnInfo.SqlQuery = strQuery;
                ReturnInfo.SqlMessage = strResult;
            }
            else
            {
                // If the joins produce more than one row, only the first is read into UserInfo.
                if (ds.Tables[0].Rows.Count <= 0)
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "신청정보가 존재하지 않습니다.";
                    ReturnInfo.SqlQuery = strQuery;
                }
                else
                {
                    UserInfo udtAuthInfo;
                    udtAuthInfo = new UserInfo();
                    udtAuthInfo.SinchNo = ds.Tables[0].Rows[0]["sinch_no"].ToString();
                    udtAuthInfo.SaupNo = ds.Tables[0].Rows[0]["saup_no"].ToString();
                    udtAuthInfo.MemberNo = ds.Tables[0].Rows[0]["mem_no"].ToString();
                    udtAuthInfo.PackageCode = ds.Tables[0].Rows[0]["pack_code"].ToString();

                    udtAuthInfo.MngName = ds.Tables[0].Rows[0]["mng_name"].ToString();
                    udtAuthInfo.MngTel = ds.Tables[0].Rows[0]["mng_tel"].ToString();
                    udtAuthInfo.MngFax = ds.Tables[0].Rows[0]["mng_fax"].ToString();
                    udtAuthInfo.MngHtel = ds.Tables[0].Rows[0]["mng_htel"].ToString();
                    udtAuthInfo.MngEmail = ds.Tables[0].Rows[0]["mng_email"].ToString();

                    udtAuthInfo.OwnerName = ds.Tables[0].Rows[0]["owner_name"].ToString();
                    udtAuthInfo.BupinName = ds.Tables[0].Rows[0]["bupin_name"].ToString();
                    udtAuthInfo.BupinNo = ds.Tables[0].Rows[0]["bupin_no"].ToString();
                    udtAuthInfo.ZipNo = ds.Tables[0].Rows[0]["zip_no"].ToString();
                    udtAuthInfo.ZipAddr = ds.Tables[0].Rows[0]["zip_addr"].ToString();
                    udtAuthInfo.Upte = ds.Tables[0].Rows[0]["upte"].ToString();
                    udtAuthInfo.Jongmok = ds.Tables[0].Rows[0]["jongmok"].ToString();
                    udtAuthInfo.SaupGubn = ds.Tables[0].Rows[0]["saup_gubn"].ToString();

                    udtAuthInfo.WorkUserId = ds.Tables[0].Rows[0]["workuser_id"].ToString();
                    udtAuthInfo.WorkUserName = ds.Tables[0].Rows[0]["workuser_name"].ToString();
                    udtAuthInfo.WorkUserDept = ds.Tables[0].Rows[0]["workuser_dept"].ToString();
                    udtAuthInfo.WorkUserTel = ds.Tables[0].Rows[0]["workuser_tel"].ToString();
                    udtAuthInfo.WorkUserEmail = ds.Tables[0].Rows[0]["workuser_email"].ToString();

                    // Result true marks success, and ReturnValue then carries a UserInfo that
                    // callers must cast.
                    ReturnInfo.Result = true;
                    ReturnInfo.ReturnValue = udtAuthInfo;
                }
            }

            return ReturnInfo;
        }

        /// <summary>
        /// 마스터 접속 인증 체크
        /// </summary>
        /// <param name="mstKeydata">api_check.aspx에서 받아온 값</param>
        /// <returns></returns>
        public ProcReturnInfo CheckMasterAuth(string mstKeydata)
        {

            // Builds a fresh clsFunction from the stored settings to read the environment settings
            // row. The arguments go in the order mail template path, site URL, then event-log
            // flag, which differs from this class's own constructor, so the two lists must be kept
            // aligned by position.
            clsFunction function = new clsFunction(this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser,
                this.m_MasterDbPwd, this.m_MasterDbName, this.m_MailTemplatePath, this.m_SiteUrl, this.m_IsWriteEventLog,
                this.m_UserDbTimeout, this.m_LogFilePath, this.m_DbCommandTimeout, this.m_SmtpServer, this.m_SmtpUserName, this.m_SmtpUserPwd);

            // The ProcReturnInfo from GetEnvSetInf is reused as this method's result, so any of
            // its fields not overwritten below reach the caller unchanged.
            ProcReturnInfo ReturnInfo = function.GetEnvSetInf();
            try
            {
                // If GetEnvSetInf did not put a DataRow in ReturnValue, the cast or the column
                // lookup throws, and the catch reports it as a failed check.
                DataRow drEnvSetInfo = (DataRow)ReturnInfo.ReturnValue;
                // A blank system_code throws before any hashing, so the check can only succeed
                // once the environment settings define a code.
                string sSystemCode = drEnvSetInfo["system_code"].ToString();
                if (sSystemCode.Trim() == "")
                {
                    throw new Exception("환경설정에 시스템 코드(system_code)가 지정되지 않아 인증에 실패하였습니다.");
                }

                // The expected master key is the MD5 of clsCommon.API_KEY_PREFIX followed by
                // system_code. It depends on nothing per application, so one master key serves
                // every sinch_no. Both sides are trimmed before the exact Equals comparison.
                string strAuth = CryptLib.MD5Encrypt(clsCommon.API_KEY_PREFIX + sSystemCode);
                if (strAuth.Trim().Equals(mstKeydata.Trim()))
                {
                    ReturnInfo.Result = true;
                    ReturnInfo.IsError = false;
                }
                else
                {
                    ReturnInfo.Result = false;
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "서비스 API 인증키가(mst_key) 올바르지 않아 인증에 실패하였습니다.";
                }

            }
            catch (Exception ex)
            {
                ReturnInfo.Result = false;
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = ex.Message;
            }
            return ReturnInfo;
        }

        /// <summary>
        /// 정산관리용 관리자 인증처리
        /// </summary>
        /// <param name="hReqData">관리자 아이디(admin_id), 관리자 패스워드(admin_pwd)</param>
        /// <returns></returns>
        public ProcReturnInfo AuthAdmin(drabetroHashtable hReqData)
        {
            // Uses new ProcReturnInfo rather than InitProcReturnInfo, so the starting values come
            // from the ProcReturnInfo type itself.
            ProcReturnInfo ReturnInfo = new ProcReturnInfo();

            string strQuery = string.Empty;

            // Credentials are matched by counting rows in setcustom with the given admin_id and
            // admin_pwd; the password is compared as stored text inside the query.
            strQuery = "SELECT COUNT(*) FROM setcustom WHERE admin_id = '" + StringLib.AddQuotation(hReqData.GetString("admin_id")) + "' AND admin_pwd='" + StringLib.AddQuotation(hReqData.GetString("admin_pwd")) + "'";

            try
            {
                // This scalar overload takes the event-log flag and timeout but not the extra
                // boolean used in GetSvcKey.
                string sRowCnt = DbUtil.fnGetScalarValue(ref this.sqlMstDbConn, strQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                // Fails when the scalar comes back blank or "0". Any other value counts as a
                // successful login, including "2" when duplicate rows exist.
                if (sRowCnt.Trim() == "" || (sRowCnt.Trim() != "" && sRowCnt.Trim() == "0"))
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "관리자 아이디 또는 패스워드가 맞지 않습니다.";
                }
                else
                {
                    ReturnInfo.IsError = false;
                    ReturnInfo.ReturnMessage = "관리자 로그인 인증완료";
                }
            }
            catch (Exception ex)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = ex.Message;
            }

            return ReturnInfo;
        }

        /// <summary>
        /// 서비스키 조회
        /// </summary>
        /// <param name="hReqData">사업자번호, 관리자Id, 관리자패스워드</param>
        /// <returns></returns>
        public ProcReturnInfo GetSvcKey(drabetroHashtable hReqData)
        {
            // Both keys are trimmed here, because the key derivation in the main overload uses
            // sSinchNo exactly as passed.
            string sSinchNo = hReqData.GetString("sinch_no").Trim();
            string sSaupNo = hReqData.GetString("saup_no").Trim();

            // A blank sinch_no with a non-blank saup_no is resolved to the newest active
            // application for that business number. If both are blank, the empty sinch_no is
            // passed on and fails in the lookups.
            if (sSinchNo.Trim() == "" && sSaupNo.Trim() != "")
            {
                //사업자번호만으로 조회시 sinch_no를 조회한다(만료된 신청번호)
                ProcReturnInfo retSinchNo = this.GetSinchNo(sSaupNo);
                if (!retSinchNo.IsError)
                {
                    sSinchNo = retSinchNo.ReturnValue.ToString();
                }
                else
                {
                    // When the lookup reports an error, the GetSinchNo result, message included,
                    // is returned as is.
                    return retSinchNo;
                }
            }

            string sInputMngId = hReqData.GetString("mng_id").Trim();
            string sInputMngPwd = hReqData.GetString("mng_pwd").Trim();

            // This overload always demands manager credentials. With bIsMngCheck true, a blank
            // mng_id fails with F003, an unknown one with F002, and a wrong password with F004.
            return GetSvcKey(sSinchNo, true, sInputMngId, sInputMngPwd);
        }

        /// <summary>
        /// 서비스키 조회
        /// </summary>
        /// <param name="sSinchNo">신청번호</param>
        /// <param name="bIsMngCheck">관리자 체크여부</param>
        /// <param name="sInputMngId">관리자 Id(직접인증 신청번호도출시에만 사용)</param>
        /// <param name="sInputMngPwd">관리자 Pwd(관리자 체크여부가 Y인 경우에만 사용)</param>
        /// <returns></returns>
        public ProcReturnInfo GetSvcKey(string sSinchNo, bool bIsMngCheck, string sInputMngId, string sInputMngPwd)
        {
            // Runs in three stages, each of which can return early with an ErrCode: first the
            // manager lookup and password check (F001 to F004), then loading the application row
            // (F005, F006), then the state, payment and date rules (F101, F105, F102, F103). Only
            // after all three is the key built.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();

            string strQuery = string.Empty;
            string strResult = string.Empty;
            string sMngGubn = string.Empty;

            #region 관리자 인증
            string strMngName = "";
            string strMngId = "";
            string strMngPwd = "";
            string strMngTel = "";
            string strMngEmail = "";
            string strMngDeptName = "";

            DataSet ds = new DataSet();

            // The manager row is read only when a manager id is given. Otherwise the manager
            // fields stay empty and come back as empty constant columns in the result row.
            if (sInputMngId.Trim() != "")
            {
                strQuery = @" SELECT mng_name, mng_id, mng_pwd, mng_gubn, mng_dept, mng_tel, mng_email FROM accountinfo 
                            WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + @"' 
                             AND mng_id = '" + StringLib.AddQuotation(sInputMngId.Trim()) + "' ";

                strResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);

                if (strResult.Trim() != "1")
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "서비스키 조회 도중 오류가 발생했습니다.(001)";
                    ReturnInfo.ErrCode = "F001";
                    ReturnInfo.SqlQuery = strQuery;
                    ReturnInfo.SqlMessage = strResult;

                    // The event log is written only when m_IsWriteEventLog is exactly "1". The
                    // entry, under the source name "AlriLiaApi", carries the application number,
                    // message, query text and SQL error.
                    if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                    {
                        string strEventLog = "clsAuth>GetSvcKey_Exception : sSinchNo=" + sSinchNo + "\nReturnMessage : " + ReturnInfo.ReturnMessage + "\nSqlQuery : " + ReturnInfo.SqlQuery + "\nSqlMessage : " + ReturnInfo.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", strEventLog);
                    }

                    return ReturnInfo;
                }

                // Exactly one manager row is required; zero rows and duplicate rows for the same
                // sinch_no and mng_id both fail with F002.
                if (ds.Tables[0].Rows.Count != 1)
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "관리자 정보를 조회할 수 없습니다.(001)";
                    ReturnInfo.ErrCode = "F002";
                    ReturnInfo.SqlQuery = strQuery;
                    return ReturnInfo;
                }

                strMngName = ds.Tables[0].Rows[0]["mng_name"].ToString().Trim();
                strMngId = ds.Tables[0].Rows[0]["mng_id"].ToString().Trim();
                strMngPwd = ds.Tables[0].Rows[0]["mng_pwd"].ToString().Trim();
                strMngTel = ds.Tables[0].Rows[0]["mng_tel"].ToString().Trim();
                strMngEmail = ds.Tables[0].Rows[0]["mng_email"].ToString().Trim();
                strMngDeptName = ds.Tables[0].Rows[0]["mng_dept"].ToString().Trim();
            }

            if (bIsMngCheck)
            {
                // A blank strMngId here means either no manager id was supplied or the stored
                // mng_id trims to blank, so a manager check cannot pass without a loaded manager
                // row.
                if (strMngId.Trim() == "")
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "관리자 정보를 조회할 수 없습니다.(002)";
                    ReturnInfo.ErrCode = "F003";
                    return ReturnInfo;
                }

                // ds still holds the manager row here, because strMngId is non-blank only after
                // the lookup above succeeded; moving ds.Clear above this line would leave no row
                // to read. The password check that follows compares the trimmed stored mng_pwd
                // with the trimmed input, case-sensitively.
                sMngGubn = ds.Tables[0].Rows[0]["mng_gubn"].ToString().Trim();

                //관리자패스워드 유효성 체크인 경우
                if (strMngPwd != sInputMngPwd.Trim())
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "관리자 비밀번호가 일치하지 않습니다.";
                    ReturnInfo.ErrCode = "F004";
                    return ReturnInfo;
                }
            }
            #endregion

            // The manager DataSet is no longer needed, because its values were copied into the
            // local strings used in the next query.
            ds.Clear(); ds.Dispose();

            // The one-element ArrayList is the shape GetUserInfo expects, with element 0 being the
            // application DataRow.
            ArrayList aryReturn = new ArrayList();
            //신청일, 개시일 체크

            strQuery =
                @"SELECT  A.sinch_no, A.pay_state, A.first_date, A.start_date, A.end_date, A.pclose_time, A.pclose_ip, A.close_date, 
                 '" + StringLib.AddQuotation(strMngId) + "' AS mng_id,  '" + StringLib.AddQuotation(strMngPwd) + @"' AS mng_pwd, 
                 '" + StringLib.AddQuotation(strMngName) + "' AS mng_name,  '" + StringLib.AddQuotation(strMngDeptName) + @"' AS mng_dept, 
                 '" + StringLib.AddQuotation(strMngTel) + @"' AS mng_tel, '' AS mng_htel, 
                 '" + StringLib.AddQuotation(strMngEmail) + @"' AS mng_email, 
                 
                 A.rct_name, A.rct_tel, A.rct_email, 
                 A.saup_no, B.bupin_name, B.owner_name, B.upte, B.jongmok, B.zip_no, B.zip_addr, A.pack_code, C.pack_name, 
                 A.auth_id, A.sms_key, A.sms_svc_no, A.bill_recv_mode_yn, dbo.TaxBillRemandCnt('" + StringLib.AddQuotation(sSinchNo.Trim()) + @"') as remand_cnt, D.tariff_method, A.curr_state 
                 FROM sinchmst A 
                 LEFT OUTER JOIN bizinf B ON A.sinch_no = b.sinch_no AND A.saup_no = B.saup_no 
                 LEFT OUTER JOIN packagemst C ON A.pack_code = C.pack_code 
                 LEFT OUTER JOIN sinchslv D ON A.sinch_no = D.sinch_no 
                 WHERE A.sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "'";

            // The query echoes the manager values back as constant columns, so a single row
            // carries both application and manager data. remand_cnt comes from the database
            // function dbo.TaxBillRemandCnt, and tariff_method comes from the sinchslv join.
            DataSet ds2 = new DataSet();
            strResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds2);

            if (strResult.Trim() != "1")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "신청정보 조회 도중 오류가 발생하였습니다.(001)";
                ReturnInfo.ErrCode = "F005";
                ReturnInfo.SqlQuery = strQuery;
                ReturnInfo.SqlMessage = strResult;
                return ReturnInfo;
            }

            // Zero rows fail with F006. If the sinchslv join yields several rows, only the first
            // one is checked and returned.
            if (ds2.Tables[0].Rows.Count <= 0)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "신청정보가 존재하지 않습니다.(002)";
                ReturnInfo.ErrCode = "F006";
                ReturnInfo.SqlQuery = strQuery;
                ReturnInfo.SqlMessage = strResult;
                return ReturnInfo;
            }

            // These four values drive the rules below. All are trimmed, and a DBNull column
            // becomes an empty string.
            string curr_state = ds2.Tables[0].Rows[0]["curr_state"].ToString().Trim();
            string start_date = ds2.Tables[0].Rows[0]["start_date"].ToString().Trim();
            string end_date = ds2.Tables[0].Rows[0]["end_date"].ToString().Trim();
            string pay_state = ds2.Tables[0].Rows[0]["pay_state"].ToString().Trim();

            // Only curr_state "1" or "8" passes. Any other value, including blank, fails with
            // F101.
            if (curr_state != "1" && curr_state != "8")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "서비스 신청이 완료되지 않았거나 해지된 계정입니다.";
                ReturnInfo.ErrCode = "F101";
                return ReturnInfo;
            }

            // pay_state "1" fails with F105. Every other pay_state value, blank included, is
            // accepted here.
            if (pay_state == "1")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "입금 확인중인 계정입니다.";
                ReturnInfo.ErrCode = "F105";
                return ReturnInfo;
            }

            strQuery = " SELECT TOP 1 tariff_method, sinch_time FROM sinchslv WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "' ORDER BY sinch_time ASC";
            // Reads only the first sinchslv row by sinch_time. The date window below is enforced
            // only when the returned scalar equals "1"; for any other value, start_date and
            // end_date are not checked at all.
            string sSlvLogCnt = DbUtil.fnGetScalarValue(ref this.sqlMstDbConn, strQuery, false, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

            if (sSlvLogCnt == "1")
            {
                if (start_date != "")
                {
                    // DateTime.Parse uses the current culture and throws on text it cannot parse.
                    // Nothing in this method catches it, so the exception reaches the caller.
                    DateTime dtStartDate = DateTime.Parse(start_date);
                    if (dtStartDate > DateTime.Now)
                    {
                        ReturnInfo.IsError = true;
                        ReturnInfo.ReturnMessage = "아직 서비스가 개시되지 않은 계정입니다.";
                        ReturnInfo.ErrCode = "F102";
                        return ReturnInfo;
                    }
                }

                if (end_date != "")
                {
                    // Compared with DateTime.Now including the time of day. An end_date with no
                    // time part is read as midnight at the start of that day, so F103 applies from
                    // that midnight on, not from the end of the day.
                    DateTime dtEndDate = DateTime.Parse(end_date);
                    if (dtEndDate < DateTime.Now)
                    {
                        ReturnInfo.IsError = true;
                        ReturnInfo.ReturnMessage = "서비스 사용기간이 만료된 계정입니다.";
                        ReturnInfo.ErrCode = "F103";
                        return ReturnInfo;
                    }
                }
            }

            //API KEY 생성
            string sApiKeyPrefix = clsCommon.API_KEY_PREFIX;
            // The service key is the MD5 of sinch_no, then clsCommon.API_KEY_PREFIX, then auth_id
            // from sinchmst. For sinch_no "S1" and auth_id "A9", the hashed text is "S1" + prefix
            // + "A9". sSinchNo is used exactly as passed, so surrounding spaces would change the
            // key.
            string sOriginKey = sSinchNo + sApiKeyPrefix + ds2.Tables[0].Rows[0]["auth_id"].ToString();

            string sSvcKey = CryptLib.MD5Encrypt(sOriginKey);

            // svc_key and mng_gubn are appended to the returned table as new columns, so readers
            // access them like any other column. mng_gubn stays empty unless the manager check
            // ran.
            DataColumn m_svc_key = new DataColumn("svc_key");
            ds2.Tables[0].Columns.Add(m_svc_key);
            ds2.Tables[0].Rows[0]["svc_key"] = sSvcKey;

            DataColumn m_mng_gubn = new DataColumn("mng_gubn");
            ds2.Tables[0].Columns.Add(m_mng_gubn);
            ds2.Tables[0].Rows[0]["mng_gubn"] = sMngGubn;

            aryReturn.Add(ds2.Tables[0].Rows[0]);

            ReturnInfo.Result = true;
            ReturnInfo.ReturnValue = aryReturn;

            return ReturnInfo;
        }

        /// <summary>
        /// 서비스 정보 조회
        /// </summary>
        /// <param name="sSinchNo">신청번호</param>
        /// <returns></returns>
        public ProcReturnInfo GetSvcInfo(string sSinchNo)
        {
            // bill_recv_mode_yn decides where tariff_method comes from. It is read from sinchmst
            // itself when the flag is blank or "Y"; any other value, such as "N", takes it from
            // the first sinchslv row with svctype_code '1'.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();
            ArrayList aryReturn = new ArrayList();
            string strQuery = string.Empty;
            #region 전자세금계산서
            strQuery = "SELECT bill_recv_mode_yn FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + "'";
            string temp = DbUtil.fnGetScalarValue(ref this.sqlMstDbConn, strQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

            // 값이 공백(이전)이거나 Y(계산서)이면, 전자세금계산서 서비스임
            if (temp.Trim() == "" || temp.Trim() == "Y")
            {
                // Both query forms return the same six columns, so callers read the row the same
                // way whichever branch ran. remand_cnt and used_cnt come from the database
                // functions named in the query.
                strQuery = @"SELECT sinch_no, start_date, end_date, tariff_method, 
                                  dbo.TaxBillRemandCnt(A.sinch_no) as remand_cnt, dbo.TaxBillUsedCnt(A.sinch_no) as used_cnt
                            FROM sinchmst A WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + "'";
            }
            else   // N(명세서)이면, 핫빌신청서비스임
            {
                // The derived table B is cross-joined to sinchmst. If no sinchslv row has
                // svctype_code '1', the query returns no rows and the method fails with the (002)
                // message below.
                strQuery = @"SELECT  A.sinch_no, A.start_date, A.end_date, B.tariff_method, 
                                  dbo.TaxBillRemandCnt(sinch_no) as remand_cnt, dbo.TaxBillUsedCnt(sinch_no) as used_cnt
                            FROM sinchmst A, 
                                  (select top 1 tariff_method 
                                   from sinchslv where sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + @"'
                                  and svctype_code = '1'
                                  group by tariff_method) as B
                            WHERE a.sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "'";
            }
            #endregion

            DataSet ds = new DataSet();
            // temp is reused here to hold the fnGetDataSet status, which must trim to "1".
            temp = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);

            if (temp.Trim() != "1")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "신청정보 조회 도중 오류가 발생하였습니다.(001)";
                ReturnInfo.SqlQuery = strQuery;
                ReturnInfo.SqlMessage = temp;
                return ReturnInfo;
            }

            if (ds.Tables[0].Rows.Count <= 0)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "신청정보가 존재하지 않습니다.(002)";
                ReturnInfo.SqlQuery = strQuery;
                ReturnInfo.SqlMessage = temp;
                return ReturnInfo;
            }

            // Only the first row is returned, wrapped in a one-element ArrayList.
            aryReturn.Add(ds.Tables[0].Rows[0]);
            ReturnInfo.Result = true;
            ReturnInfo.ReturnValue = aryReturn;

            return ReturnInfo;
        }

        /// <summary>
        /// 사업자번호로 신청번호(sinch_no) 조회
        /// </summary>
        /// <param name="sSaupNo">사업자번호</param>
        /// <returns></returns>
        public ProcReturnInfo GetSinchNo(string sSaupNo)
        {
            // Hyphens are stripped on both sides, so "12-34" and "1234" match the same stored
            // number. Only rows with curr_state '1' or '8' count, and the inner join to bizinf
            // drops applications that have no business-info row.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();

            string strQuery = string.Empty;
            string strResult = string.Empty;

            try
            {
                DataSet ds = new DataSet();
                strQuery = @"SELECT TOP 1 sinchmst.sinch_no FROM sinchmst INNER JOIN bizinf ON sinchmst.sinch_no = bizinf.sinch_no 
                            WHERE REPLACE(sinchmst.saup_no,'-','') = '" + StringLib.AddQuotation(sSaupNo.Trim().Replace("-", "")) + @"' 
                            AND curr_state in ('1','8')
                            ORDER BY sinch_no DESC ";

                strResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);
                // TOP 1 with ORDER BY sinch_no DESC picks the greatest sinch_no by the column's
                // sort order. If the query status is not "1", neither branch runs and the result
                // keeps the values set by InitProcReturnInfo.
                if (strResult.Trim() == "1" && ds.Tables[0].Rows.Count == 1)
                {
                    ReturnInfo.Result = true;
                    ReturnInfo.ReturnValue = ds.Tables[0].Rows[0]["sinch_no"].ToString().Trim();
                }
                else if (strResult.Trim() == "1" && ds.Tables[0].Rows.Count == 0)
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "서비스가 만료되거나 등록되지 않은 사업자번호입니다.";
                }
            }
            catch (Exception ex)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = ex.Message;
            }

            return ReturnInfo;
        }

        /// <summary>
        /// 데이터 전송전 서비스 상태조회
        /// </summary>
        /// <param name="strKey">사업자번호 또는 신청번호</param>
        /// <param name="isSaupNo">사업자번호여부</param>
        /// <returns></returns>
        public ProcReturnInfo GetServiceInfo(string strKey, bool isSaupNo)
        {
            // Rows with curr_state '9' are excluded. Exactly one remaining row is required, so a
            // business number with two applications that are not '9' fails the lookup.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();

            DataSet ds = new DataSet();
            string strQuery = string.Empty;
            string sResult = string.Empty;

            if (isSaupNo)
            {
                // Business numbers are matched with hyphens removed on both sides, as in
                // GetSinchNo.
                strQuery = @" SELECT pay_state, curr_state, end_date, bill_recv_mode_yn FROM sinchmst 
                            WHERE REPLACE(saup_no,'-','') = '" + StringLib.AddQuotation(strKey.Trim().Replace("-", "")) + @"' 
                            AND curr_state <> '9'";
            }
            else
            {
                strQuery = @" SELECT pay_state, curr_state, end_date, bill_recv_mode_yn FROM sinchmst 
                            WHERE sinch_no = '" + StringLib.AddQuotation(strKey.Trim()) + @"' 
                            AND curr_state <> '9' ";
            }

            sResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);

            if (sResult.Trim() != "1")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "서비스 신청정보 조회 도중 오류가 발생했습니다.(001)";
                ReturnInfo.SqlQuery = strQuery;
                return ReturnInfo;
            }

            if (ds.Tables[0].Rows.Count != 1)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "서비스 신청 정보를 조회할 수 없습니다.";
                ReturnInfo.SqlQuery = strQuery;
                return ReturnInfo;
            }

            string bill_recv_mode_yn = ds.Tables[0].Rows[0]["bill_recv_mode_yn"].ToString().Trim();
            string pay_state = ds.Tables[0].Rows[0]["pay_state"].ToString().Trim();

            // When bill_recv_mode_yn is "Y", the payment, state and end-date checks below are all
            // skipped. Otherwise pay_state must be "2".
            if (bill_recv_mode_yn != "Y" && pay_state != "2")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "결제가 완료되지 않았습니다.";
                return ReturnInfo;
            }

            string curr_state = ds.Tables[0].Rows[0]["curr_state"].ToString().Trim();

            // Outside "Y" mode, curr_state must be "1" or "8".
            if (bill_recv_mode_yn != "Y" && curr_state != "1" && curr_state != "8")
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "서비스 신청이 완료되지 않았습니다.";
                return ReturnInfo;
            }

            // A blank end_date means no end-date limit is applied.
            string strEndDate = ds.Tables[0].Rows[0]["end_date"].ToString().Trim();

            if (bill_recv_mode_yn != "Y" && (strEndDate != null && strEndDate.Trim() != ""))
            {
                // TimeSpan.Days truncates toward zero, so the service fails only once end_date is
                // a full day or more in the past. An end_date 10 hours ago gives Days 0 and still
                // passes; 30 hours ago gives Days -1 and fails. Convert.ToDateTime throws on text
                // it cannot parse, and nothing here catches that.
                TimeSpan def = System.Convert.ToDateTime(strEndDate) - System.DateTime.Now;
                if (def.Days < 0)
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "서비스 기간이 종료되었습니다.";
                    return ReturnInfo;
                }
            }

            // The values were already copied into locals, so clearing the DataSet does not affect
            // the result.
            ds.Clear();

            // The result is a drabetroHashtable holding the four trimmed columns under their
            // column names.
            drabetroHashtable hRtn = new drabetroHashtable();
            hRtn.Add("pay_state", pay_state);
            hRtn.Add("curr_state", curr_state);
            hRtn.Add("end_date", strEndDate);
            hRtn.Add("bill_recv_mode_yn", bill_recv_mode_yn);

            ReturnInfo.Result = true;
            ReturnInfo.ReturnValue = hRtn;

            return ReturnInfo;
        }

        /// <summary>
        /// 자동메일러 설정 정보 SELECT
        /// </summary>
        /// <param name="hGetAutoMail">sinch_no</param>
        /// <returns></returns>
        public ProcReturnInfo GetMailInfo(drabetroHashtable hGetAutoMail)
        {
            // Success needs exactly one sinchsetinfo row, and zero rows set IsError. A failed
            // query or more than one row leaves IsError and Result as InitProcReturnInfo set them.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();

            ArrayList aryReturn = new ArrayList();
            try
            {
                DataSet ds = new DataSet();

                // Only the three mail columns are read; apidoc_modify_yn in the same table is
                // handled by GetApiDocModifyYn.
                string strQuery = @" SELECT tm_refer_email, tm_sender_email, tm_sender_name FROM sinchsetinfo 
                                   WHERE sinch_no = '" + StringLib.AddQuotation(hGetAutoMail.GetString("sinch_no")) + "' ";

                string strResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);

                if (strResult.Trim() == "1" && ds.Tables[0].Rows.Count == 1)
                {
                    ReturnInfo.Result = true;
                    aryReturn.Add(ds.Tables[0].Rows[0]);
                    ReturnInfo.ReturnValue = aryReturn;
                }
                else if (strResult.Trim() == "1" && ds.Tables[0].Rows.Count == 0)
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "메일관련 정보가 없습니다.";
                }
            }
            catch (Exception ex)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = ex.Message;
            }

            return ReturnInfo;
        }

        /// <summary>
        /// 송신 받을 메일정보 UPDATE
        /// </summary>
        /// <param name="hUpdateData">sinch_no, tm_refer_email, tm_sender_email, tm_sender_name</param>
        /// <returns></returns>
        public ProcReturnInfo UpdateMailInfo(drabetroHashtable hUpdateData)
        {
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();
            string strQuery = string.Empty;
            int aff;

            // GetMailInfo's IsError decides between INSERT and UPDATE. No sinchsetinfo row, or an
            // exception inside GetMailInfo, leads to an INSERT. A failed query or duplicate rows
            // there do not set IsError and lead to an UPDATE.
            ReturnInfo = GetMailInfo(hUpdateData);
            if (ReturnInfo.IsError) //신청상품이 가입되어있지 않으면 인서트
            {
                strQuery = @"INSERT INTO sinchsetinfo (sinch_no, tm_refer_email, tm_sender_email, tm_sender_name) VALUES ('";
                strQuery += @"" + StringLib.AddQuotation(hUpdateData.GetString("sinch_no")) + "','";
                strQuery += @"" + StringLib.AddQuotation(hUpdateData.GetString("tm_refer_email")) + "','";
                strQuery += @"" + StringLib.AddQuotation(hUpdateData.GetString("tm_sender_email")) + "','";
                // tm_sender_name arrives URL-encoded and is decoded before it is stored, so "A+B"
                // is stored as "A B". The email fields are stored as given.
                strQuery += @"" + StringLib.AddQuotation(System.Web.HttpUtility.UrlDecode(hUpdateData.GetString("tm_sender_name"))) + "')";
            }
            else //아닐 경우 업데이트
            {
                // The update touches only the columns for which a value was supplied, leaving the
                // others as they are.
                strQuery = "UPDATE sinchsetinfo SET ";
                string strUpdateDataSet = string.Empty;

                // Each column is added only when GetString returns non-null, and a comma is
                // inserted only after a column already in the list.
                if (hUpdateData.GetString("tm_refer_email") != null)
                {
                    strUpdateDataSet += " tm_refer_email = '" + StringLib.AddQuotation(hUpdateData.GetString("tm_refer_email")) + "'";
                }

                if (hUpdateData.GetString("tm_sender_email") != null)
                {
                    if (strUpdateDataSet != string.Empty)
                    {
                        strUpdateDataSet += ", ";
                    }
                    strUpdateDataSet += " tm_sender_email = '" + StringLib.AddQuotation(hUpdateData.GetString("tm_sender_email")) + "'";
                }

                if (hUpdateData.GetString("tm_sender_name") != null)
                {
                    if (strUpdateDataSet != string.Empty)
                    {
                        strUpdateDataSet += ", ";
                    }
                    strUpdateDataSet += " tm_sender_name = '" + StringLib.AddQuotation(System.Web.HttpUtility.UrlDecode(hUpdateData.GetString("tm_sender_name"))) + "'";
                }

                strQuery += strUpdateDataSet;
                strQuery += " WHERE sinch_no = '" + StringLib.AddQuotation(hUpdateData.GetString("sinch_no")) + "'";
            }
            // INSERT and UPDATE are both judged by the affected-row count, and zero or a negative
            // value counts as failure.
            aff = DbUtil.fnExecuteCommand(ref this.sqlMstDbConn, strQuery, this.m_DbCommandTimeout);


            // The result is re-initialised so the GetMailInfo outcome used above does not leak
            // into what the caller sees.
            ReturnInfo = this.InitProcReturnInfo();
            if (aff <= 0)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "사용자 송수신 메일정보 수정 도중 오류가 발생하였습니다.";
                ReturnInfo.SqlQuery = strQuery;
            }
            else
            {
                ReturnInfo.Result = true;
                ReturnInfo.ReturnValue = "메일정보 등록에 성공하였습니다.";
            }

            return ReturnInfo;
        }

        /// <summary>
        /// 사용자 계정정보 변경
        /// </summary>
        /// <param name="hUpdateData">신청번호, 관리자Id, 관리자Pwd, 관리자명, 관리자구분</param>
        /// <returns></returns>
        public ProcReturnInfo UpdateAuthInfo(drabetroHashtable hUpdateData)
        {
            // Updates the manager's row in accountinfo first. When the same sinch_no and mng_id
            // also appear on sinchmst, the name and password are copied there too. mng_gubn is
            // written only to accountinfo.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();

            string strQuery = "UPDATE accountinfo SET ";
            strQuery += " mng_name = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_name")) + "',";
            strQuery += " mng_pwd = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_pwd")) + "',";
            strQuery += " mng_gubn = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_gubn")) + "'";
            strQuery += " WHERE sinch_no = '" + StringLib.AddQuotation(hUpdateData.GetString("sinch_no")) + "'";
            strQuery += " AND mng_id = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_id")) + "'";

            // Zero affected rows, for example an unknown mng_id, marks the result as an error, but
            // the method still goes on to the sinchmst step.
            int aff = DbUtil.fnExecuteCommand(ref this.sqlMstDbConn, strQuery, this.m_DbCommandTimeout);
            if (aff <= 0)
            {
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = "사용자 정보 수정 도중 오류가 발생하였습니다.";
                ReturnInfo.SqlQuery = strQuery;
            }
            else
            {
                ReturnInfo.Result = true;
            }

            // The join on s.mng_id finds rows only for the manager stored on sinchmst, which is
            // how the code tells the primary manager apart from added ones.
            strQuery = "SELECT * FROM sinchmst s INNER JOIN accountinfo a ON a.sinch_no = s.sinch_no ";
            strQuery += " WHERE s.sinch_no = '" + StringLib.AddQuotation(hUpdateData.GetString("sinch_no")) + "'";
            strQuery += " AND s.mng_id = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_id")) + "'";

            DataSet ds = new DataSet();
            string g_ReturnString = string.Empty;
            g_ReturnString = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);

            if (g_ReturnString != "1")  // sinch msg오류이면 슬루션이 없으므로 구지 업데이트 안함
            {
                ReturnInfo.Result = true;
                ReturnInfo.ReturnMessage = "사용자 정보 수정 도중 오류가 발생하였습니다.";
                ReturnInfo.SqlQuery = strQuery;
            }
            else if (ds.Tables[0].Rows.Count > 0)  // 추가 담당자는 sinchmst 에 행이 없으므로 수정하지 않음
            {
                strQuery = "UPDATE sinchmst SET ";
                strQuery += " mng_name = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_name")) + "',";
                strQuery += " mng_pwd = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_pwd")) + "' ";
                strQuery += " WHERE sinch_no = '" + StringLib.AddQuotation(hUpdateData.GetString("sinch_no")) + "'";
                strQuery += " AND mng_id = '" + StringLib.AddQuotation(hUpdateData.GetString("mng_id")) + "'";

                // A failure in this second update sets IsError even when the first update
                // succeeded; Result is not reset.
                aff = DbUtil.fnExecuteCommand(ref this.sqlMstDbConn, strQuery, this.m_DbCommandTimeout);
                if (aff <= 0)
                {
                    ReturnInfo.IsError = true;
                    ReturnInfo.ReturnMessage = "마스터사용자 정보 수정 도중 오류가 발생하였습니다.";
                    ReturnInfo.SqlQuery = strQuery;
                }
                else
                {
                    ReturnInfo.Result = true;
                }
            }
            return ReturnInfo;
        }


        /// <summary>
        /// 데모용 SSO 로그인체크
        /// </summary>
        public void SignOnForDemo()
        {
        }

        /// <summary>
        /// 비밀번호 찾기하기
        /// </summary>
        public void FindPassword()
        {
        }

        /// <summary>
        /// 아이디 저장쿠키 저장
        /// </summary>
        public void GetSavedId()
        {

        }

        /// <summary>
        /// JSON String으로 넘어오는 Provider의 OID
        /// </summary>
        /// <returns></returns>
        public void GetProviderOid()
        {

        }

        public void GetProvider()
        {

        }

        /// <summary>
        /// 관리DB에서 Username, Password, DatabaseName 검색하여 반환
        /// </summary>
        /// <param name="sSinchNo">신청번호</param>
        /// <returns></returns>
        public ProcReturnInfo GetDbInfo(string sSinchNo)
        {
            // Finds the application's database server through sinchmst.svr_code and svrinfo.
            // Exactly one row is required. Because of the left join, a missing svrinfo row still
            // yields one row, with empty server fields.
            ProcReturnInfo ReturnInfo = this.InitProcReturnInfo();

            DataSet ds = new DataSet();
            string strQuery = string.Empty;
            string strResult = string.Empty;

            try
            {
                strQuery = @" SELECT A.svr_code, B.svr_name, B.svr_ip, B.db_datafile_path, B.db_logfile_path, B.login_id, B.login_pwd, B.svr_port 
                             FROM sinchmst A LEFT OUTER JOIN svrinfo B ON A.svr_code = B.svr_code 
                             WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + "'";

                strResult = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, strQuery, ref ds);

                if (strResult.Trim() != "1")
                {
                    throw new Exception("DB접속정보 조회도중 오류가 발생하였습니다.(001)");
                }

                if (ds.Tables[0].Rows.Count != 1)
                {
                    throw new Exception("DB접속정보를 조회할 수 없습니다.");
                }

                UserDbInfo udtUserDbInfo;
                udtUserDbInfo = new UserDbInfo();
                udtUserDbInfo.UserDbServer = ds.Tables[0].Rows[0]["svr_ip"].ToString().Trim();
                udtUserDbInfo.UserDbPort = ds.Tables[0].Rows[0]["svr_port"].ToString().Trim();
                // The database name is not stored but built from the trimmed sinch_no, so sinch_no
                // "1001" gives "tax1001".
                udtUserDbInfo.UserDbName = "tax" + sSinchNo.Trim();
                udtUserDbInfo.UserDbUser = ds.Tables[0].Rows[0]["login_id"].ToString().Trim();
                udtUserDbInfo.UserDbPwd = ds.Tables[0].Rows[0]["login_pwd"].ToString().Trim();

                udtUserDbInfo.ServerName = ds.Tables[0].Rows[0]["svr_name"].ToString().Trim();
                udtUserDbInfo.DataFilePath = ds.Tables[0].Rows[0]["db_datafile_path"].ToString().Trim();
                udtUserDbInfo.LogFilePath = ds.Tables[0].Rows[0]["db_logfile_path"].ToString().Trim();

                ReturnInfo.Result = true;
                ReturnInfo.ReturnValue = udtUserDbInfo;

            }
            catch (Exception ex)
            {
                // Thrown validation errors and database exceptions both end up here, with the
                // query text attached.
                ReturnInfo.IsError = true;
                ReturnInfo.ReturnMessage = ex.Message;
                ReturnInfo.SqlQuery = strQuery;
            }

            return ReturnInfo;
        }

        /// <summary>
        /// 부서명에서 지역코드만 추출하는 Function. 
        /// Ex) 영남지사일경우 "영남"만 
        ///     충청지사일경우 "충청"만 추출
        /// </summary>
        /// <param name="matchString"></param>
        /// <returns></returns>
        [SqlFunction(IsDeterministic = true, IsPrecise = true)]
        public static SqlString ExtractAreaCode(string matchString)
        {
            return (SqlString)"";
        }

        /// <summary>
        /// API문서 Modify(국세청API Gateway)항목 표기여부 조회
        /// </summary>
        /// <param name="sSinchNo"></param>
        /// <returns></returns>
        public ProcReturnInfo GetApiDocModifyYn(string sSinchNo)
        {
            // Uses new ProcReturnInfo rather than InitProcReturnInfo.
            ProcReturnInfo returnMessage = new ProcReturnInfo();

            string _query = string.Empty;
            try
            {
                _query = @" SELECT apidoc_modify_yn FROM sinchsetinfo WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + @"' ";

                DataSet ds = new DataSet();
                string resultValue1 = DbUtil.fnGetDataSet(ref this.sqlMstDbConn, _query, ref ds);

                if (resultValue1 != "1")
                {
                    // A query status other than "1" is thrown as the exception message, so the
                    // caller sees the raw database error text.
                    throw (new Exception(resultValue1));
                }

                // When there is no sinchsetinfo row, or more than one, the flag defaults to "Y".
                string ApiDocModifyYn = "Y";
                if (ds.Tables[0].Rows.Count == 1)
                {
                    ApiDocModifyYn = ds.Tables[0].Rows[0]["apidoc_modify_yn"].ToString().Trim();
                }

                returnMessage.Result = true;
                returnMessage.ReturnValue = ApiDocModifyYn;

                return returnMessage;
            }
            catch (Exception ex)
            {
                returnMessage.IsError = true;
                returnMessage.ReturnMessage = ex.Message;
                returnMessage.SqlQuery = _query;
            }
            finally
            {
                // finally runs after both the return inside try and the catch, so DisposeClass is
                // called on every exit from this method.
                this.DisposeClass();
            }

            return returnMessage;
        }

        /// <summary>
        /// API문서 Modify(국세청API Gateway)항목 표기 처리
        /// </summary>
        /// <param name="sSinchNo"></param>
        /// <param name="sModifyYn"></param>
        /// <returns></returns>
        public ProcReturnInfo SetApiDocModifyYn(string sSinchNo, string sModifyYn)
        {
            // Any value other than "N" after trimming is stored as "Y", so "n" or "" becomes "Y".
            ProcReturnInfo returnMessage = new ProcReturnInfo();

            string _query = string.Empty;
            try
            {
                _query = @" SELECT COUNT(*) FROM sinchsetinfo WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + @"' ";

                string cnt = DbUtil.fnGetScalarValue(ref this.sqlMstDbConn, _query
                                                               , this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                // The count comes back as a string and is compared with "0"; an existing row is
                // updated, otherwise a new one is inserted.
                if (cnt != "0")
                {
                    _query = @" UPDATE sinchsetinfo SET apidoc_modify_yn = '" + (sModifyYn.Trim() == "N" ? "N" : "Y") + @"'
                                 WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + @"' ";
                }
                else
                {
                    // The inserted row has empty mail fields, which GetMailInfo will then find as
                    // an existing row.
                    _query = @" INSERT INTO sinchsetinfo(sinch_no, tm_refer_email, tm_sender_email, tm_sender_name, apidoc_modify_yn)
                                 SELECT '" + StringLib.AddQuotation(sSinchNo) + @"', '','','','" 
                                           + (sModifyYn.Trim() == "N" ? "N" : "Y") + @"' ";
                }

                int rowCnt = DbUtil.fnExecuteCommand(ref this.sqlMstDbConn, _query, this.m_DbCommandTimeout);

                // Exactly one affected row is required. If several sinchsetinfo rows share the
                // sinch_no, the UPDATE still changes all of them but this method reports an error.
                if (rowCnt != 1)
                {
                    throw (new Exception("처리 도중 오류가 발생하였습니다."));
                }

                returnMessage.Result = true;

                return returnMessage;
            }
            catch (Exception ex)
            {
                returnMessage.IsError = true;
                returnMessage.ReturnMessage = ex.Message;
                returnMessage.SqlQuery = _query;
            }
            finally
            {
                // As in GetApiDocModifyYn, DisposeClass runs on every exit, including the early
                // return after success.
                this.DisposeClass();
            }

            return returnMessage;
        }
    }
}
