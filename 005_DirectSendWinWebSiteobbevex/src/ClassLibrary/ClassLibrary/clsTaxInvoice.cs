/*
 * Submits tax invoice documents to the agent at the NTS agent URL for one sinch number and keeps
 * the per-document submission rows in step. ReqNTS runs SQL checks on the chosen document keys,
 * builds a TaxInvoiceList XML through CreateTaxInvoiceXml and clsMakeTaxInvoice, posts it
 * base64-encoded, and for each signed issue id inserts an ntstaxinvoice row on the own connection
 * and on the connections found by reverse_sinch_no and cnsgn_sinch_no. RecvReceipt and RecvResult
 * then decode the agent's callbacks and move those rows' return_state from '1' to '2' and then
 * '3'; DelNts archives and deletes a row and gives the document a new issue id. All agent traffic
 * goes through the GetRequest overloads, which post form fields built by makeParam and return the
 * raw response text. The constructor must run first: it normalises the URLs, opens the master
 * connection, creates the function and service helpers and loads the environment row whose
 * system_code ReqNTS sends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Xml;
using System.Net;
using System.IO;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// Each instance is bound to one caller-supplied document connection (sqlConn) and one sinch
    /// number. The checking, sending and receiving methods report through ProcReturnInfo: Result
    /// carries the pass/fail answer and IsError marks exceptions and transport failures.
    /// </summary>
    public class clsTaxInvoice : clsBaseClass
    {
        //기본변수
        private string m_MasterDbHost;
        private string m_MasterDbPort;
        private string m_MasterDbUser;
        private string m_MasterDbPwd;
        private string m_MasterDbName;

        /// <summary>
        /// The sinch number is written into event log text and appended to the return URL that
        /// ReqNTS sends. When it equals "000001", the extra "AlriLiaApi_Debug_MIT" event log
        /// entries are written.
        /// </summary>
        private string m_sSinchNo;
        /// <summary>
        /// Sent as the ntsId form field by GetIssueId and by ReqNTS.
        /// </summary>
        private string m_sNTSID;
        /// <summary>
        /// After the constructor runs, this always ends in "/" so that GetRequest can append a page
        /// name directly. ValidateIdn and CheckIdn derive a certificate URL from it by text
        /// replacement.
        /// </summary>
        private string m_sNTSAgentUrl;
        /// <summary>
        /// Stays null when the constructor gets no mail agent URL; only GetAspEmailList reads it.
        /// </summary>
        private string m_sMailAgentUrl;
        /// <summary>
        /// A copy of siteUrl with a guaranteed trailing slash. ReqNTS builds the return URL it
        /// sends to the agent from it.
        /// </summary>
        private string m_sAPISiteUrl;

        /// <summary>
        /// The environment settings row loaded at the end of the constructor. ReqNTS reads its
        /// system_code column, so the constructor throws rather than leave this unset.
        /// </summary>
        private DataRow m_drEnvSetInf;

        //Function/Service
        private clsFunction function;
        /// <summary>
        /// Built over the master connection. Its GetDbInfoBySinchNo resolves the extra connections
        /// for the reverse and consignor documents in ReqNTS, RecvReceipt and RecvResult.
        /// </summary>
        private clsService service;

        //변수 추가
        private String m_MailTemplatePath = "";
        private String m_SiteUrl = "";
        /// <summary>
        /// The value "1" turns on the "AlriLiaApi" event log entries written in the catch blocks.
        /// It is also passed to every DbUtil call that takes it.
        /// </summary>
        private String m_IsWriteEventLog = "";
        private String m_UserDbTimeout = "";
        private String m_SmtpServer;
        private String m_SmtpUserName;
        private String m_SmtpUserPwd;
        private String m_LogFilePath = "";
        private String m_CreateTableScriptFile = "";
        private String m_SpScriptFilePath = "";
        private String m_DbSelectYn = "";
        private String m_DbSelectId = "";
        /// <summary>
        /// Passed to the DbUtil scalar, single-row and transactional command calls, and to
        /// clsFunction and clsService.
        /// </summary>
        private String m_DbCommandTimeout = "";

        /// -------------------------------------------------------------------
        /// <summary>
        /// 생성자
        /// </summary>
        /// -------------------------------------------------------------------
        public clsTaxInvoice(  String sSinchNo
                             , SqlConnection DbConn
                             , string masterDbHost
                             , string masterDbPort
                             , string masterDbUser
                             , string masterDbPwd
                             , string masterDbName
                             , string mailTemplatePath
                             , string siteUrl
                             , string isWriteEventLog
                             , string userDbTimeout
                             , string smtpServer
                             , string smtpUserName
                             , string smtpUserPwd
                             , string logFilePath
                             , string createTableScriptFile
                             , string spScriptFilePath
                             , string dbSelectYn
                             , string dbSelectId
                             , string ntsId
                             , string ntsAgentUrl
                             , string mailAgentUrl
                             , string dbCommandTimeout )
        {
            // The constructor only stores its settings, normalises URLs and builds the helpers.
            // Every later method depends on sqlConn, the helpers and m_drEnvSetInf being set here.
            m_MasterDbHost = masterDbHost;
            m_MasterDbPort = masterDbPort;
            m_MasterDbUser = masterDbUser;
            m_MasterDbPwd = masterDbPwd;
            m_MasterDbName = masterDbName;

            m_MailTemplatePath = mailTemplatePath;
            m_SiteUrl = siteUrl;


            m_IsWriteEventLog = isWriteEventLog;
            m_UserDbTimeout = userDbTimeout;

            m_SmtpServer = smtpServer;
            m_SmtpUserName = smtpUserName;
            m_SmtpUserPwd = smtpUserPwd;

            m_LogFilePath = logFilePath;
            m_CreateTableScriptFile = createTableScriptFile;
            m_SpScriptFilePath = spScriptFilePath;

            m_DbSelectYn = dbSelectYn;
            m_DbSelectId = dbSelectId;

            m_DbCommandTimeout = dbCommandTimeout;

            // The caller's connection becomes the document connection that the checks, inserts and
            // updates run on. DisposeClass does not close it, so its lifetime stays with the
            // caller.
            sqlConn = DbConn;
            m_sSinchNo = sSinchNo;

            m_sNTSID = ntsId;
            m_sNTSAgentUrl = ntsAgentUrl;

            // ntsAgentUrl must not be null because Trim is called on it. A value such as "abc"
            // becomes "abc/", and "abc/ " already passes the check after Trim, so it is left as
            // is.
            if (!m_sNTSAgentUrl.Trim().EndsWith("/"))
            {
                m_sNTSAgentUrl += "/";
            }

            // mailAgentUrl is optional. When it is null the field stays null and the slash step
            // below is skipped.
            if (null != mailAgentUrl)
            {
                m_sMailAgentUrl = mailAgentUrl;
            }

            if (null != m_sMailAgentUrl && !m_sMailAgentUrl.Trim().EndsWith("/"))
            {
                m_sMailAgentUrl += "/";
            }


            // siteUrl must not be null because Trim is called on it. It keeps its raw form in
            // m_SiteUrl for clsFunction and gets a trailing slash only in this copy.
            m_sAPISiteUrl = siteUrl;
            if (!m_sAPISiteUrl.Trim().EndsWith("/"))
            {
                m_sAPISiteUrl += "/";
            }

            //Function Component초기화
            function = new clsFunction(  m_MasterDbHost
                                       , m_MasterDbPort
                                       , m_MasterDbUser
                                       , m_MasterDbPwd
                                       , m_MasterDbName
                                       , m_MailTemplatePath
                                       , m_SiteUrl
                                       , m_IsWriteEventLog
                                       , m_UserDbTimeout
                                       , m_LogFilePath
                                       , m_DbCommandTimeout 
                                       , m_SmtpServer
                                       , m_SmtpUserName
                                       , m_SmtpUserPwd );

            // The master connection comes from clsFunction and is handed to clsService, so it must
            // be opened before the service is constructed. DisposeClass closes it.
            sqlMstConn = function.InitMasterDbConn(  m_MasterDbHost
                                                   , m_MasterDbPort
                                                   , m_MasterDbUser
                                                   , m_MasterDbPwd
                                                   , m_MasterDbName );

            service = new clsService(  sqlMstConn
                                     , m_MasterDbHost
                                     , m_MasterDbPort
                                     , m_MasterDbUser
                                     , m_MasterDbPwd
                                     , m_MasterDbName
                                     , m_SmtpServer
                                     , m_SmtpUserName
                                     , m_SmtpUserPwd
                                     , m_LogFilePath
                                     , m_CreateTableScriptFile
                                     , m_SpScriptFilePath
                                     , m_DbSelectYn
                                     , m_DbSelectId
                                     , m_IsWriteEventLog
                                     , m_DbCommandTimeout );

            // The environment row is loaded last, after the helpers exist. A failure here throws
            // the helper's message out of the constructor, so no instance exists without
            // m_drEnvSetInf.
            ProcReturnInfo retInf = function.GetEnvSetInf();
            if (retInf.IsError)
            {
                throw new Exception(retInf.ReturnMessage);
            }
            // The as-cast leaves the field null if the helper returns something other than a
            // DataRow. ReqNTS would then fail when it reads system_code.
            m_drEnvSetInf = retInf.ReturnValue as DataRow;
        }

        /// -------------------------------------------------------------------
        /// <summary>
        /// 소멸자
        /// </summary>
        /// -------------------------------------------------------------------
        ~clsTaxInvoice()
        {
            // The finalizer runs the same release steps as an explicit DisposeClass call.
            DisposeClass();
        }
        #region 자원해제

        /// <summary>
        /// Closes and disposes the master connections and then asks the function and service
        /// helpers to release their own resources. Each step is guarded by a null check, so it can
        /// run when the constructor stopped part way. The caller-owned sqlConn is left untouched.
        /// </summary>
        public void DisposeClass()
        {
            if (null != this.sqlMstConn)
            {
                this.sqlMstConn.Close();
                this.sqlMstConn.Dispose();
            }

            if (null != this.sqlMstDbConn)
            {
                this.sqlMstDbConn.Close();
                this.sqlMstDbConn.Dispose();
            }

            if (null != this.function)
            {
                this.function.DisposeClass();
            }

            if (null != this.service)
            {
                this.service.DisposeClass();
            }
        }

        #endregion

        #region xml 생성 함수

        /// <summary>
        /// Uses the current time as the issue date. MakeTaxInvoice calls this overload.
        /// </summary>
        public ProcReturnInfo CreateTaxInvoiceXml(string[] aDocKeys)
        {
            return this.CreateTaxInvoiceXml(aDocKeys, DateTime.Now);
        }

        /// <summary>
        /// Builds one TaxInvoiceList document covering all requested keys. On success ReturnValue
        /// is a hashtable with "xmldoc", the XmlDocument, and "ntsprocinfo", a Dictionary from
        /// issue id to a hashtable of "issueid", "master" (the DataRow) and "slave" (the detail
        /// rows). ReqNTS reads both entries to match agent results back to documents. Any failure,
        /// including one from GetIssueId, is caught and returned with IsError set, the last query
        /// and the last DbUtil message.
        /// </summary>
        public ProcReturnInfo CreateTaxInvoiceXml(string[] aDocKeys, DateTime issueDate)
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            string sQuery = "";
            string sSqlQuery = "";
            string sSqlMessage = "";

            try
            {
                #region 문서정보 가져오기
                // Blank keys are dropped while joining, so { "12", " ", "34" } becomes "12,34".
                // MakeSafeKeyList then keeps only numeric parts, which go straight into the IN
                // list.
                string strDocKeys = "";
                int iLoop = 0;
                for (iLoop = 0; iLoop < aDocKeys.Length; iLoop++)
                {
                    if (aDocKeys[iLoop].Trim() != "")
                    {
                        if (strDocKeys.Trim() != "")
                        {
                            strDocKeys += ",";
                        }
                        strDocKeys += aDocKeys[iLoop].Trim();
                    }
                }
                // If no key survives, the list is empty and the IN () clause below cannot run. The
                // method then ends in its catch with IsError set.
                strDocKeys = MakeSafeKeyList(strDocKeys);

                string sDocTable = DOC_MASTER_TABLE;
                string sConsignTable = CONSIGN_TABLE;

                // Master rows are read with their optional consignor columns. consign_yn is 'Y'
                // for surtax_gubn '4' or '5' and 'N' otherwise. Only doc_gubn '1' or '2' rows are
                // included, and rows come back in dockey order.
                sQuery = " SELECT d.*, "
                       + "        c.consignor_regist_no, c.consignor_jong_mng_no, c.consignor_firm_name, c.consignor_owner_name, "
                       + "        c.consignor_zip_no, c.consignor_addr, c.consignor_upte, c.consignor_jongmok, c.consignor_mng_name, "
                       + "        c.consignor_mng_tel, c.consignor_mng_htel, c.consignor_mng_email, c.consignor_mng_name2, c.consignor_mng_tel2, "
                       + "        c.consignor_mng_htel2, c.consignor_mng_email2, c.consignor_mng_selgubn, c.consignor_rmk, "
                       + "        (CASE d.surtax_gubn WHEN '4' THEN 'Y' "
                       + "                             WHEN '5' THEN 'Y' "
                       + "                             ELSE 'N' END) AS consign_yn "
                       + "   FROM " + sDocTable + " d "
                       + "   LEFT OUTER JOIN " + sConsignTable + " c ON d.dockey = c.dockey "
                       + "  WHERE d.dockey IN (" + strDocKeys + ") "
                       + "    AND doc_gubn IN ('1','2') "
                       + "  ORDER BY dockey ASC ";

                DataSet dsDoc = new DataSet();
                sSqlMessage = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref dsDoc);
                // DbUtil.fnGetDataSet returns "1" on success. Any other text, or zero master rows,
                // aborts the whole batch; a partial set of rows is accepted, though.
                if (sSqlMessage.Trim() != "1")
                {
                    throw new Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(001)");
                }
                else if (dsDoc.Tables[0].Rows.Count <= 0)
                {
                    throw new Exception("문서 정보를 가져오지 못했습니다.(001)");
                }

                string sSubTable = DOC_SLAVE_TABLE;

                // All detail rows for the batch are read in one query and split per document below
                // with DataTable.Select.
                sQuery = " SELECT * "
                       + "   FROM " + sSubTable
                       + "  WHERE dockey IN (" + strDocKeys + ") "
                       + "  ORDER BY sid ASC ";

                DataSet dsSub = new DataSet();
                sSqlMessage = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref dsSub);
                if (sSqlMessage.Trim() != "1")
                {
                    throw new Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(002)");
                }
                #endregion

                #region xml 신고데이터 생서
                Dictionary<string, drabetroHashtable> dicNtsProcInfo = new Dictionary<string, drabetroHashtable>();

                //TaxInvoiceList Node 생성
                XmlDocument xDoc = new XmlDocument();
                // The XML declaration is appended first, so ChildNodes[1] below is the
                // TaxInvoiceList element.
                xDoc.AppendChild(xDoc.CreateXmlDeclaration("1.0", "utf-8", ""));

                XmlNode xNodeTaxInvoiceList = xDoc.CreateElement("TaxInvoiceList");
                xDoc.AppendChild(xNodeTaxInvoiceList);

                int iLoop1 = 0;
                for (iLoop1 = 0; iLoop1 < dsDoc.Tables[0].Rows.Count; iLoop1++)
                {
                    DataRow drMaster = dsDoc.Tables[0].Rows[iLoop1];
                    // dockey is used unquoted in the Select filter. This works because the keys in
                    // the IN list are numeric.
                    DataRow[] drSub = dsSub.Tables[0].Select("dockey=" + drMaster["dockey"].ToString().Trim(), "sid ASC");

                    #region issueId를 생성
                    // An issue id already stored on the master row is reused. Otherwise one is
                    // requested from the agent, using dp_date with its dots removed; a yyyy.MM.dd
                    // value becomes eight digits.
                    string sIssueId = drMaster["issue_id"].ToString().Trim();

                    if (sIssueId.Trim() == "")
                    {
                        ProcReturnInfo procIssueIdInfo = GetIssueId(drMaster["dp_date"].ToString().Trim().Replace(".", ""));
                        if (procIssueIdInfo.IsError)
                        {
                            throw new Exception(procIssueIdInfo.ReturnMessage);
                        }
                        sIssueId = procIssueIdInfo.ReturnValue.ToString();
                    }
                    #endregion

                    #region xml 생성
                    // clsMakeTaxInvoice builds the per-document XML from the master row, its
                    // detail rows, the issue id and the issue date. Its InnerXml is base64-encoded
                    // in UTF-8, so each Data element carries one complete invoice document.
                    clsMakeTaxInvoice xTaxInvoice = new clsMakeTaxInvoice(sIssueId, drMaster, drSub, issueDate);
                    XmlDocument xTaxInvoiceDoc = xTaxInvoice.MakeTaxInvoiceXml();


                    // 미리 Base64로 인코딩
                    string base64 = StringLib.Base64Encode(xTaxInvoiceDoc.InnerXml, "UTF-8");

                    //TaxInvoice Node 생성
                    XmlNode xNodeTaxInvoice = xDoc.CreateElement("TaxInvoice");

                    XmlNode xNodeData = xDoc.CreateElement("Data");
                    // The element is named Sync but holds the taxasp_email value. It is appended
                    // empty when the row has no email, so every TaxInvoice element has both a Data
                    // and a Sync child.
                    XmlNode xNodeTaxAspEmail = xDoc.CreateElement("Sync");

                    // InnerXml is used so that the CDATA markup is parsed into a CDATA section.
                    // The base64 alphabet contains no "]]>", so the payload cannot break the
                    // section.
                    xNodeData.InnerXml = "<![CDATA[" + base64 + "]]>";

                    if (drMaster["taxasp_email"] != null && drMaster["taxasp_email"].ToString().Trim() != "")
                    {
                        xNodeTaxAspEmail.InnerXml = "<![CDATA[" + drMaster["taxasp_email"].ToString().Trim() + "]]>";
                    }

                    //Node TaxInvoice에 data node를 넣음
                    xNodeTaxInvoice.AppendChild(xNodeData);
                    xNodeTaxInvoice.AppendChild(xNodeTaxAspEmail);
                    
                    xDoc.ChildNodes[1].AppendChild(xNodeTaxInvoice);
                    #endregion

                    drabetroHashtable hTaxInfo = new drabetroHashtable();
                    hTaxInfo.Add("issueid", sIssueId);
                    hTaxInfo.Add("master", drMaster);
                    hTaxInfo.Add("slave", drSub);
                    // Dictionary.Add throws on a repeated issue id. Two rows carrying the same
                    // stored issue_id therefore fail the whole call through the catch.
                    dicNtsProcInfo.Add(sIssueId, hTaxInfo);
                }    
                #endregion

                drabetroHashtable hReturnData = new drabetroHashtable();
                hReturnData.Add("xmldoc", xDoc);
                hReturnData.Add("ntsprocinfo", dicNtsProcInfo);

                // Result is set only after every row has been converted; a single failing row
                // leaves no partial document.
                procRetInfo.Result = true;
                procRetInfo.ReturnValue = hReturnData;
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message;
                procRetInfo.SqlQuery = sQuery;
                procRetInfo.SqlMessage = sSqlMessage;

                // The event log entry is written only when m_IsWriteEventLog is "1". The returned
                // ProcReturnInfo carries the same details in every case.
                if (null != this.m_IsWriteEventLog
                && "1" == this.m_IsWriteEventLog)
                {

                    string sDbgMsg = "clsTaxInvoice>CreateTaxInvoiceXml : "
                                   + "\nReturnMessage : " + procRetInfo.ReturnMessage
                                   + "\nSqlQuery : " + procRetInfo.SqlQuery
                                   + "\nSqlMessage : " + procRetInfo.SqlMessage;

                    EventLog.WriteEntry("AlriLiaApi", sDbgMsg);
                }
            }

            return procRetInfo;
        }
        #endregion

        #region IssueId 생성

        /// <summary>
        /// Asks the agent's issueid page for a new issue id for the given date-time text, sending
        /// ntsId and the text with its dots removed. There is no try block: a response that is not
        /// XML, or that lacks /GenerateIssueId/IssueId, throws to the caller. CreateTaxInvoiceXml
        /// and DelNts both catch such exceptions. A transport failure comes back as IsError
        /// instead.
        /// </summary>
        public ProcReturnInfo GetIssueId(string sIssueDateTime)
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            string sProcPage = "issueid.drabetro";

            drabetroHashtable hParamData = new drabetroHashtable();
            hParamData.Add("ntsId", this.m_sNTSID);
            hParamData.Add("issueDateTime", sIssueDateTime.Trim().Replace(".", ""));

            ProcReturnInfo procReqNTS = GetRequest(sProcPage, hParamData);
            if (procReqNTS.IsError)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = procReqNTS.ReturnMessage;
                return procRetInfo;
            }

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(procReqNTS.ReturnValue.ToString());

            XmlNode nodeIssueId = xDoc.SelectSingleNode("/GenerateIssueId/IssueId");
            string issueId = nodeIssueId.InnerText.Trim();

            procRetInfo.Result = true;
            procRetInfo.ReturnValue = issueId;

            return procRetInfo;
        }
        #endregion

        #region 국세청 데이터 중복체크

        // 이미 국세청에 보낸 문서인지 확인하는 부분
        public ProcReturnInfo CheckNtsTaxDoc(string sBuyGubn, string sDocKey)
        {
            // Checks a single dockey. When sBuyGubn is "0" it queries DOC_NTSTAXINVOICE_TABLE, and
            // for any other value BUYDOC_NTSTAXINVOICE_TABLE. A count other than "0" gives Result
            // false, meaning a submission row already exists. Callers loop over keys and stop at
            // the first hit.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT COUNT(*) FROM " + (sBuyGubn == "0" ? DOC_NTSTAXINVOICE_TABLE : BUYDOC_NTSTAXINVOICE_TABLE)
                              + "  WHERE dockey = " + MakeSafeKeyList(sDocKey) + " ";
                string sDbRet = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                // The scalar comes back as text, so the check compares against "0". An empty or
                // failed result is treated as "already exists" rather than as clear.
                if (sDbRet.Trim() != "0")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "이미 신고처리된 문서입니다.";
                }
                else
                {
                    procRetInfo.Result = true;
                }
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }
        #endregion

        #region 위탁자/폐기문서 중복체크

        // 위탁자 문서인지 체크
        public ProcReturnInfo CheckCnsgn(string sBuyGubn, string sDocKeys)
        {
            // Fails the whole key list when any listed document has cnsgn_gubn '1'. When sBuyGubn
            // is "0" the DOC_ master table is used, and for any other value the BUYDOC_ table.
            // Database exceptions set IsError instead of Result.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT COUNT(*) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                              + "  WHERE dockey IN (" + MakeSafeKeyList(sDocKeys) + ") AND cnsgn_gubn = '1' ";
                string sDbRet = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                if (sDbRet.Trim() != "0")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "위탁자는 국세청신고가 불가능합니다.";
                }
                else
                {
                    procRetInfo.Result = true;
                }
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }

        // 폐기문서인지 체크
        public ProcReturnInfo CheckDelDoc(string sBuyGubn, string sDocKeys)
        {
            // Fails the list when any document has proc_state 'D'. It uses the same table choice
            // and result convention as CheckCnsgn.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT COUNT(*) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                              + "  WHERE dockey IN (" + MakeSafeKeyList(sDocKeys) + ") AND proc_state = 'D' ";
                string sDbRet = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                if (sDbRet.Trim() != "0")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "이미 폐기된 문서입니다.";
                }
                else
                {
                    procRetInfo.Result = true;
                }
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }

        #endregion

        #region 작성일 체크
        // 공급일의 형식 체크(yyyy.mm.dd)
        public ProcReturnInfo CheckDpDate(string sBuyGubn, string sDocKeys)
        {
            // Runs two checks in turn and stops at the first failure. ReturnValue "001" means
            // dp_date is missing, is not exactly 10 characters, or has a year part below 2010.
            // ReturnValue "002" means a well-formed dp_date lies after the database server's
            // current time. Result true means both counts were zero. A dp_date whose first four
            // characters are not digits makes the CONVERT in the first query fail, which ends in
            // the catch with IsError set.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT COUNT(*) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                              + "  WHERE dockey IN (" + MakeSafeKeyList(sDocKeys) + ") "
                              + "  AND (LEN(ISNULL(dp_date,'')) <> 10 OR CONVERT(INT, SUBSTRING(dp_date,1,4)) < 2010) ";
                string sDbRet = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                if (sDbRet.Trim() != "0")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "작성일자가 2010년 이전이거나 형식이 잘못된 문서입니다.";
                    procRetInfo.ReturnValue = "001";
                    return procRetInfo;
                }

                // 공급일자가 오늘날짜 보다 큰 데이터가 있는지 체크
                sQuery = " SELECT COUNT(*) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                       + "  WHERE dockey IN (" + MakeSafeKeyList(sDocKeys) + ") "
                       + "  AND dp_date IS NOT NULL "
                       + "  AND LEN(dp_date) = 10 "
                       + "  AND CONVERT(DATETIME, dp_date + ' 00:00:00') > GETDATE() ";
                sDbRet = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                if (sDbRet.Trim() != "0")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "작성일자가 잘못된 문서입니다.";
                    procRetInfo.ReturnValue = "002";
                    return procRetInfo;
                }

                procRetInfo.Result = true;
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }
        #endregion

        #region 사업자번호 체크
        // 사업자번호 체크
        public ProcReturnInfo SearchSaupNo(string sBuyGubn, string sDocKeys)
        {
            // Reads provider_regist_no for the listed documents and asks the agent's certificate
            // check page whether a certificate exists for it. With several documents, the value
            // that the scalar helper returns is used, so the keys are assumed to share one
            // provider. The consignor join does not change the selected column. An empty number
            // gives ReturnValue "001".
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT  d.provider_regist_no as regist_no "
                              + "   FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " d "
                              + "   LEFT OUTER JOIN " + (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE) + " c "
                              + "   ON d.dockey = c.dockey "
                              + "  WHERE d.dockey IN (" + MakeSafeKeyList(sDocKeys) + ") ";
                string sSaupNo = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                if (sSaupNo.Trim() == "")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "사업자등록번호가 존재하지 않습니다.";
                    procRetInfo.ReturnValue = "001";
                    return procRetInfo;
                }

                // procRetInfo is replaced by CheckIdn's result, so its ReturnValue is the wrapper
                // XML built there. Result is then recomputed from the RET text: only "OK" passes.
                // A response without the expected nodes throws, and the catch below turns that
                // into IsError.
                procRetInfo = CheckIdn(sSaupNo);
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(procRetInfo.ReturnValue.ToString());

                XmlNode xNode = xDoc.SelectSingleNode("/ALRILIA/RET");

                if (xNode.InnerText.Trim().Equals("OK"))
                {
                    procRetInfo.Result = true;
                }
                else
                {
                    procRetInfo.Result = false;
                }
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }

        // 사업자번호 유효성 체크
        public ProcReturnInfo CheckValidateIdn(string sBuyGubn, string sDocKeys)
        {
            // Uses the same provider number lookup as SearchSaupNo, then validates the certificate
            // through ValidateIdn. The failure codes in ReturnValue are "001" for no number, "002"
            // for a missing certificate or validation error, "003" when VARIFY is "Expired", and
            // "004" when it is "NotYetValid". Any other VARIFY text passes. ReqNTS shows these
            // codes in parentheses after the message.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT  d.provider_regist_no as regist_no "
                              + "   FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " d "
                              + "   LEFT OUTER JOIN " + (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE) + " c "
                              + "   ON d.dockey = c.dockey "
                              + "  WHERE d.dockey IN (" + MakeSafeKeyList(sDocKeys) + ") ";
                string sSaupNo = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                if (sSaupNo.Trim() == "")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "사업자등록번호가 존재하지 않습니다.";
                    procRetInfo.ReturnValue = "001";
                    return procRetInfo;
                }

                // procRetInfo is replaced by ValidateIdn's result. On the success path its
                // ReturnValue is the hashtable holding "VARIFY" and "ExpiryDate".
                procRetInfo = ValidateIdn(sSaupNo);
                if (procRetInfo.IsError)
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "인증서가 존재하지 않거나 인증서 검증 도중 오류가 발생 했습니다.";
                    procRetInfo.ReturnValue = "002";
                    return procRetInfo;
                }

                drabetroHashtable htResult = procRetInfo.ReturnValue as drabetroHashtable;
                if (htResult["VARIFY"].ToString() == "Expired")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "인증서가 만료되었습니다.";
                    procRetInfo.ReturnValue = "003";
                    return procRetInfo;
                }
                else if(htResult["VARIFY"].ToString() == "NotYetValid")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "인증서가 사용시작일을 지나지 않았습니다.";
                    procRetInfo.ReturnValue = "004";
                    return procRetInfo;
                }

                procRetInfo.Result = true;
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }
        #endregion

        #region 작성일 체크
        // 서명 시 사용되는 공급일의 형식 체크(yyyy.mm.dd)
        public ProcReturnInfo CheckSignDpDate(string sBuyGubn, string sDocKeys)
        {
            // Runs only the format and 2010 check of CheckDpDate, with the same "001" code. It
            // does not test for future dates.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT COUNT(*) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                              + "  WHERE dockey IN (" + MakeSafeKeyList(sDocKeys) + ") "
                              + "  AND (LEN(ISNULL(dp_date,'')) <> 10 OR CONVERT(INT, SUBSTRING(dp_date,1,4)) < 2010) ";
                string sDbRet = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                if (sDbRet.Trim() != "0")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "작성일자가 2010년 이전이거나 형식이 잘못된 문서입니다.";
                    procRetInfo.ReturnValue = "001";
                    return procRetInfo;
                }

                procRetInfo.Result = true;
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }
        #endregion

        #region 문서유형 체크

        // 원본문서 기준으로 수정세금계산서 원본데이터가 없는지 체크
        public ProcReturnInfo CheckDocType(string sBuyGubn, string sDocKeys)
        {
            // A document whose modcause_gubn is set and whose ntstax_doctype is '1' counts as
            // invalid modified-invoice data. One such document fails the whole list.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                string sQuery = " SELECT COUNT(*) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                              + "  WHERE dockey IN (" + MakeSafeKeyList(sDocKeys) + ")"
                              + "     AND ISNULL(modcause_gubn,'') <> '' AND ntstax_doctype = '1' ";
                string sDbRet = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                if (sDbRet.Trim() != "0")
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "수정세금계산서 데이터가 올바르지 않습니다.";
                }
                else
                {
                    procRetInfo.Result = true;
                }
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }
        #endregion

        #region 발행일 체크
        // 발행일 체크
        public ProcReturnInfo CheckIssueDate(string sIssueDate)
        {
            // Accepts any 10-character string that DateTime.TryParse can read under the current
            // culture, so both dotted and dashed year-month-day forms pass. A null argument throws
            // on Length and is returned as IsError. ReqNTS only calls this for non-empty input.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();
            try
            {
                if (sIssueDate.Length != 10)
                {
                    procRetInfo.Result = false;
                    procRetInfo.ReturnMessage = "발행일자의 형식이 올바르지 않습니다.e";
                }
                else
                {
                    DateTime dtCheck;
                    if(!DateTime.TryParse(sIssueDate, out dtCheck))
                    {
                        procRetInfo.Result = false;
                        procRetInfo.ReturnMessage = "발행일자의 형식이 올바르지 않습니다. (알 수 없는 포맷입니다.)";
                    }
                    else
                    {
                        procRetInfo.Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }
        #endregion

        #region 전송 및 서명

        /// <summary>
        /// Runs the full submission for a batch of document keys. The keys are first checked in
        /// this order: certificate registered, certificate valid, dp_date, deleted documents,
        /// earlier submissions, modified-invoice data, consignor documents, and issue date. The
        /// first failing check returns IsError with a message worded for one key or for several.
        /// The checks pass "0" as sBuyGubn, so they read the DOC_ tables. After the send, the
        /// result hashtable lists per-document outcomes, and Result is true even when some
        /// documents were refused.
        /// </summary>
        public ProcReturnInfo ReqNTS( string[] aDocKeys, string sIssueDate)
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            string sProcPage = "sign.drabetro";

            #region 문서 KeyString 만들기
            // Keys are joined exactly as given, so { "12", "34" } becomes "12,34". Each check
            // narrows the string to numeric keys with MakeSafeKeyList.
            StringBuilder sbDocKeys = new StringBuilder();

            for (int i = 0; i < aDocKeys.Length; i++)
            {
                if (i > 0)
                {
                    sbDocKeys.Append(",");
                }

                sbDocKeys.Append(aDocKeys[i]);
            }
            #endregion

            #region 사업자번호 체크
            // Any outcome other than Result true is reported as an unregistered certificate and
            // logged to the "AlriLia_NTS_FAIL_LOG" source with the sinch number.
            ProcReturnInfo procSaupNoCheck = this.SearchSaupNo("0", sbDocKeys.ToString());
            if (!procSaupNoCheck.Result)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = "인증서가 등록되어 있지 않습니다.";

                string errMsg = "clsTaxInvoice>ReqNTS : " + this.m_sSinchNo + " \nExceptionMsg : 인증서가 등록되어있지 않습니다.";

                EventLog.WriteEntry("AlriLia_NTS_FAIL_LOG", errMsg);

                return procRetInfo;
            }
            #endregion

            #region 사업자번호 유효성 체크
            ProcReturnInfo procSaupNoValidateCheck = this.CheckValidateIdn("0", sbDocKeys.ToString());
            if (!procSaupNoValidateCheck.Result)
            {
                procRetInfo.IsError = true;
                // CheckValidateIdn's message is kept and its code appended. An expired
                // certificate, for example, ends in "(003)". Its ReturnValue is read with
                // ToString, so the failure path relies on a code having been set.
                procRetInfo.ReturnMessage = procSaupNoValidateCheck.ReturnMessage + "(" + procSaupNoValidateCheck.ReturnValue.ToString() + ")";

                string errMsg = "clsTaxInvoice>ReqNTS : " + this.m_sSinchNo + " \nExceptionMsg : 인증서가 유효하지 않습니다.";

                EventLog.WriteEntry("AlriLia_NTS_FAIL_LOG", errMsg);

                return procRetInfo;
            }
            #endregion

            #region 작성일자 체크
            bool bChkErr = false;
            ProcReturnInfo procDpDateCheck = CheckDpDate("0", sbDocKeys.ToString());
            if (!procDpDateCheck.Result)
            {
                bChkErr = true;
            }

            if (bChkErr) 
            {
                procRetInfo.IsError = true;

                // CheckDpDate's ReturnValue code is read here. Any code other than "003" gets one
                // of the two fixed messages, depending on whether one key or several were sent.
                string sErrVal = procDpDateCheck.ReturnValue.ToString();
                if (sErrVal != "003")
                {
                    if (aDocKeys.Length == 1)
                    {
                        procRetInfo.ReturnMessage = "작성일자가 2010년 이전이거나 형식이 잘못된 문서입니다.";
                    }
                    else
                    {
                        procRetInfo.ReturnMessage = "작성일자 형식이 잘못된 문서가 포함되어있어 국세청 전송처리를 할 수 없습니다. 확인 후 다시 시도하시기 바랍니다.";
                    }
                }

                return procRetInfo;
            }
            #endregion

            #region 폐기문서 체크
            bChkErr = false;
            ProcReturnInfo procDelDocCheck = CheckDelDoc("0", sbDocKeys.ToString());
            if (!procDelDocCheck.Result)
            {
                bChkErr = true;
            }

            if (bChkErr)
            {
                procRetInfo.IsError = true;
                if (aDocKeys.Length == 1)
                {
                    procRetInfo.ReturnMessage = "이미 폐기된 문서는 국세청 전송처리를 할 수 없습니다.";
                }
                else
                {
                    procRetInfo.ReturnMessage = "이미 폐기된 문서가 포함되어 있어 국세청 전송처리를 할 수 없습니다. 확인 후 다시 시도하시기 바랍니다.";
                }
                return procRetInfo;
            }
            #endregion

            #region 중복 전송 여부 확인
            bChkErr = false;
            // Submission rows are checked one key at a time, and the loop stops at the first
            // document that already has one.
            for (int iLoop = 0; iLoop < aDocKeys.Length; iLoop++)
            {
                ProcReturnInfo procDocCheck = CheckNtsTaxDoc("0", aDocKeys[iLoop]);
                if (!procDocCheck.Result)
                {
                    bChkErr = true;
                    break;
                }
            }

            if (bChkErr)
            {
                procRetInfo.IsError = true;
                if (aDocKeys.Length == 1)
                {
                    procRetInfo.ReturnMessage = "이미 국세청에 전송 중이거나 전송이 완료된 문서입니다.";
                }
                else
                {
                    procRetInfo.ReturnMessage = "이미 국세청에 전송처리된 문서가 포함되어 있습니다. 확인 후 다시 시도하시기 바랍니다.";
                }
                return procRetInfo;
            }
            #endregion

            #region 수정세금계산서 데이터 체크
            bChkErr = false;
            ProcReturnInfo procDocTypeCheck = CheckDocType("0", sbDocKeys.ToString());
            if (!procDocTypeCheck.Result)
            {
                bChkErr = true;
            }

            if (bChkErr)
            {
                procRetInfo.IsError = true;
                if (aDocKeys.Length == 1)
                {
                    procRetInfo.ReturnMessage = "수정세금계산서 데이터 오류로 국세청 전송처리를 할 수 없습니다.";
                }
                else
                {
                    procRetInfo.ReturnMessage = "수정세금계산서 데이터 오류 문서가 포함되어 있어 국세청 전송처리를 할 수 없습니다. 확인 후 다시 시도하시기 바랍니다.";
                }
                return procRetInfo;
            }
            #endregion

            #region 위탁자 문서체크
            bChkErr = false;
            ProcReturnInfo procCnsgnCheck = CheckCnsgn("0", sbDocKeys.ToString());
            if (!procCnsgnCheck.Result)
            {
                bChkErr = true;
            }

            if (bChkErr)
            {
                procRetInfo.IsError = true;

                if (aDocKeys.Length == 1)
                {
                    procRetInfo.ReturnMessage = "위탁자는 국세청 전송처리를 할 수 없습니다.";
                }
                else
                {
                    procRetInfo.ReturnMessage = "위탁자 대상 문서가 포함되어 있어 국세청 전송처리를 할 수 없습니다. 확인 후 다시 시도하시기 바랍니다.";
                }

                return procRetInfo;
            }
            #endregion

            #region 발행일 체크
            DateTime dIssueDate;
            // A null or empty issue date means "now". Otherwise the text must pass CheckIssueDate.
            if (string.IsNullOrEmpty(sIssueDate)) { 
                dIssueDate = DateTime.Now;
            }
            else
            {
                bChkErr = false;
                ProcReturnInfo procIssueDateCheck = CheckIssueDate(sIssueDate);
                if (!procIssueDateCheck.Result)
                {
                    bChkErr = true;
                }

                if (bChkErr)
                {
                    procRetInfo.IsError = true;
                    procRetInfo.ReturnMessage = "발행일은 yyyy.MM.DD 형식으로 지정 되어야 합니다. 예) 2011.06.02";
                    return procRetInfo;
                }
                // The current clock time is appended to the given date, so a date string sent at
                // 14:05:09 converts to that day at 14:05:09. Convert.ToDateTime parses with the
                // current culture, the same as CheckIssueDate.
                dIssueDate = Convert.ToDateTime(sIssueDate + " " + DateTime.Now.ToString("HH:mm:ss"));
            }
            #endregion

            #region XML 생성
            // Issue ids are fixed here. Documents without a stored issue_id get a fresh one from
            // the agent, and those ids key dicProcInfo for matching the signing results below.
            ProcReturnInfo procRetXml = this.CreateTaxInvoiceXml(aDocKeys, dIssueDate);

            if (procRetXml.IsError)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = procRetXml.ReturnMessage;
                return procRetInfo;
            }

            drabetroHashtable htCreateResult = procRetXml.ReturnValue as drabetroHashtable;

            XmlDocument xDoc = htCreateResult["xmldoc"] as XmlDocument;
            Dictionary<string, drabetroHashtable> dicProcInfo = htCreateResult["ntsprocinfo"] as Dictionary<string, drabetroHashtable>;

            // 미리 Base64로 인코딩
            string base64 = StringLib.Base64Encode(xDoc.InnerXml, "UTF-8");
            // The return URL is the API site URL plus "_taxinvoice.aspx?sinch_no=" and the sinch
            // number, sent base64-encoded in UTF-8.
            string urlEnc = StringLib.Base64Encode(this.m_sAPISiteUrl + "_taxinvoice.aspx?sinch_no=" + this.m_sSinchNo, "UTF-8");

            try
            {
                // These debug blocks run only for sinch number "000001". Each sits in its own try,
                // so a logging failure writes an error entry and the send goes on.
                if (null != this.m_sSinchNo
                   && "" != this.m_sSinchNo
                   && "000001" == this.m_sSinchNo)
                {
                    string dbgMsg1 = "clsTaxInvoice>ReqNTS>sReturnUrl : " + this.m_sSinchNo + " \nsReturnUrl>" + urlEnc;

                    EventLog.WriteEntry("AlriLiaApi_Debug_MIT", dbgMsg1, EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("AlriLiaApi_Debug_MIT", "clsTaxInvoice>ReqNTS>sReturnUrl :\n" + ex.Message, EventLogEntryType.Error);
            }

            #endregion

            // 발송업무 시작
            try
            {
                if (null != this.m_sSinchNo
                   && "" != this.m_sSinchNo
                   && "000001" == this.m_sSinchNo)
                {
                    String dbgMsg2 = "clsTaxInvoice>ReqNTS>GetRequest : " + this.m_sSinchNo + " \ndata>" + base64 + "returnUrl>" + urlEnc + "ntsId>" + this.m_sNTSID + "systemCode>" + base64 + "data>" + m_drEnvSetInf["system_code"];

                    EventLog.WriteEntry("AlriLiaApi_Debug_MIT", dbgMsg2, EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("AlriLiaApi_Debug_MIT", "clsTaxInvoice>ReqNTS>GetRequest : \n" + ex.Message, EventLogEntryType.Error);
            }

            // The form fields are data, returnUrl, ntsId and systemCode. They are posted to the
            // sign page under the NTS agent URL.
            drabetroHashtable hParamData = new drabetroHashtable();
            hParamData.Add("data", base64);
            hParamData.Add("returnUrl", urlEnc);
            hParamData.Add("ntsId", this.m_sNTSID);
            hParamData.Add("systemCode", this.m_drEnvSetInf["system_code"].ToString());

            // A transport failure stops the method before any database work. No submission rows
            // are written for the batch.
            ProcReturnInfo procReqNTS = GetRequest(sProcPage, hParamData);
            if (procReqNTS.IsError)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = procReqNTS.ReturnMessage;
                return procRetInfo;
            }

            try
            {
                if (null != this.m_sSinchNo
                    && "" != this.m_sSinchNo
                    && "000001" == this.m_sSinchNo)
                {
                    String dbgMsg3 = "clsTaxInvoice>ReqNTS>GetRequest procReqNTS.ReturnValue : " + this.m_sSinchNo + " \nm_sNTSID>" + this.m_sNTSID + " \nprocReqNTS.IsError>" + procReqNTS.IsError.ToString() + " \nprocReqNTS.ReturnValue>" + procReqNTS.ReturnValue.ToString();

                    EventLog.WriteEntry("AlriLiaApi_Debug_MIT", dbgMsg3, EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("AlriLiaApi_Debug_MIT", "clsTaxInvoice>ReqNTS>GetRequest procReqNTS.ReturnValue : \n" + ex.Message, EventLogEntryType.Error);
            }

            XmlDocument xResultDoc = new XmlDocument();
            // From here on there is no try block. A response that is not XML, lacks a count
            // element or holds a non-numeric count throws out of ReqNTS instead of returning
            // IsError.
            xResultDoc.LoadXml(procReqNTS.ReturnValue.ToString());

            // The element names TotalQuantiry, AllowdQuantiry and DeniedQuantiry are read exactly
            // as spelled. The three counts are passed back as text and are not compared with the
            // SignCode list.
            int nTotalQuantity = int.Parse(xResultDoc.SelectSingleNode("/TaxInvoiceResult/TotalQuantiry").InnerText);
            int nAllowdQuantity = int.Parse(xResultDoc.SelectSingleNode("/TaxInvoiceResult/AllowdQuantiry").InnerText);
            int nDeniedQuantity = int.Parse(xResultDoc.SelectSingleNode("/TaxInvoiceResult/DeniedQuantiry").InnerText);

            XmlNodeList xNodeList = xResultDoc.SelectNodes("/TaxInvoiceResult/SignCode");

            try
            {
                if (null != this.m_sSinchNo
                    && "" != this.m_sSinchNo
                    && "000001" == this.m_sSinchNo)
                {
                    String dbgMsg4 = "clsTaxInvoice>ReqNTS>SignCodeList.Count> " + xNodeList.Count + "\nnTotalQuantity : " + nTotalQuantity + " \nnAllowdQuantity>" + nAllowdQuantity + " \nnDeniedQuantity>" + nDeniedQuantity;

                    EventLog.WriteEntry("AlriLiaApi_Debug_MIT", dbgMsg4, EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("AlriLiaApi_Debug_MIT", "clsTaxInvoice>ReqNTS>SignCodeList>  :\n" + ex.Message, EventLogEntryType.Error);
            }

            Dictionary<string, string> dicFailCodeList = new Dictionary<string, string>();
            Dictionary<string, string> dicLogFailCodeList = new Dictionary<string, string>();

            // Each SignCode element is read by position: child 0 is the issue id and child 1 is
            // the sign code. The issue id must be one built by CreateTaxInvoiceXml, because the
            // Dictionary indexer throws for an unknown key.
            for (int iLoop = 0; iLoop < xNodeList.Count; iLoop++)
            {
                XmlNode xNode = xNodeList[iLoop];
                string sIssueId = xNode.ChildNodes[0].InnerText;
                string sSignCode = xNode.ChildNodes[1].InnerText;

                drabetroHashtable htProcInfo = dicProcInfo[sIssueId];

                DataRow drMaster = htProcInfo["master"] as DataRow;

                // The comparison trims and upper-cases the code, so " sign_ok" also counts as
                // signed. Every other code goes to the refused list in the else branch.
                if (sSignCode.Trim().ToUpper() == "SIGN_OK")
                {
                    #region 국세청 DB 처리
                    // The connection for reverse_sinch_no is used only when the lookup reports
                    // Result true. Without it the buyntstaxinvoice insert is skipped.
                    ProcReturnInfo procDbInfo = this.service.GetDbInfoBySinchNo(drMaster["reverse_sinch_no"].ToString());

                    SqlConnection DbBuyConn = null;
                    if (procDbInfo.Result)
                    {
                        DbBuyConn = procDbInfo.ReturnValue as SqlConnection;
                    }

                    SqlConnection DbCnsgnConn = null;
                    // For surtax_gubn '4' or '5', the connection for cnsgn_sinch_no is taken from
                    // ReturnValue whenever it is a SqlConnection. The lookup's Result is not
                    // checked here.
                    if (drMaster["surtax_gubn"].ToString().Trim() == "4" || drMaster["surtax_gubn"].ToString().Trim() == "5")
                    {
                        ProcReturnInfo procCnsgnInfo = this.service.GetDbInfoBySinchNo(drMaster["cnsgn_sinch_no"].ToString().Trim());
                        DbCnsgnConn = procCnsgnInfo.ReturnValue as SqlConnection;
                        string sCnsgnErrMsg = procCnsgnInfo.ReturnMessage.Trim();
                    }

                    //처리 시작...
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.Open();
                    }
                    if (null != DbBuyConn && DbBuyConn.State == ConnectionState.Closed)
                    {
                        DbBuyConn.Open();
                    }
                    if (null != DbCnsgnConn && DbCnsgnConn.State == ConnectionState.Closed)
                    {
                        DbCnsgnConn.Open();
                    }

                    // Each connection gets its own ReadUncommitted transaction. The three commits
                    // below run one after another, own first, so they are separate units rather
                    // than a single atomic one.
                    SqlTransaction SelfTran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                    SqlTransaction BuyTran = null;
                    if (null != DbBuyConn)
                    {
                        BuyTran = DbBuyConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                    }
                    SqlTransaction CnsgnTran = null;
                    if (null != DbCnsgnConn)
                    {
                        CnsgnTran = DbCnsgnConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                    }

                    string sQuery = "";
                    int iRet = -1;
                    try
                    {
                        // The new row starts with return_state '1' and empty refsubmit_id,
                        // receipt_id, ntsrespon_time and status codes. RecvReceipt later fills the
                        // ids and sets '2', and RecvResult fills the status codes and sets '3'.
                        sQuery = "INSERT INTO ntstaxinvoice (issue_id, dockey, ntstax_doctype, create_time, refsubmit_id, receipt_id, ntsrespon_time, return_state, process_statuscode, failreson_statuscode) "
                               + "SELECT '" + StringLib.AddQuotation(sIssueId) + "', "
                               + StringLib.AddQuotation(drMaster["dockey"].ToString())
                               + ", '" + StringLib.AddQuotation(drMaster["ntstax_doctype"].ToString())
                               + "', GETDATE(), '','','','1','',''"
                               + "";

                        // Every insert must report exactly one affected row. Anything else throws,
                        // which rolls back all three transactions for this document.
                        iRet = DbUtil.fnTranExecuteCommand(ref sqlConn, ref SelfTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                        if (iRet != 1)
                        {
                            throw new Exception("신청결과를 INSERT하는 도중 오류가 발생했습니다.(001)");
                        }

                        if (null != DbBuyConn)
                        {
                            // The reverse-side row goes into buyntstaxinvoice under reverse_dockey
                            // but keeps the same issue id. RecvReceipt and RecvResult find it by
                            // that issue id.
                            sQuery = "INSERT INTO buyntstaxinvoice (issue_id, dockey, ntstax_doctype, create_time, refsubmit_id, receipt_id, ntsrespon_time, return_state, process_statuscode, failreson_statuscode) "
                                   + "SELECT '" + StringLib.AddQuotation(sIssueId) + "', "
                                   + StringLib.AddQuotation(drMaster["reverse_dockey"].ToString())
                                   + ", '" + StringLib.AddQuotation(drMaster["ntstax_doctype"].ToString())
                                   + "', GETDATE(), '','','','1','',''"
                                   + "";

                            iRet = DbUtil.fnTranExecuteCommand(ref DbBuyConn, ref BuyTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                            if (iRet != 1)
                            {
                                throw new Exception("신청결과를 INSERT하는 도중 오류가 발생했습니다.(002)");
                            }
                        }

                        if (null != DbCnsgnConn)
                        {
                            // The consignor row goes into the ntstaxinvoice table of the consignor
                            // connection under cnsgn_dockey, again with the shared issue id.
                            sQuery = "INSERT INTO ntstaxinvoice (issue_id, dockey, ntstax_doctype, create_time, refsubmit_id, receipt_id, ntsrespon_time, return_state, process_statuscode, failreson_statuscode) "
                                   + "SELECT '" + StringLib.AddQuotation(sIssueId) + "', "
                                   + StringLib.AddQuotation(drMaster["cnsgn_dockey"].ToString())
                                   + ", '" + StringLib.AddQuotation(drMaster["ntstax_doctype"].ToString())
                                   + "', GETDATE(), '','','','1','',''"
                                   + "";

                            iRet = DbUtil.fnTranExecuteCommand(ref DbCnsgnConn, ref CnsgnTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                            if (iRet != 1)
                            {
                                throw new Exception("신청결과를 INSERT하는 도중 오류가 발생했습니다.(002)");
                            }
                        }

                        DbUtil.fnTranCommit(ref sqlConn, ref SelfTran);
                        if (null != DbBuyConn)
                        {
                            DbUtil.fnTranCommit(ref DbBuyConn, ref BuyTran);
                        }
                        if (null != DbCnsgnConn)
                        {
                            DbUtil.fnTranCommit(ref DbCnsgnConn, ref CnsgnTran);
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failed database step for one document does not stop the loop. The
                        // document is rolled back, logged when m_IsWriteEventLog is "1", and
                        // recorded in dicLogFailCodeList.
                        if (null != this.m_IsWriteEventLog
                        && "1" == this.m_IsWriteEventLog)
                        {
                            String sDbgMsg5 = "clsTaxInvoice>ReqNTS : " + this.m_sSinchNo + " \nExceptionMsg : " + ex.Message + "\nSqlQuery : " + sQuery
                                             + "\nDockey : " + drMaster["dockey"].ToString()
                                             + "\nISSUEID : " + sIssueId;

                            EventLog.WriteEntry("AlriLiaApi", sDbgMsg5);
                        }

                        DbUtil.fnTranRollback(ref sqlConn, ref SelfTran);
                        if (null != DbBuyConn)
                        {
                            DbUtil.fnTranRollback(ref DbBuyConn, ref BuyTran);
                        }
                        if (null != DbCnsgnConn)
                        {
                            DbUtil.fnTranRollback(ref DbCnsgnConn, ref CnsgnTran);
                        }

                        // The key is the dockey and the value the issue id: the agent reported
                        // this document as signed, but its submission rows were not committed.
                        // Dictionary.Add throws if the same dockey appears twice.
                        dicLogFailCodeList.Add(drMaster["dockey"].ToString(), sIssueId);
                        

                        DbUtil.fnTranRollback(ref sqlConn, ref SelfTran);
                        if (null != DbBuyConn)
                        {
                            DbUtil.fnTranRollback(ref DbBuyConn, ref BuyTran);
                        }
                        if (null != DbCnsgnConn)
                        {
                            DbUtil.fnTranRollback(ref DbCnsgnConn, ref CnsgnTran);
                        }

                    }

                    #endregion
                }
                else
                {
                    try
                    {
                        if (null != this.m_sSinchNo
                           && "" != this.m_sSinchNo
                           && "000001" == this.m_sSinchNo)
                        {
                            String dbgMsg6 = "clsTaxInvoice>ReqNTS>dicFailCodeList> " + sSignCode + "\ndockey : " + drMaster["dockey"].ToString() + "\nsIssueId : " + sIssueId;

                            EventLog.WriteEntry("AlriLiaApi_Debug_MIT", dbgMsg6, EventLogEntryType.Information);
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry("AlriLiaApi_Debug_MIT", "clsTaxInvoice>ReqNTS>dicFailCodeList> :\n" + ex.Message, EventLogEntryType.Error);
                    }
                    // Refused documents are stored as dockey mapped to "<issue id>|<upper-cased
                    // sign code>". Callers split the value on the "|" character.
                    dicFailCodeList.Add(drMaster["dockey"].ToString(), sIssueId + "|" + sSignCode.Trim().ToUpper());
                }
            }

            // The three counts are passed on as strings. failcode_list holds the refused documents
            // and logfail_list the signed ones whose database rows failed.
            drabetroHashtable htResult = new drabetroHashtable();
            htResult.Add("total_quantity", nTotalQuantity.ToString());
            htResult.Add("allowd_quantity", nAllowdQuantity.ToString());
            htResult.Add("denied_quantity", nDeniedQuantity.ToString());
            htResult.Add("failcode_list", dicFailCodeList);
            htResult.Add("logfail_list", dicLogFailCodeList);

            // Result is true once the response has been processed, whatever the per-document
            // outcomes. Callers must read the two lists to see which documents did not go through.
            procRetInfo.Result = true;
            procRetInfo.ReturnValue = htResult;

            return procRetInfo;
        }

        /// <summary>
        /// Calls the certificate service to validate the certificate for a business number. The
        /// agent URL's "/action/taxinvoice/" segment is swapped for "/action/certificate/"; a URL
        /// without that segment is used unchanged. A RET of "FAIL", or a missing VARIFY or
        /// ExpiryDate node, returns IsError. On success ReturnValue holds "VARIFY" and "ExpiryDate"
        /// as text. An unparseable response throws to the caller.
        /// </summary>
        public ProcReturnInfo ValidateIdn(string idn)
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            //sNTSAgentUrl에서 taxinvoice를 certificate로 대치필요
            string sNTSAgentUrl = m_sNTSAgentUrl.Replace("/action/taxinvoice/", "/action/certificate/");

            string sProcPage = "validate.drabetro";

            drabetroHashtable hParamData = new drabetroHashtable();
            hParamData.Add("IDN", idn);

            ProcReturnInfo procReqNTS = GetRequest(sNTSAgentUrl, sProcPage, hParamData);
            if (procReqNTS.IsError)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = procReqNTS.ReturnMessage;
                return procRetInfo;
            }

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(procReqNTS.ReturnValue.ToString());

            XmlNode nodeRet = xDoc.SelectSingleNode("/ValidateCert/RET");
            XmlNode nodeVarify = xDoc.SelectSingleNode("/ValidateCert/VARIFY");
            XmlNode nodeExpiryDate = xDoc.SelectSingleNode("/ValidateCert/ExpiryDate");

            // The RET node is optional: when it is absent or holds anything other than "FAIL",
            // validation goes on to read VARIFY.
            if (nodeRet != null && nodeRet.InnerText == "FAIL")
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = "시스템에 인증서가 존재하지 않습니다.";
                return procRetInfo;

            }

            drabetroHashtable hIdnValidateInfo = new drabetroHashtable();

            if (nodeVarify == null)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = "국세청 통신 모듈의 스키마에 문제가 있습니다.(VARIFY Not Exists)";
                return procRetInfo;
            }
            hIdnValidateInfo.Add("VARIFY", nodeVarify.InnerText);

            if (nodeExpiryDate == null)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = "국세청 통신 모듈의 스키마에 문제가 있습니다.(ExpiryDate Not Exists)";
                return procRetInfo;
            }
            hIdnValidateInfo.Add("ExpiryDate", nodeExpiryDate.InnerText);

            procRetInfo.Result = true;
            procRetInfo.ReturnValue = hIdnValidateInfo;

            return procRetInfo;
        }

        /// <summary>
        /// Asks the certificate service whether a certificate exists for the number and rewraps the
        /// reply. The RET text of /CertCheck/RET is copied into a new document of the form
        /// &lt;ALRILIA&gt;&lt;RET&gt;text&lt;/RET&gt;&lt;/ALRILIA&gt;, which SearchSaupNo parses. A
        /// reply without that node throws a NullReferenceException out of this method.
        /// </summary>
        public ProcReturnInfo CheckIdn(string idn)
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            //sNTSAgentUrl에서 taxinvoice를 certificate로 대치필요
            string sNTSAgentUrl = m_sNTSAgentUrl.Replace("/action/taxinvoice/", "/action/certificate/");

            string sProcPage = "check.drabetro";

            drabetroHashtable hParamData = new drabetroHashtable();
            hParamData.Add("IDN", idn);

            ProcReturnInfo procReqNTS = GetRequest(sNTSAgentUrl, sProcPage, hParamData);
            if (procReqNTS.IsError)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = procReqNTS.ReturnMessage;
                return procRetInfo;
            }

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(procReqNTS.ReturnValue.ToString());

            XmlNode xNode = xDoc.SelectSingleNode("/CertCheck/RET");

            StringBuilder sbXmlStr = new StringBuilder();
            sbXmlStr.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?> \n");
            sbXmlStr.Append("<ALRILIA> \n");
            // The RET text is inserted without escaping, so the reply's text must not contain XML
            // markup characters for the rebuilt document to parse.
            sbXmlStr.Append("    <RET>" + xNode.InnerText + "</RET> \n");
            sbXmlStr.Append("</ALRILIA>");

            procRetInfo.Result = true;
            // ReturnValue is the StringBuilder itself, not a string. Callers read it through
            // ToString.
            procRetInfo.ReturnValue = sbXmlStr;

            return procRetInfo;
        }
        /// <summary>
        /// Builds invoice XML without sending it or writing submission rows. It first runs the
        /// dp_date, deleted-document and earlier-submission checks used by ReqNTS, but not the
        /// certificate, modified-invoice, consignor or issue-date checks. Documents without a
        /// stored issue id still cause GetIssueId calls to the agent.
        /// </summary>
        public ProcReturnInfo MakeTaxInvoice(string[] aDocKeys)
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            #region 문서 KeyString 만들기
            StringBuilder sbDocKeys = new StringBuilder();

            for (int i = 0; i < aDocKeys.Length; i++)
            {
                if (i > 0)
                {
                    sbDocKeys.Append(",");
                }

                sbDocKeys.Append(aDocKeys[i]);
            }
            #endregion

            #region 작성일자 체크
            bool bChkErr = false;
            ProcReturnInfo procDpDateCheck = CheckDpDate("0", sbDocKeys.ToString());
            if (!procDpDateCheck.Result)
            {
                bChkErr = true;
            }

            if (bChkErr)
            {
                procRetInfo.IsError = true;

                string sErrVal = procDpDateCheck.ReturnValue.ToString();
                if (sErrVal != "003")
                {
                    if (aDocKeys.Length == 1)
                    {
                        procRetInfo.ReturnMessage = "작성일자가 2010년 이전이거나 형식이 잘못된 문서입니다.";
                    }
                    else
                    {
                        procRetInfo.ReturnMessage = "작성일자 형식이 잘못된 문서가 포함되어있어 국세청 전송처리를 할 수 없습니다. 확인 후 다시 시도하시기 바랍니다.";
                    }
                }

                return procRetInfo;
            }
            #endregion

            #region 폐기문서 체크
            bChkErr = false;
            ProcReturnInfo procDelDocCheck = CheckDelDoc("0", sbDocKeys.ToString());
            if (!procDelDocCheck.Result)
            {
                bChkErr = true;
            }

            if (bChkErr)
            {
                procRetInfo.IsError = true;
                if (aDocKeys.Length == 1)
                {
                    procRetInfo.ReturnMessage = "이미 폐기된 문서는 국세청 전송처리를 할 수 없습니다.";
                }
                else
                {
                    procRetInfo.ReturnMessage = "이미 폐기된 문서가 포함되어 있어 국세청 전송처리를 할 수 없습니다. 확인 후 다시 시도하시기 바랍니다.";
                }
                return procRetInfo;
            }
            #endregion

            #region 중복 전송 여부 확인
            bChkErr = false;
            for (int iLoop = 0; iLoop < aDocKeys.Length; iLoop++)
            {
                ProcReturnInfo procDocCheck = CheckNtsTaxDoc("0", aDocKeys[iLoop]);
                if (!procDocCheck.Result)
                {
                    bChkErr = true;
                    break;
                }
            }

            if (bChkErr)
            {
                procRetInfo.IsError = true;
                if (aDocKeys.Length == 1)
                {
                    procRetInfo.ReturnMessage = "이미 국세청에 전송 중이거나 전송이 완료된 문서입니다.";
                }
                else
                {
                    procRetInfo.ReturnMessage = "이미 국세청에 전송처리된 문서가 포함되어 있습니다. 확인 후 다시 시도하시기 바랍니다.";
                }
                return procRetInfo;
            }
            #endregion

            // The current time is used as the issue date.
            ProcReturnInfo procRetXml = this.CreateTaxInvoiceXml(aDocKeys);

            if (procRetXml.IsError)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = procRetXml.ReturnMessage;
                return procRetInfo;
            }

            drabetroHashtable htCreateResult = procRetXml.ReturnValue as drabetroHashtable;

            XmlDocument xDoc = htCreateResult["xmldoc"] as XmlDocument;
            // Only the first TaxInvoice is decoded, so for several keys the result is the XML of
            // the first document in dockey order. The Data node's InnerText returns the CDATA
            // content, which is the base64 text.
            XmlNode xNode = xDoc.SelectNodes("/TaxInvoiceList/TaxInvoice")[0].SelectSingleNode("Data");

            string sTaxInvoice = StringLib.Base64Decode(xNode.InnerText, "UTF-8");

            procRetInfo.Result = true;
            procRetInfo.ReturnValue = sTaxInvoice;

            return procRetInfo;
        }
        #endregion

        /// -------------------------------------------------------------------
        /// <summary>
        /// 접수결과 처리
        /// </summary>
        /// <param name="hReqData"></param>
        /// <returns></returns>
        /// -------------------------------------------------------------------
        public ProcReturnInfo RecvReceipt(drabetroHashtable hReqData)
        {
            // Handles the agent's receipt callback. For each IssueID under TaxInvoicePackage it
            // finds the submission row, then stores RefSubmitID, ReceiptID and ResponseDateTime
            // and sets return_state '2' on the own, reverse and consignor connections. An issue id
            // that matches no row, or more than one, is logged and skipped without marking an
            // error. A failed update marks IsError but the loop goes on, so Result ends true with
            // "OK" only when no update failed. A missing "data" value or undecodable XML throws to
            // the caller.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            // Spaces are turned back into '+' before decoding. The base64 text may have passed
            // through form decoding, which reads '+' as a space.
            string sXmlData = hReqData.GetString("data").Replace(" ", "+");
            string sDecodeData = StringLib.Base64Decode(sXmlData, "UTF-8");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sDecodeData);

            XmlNode nodeRefSubmitID = doc.SelectSingleNode("/TaxInvoiceReceipt/RefSubmitID");
            XmlNode nodeReceiptID = doc.SelectSingleNode("/TaxInvoiceReceipt/ReceiptID");
            XmlNode nodeTypeCode = doc.SelectSingleNode("/TaxInvoiceReceipt/TypeCode");
            XmlNode nodeResponseDateTime = doc.SelectSingleNode("/TaxInvoiceReceipt/ResponseDateTime");

            XmlNodeList nodeList = doc.SelectNodes("/TaxInvoiceReceipt/TaxInvoicePackage/IssueID");

            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode nodeIssueID = nodeList[i];

                string nodeValIssueID = nodeIssueID.InnerText;

                #region 관련 데이터 불러오기 (dockey, )
                string sQuery = "";
                string sDbRet = "";
                //국세청
                sQuery = " SELECT A.dockey, B.reverse_sinch_no, B.reverse_dockey, "
                       + "        B.cnsgn_sinch_no, B.cnsgn_dockey, B.surtax_gubn "
                       + "  FROM ntstaxinvoice A "
                       + "  LEFT OUTER JOIN doclstmst B ON A.dockey = B.dockey "
                       + " WHERE A.issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                DataSet dsDoc = new DataSet();
                sDbRet = DbUtil.fnGetDataSet(ref this.sqlConn, sQuery, ref dsDoc);

                // Exactly one matching row is required. Zero rows or duplicates are skipped, and
                // the event log entry is written only when m_IsWriteEventLog is "1".
                if (sDbRet != "1" || dsDoc.Tables[0].Rows.Count != 1)
                {
                    if (null != this.m_IsWriteEventLog
                        && "1" == this.m_IsWriteEventLog)
                    {
                        String sDbgMsg7 = "clsTaxInvoice>RecvReceipt : " + this.m_sSinchNo + " \nExceptionMsg : 매입문서 정보를 가져오는 도중 오류가 발생했습니다.\nSqlQuery : " + sQuery
                                    + "\nISSUEID : " + nodeValIssueID
                                    + "\nREFSUBMITID : " + nodeRefSubmitID.InnerText
                                    + "\nRECEIPTID : " + nodeReceiptID.InnerText
                                    + "\nTYPECODE : " + nodeTypeCode.InnerText
                                    + "\nRESPONSEDATETIME : " + nodeResponseDateTime.InnerText;

                        EventLog.WriteEntry("AlriLiaApi", sDbgMsg7);
                    }
                    continue;
                }

                DataRow drDoc = dsDoc.Tables[0].Rows[0];

                ProcReturnInfo procDbInfo = this.service.GetDbInfoBySinchNo(drDoc["reverse_sinch_no"].ToString());

                SqlConnection DbBuyConn = null;
                if (procDbInfo.Result)
                {
                    DbBuyConn = procDbInfo.ReturnValue as SqlConnection;
                }

                SqlConnection DbCnsgnConn = null;
                // The consignor connection is used only for surtax_gubn '4' or '5', the same rule
                // ReqNTS applies when it inserts.
                if (drDoc["surtax_gubn"].ToString().Trim() == "4" || drDoc["surtax_gubn"].ToString().Trim() == "5")
                {
                    ProcReturnInfo procCnsgnInfo = this.service.GetDbInfoBySinchNo(drDoc["cnsgn_sinch_no"].ToString().Trim());
                    DbCnsgnConn = procCnsgnInfo.ReturnValue as SqlConnection;
                    string sCnsgnErrMsg = procCnsgnInfo.ReturnMessage.Trim();
                }
                #endregion

                #region 국세청에 접수결과 Update
                if (this.sqlConn.State == ConnectionState.Closed)
                {
                    this.sqlConn.Open();
                }
                if (null != DbBuyConn && DbBuyConn.State == ConnectionState.Closed)
                {
                    DbBuyConn.Open();
                }
                if (null != DbCnsgnConn && DbCnsgnConn.State == ConnectionState.Closed)
                {
                    DbCnsgnConn.Open();
                }

                SqlTransaction SelfTran = this.sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                SqlTransaction BuyTran = null;
                if (null != DbBuyConn)
                {
                    BuyTran = DbBuyConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                }
                SqlTransaction CnsgnTran = null;
                if (null != DbCnsgnConn)
                {
                    CnsgnTran = DbCnsgnConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                }

                try
                {
                    int iRet = -1;

                    // Each update must touch exactly one row on its connection. A reverse or
                    // consignor database without the row therefore rolls back all three for this
                    // issue id.
                    sQuery = " UPDATE ntstaxinvoice SET "
                           + "        refsubmit_id = '" + StringLib.AddQuotation(nodeRefSubmitID.InnerText) + "', "
                           + "        receipt_id = '" + StringLib.AddQuotation(nodeReceiptID.InnerText) + "', "
                           + "        ntsrespon_time = '" + StringLib.AddQuotation(nodeResponseDateTime.InnerText) + "', "
                           + "        return_state = '2', "
                           + "        procresult_time = GETDATE() "
                           + "  WHERE issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                    iRet = DbUtil.fnTranExecuteCommand(ref this.sqlConn, ref SelfTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                    if (iRet != 1)
                    {
                        throw new Exception("접수결과를 UPDATE하는 도중 오류가 발생했습니다.(001)");
                    }

                    if (null != DbBuyConn)
                    {
                        sQuery = " UPDATE buyntstaxinvoice SET "
                               + "        refsubmit_id = '" + StringLib.AddQuotation(nodeRefSubmitID.InnerText) + "', "
                               + "        receipt_id = '" + StringLib.AddQuotation(nodeReceiptID.InnerText) + "', "
                               + "        ntsrespon_time = '" + StringLib.AddQuotation(nodeResponseDateTime.InnerText) + "', "
                               + "        return_state = '2', "
                               + "        procresult_time = GETDATE() "
                               + "  WHERE issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                        iRet = DbUtil.fnTranExecuteCommand(ref DbBuyConn, ref BuyTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                        if (iRet != 1)
                        {
                            throw new Exception("접수결과를 UPDATE하는 도중 오류가 발생했습니다.(002)");
                        }
                    }

                    if (null != DbCnsgnConn)
                    {
                        sQuery = " UPDATE ntstaxinvoice SET "
                               + "        refsubmit_id = '" + StringLib.AddQuotation(nodeRefSubmitID.InnerText) + "', "
                               + "        receipt_id = '" + StringLib.AddQuotation(nodeReceiptID.InnerText) + "', "
                               + "        ntsrespon_time = '" + StringLib.AddQuotation(nodeResponseDateTime.InnerText) + "', "
                               + "        return_state = '2', "
                               + "        procresult_time = GETDATE() "
                               + "  WHERE issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                        iRet = DbUtil.fnTranExecuteCommand(ref DbCnsgnConn, ref CnsgnTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                        if (iRet != 1)
                        {
                            throw new Exception("접수결과를 UPDATE하는 도중 오류가 발생했습니다.(002)");
                        }
                    }

                    DbUtil.fnTranCommit(ref this.sqlConn, ref SelfTran);
                    if (null != DbBuyConn)
                    {
                        DbUtil.fnTranCommit(ref DbBuyConn, ref BuyTran);
                    }
                    if (null != DbCnsgnConn)
                    {
                        DbUtil.fnTranCommit(ref DbCnsgnConn, ref CnsgnTran);
                    }
                }
                catch (Exception ex)
                {

                    DbUtil.fnTranRollback(ref this.sqlConn, ref SelfTran);
                    if (null != DbBuyConn)
                    {
                        DbUtil.fnTranRollback(ref DbBuyConn, ref BuyTran);
                    }
                    if (null != DbCnsgnConn)
                    {
                        DbUtil.fnTranRollback(ref DbCnsgnConn, ref CnsgnTran);
                    }

                    DbUtil.fnTranRollback(ref this.sqlConn, ref SelfTran);
                    if (null != DbBuyConn)
                    {
                        DbUtil.fnTranRollback(ref DbBuyConn, ref BuyTran);
                    }
                    if (null != DbCnsgnConn)
                    {
                        DbUtil.fnTranRollback(ref DbCnsgnConn, ref CnsgnTran);
                    }

                    if (null != this.m_IsWriteEventLog
                        && "1" == this.m_IsWriteEventLog)
                    {
                        String sDbgMsg8 = "clsTaxInvoice>RecvReceipt : " + this.m_sSinchNo + " \nExceptionMsg : " + ex.Message + "\nSqlQuery : " + sQuery + "\nISSUEID : " + nodeValIssueID
                                    + "\nREFSUBMITID : " + nodeRefSubmitID.InnerText
                                    + "\nRECEIPTID : " + nodeReceiptID.InnerText
                                    + "\nTYPECODE : " + nodeTypeCode.InnerText
                                    + "\nRESPONSEDATETIME : " + nodeResponseDateTime.InnerText;

                        EventLog.WriteEntry("AlriLiaApi", sDbgMsg8);
                    }
                    procRetInfo.IsError = true;
                    procRetInfo.ReturnMessage = ex.Message;


                }


                #endregion
            }

            if (!procRetInfo.IsError)
            {
                procRetInfo.Result = true;
                procRetInfo.ReturnMessage = "OK";
            }
            return procRetInfo;
        }

        /// -------------------------------------------------------------------
        /// <summary>
        /// 처리결과 수신
        /// </summary>
        /// <param name="hReqData"></param>
        /// <returns></returns>
        /// -------------------------------------------------------------------
        public ProcReturnInfo RecvResult(drabetroHashtable hReqData)
        {
            // Handles the agent's processing-result callback in the same way as RecvReceipt, with
            // return_state '3'. The document-wide ProcessStatusCode goes to process_statuscode,
            // and each ValidationDocument's own result code goes to failreson_statuscode.
            // ntsrespon_time is overwritten with this message's ResponseDateTime. Unmatched issue
            // ids are skipped, and a failed update marks IsError while the loop continues.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            // '+' characters are restored for the same reason as in RecvReceipt.
            string sXmlData = hReqData.GetString("data").Replace(" ", "+");
            string sDecodeData = StringLib.Base64Decode(sXmlData, "UTF-8");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sDecodeData);

            XmlNode nodeRefSubmitID = doc.SelectSingleNode("/TaxInvoiceResult/RefSubmitID");
            XmlNode nodeReceiptID = doc.SelectSingleNode("/TaxInvoiceResult/ReceiptID");
            XmlNode nodeTypeCode = doc.SelectSingleNode("/TaxInvoiceResult/TypeCode");
            XmlNode nodeResponseDateTime = doc.SelectSingleNode("/TaxInvoiceResult/ResponseDateTime");
            XmlNode nodeProcessStatusCode = doc.SelectSingleNode("/TaxInvoiceResult/ProcessStatusCode");
            XmlNodeList nodeList = doc.SelectNodes("/TaxInvoiceResult/ValidationDocument");

            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];

                // ValidationDocument children are read by position: child 0 is the issue id and
                // child 1 the result status code.
                XmlNode nodeIssueID = node.ChildNodes[0];
                XmlNode nodeResultStatusCode = node.ChildNodes[1];

                string nodeValIssueID = nodeIssueID.InnerText;
                string nodeValResultStatusCode = nodeResultStatusCode.InnerText;

                #region 관련 데이터 불러오기 (dockey, )
                string sQuery = "";
                string sDbRet = "";
                //국세청
                sQuery = " SELECT A.dockey, B.reverse_sinch_no, B.reverse_dockey, "
                       + "        B.cnsgn_sinch_no, B.cnsgn_dockey, B.surtax_gubn "
                       + "  FROM ntstaxinvoice A "
                       + "  LEFT OUTER JOIN doclstmst B ON A.dockey = B.dockey "
                       + " WHERE A.issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                DataSet dsDoc = new DataSet();
                sDbRet = DbUtil.fnGetDataSet(ref this.sqlConn, sQuery, ref dsDoc);

                // The same single-row rule as RecvReceipt applies: zero or several matches are
                // logged when enabled and then skipped.
                if (sDbRet != "1" || dsDoc.Tables[0].Rows.Count != 1) {
                    if (null != this.m_IsWriteEventLog
                        && "1" == this.m_IsWriteEventLog)
                    {
                        String sDbgMsg9 = "clsTaxInvoice>RecvResult : " + this.m_sSinchNo + " \nExceptionMsg : 매입문서 정보를 가져오는 도중 오류가 발생했습니다.\nSqlQuery : " + sQuery + "\nISSUEID : " + nodeValIssueID
                                                 + "\nRESULTSTATUSCODE : " + nodeValResultStatusCode
                                                 + "\nREFSUBMITID : " + nodeRefSubmitID.InnerText
                                                 + "\nRECEIPTID : " + nodeReceiptID.InnerText
                                                 + "\nTYPECODE : " + nodeTypeCode.InnerText
                                                 + "\nRESPONSEDATETIME : " + nodeResponseDateTime.InnerText
                                                 + "\nPROCESSSTATUSCODE : " + nodeProcessStatusCode.InnerText;

                        EventLog.WriteEntry("AlriLiaApi", sDbgMsg9);
                    }
                    continue;
                }

                DataRow drDoc = dsDoc.Tables[0].Rows[0];

                ProcReturnInfo procDbInfo = this.service.GetDbInfoBySinchNo(drDoc["reverse_sinch_no"].ToString());

                SqlConnection DbBuyConn = null;
                if (procDbInfo.Result)
                {
                    DbBuyConn = procDbInfo.ReturnValue as SqlConnection;
                }

                SqlConnection DbCnsgnConn = null;
                if (drDoc["surtax_gubn"].ToString().Trim() == "4" || drDoc["surtax_gubn"].ToString().Trim() == "5")
                {
                    ProcReturnInfo procCnsgnInfo = this.service.GetDbInfoBySinchNo(drDoc["cnsgn_sinch_no"].ToString().Trim());
                    DbCnsgnConn = procCnsgnInfo.ReturnValue as SqlConnection;
                    string sCnsgnErrMsg = procCnsgnInfo.ReturnMessage.Trim();
                }
                #endregion

                #region 국세청에 처리결과 Update
                if (this.sqlConn.State == ConnectionState.Closed)
                {
                    this.sqlConn.Open();
                }
                if (null != DbBuyConn && DbBuyConn.State == ConnectionState.Closed)
                {
                    DbBuyConn.Open();
                }
                if (null != DbCnsgnConn && DbCnsgnConn.State == ConnectionState.Closed)
                {
                    DbCnsgnConn.Open();
                }

                SqlTransaction SelfTran = this.sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                SqlTransaction BuyTran = null;
                if (null != DbBuyConn)
                {
                    BuyTran = DbBuyConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                }
                SqlTransaction CnsgnTran = null;
                if (null != DbCnsgnConn)
                {
                    CnsgnTran = DbCnsgnConn.BeginTransaction(IsolationLevel.ReadUncommitted); //DB Connection별 Transaction 세팅
                }

                try
                {
                    int iRet = -1;

                    // Reaching return_state '3' depends on the earlier steps: the row must exist,
                    // which ReqNTS inserts with state '1'.
                    sQuery = " UPDATE ntstaxinvoice SET "
                           + "        ntsrespon_time = '" + StringLib.AddQuotation(nodeResponseDateTime.InnerText) + "', "
                           + "        return_state = '3', "
                           + "        process_statuscode = '" + StringLib.AddQuotation(nodeProcessStatusCode.InnerText) + "', "
                           + "        failreson_statuscode = '" + StringLib.AddQuotation(nodeResultStatusCode.InnerText) + "', "
                           + "        procresult_time = GETDATE() "
                           + "  WHERE issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                    iRet = DbUtil.fnTranExecuteCommand(ref this.sqlConn, ref SelfTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                    if (iRet != 1)
                    {
                        throw new Exception("처리결과를 UPDATE하는 도중 오류가 발생했습니다.(001)");
                    }

                    if (null != DbBuyConn)
                    {
                        sQuery = " UPDATE buyntstaxinvoice SET "
                               + "        ntsrespon_time = '" + StringLib.AddQuotation(nodeResponseDateTime.InnerText) + "', "
                               + "        return_state = '3', "
                               + "        process_statuscode = '" + StringLib.AddQuotation(nodeProcessStatusCode.InnerText) + "', "
                               + "        failreson_statuscode = '" + StringLib.AddQuotation(nodeResultStatusCode.InnerText) + "', "
                               + "        procresult_time = GETDATE() "
                               + "  WHERE issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                        iRet = DbUtil.fnTranExecuteCommand(ref DbBuyConn, ref BuyTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                        if (iRet != 1)
                        {
                            throw new Exception("처리결과를 UPDATE하는 도중 오류가 발생했습니다.(002)");
                        }
                    }

                    if (null != DbCnsgnConn)
                    {
                        sQuery = " UPDATE ntstaxinvoice SET "
                               + "        ntsrespon_time = '" + StringLib.AddQuotation(nodeResponseDateTime.InnerText) + "', "
                               + "        return_state = '3', "
                               + "        process_statuscode = '" + StringLib.AddQuotation(nodeProcessStatusCode.InnerText) + "', "
                               + "        failreson_statuscode = '" + StringLib.AddQuotation(nodeResultStatusCode.InnerText) + "', "
                               + "        procresult_time = GETDATE() "
                               + "  WHERE issue_id = '" + StringLib.AddQuotation(nodeValIssueID) + "' ";

                        iRet = DbUtil.fnTranExecuteCommand(ref DbCnsgnConn, ref CnsgnTran, sQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                        if (iRet != 1)
                        {
                            throw new Exception("처리결과를 UPDATE하는 도중 오류가 발생했습니다.(002)");
                        }
                    }

                    DbUtil.fnTranCommit(ref this.sqlConn, ref SelfTran);
                    if (null != DbBuyConn)
                    {
                        DbUtil.fnTranCommit(ref DbBuyConn, ref BuyTran);
                    }
                    if (null != DbCnsgnConn)
                    {
                        DbUtil.fnTranCommit(ref DbCnsgnConn, ref CnsgnTran);
                    }
                }
                catch (Exception ex)
                {

                    DbUtil.fnTranRollback(ref this.sqlConn, ref SelfTran);
                    if (null != DbBuyConn)
                    {
                        DbUtil.fnTranRollback(ref DbBuyConn, ref BuyTran);
                    }
                    if (null != DbCnsgnConn)
                    {
                        DbUtil.fnTranRollback(ref DbCnsgnConn, ref CnsgnTran);
                    }

                    if (null != this.m_IsWriteEventLog
                        && "1" == this.m_IsWriteEventLog)
                    {
                        String sDbgMsg10 = "clsTaxInvoice>RecvResult : " + this.m_sSinchNo + " \nExceptionMsg : " + ex.Message + "\nSqlQuery : " + sQuery + "\nISSUEID : " + nodeValIssueID
                                                 + "\nRESULTSTATUSCODE : " + nodeValResultStatusCode
                                                 + "\nREFSUBMITID : " + nodeRefSubmitID.InnerText
                                                 + "\nRECEIPTID : " + nodeReceiptID.InnerText
                                                 + "\nTYPECODE : " + nodeTypeCode.InnerText
                                                 + "\nRESPONSEDATETIME : " + nodeResponseDateTime.InnerText
                                                 + "\nPROCESSSTATUSCODE : " + nodeProcessStatusCode.InnerText;

                        EventLog.WriteEntry("AlriLiaApi", sDbgMsg10);
                    }
                    procRetInfo.IsError = true;
                    procRetInfo.ReturnMessage = ex.Message;


                }


                #endregion
            }

            if (!procRetInfo.IsError)
            {
                procRetInfo.Result = true;
                procRetInfo.ReturnMessage = "OK";
            }
            return procRetInfo;
        }
        #region 전송취소

        /// <summary>
        /// Withdraws a submission so that the document can be sent again. The agent is asked first
        /// whether the invoice was signed. If so, a receipt must exist and the result lookup must
        /// succeed, and a result code of "SUC001" blocks deletion. A new issue id is then
        /// requested, and in one transaction the ntstaxinvoice row is copied to
        /// ntstaxinvoicehistory, deleted, and doclstmst is moved to the new issue id. Every refusal
        /// or failure returns IsError with the message.
        /// </summary>
        public ProcReturnInfo DelNts(string sIssueId)
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            try
            {
                ProcReturnInfo procRetDelChk;

                procRetDelChk = new ProcReturnInfo();
                // The ProcReturnInfo created on the line above is replaced at once by this call's
                // result.
                procRetDelChk = this.ExistSgnTaxInvoice(sIssueId);
                if (procRetDelChk.Result)
                {
                    procRetDelChk = this.ExistNtsReceipt(sIssueId);
                    if (procRetDelChk.Result)
                    {
                        // ExistNtsResult reports Result true when the reply's root is not
                        // ShowTaxInvoiceResult, and then passes the ResultStatusCode text, or an
                        // empty string, in ReturnValue.
                        procRetDelChk = this.ExistNtsResult(sIssueId);
                        if (procRetDelChk.Result)
                        {
                            if (procRetDelChk.ReturnValue.ToString().Trim() == "SUC001")
                            {
                                throw new Exception("전송이 완료된 데이터는 삭제할 수 없습니다.");
                            }
                        }
                        else
                        {
                            throw new Exception("전송 처리중인 데이터는 삭제할 수 없습니다.");
                        }
                    }
                    else
                    {
                        throw new Exception("접수 대기중인 데이터는 삭제할 수 없습니다.");
                    }

                }

                #region IssueId 생성
                // The first eight characters of the old issue id are passed as the date-time text
                // for the new one. An issue id shorter than eight characters throws here and is
                // returned as IsError.
                ProcReturnInfo procIssueInfo = GetIssueId(sIssueId.Trim().Substring(0,8));
                if (procIssueInfo.IsError)
                {
                    throw new Exception("ISSUEID 생성 도중 오류가 발생하였습니다.");
                }
                string sCreateIssueId = procIssueInfo.ReturnValue.ToString();

                #endregion

                #region 데이타 삭제준비...
                //기존 전송결과코드 체크...
                string sQuery = " SELECT issue_id, failreson_statuscode "
                              + "  FROM ntstaxinvoice "
                              + " WHERE issue_id = '" + StringLib.AddQuotation(sIssueId) + "' ";
                string[] aFldArr = new string[] { };
                // fnGetSingleRow returns "0" when no row matches. Otherwise the fields arrive in
                // query order, so index 1 is failreson_statuscode.
                string sRet = DbUtil.fnGetSingleRow(ref this.sqlConn, sQuery, ref aFldArr, this.m_DbCommandTimeout);

                if (sRet.Trim() == "0")
                {
                    throw new Exception("전송 데이터가 없습니다.");
                }
                else
                {
                    // "SUC001" is checked again against the stored status, so a completed
                    // submission is protected even when the agent lookups above were skipped.
                    if (aFldArr[1].Trim() == "SUC001")
                    {
                        throw new Exception("전송이 완료된 데이터는 삭제할 수 없습니다.");
                    }
                }
                #endregion

                #region 데이타 삭제 시작...
                // The history row is written before the delete, in the same transaction, so an
                // archived copy exists whenever the row has gone.
                string sQuery1 = " INSERT INTO ntstaxinvoicehistory (del_time, issue_id, dockey, ntstax_doctype, create_time, procresult_time, refsubmit_id, receipt_id, ntsrespon_time, return_state, process_statuscode, failreson_statuscode) \n"
                               + " SELECT GETDATE(), issue_id, dockey, ntstax_doctype, create_time, procresult_time, refsubmit_id, receipt_id, ntsrespon_time, return_state, process_statuscode, failreson_statuscode "
                               + "  FROM ntstaxinvoice "
                               + " WHERE issue_id = '" + StringLib.AddQuotation(sIssueId) + "' ";

                string sQuery2 = " DELETE ntstaxinvoice WHERE issue_id = '" + StringLib.AddQuotation(sIssueId) + "' ";
                // Only doclstmst rows still carrying the old issue id are moved to the new one.
                // Exactly one must match, or the whole transaction rolls back.
                string sQuery3 = " UPDATE doclstmst SET issue_id = '" + StringLib.AddQuotation(sCreateIssueId) + "' WHERE issue_id = '" + StringLib.AddQuotation(sIssueId) + "' ";


                if (this.sqlConn.State == ConnectionState.Closed)
                {
                    this.sqlConn.Open();
                }

                SqlTransaction MyTran = this.sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

                try
                {
                    // Each of the three statements must affect exactly one row. More matching
                    // rows, for example duplicate issue ids, also abort and roll back.
                    int iRet = DbUtil.fnTranExecuteCommand(ref this.sqlConn, ref MyTran, sQuery1, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                    if (iRet != 1)
                    {
                        throw new Exception("데이타 삭제도중 오류가 발생하였습니다.(001)");
                    }

                    iRet = DbUtil.fnTranExecuteCommand(ref this.sqlConn, ref MyTran, sQuery2, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                    if (iRet != 1)
                    {
                        throw new Exception("데이타 삭제도중 오류가 발생하였습니다.(002)");
                    }

                    iRet = DbUtil.fnTranExecuteCommand(ref this.sqlConn, ref MyTran, sQuery3, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                    if (iRet != 1)
                    {
                        throw new Exception("데이타 삭제도중 오류가 발생하였습니다.(003)");
                    }
                    DbUtil.fnTranCommit(ref MyTran);
                    procRetInfo.Result = true;
                }
                catch (Exception ex)
                {
                    DbUtil.fnTranRollback(ref MyTran);
                    // The exception is rethrown to the outer catch, which turns its message into
                    // the returned ReturnMessage.
                    throw ex;
                }
                #endregion
            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message.Trim();
            }

            return procRetInfo;
        }

        /// <summary>
        /// Asks the agent's show page for a signed invoice with this issue id. Result is true only
        /// when the reply's root is ShowSingedTaxInvoice (spelled that way). A transport failure
        /// returns GetRequest's own ProcReturnInfo with IsError set, and a reply that is not XML
        /// throws to the caller.
        /// </summary>
        public ProcReturnInfo ExistSgnTaxInvoice(string sIssueId)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            string sProcPage = "show.drabetro";

            drabetroHashtable hReqData = new drabetroHashtable();
            hReqData.Add("issueId", sIssueId);

            ProcReturnInfo procRetInfo = this.GetRequest(sProcPage, hReqData);
            if (procRetInfo.IsError)
            {
                return procRetInfo;
            }

            XmlDocument oXDoc = new XmlDocument();
            oXDoc.LoadXml(procRetInfo.ReturnValue.ToString());

            XmlNode oRootNode = oXDoc.SelectSingleNode("/ShowSingedTaxInvoice");
            if (null == oRootNode)
            {
                procReturnInfo.Result = false;
            }
            else
            {
                procReturnInfo.Result = true;
            }

            return procReturnInfo;

        }

        /// <summary>
        /// Works like ExistSgnTaxInvoice on the receipt/show page. Result is true when the reply's
        /// root is ShowTaxInvoiceReceipt.
        /// </summary>
        public ProcReturnInfo ExistNtsReceipt(string sIssueId)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            string sProcPage = "receipt/show.drabetro";

            drabetroHashtable hReqData = new drabetroHashtable();
            hReqData.Add("issueId", sIssueId);

            ProcReturnInfo procRetInfo = this.GetRequest(sProcPage, hReqData);
            if (procRetInfo.IsError)
            {
                return procRetInfo;
            }

            XmlDocument oXDoc = new XmlDocument();
            oXDoc.LoadXml(procRetInfo.ReturnValue.ToString());

            XmlNode oRootNode = oXDoc.SelectSingleNode("/ShowTaxInvoiceReceipt");
            if (null == oRootNode)
            {
                procReturnInfo.Result = false;
            }
            else
            {
                procReturnInfo.Result = true;
            }

            return procReturnInfo;

        }

        /// <summary>
        /// The test is the reverse of the other two lookups. Result is true when the reply's root
        /// is not ShowTaxInvoiceResult, and ReturnValue then holds the text of
        /// /TaxInvoiceResult/ValidationDocument/ResultStatusCode, or an empty string. A reply with
        /// a ShowTaxInvoiceResult root gives Result false, which DelNts reads as a transmission
        /// still in progress.
        /// </summary>
        public ProcReturnInfo ExistNtsResult(string sIssueId)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            string sProcPage = "result/show.drabetro";

            drabetroHashtable hReqData = new drabetroHashtable();
            hReqData.Add("issueId", sIssueId);

            ProcReturnInfo procRetInfo = this.GetRequest(sProcPage, hReqData);
            if (procRetInfo.IsError)
            {
                return procRetInfo;
            }

            XmlDocument oXDoc = new XmlDocument();
            oXDoc.LoadXml(procRetInfo.ReturnValue.ToString());

            XmlNode oRootNode = oXDoc.SelectSingleNode("/ShowTaxInvoiceResult");
            if (null == oRootNode)
            {
                procReturnInfo.Result = true;

                XmlNode oNtsValNode = oXDoc.SelectSingleNode("/TaxInvoiceResult/ValidationDocument/ResultStatusCode");
                if (null == oNtsValNode)
                {
                    procReturnInfo.ReturnValue = "";
                }
                else
                {
                    procReturnInfo.ReturnValue = oNtsValNode.InnerText.Trim();
                }
            }
            else
            {
                procReturnInfo.Result = false;
            }

            return procReturnInfo;

        }

        #endregion

        /// -------------------------------------------------------------------
        /// <summary>
        /// 계산서 전송시 사용할 담당자 이메일 목록을 취득한다.
        /// </summary>
        /// <returns>처리결과 정보</returns>
        /// -------------------------------------------------------------------
        public ProcReturnInfo GetAspEmailList()
        {
            // Posts an empty form to the mail agent's email list page and returns the reply text
            // unparsed in ReturnValue. When no mail agent URL was given, the concatenation in
            // GetRequest leaves only the relative page path. The Uri constructor rejects that, so
            // the call comes back with IsError set.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            string sProcPage = "action/key/list/email.drabetro";

            drabetroHashtable hParamData = new drabetroHashtable();

            ProcReturnInfo procReqNTS = GetRequest(this.m_sMailAgentUrl, sProcPage, hParamData);
            if (procReqNTS.IsError)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = procReqNTS.ReturnMessage;
                return procRetInfo;
            }

            procRetInfo.ReturnValue = procReqNTS.ReturnValue;
            return procRetInfo;
        }

        /// <summary>
        /// Asks the agent to resend the invoice mail for an issue id to the given address. A reply
        /// containing /TaxInvoiceResult/RET counts as success and is returned whole in ReturnValue.
        /// Otherwise IsError is set and ReturnMessage is the /TaxInvoiceResult/Error text, or an
        /// empty string. A transport failure returns GetRequest's result directly.
        /// </summary>
        public ProcReturnInfo ReSendNtsMail(string sIssueId, string sNtsTaxEmail) {

            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            string sProcPage = "mail/resend.drabetro";

            drabetroHashtable hReqData = new drabetroHashtable();
            hReqData.Add("issueid", sIssueId);
            hReqData.Add("email", sNtsTaxEmail);

            ProcReturnInfo procRetInfo1 = this.GetRequest(sProcPage, hReqData);
            if (procRetInfo1.IsError)
            {
                return procRetInfo1;
            }

            XmlDocument oXDoc = new XmlDocument();
            oXDoc.LoadXml(procRetInfo1.ReturnValue.ToString());

            XmlNode oRootNode = oXDoc.SelectSingleNode("/TaxInvoiceResult/RET");
            if (null == oRootNode)
            {
                procRetInfo.IsError = true;
                procRetInfo.Result = false;
                XmlNode oErrorNode = oXDoc.SelectSingleNode("/TaxInvoiceResult/Error");
                if (null == oErrorNode)
                {
                    procRetInfo.ReturnMessage = "";
                }
                else
                {
                    procRetInfo.ReturnMessage = oErrorNode.InnerText.Trim();
                }
            }
            else
            {
                procRetInfo.Result = true;
                procRetInfo.ReturnValue = procRetInfo1.ReturnValue;
            }

            return procRetInfo;
        }




        #region 프로세스 처리를 위한 요청 함수
        /// -------------------------------------------------------------------
        /// <summary>
        /// 프로세스 관련 정보에 대한 요청을 처리합니다.
        /// </summary>
        /// <param name="sProcPage">프로세스 페이지</param>
        /// <param name="hParamData">파라미터</param>
        /// <returns>처리결과 정보</returns>
        /// -------------------------------------------------------------------
        private ProcReturnInfo GetRequest(string sProcPage, drabetroHashtable hParamData)
        {
            // Every page-only call is relative to the NTS agent URL, which the constructor has
            // given a trailing slash.
            return this.GetRequest(this.m_sNTSAgentUrl, sProcPage, hParamData);
        }

        /// -------------------------------------------------------------------
        /// <summary>
        /// 프로세스 관련 정보에 대한 요청을 처리합니다.
        /// </summary>
        /// <param name="sProcUrl">프로세스 URL</param>
        /// <param name="sProcPage">프로세스 페이지</param>
        /// <param name="hParamData">파라미터</param>
        /// <returns>처리결과 정보</returns>
        /// -------------------------------------------------------------------
        private ProcReturnInfo GetRequest(string sProcUrl, string sProcPage, drabetroHashtable hParamData)
        {
            // Posts the fields as application/x-www-form-urlencoded to sProcUrl joined directly
            // with sProcPage, so sProcUrl must end with "/". The reply body is returned as a
            // string in ReturnValue with Result true. Any exception, including an invalid URI,
            // connection failure or error status reported by WebRequest, is returned as IsError
            // with its message and no retry.
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            BinaryWriter oWriter = null;
            WebResponse oResponse = null;
            Stream oRespStream = null;
            StreamReader oSrRead = null;

            string sRetXmlStr = "";

            try
            {
                string sParamStr = this.makeParam(hParamData);

                //보낼 주소 및 Method설정
                Uri targetUrl = new Uri(sProcUrl + sProcPage);

                WebRequest webRequest = WebRequest.Create(targetUrl);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                //웹요청 객체의 메소스트르림을 사용하여 서버에 요청 데이터를 보냄 - 
                byte[] reqBytes = System.Text.Encoding.Default.GetBytes(sParamStr); //파라미터를 시스템 기본 인코딩으로 바이트코드로 바꿈
                // ContentLength must be set before the request stream is opened, and must equal
                // the bytes written, for the request to be sent intact.
                webRequest.ContentLength = reqBytes.Length;

                //바이너리 쓰기 객체 생성
                oWriter = new BinaryWriter(webRequest.GetRequestStream());

                //Stream요청객체 바이너리 쓰기
                oWriter.Write(reqBytes, 0, reqBytes.Length);

                //닫기
                oWriter.Close();

                //서버가 보낸 응답 데이터 읽기
                oResponse = webRequest.GetResponse();
                oRespStream = oResponse.GetResponseStream();
                oSrRead = new StreamReader(oRespStream);

                // StreamReader reads the reply as UTF-8 unless a byte order mark says otherwise.
                sRetXmlStr = oSrRead.ReadToEnd();
                oSrRead.Close();
                oResponse.Close();

                procRetInfo.Result = true;
                procRetInfo.ReturnValue = sRetXmlStr;

            }
            catch (Exception ex)
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = ex.Message;
            }

            return procRetInfo;
        }

        /// <summary>
        /// Joins the hashtable into key=value pairs separated by "&amp;". A string[] value repeats
        /// its key for each element, so a = "1" and b = { "x", "y" } give "a=1&amp;b=x&amp;b=y",
        /// with keys in the table's enumeration order. Values are appended as they are, without URL
        /// encoding. A null table gives an empty string.
        /// </summary>
        private string makeParam(drabetroHashtable requestParam)
        {
            StringBuilder sb = new StringBuilder();

            if (null != requestParam)
            {
                foreach (string key in requestParam.Keys)
                {
                    // GetType is called on each value, so a null value in the table throws here.
                    // GetRequest then reports that as IsError.
                    if (requestParam[key].GetType() == typeof(string[]))
                    {
                        string[] aParamData = (string[])requestParam[key];

                        for (int i = 0; i < aParamData.Length; i++)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("&");
                            }
                            sb.Append(key + "=" + aParamData[i]);
                        }
                    }
                    else
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("&");
                        }
                        sb.Append(key + "=" + requestParam.GetString(key));
                    }

                }
            }

            return sb.ToString();
        }

        #endregion

        #region 문서키 목록 정리
        // 숫자로 된 문서키만 남겨 쉼표로 연결한다.
        private string MakeSafeKeyList(string sKeys)
        {
            // Each part is trimmed and kept only if it parses as a long, then rewritten in
            // canonical form. For example, " 12, x, 0034 ,,5" becomes "12,34,5". Null or wholly
            // non-numeric input gives an empty string, which the IN clauses built from it cannot
            // use.
            StringBuilder sbKeys = new StringBuilder();

            if (null != sKeys)
            {
                foreach (string sKey in sKeys.Split(','))
                {
                    long lKey;
                    if (long.TryParse(sKey.Trim(), out lKey))
                    {
                        if (sbKeys.Length > 0)
                        {
                            sbKeys.Append(",");
                        }
                        sbKeys.Append(lKey.ToString());
                    }
                }
            }

            return sbKeys.ToString();
        }
        #endregion
    }
}
