/*
 * Loads documents by access key and renders document images to temporary PNG files, on top of
 * connections set up at construction. Each constructor stores its settings in base-class fields,
 * builds a clsFunction, opens the master connection through it and gives that connection to
 * clsService, which the AccKey methods then rely on. Those methods share one path: CheckDocAccKey
 * verifies the key, service returns the connection for the key's leading segment, the
 * one-character segment picks the DOC_ or BUYDOC_ tables, the queries run, and a finally block
 * closes that connection. The image methods let a private drawing routine fill a memory stream,
 * save it under a fresh random file name and return its URL and size. DisposeClass releases the
 * master connections and both helper objects.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.ServiceModel;
using DRABETRO.CommonLibrary;
using System.Drawing;
using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 문서 정보 관련 클래스
    /// </summary>
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// Width and height strings that each Make*TempImg method copies into its result
        /// dictionary; the shown code only sets them to empty, so they hold whatever the drawing
        /// routines leave there.
        /// </summary>
        public string img_width = string.Empty;
        public string img_height = string.Empty;

        /// <summary>
        /// Same as the second constructor, except that it also keeps DbConn in sqlConn, the
        /// connection GetStamp reads through; DisposeClass never closes sqlConn, so closing it is
        /// left to whoever passed it in.
        /// </summary>
        public clsDocument(
            SqlConnection DbConn, string masterDbHost, string masterDbPort, string masterDbUser, string masterDbPwd, string masterDbName
            , string siteUrl, string ntsId, string ntsAgentUrl
            , string taxTmpImgPath
            , string isWriteEventLog
            , string mailTemplatePath, string userDbTimeout, string smtpServer, string smtpUserName, string smtpUserPwd, string logFilePath, string createTableScriptFile, string spScriptFilePath
            , string dbSelectYn, string dbSelectId, string mailAgentUrl, string dbCommandTimeout
        ) {
            sqlConn = DbConn;
            m_MasterDbHost = masterDbHost;
            m_MasterDbPort = masterDbPort;
            m_MasterDbUser = masterDbUser;
            m_MasterDbPwd = masterDbPwd;
            m_MasterDbName = masterDbName;
            m_SiteUrl      = siteUrl;
            m_NtsId        = ntsId;
            m_NtsAgentUrl  = ntsAgentUrl;
            m_TaxTmpImgPath = taxTmpImgPath;
            m_IsWriteEventLog = isWriteEventLog;

            m_MailTemplatePath = mailTemplatePath;
            m_UserDbTimeout = userDbTimeout;
            m_SmtpServer = smtpServer;
            m_SmtpUserName = smtpUserName;
            m_SmtpUserPwd = smtpUserPwd;
            m_LogFilePath = logFilePath;
            m_CreateTableScriptFile = createTableScriptFile;
            m_SpScriptFilePath = spScriptFilePath;
            m_DbSelectYn = dbSelectYn;
            m_DbSelectId = dbSelectId;
            m_MailAgentUrl = mailAgentUrl;
            m_DbCommandTimeout = dbCommandTimeout;

            // Order matters here: clsFunction must exist before InitMasterDbConn is called on it,
            // and clsService is given the connection that call returns, so moving the clsService
            // line up would pass it whatever sqlMstConn held before.
            function = new clsFunction(m_MasterDbHost, m_MasterDbPort, m_MasterDbUser, m_MasterDbPwd, m_MasterDbName, m_MailTemplatePath, m_SiteUrl, m_IsWriteEventLog, m_UserDbTimeout, m_LogFilePath, m_DbCommandTimeout, m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd);
            sqlMstConn = function.InitMasterDbConn(m_MasterDbHost, m_MasterDbPort, m_MasterDbUser, m_MasterDbPwd, m_MasterDbName);
            service = new clsService(sqlMstConn, m_MasterDbHost, m_MasterDbPort, m_MasterDbUser, m_MasterDbPwd, m_MasterDbName, m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath, m_CreateTableScriptFile, m_SpScriptFilePath, m_DbSelectYn, m_DbSelectId, m_IsWriteEventLog, m_DbCommandTimeout);

            dMailInfo = new MailInfo();
            // m_SinchNo starts empty; GetStamp builds its USE statement from "tax" plus this
            // value.
            m_SinchNo = string.Empty;
        }

        /// <summary>
        /// Same setup without a caller-supplied connection; sqlConn is not assigned in this
        /// constructor.
        /// </summary>
        public clsDocument(
            string masterDbHost, string masterDbPort, string masterDbUser, string masterDbPwd, string masterDbName
            , string siteUrl, string ntsId, string ntsAgentUrl
            , string taxTmpImgPath
            , string isWriteEventLog
            , string mailTemplatePath, string userDbTimeout, string smtpServer, string smtpUserName, string smtpUserPwd, string logFilePath, string createTableScriptFile, string spScriptFilePath
            , string dbSelectYn, string dbSelectId, string mailAgentUrl, string dbCommandTimeout
        ) {
            m_MasterDbHost = masterDbHost;
            m_MasterDbPort = masterDbPort;
            m_MasterDbUser = masterDbUser;
            m_MasterDbPwd = masterDbPwd;
            m_MasterDbName = masterDbName;
            m_SiteUrl      = siteUrl;
            m_NtsId        = ntsId;
            m_NtsAgentUrl  = ntsAgentUrl;
            m_TaxTmpImgPath = taxTmpImgPath;
            m_IsWriteEventLog = isWriteEventLog;

            m_MailTemplatePath = mailTemplatePath;
            m_UserDbTimeout = userDbTimeout;
            m_SmtpServer = smtpServer;
            m_SmtpUserName = smtpUserName;
            m_SmtpUserPwd = smtpUserPwd;
            m_LogFilePath = logFilePath;
            m_CreateTableScriptFile = createTableScriptFile;
            m_SpScriptFilePath = spScriptFilePath;
            m_DbSelectYn = dbSelectYn;
            m_DbSelectId = dbSelectId;
            m_MailAgentUrl = mailAgentUrl;
            m_DbCommandTimeout = dbCommandTimeout;

            function = new clsFunction(m_MasterDbHost, m_MasterDbPort, m_MasterDbUser, m_MasterDbPwd, m_MasterDbName, m_MailTemplatePath, m_SiteUrl, m_IsWriteEventLog, m_UserDbTimeout, m_LogFilePath, m_DbCommandTimeout, m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd);
            sqlMstConn = function.InitMasterDbConn(m_MasterDbHost, m_MasterDbPort, m_MasterDbUser, m_MasterDbPwd, m_MasterDbName);
            service = new clsService(sqlMstConn, m_MasterDbHost, m_MasterDbPort, m_MasterDbUser, m_MasterDbPwd, m_MasterDbName, m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath, m_CreateTableScriptFile, m_SpScriptFilePath, m_DbSelectYn, m_DbSelectId, m_IsWriteEventLog, m_DbCommandTimeout);

            dMailInfo = new MailInfo();
            m_SinchNo = string.Empty;
        }

        ~clsDocument()
        {
            DisposeClass();
        }

        /// <summary>
        /// 관련 객체를 해제합니다.
        /// </summary>
        public new void DisposeClass()
        {
            // Declared with new, so it hides clsBaseClass.DisposeClass instead of overriding it: a
            // call made through a clsBaseClass reference runs the base version, not this one. Each
            // member is null-checked because the finalizer also calls this method, including on an
            // object whose constructor threw before these fields were set.
            if (sqlMstConn != null)
            {
                sqlMstConn.Close();
                sqlMstConn.Dispose();
            }
            if (sqlMstDbConn != null)
            {
                sqlMstDbConn.Close();
                sqlMstDbConn.Dispose();
            }
            if (function != null)
            {
                function.DisposeClass();
            }
            if (service != null)
            {
                service.DisposeClass();
            }
        }

        /// <summary>
        /// Decodes a Base64 string into a Bitmap; a null string raises ArgumentNullException and
        /// malformed Base64 raises FormatException, and neither is caught here.
        /// </summary>
        public Bitmap MakeStampImg(string stamp)
        {
            // Convert Base64 String to Byte[]
            byte[] imageBytes = Convert.FromBase64String(stamp);
            // Convert byte[] to Image
            MemoryStream ms = new MemoryStream(imageBytes);
            // GDI+ needs the source stream to stay open for the whole lifetime of a Bitmap built
            // from it, so ms is not disposed here and must outlive the returned image.
            Bitmap stampImg = new Bitmap(ms);

            return stampImg;
        }

        #region [ 문서 암호화/복호화 관련 ]

        /// <summary>
        /// The key is sSinchNo + sBuyGubn + an MD5 digest + the trimmed sDocKey, where the digest
        /// covers the first two values, the literal "direct", the trimmed doc key and the literal
        /// "bill". ParseDocAccKey reads it back by fixed positions, so it expects a 6-character
        /// sSinchNo, a 1-character sBuyGubn and a 32-character digest. For example, "123456", "0"
        /// and "AB12" give 7 + 32 + 4 = 43 characters. A null sDocKey throws on Trim.
        /// </summary>
        public static string MakeDocAccKey(string sSinchNo, string sBuyGubn, string sDocKey)
        {
            string sAccKey = sSinchNo + sBuyGubn;
            string sMd5 = CryptLib.MD5Encrypt(sAccKey + "direct" + sDocKey.Trim() + "bill");
            sAccKey = sAccKey + sMd5 + sDocKey.Trim();
            return sAccKey;
        }

        /// <summary>
        /// AccKey 검증
        /// </summary>
        public static bool CheckDocAccKey(string sAccKey, out string sSinchNo, out string sBuyGubn, out string sDocKey, out string sFailMessage)
        {
            sFailMessage = string.Empty;

            sSinchNo = string.Empty;
            sBuyGubn = string.Empty;
            sDocKey = string.Empty;

            // Parsing only splits the key by position. The check below rebuilds the key from the
            // parsed parts and compares the two, so a key whose prefix or doc key was altered
            // fails because its digest no longer matches.
            bool result = ParseDocAccKey(sAccKey, out sSinchNo, out sBuyGubn, out sDocKey);
            if (!result)
            {
                sFailMessage = "AccKey 형식이 올바르지 않습니다.";
                return false;
            }

            string tAccKey = MakeDocAccKey(sSinchNo, sBuyGubn, sDocKey);
            // The comparison trims both sides and ignores letter case. The rebuilt key embeds the
            // upper-cased doc key from ParseDocAccKey, and its digest is computed over that
            // upper-cased value too.
            if (sAccKey.Trim().ToLower() != tAccKey.Trim().ToLower())
            {
                sFailMessage = "AccKey 값이 일치하지 않습니다.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// AccKey 분석
        /// </summary>
        public static bool ParseDocAccKey(string sAccKey, out string sSinchNo, out string sBuyGubn, out string sDocKey)
        {
            bool isSuccess = true;

            sSinchNo = string.Empty;
            sBuyGubn = string.Empty;
            sDocKey = string.Empty;

            try
            {
                // Rejects blank keys and any key under 40 characters, the shortest layout that
                // still has a one-character doc key. A null key throws on Trim, and the catch
                // turns that into false. For a 40-character key, sDocKey is the single last
                // character. The characters at indexes 7 to 38 are skipped here and are checked
                // only by CheckDocAccKey.
                if (sAccKey.Trim() == "" || sAccKey.Trim().Length < 40)
                    throw new Exception();

                sSinchNo = sAccKey.Trim().Substring(0, 6);
                sBuyGubn = sAccKey.Trim().Substring(6, 1);
                // The doc key is upper-cased here, so every SQL lookup and every rebuilt key uses
                // the upper-case form, whatever case the caller sent.
                sDocKey = sAccKey.Trim().Substring(39).ToUpper();
            }
            catch
            {
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// AccKey를 이용한 문서 상세 조회
        /// </summary>
        public ProcReturnInfo GetDocInfoByAccKey(string sAccKey)
        {
            ProcReturnInfo rtnInfo = InitProcReturnInfo();

            // Starts as an unopened connection so the finally block has an object to close on
            // every path; it is replaced by the connection that service returns for sSinchNo.
            SqlConnection custConn = new SqlConnection();

            try
            {
                string sAccKeyBuf = sAccKey.Trim();

                string sSinchNo = string.Empty;
                string sBuyGubn = string.Empty;
                string sDocKey = string.Empty;
                string sFailMessage = string.Empty;

                bool isSuccess = CheckDocAccKey(sAccKeyBuf, out sSinchNo, out sBuyGubn, out sDocKey, out sFailMessage);
                if (!isSuccess)
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = sFailMessage;
                    // SqlMessage receives the key exactly as passed, before trimming.
                    rtnInfo.SqlMessage = sAccKey;
                    return rtnInfo;
                }

                // The result carries the connection in ReturnValue when Result is true. On
                // failure, its message is passed back unchanged.
                ProcReturnInfo rtnCustInfo = service.GetDbInfoBySinchNo(sSinchNo);
                if (rtnCustInfo.Result)
                {
                    custConn = rtnCustInfo.ReturnValue as SqlConnection;
                }
                else
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = rtnCustInfo.ReturnMessage;
                    rtnInfo.SqlMessage = sAccKey;
                    return rtnInfo;
                }

                // An sBuyGubn of "0" selects the DOC_ tables; any other value, such as "1",
                // selects the BUYDOC_ tables.
                string sMasterTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
                string sSlaveTable = (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE);
                string sNtsTaxInvoiceTable = (sBuyGubn == "0" ? DOC_NTSTAXINVOICE_TABLE : BUYDOC_NTSTAXINVOICE_TABLE);
                string sConsignTable = (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE);

                // Reads the master row and adds columns through scalar subqueries. Each NTS_
                // column takes the row with the highest issue_id for this dockey, attach_cnt
                // counts attachfile rows with the same buy_gubn and dockey, and the consignor_
                // columns come from the consign table. A scalar subquery raises a SQL Server error
                // when it returns more than one row, so the consign table and the pkey lookup
                // behind subkey must hold at most one row per dockey. Zero rows give NULL.
                string sSql = "SELECT  *,      " +
                              "    (SELECT dockey FROM " + sMasterTable + " WHERE pkey = m.dockey) AS subkey, " + 
                              "  '" + StringLib.AddQuotation(sBuyGubn) + "' AS buy_gubn,      " +
                              "    (SELECT TOP 1 issue_id FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_issue_id,      " +
                              "    (SELECT TOP 1 create_time FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_create_time,      " +
                              "    (SELECT TOP 1 procresult_time FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_procresult_time,      " +
                              "    (SELECT TOP 1 refsubmit_id FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_refsubmit_id,      " +
                              "    (SELECT TOP 1 receipt_id FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_receipt_id,      " +
                              "    (SELECT TOP 1 ntsrespon_time FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_ntsrespon_time,      " +
                              "    (SELECT TOP 1 return_state FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_return_state,      " +
                              "    (SELECT TOP 1 process_statuscode FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_process_statuscode,      " +
                              "    (SELECT TOP 1 failreson_statuscode FROM " + sNtsTaxInvoiceTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_result_statuscode,      " +
                              "    (SELECT COUNT(*) FROM attachfile WHERE buy_gubn = '" + StringLib.AddQuotation(sBuyGubn) + "' AND dockey = m.dockey) AS attach_cnt,      " +
                              "    (SELECT consignor_regist_no FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_regist_no ,      " +
                              "    (SELECT consignor_jong_mng_no FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_jong_mng_no ,      " +
                              "    (SELECT consignor_firm_name FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_firm_name ,      " +
                              "    (SELECT consignor_owner_name FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_owner_name ,      " +
                              "    (SELECT consignor_zip_no FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_zip_no ,      " +
                              "    (SELECT consignor_addr FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_addr ,      " +
                              "    (SELECT consignor_upte FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_upte ,      " +
                              "    (SELECT consignor_jongmok FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_jongmok ,      " +
                              "    (SELECT consignor_mng_name FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_name ,      " +
                              "    (SELECT consignor_mng_tel FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_tel ,      " +
                              "    (SELECT consignor_mng_htel FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_htel ,      " +
                              "    (SELECT consignor_mng_email FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_email ,      " +
                              "    (SELECT consignor_mng_name2 FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_name2 ,      " +
                              "    (SELECT consignor_mng_tel2 FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_tel2 ,      " +
                              "    (SELECT consignor_mng_htel2 FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_htel2 ,      " +
                              "    (SELECT consignor_mng_email2 FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_email2 ,      " +
                              "    (SELECT consignor_mng_selgubn FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_mng_selgubn ,      " +
                              "    (SELECT consignor_rmk FROM " + sConsignTable + " WHERE dockey=m.dockey) AS consignor_rmk " +
                              " FROM " + sMasterTable + " AS m " +
                              " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' ";

                Dictionary<string, string> oDocInfo = new Dictionary<string, string>();

                // Only a return of "1" counts as success; any other string is passed back as
                // ReturnMessage. oDocInfo receives the row as column-name and value strings.
                string procResult = DbUtil.fnGetSingleRow(ref custConn, sSql, out oDocInfo, m_DbCommandTimeout);
                if (procResult.Trim() != "1")
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = procResult;
                    return rtnInfo;
                }

                // Items are read for the dockey stored in the row just fetched, in sid order. cost
                // is svc_amt + tax_amt with NULLs counted as 0: 10000 and 1000 give 11000, and
                // 10000 with NULL gives 10000.
                sSql = "SELECT  month, day, item, detail, ISNULL(svc_amt,0) + ISNULL(tax_amt,0) AS cost, quantity, price, svc_amt, tax_amt, rmk, dockey " +
                       "  FROM " + sSlaveTable + "  WHERE dockey = " + StringLib.AddQuotation(oDocInfo["dockey"].Trim()) +
                       "  ORDER BY sid ";

                List<Dictionary<string, string>> lstDocItems = new List<Dictionary<string, string>>();

                procResult = DbUtil.fnGetMultiColRow(ref custConn, sSql, out lstDocItems, m_DbCommandTimeout);
                if (procResult.Trim() != "1")
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = procResult;
                    return rtnInfo;
                }

                // 도장 이미지
                string sStampId = oDocInfo["stamp_id"].Trim();
                // A missing stamp_id column throws KeyNotFoundException, which ends in the catch.
                // A stamp_id other than blank or "0" is matched exactly. Otherwise, the row with
                // the highest stamp_id is taken; for example, stamp_id "0" reads the stamp with
                // the largest id.
                sSql = "SELECT TOP 1 stamp FROM stamp ";
                if (sStampId.Trim() != "" && sStampId.Trim() != "0")
                {
                    sSql = sSql + " WHERE stamp_id = '" + StringLib.AddQuotation(sStampId.Trim()) + "' ";
                }
                else
                {
                    sSql += " ORDER BY stamp_id DESC ";
                }

                string sStamp = DbUtil.fnGetScalarValue(ref custConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
                // Dictionary.Add throws ArgumentException if the master row already has a
                // stamp_value or acckey column, and the catch turns that into an error result.
                // acckey receives the trimmed key.
                oDocInfo.Add("stamp_value", sStamp);
                oDocInfo.Add("acckey", sAccKeyBuf);

                rtnInfo.dicReturnValue = oDocInfo;
                rtnInfo.lstReturnValue = lstDocItems;
            }
            catch (Exception ex)
            {
                rtnInfo.IsError = true;
                rtnInfo.ReturnMessage = ex.Message;
            }
            finally
            {
                // Runs on every path, including the early returns above, so the connection is
                // closed whether it is still the placeholder or the one service returned.
                if (custConn != null)
                {
                    custConn.Close();
                    custConn.Dispose();
                }
            }

            return rtnInfo;
        }

        /// <summary>
        /// 최초 문서키 기준으로 관련 문서정보 세부내용을 조회합니다.
        /// </summary>
        public ProcReturnInfo GetRelDocListByAccKey(string sAccKey)
        {
            ProcReturnInfo rtnInfo = InitProcReturnInfo();

            SqlConnection custConn = new SqlConnection();

            try
            {
                string sAccKeyBuf = sAccKey.Trim();

                string sSinchNo = string.Empty;
                string sBuyGubn = string.Empty;
                string sDocKey = string.Empty;
                string sFailMessage = string.Empty;

                bool isSuccess = CheckDocAccKey(sAccKeyBuf, out sSinchNo, out sBuyGubn, out sDocKey, out sFailMessage);
                if (!isSuccess)
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = sFailMessage;
                    rtnInfo.SqlMessage = sAccKey;
                    return rtnInfo;
                }

                ProcReturnInfo rtnCustInfo = service.GetDbInfoBySinchNo(sSinchNo);
                if (rtnCustInfo.Result)
                {
                    custConn = rtnCustInfo.ReturnValue as SqlConnection;
                }
                else
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = rtnCustInfo.ReturnMessage;
                    rtnInfo.SqlMessage = sAccKey;
                    return rtnInfo;
                }
                 
                string sMasterTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
                string sSlaveTable = (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE);
                 
                // Returns three relations of the document: the row whose dockey equals this
                // document's pkey, the document itself, and every row whose pkey is this
                // document's dockey. The LEFT JOIN with COUNT(b.sid) gives item_cnt 0 for a
                // document with no item rows. The pkey lookup is a scalar subquery, so two master
                // rows with this dockey raise an error.
                string sSql = "SELECT  a.dockey, a.doc_gubn, a.doc_state, a.proc_state, a.read_state, a.print_state, COUNT(b.sid) AS item_cnt " +
                              " FROM " + sMasterTable + " AS a " +
                              " LEFT OUTER JOIN " + sSlaveTable + " AS b " +
                              " ON a.dockey = b.dockey " +
                              " WHERE a.dockey = (SELECT pkey FROM " + sMasterTable + " where dockey = '" + StringLib.AddQuotation(sDocKey) + "')" +
                              " OR a.dockey = '" + StringLib.AddQuotation(sDocKey) + "' or a.pkey = '" + StringLib.AddQuotation(sDocKey) + "' " +
                              " GROUP BY a.dockey, a.doc_gubn, a.doc_state, a.proc_state, a.read_state, a.print_state " +
                              " ORDER BY a.doc_gubn ASC";

                List<Dictionary<string, string>> lstRelDocInfo = new List<Dictionary<string, string>>();

                string procResult = DbUtil.fnGetMultiColRow(ref custConn, sSql, out lstRelDocInfo, m_DbCommandTimeout);
                if (procResult.Trim() != "1")
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = procResult;
                    return rtnInfo;
                }

                // Each returned row gets its own access key, built from the caller's sSinchNo and
                // sBuyGubn and that row's dockey. CheckDocAccKey, and therefore
                // GetDocInfoByAccKey, accepts that key. An empty result list simply skips the
                // loop.
                for (int i = 0; i < lstRelDocInfo.Count; i++)
                {
                    string sAccKeyTmp = MakeDocAccKey(sSinchNo, sBuyGubn, lstRelDocInfo[i]["dockey"].Trim());
                    lstRelDocInfo[i].Add("acckey", sAccKeyTmp);
                }

                rtnInfo.lstReturnValue = lstRelDocInfo;
            }
            catch (Exception ex)
            {
                rtnInfo.IsError = true;
                rtnInfo.ReturnMessage = ex.Message;
            }
            finally
            {
                if (custConn != null)
                {
                    custConn.Close();
                    custConn.Dispose();
                }
            }

            return rtnInfo;
        }

        /// <summary>
        /// 최초 문서키 기준으로 관련 문서정보 세부내용을 조회합니다.
        /// </summary>
        public ProcReturnInfo GetDocListByAccKey(string sAccKey)
        {
            ProcReturnInfo rtnInfo = InitProcReturnInfo();

            SqlConnection custConn = new SqlConnection();

            try
            {
                string sAccKeyBuf = sAccKey.Trim();

                string sSinchNo = string.Empty;
                string sBuyGubn = string.Empty;
                string sDocKey = string.Empty;
                string sFailMessage = string.Empty;

                bool isSuccess = CheckDocAccKey(sAccKeyBuf, out sSinchNo, out sBuyGubn, out sDocKey, out sFailMessage);
                if (!isSuccess)
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = sFailMessage;
                    rtnInfo.SqlMessage = sAccKey;
                    return rtnInfo;
                }

                ProcReturnInfo rtnCustInfo = service.GetDbInfoBySinchNo(sSinchNo);
                if (rtnCustInfo.Result)
                {
                    custConn = rtnCustInfo.ReturnValue as SqlConnection;
                }
                else
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = rtnCustInfo.ReturnMessage;
                    rtnInfo.SqlMessage = sAccKey;
                    return rtnInfo;
                }
                 
                string sMasterTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
                string sSlaveTable = (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE); 

                // Both sides of the OR compare a.dockey with the same requested key, so only rows
                // for that document come back, without the parent and child rows that
                // GetRelDocListByAccKey adds.
                string sSql = "SELECT  a.dockey, a.doc_gubn, a.doc_state, a.proc_state, a.read_state, a.print_state, COUNT(b.sid) AS item_cnt " +
                              " FROM " + sMasterTable + " AS a " +
                              " LEFT OUTER JOIN " + sSlaveTable + " AS b " +
                              " ON a.dockey = b.dockey " +
                              " WHERE a.dockey = '" + StringLib.AddQuotation(sDocKey) + "' OR a.dockey = '" + StringLib.AddQuotation(sDocKey) + "' " +
                              " GROUP BY a.dockey, a.doc_gubn, a.doc_state, a.proc_state, a.read_state, a.print_state " +
                              " ORDER BY a.doc_gubn ASC";

                List<Dictionary<string, string>> lstRelDocInfo = new List<Dictionary<string, string>>();

                string procResult = DbUtil.fnGetMultiColRow(ref custConn, sSql, out lstRelDocInfo, m_DbCommandTimeout);
                if (procResult.Trim() != "1")
                {
                    rtnInfo.IsError = true;
                    rtnInfo.ReturnMessage = procResult;
                    return rtnInfo;
                }

                // Adds an acckey to each row in the same way GetRelDocListByAccKey does.
                for (int i = 0; i < lstRelDocInfo.Count; i++)
                {
                    string sAccKeyTmp = MakeDocAccKey(sSinchNo, sBuyGubn, lstRelDocInfo[i]["dockey"].Trim());
                    lstRelDocInfo[i].Add("acckey", sAccKeyTmp);
                }

                rtnInfo.lstReturnValue = lstRelDocInfo;
            }
            catch (Exception ex)
            {
                rtnInfo.IsError = true;
                rtnInfo.ReturnMessage = ex.Message;
            }
            finally
            {
                if (custConn != null)
                {
                    custConn.Close();
                    custConn.Dispose();
                }
            }

            return rtnInfo;
        }   

        #endregion

        #region [ 문서/첨부파일 관련 ]

        /// <summary>
        /// 도장 이미지 조회
        /// </summary>
        public string GetStamp(string stamp_id)
        {
            string sSql = string.Empty;
            string sStamp = string.Empty;

            try
            {
                string sStampIds = string.Empty;
                // Turns a comma-separated id list into a quoted IN list; for example, "3, 7"
                // becomes '3','7'. A null or empty stamp_id becomes a single ''.
                foreach (string sId in (stamp_id ?? string.Empty).Split(','))
                {
                    sStampIds += (sStampIds == "" ? "" : ",") + "'" + StringLib.AddQuotation(sId.Trim()) + "'";
                }

                // Switches database with a USE prefix built from "tax" plus m_SinchNo, then reads
                // through sqlConn, which only the first constructor assigns.
                sSql = "use tax" + m_SinchNo.Trim() + " " +
                       "SELECT stamp FROM stamp WHERE stamp_id in(" + sStampIds + ");";

                // If this call throws, the empty catch leaves sStamp as the empty string it
                // started as.
                sStamp = DbUtil.fnGetScalarValue(ref sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
            }
            catch (Exception)
            {
            }
            finally
            {
                DisposeClass();
            }

            return sStamp;
        }

        /// <summary>
        /// Renders a document image into memory through _MakeTaxbillImg and saves it as a tax1_ PNG
        /// in m_TaxTmpImgPath. The result is all or nothing: if any step throws, including a
        /// missing doc_gubn key, the dictionary comes back empty. Otherwise it holds doc_gubn,
        /// img_Name, img_url, img_width and img_height.
        /// </summary>
        public Dictionary<string, string> MakeTaxbillTempImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPrint)
        {
            Dictionary<string, string> rtnDic = new Dictionary<string, string>();
            MemoryStream dms = new MemoryStream();

            try
            {
                _MakeTaxbillImg(dicDocInfo, lstItemList, dicSenderInfo, sStamp, sColor, sPrint, ref dms);

                // Random.Next(1, 1000000000) yields 1 to 999999999, and the loop draws again until
                // no file with that name exists. m_TaxTmpImgPath is joined to the name by plain
                // concatenation, so it needs its own trailing separator.
                bool isCheck = false;
                Random random = new Random();

                // 난수로 랜덤이미지이름 ex)tax1_1234567891.png
                string sImg_Name = "tax1_" + random.Next(1, 1000000000) + ".png";
                // 이미지 루프
                while (!isCheck)
                {
                    FileInfo fi = new FileInfo(m_TaxTmpImgPath + sImg_Name);
                    // 이미지파일 있으면
                    if (fi.Exists)
                    { //이미지 이름 다시 생성
                        sImg_Name = "tax1_" + random.Next(1, 1000000000) + ".png";
                    }
                    else
                    { //통과
                        isCheck = true;
                    }
                }

                // 이미지파일생성
                FileLib.ConvertByteArrayToFile(dms.GetBuffer(), m_TaxTmpImgPath + sImg_Name);

                // 리턴딕셔너리
                rtnDic.Add("doc_gubn", dicDocInfo["doc_gubn"].Trim());
                rtnDic.Add("img_Name", sImg_Name);
                // The URL is m_SiteUrl + "/TaxTempImg/" + the file name, so m_SiteUrl should have
                // no trailing slash.
                rtnDic.Add("img_url", m_SiteUrl + "/TaxTempImg/" + sImg_Name);
                // img_width and img_height are copied as they stand after the drawing call.
                rtnDic.Add("img_width", img_width);
                rtnDic.Add("img_height", img_height);
            }
            catch
            {
            }
            finally
            {
                // Runs on every path, after the file has been written or after a failure.
                dms.Close();
                dms.Dispose();
            }

            return rtnDic;
        }
        /// <summary>
        /// Same flow as MakeTaxbillTempImg, using _MakeDetailImg and the tax4_ prefix; sPage is
        /// passed only to the drawing routine.
        /// </summary>
        public Dictionary<string, string> MakeDetailTempImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPage, string sPrint)
        {
            Dictionary<string, string> rtnDic = new Dictionary<string, string>();
            MemoryStream dms = new MemoryStream();

            try
            {
                _MakeDetailImg(dicDocInfo, lstItemList, dicSenderInfo, sStamp, sColor, sPage, sPrint, ref dms);

                bool isCheck = false;
                Random random = new Random();

                // 난수로 랜덤이미지이름 ex)tax4_1234567891.png
                string sImg_Name = "tax4_" + random.Next(1, 1000000000) + ".png";
                // 이미지 루프
                while (!isCheck)
                {
                    FileInfo fi = new FileInfo(m_TaxTmpImgPath + sImg_Name);
                    // 이미지파일 있으면
                    if (fi.Exists)
                    { //이미지 이름 다시 생성
                        sImg_Name = "tax4_" + random.Next(1, 1000000000) + ".png";
                    }
                    else
                    { //통과
                        isCheck = true;
                    }
                }

                // 이미지파일생성
                FileLib.ConvertByteArrayToFile(dms.GetBuffer(), m_TaxTmpImgPath + sImg_Name);

                // 리턴딕셔너리
                rtnDic.Add("doc_gubn", dicDocInfo["doc_gubn"].Trim());
                rtnDic.Add("img_Name", sImg_Name);
                rtnDic.Add("img_url", m_SiteUrl + "/TaxTempImg/" + sImg_Name);
                rtnDic.Add("img_width", img_width);
                rtnDic.Add("img_height", img_height);
            }
            catch
            {
            }
            finally
            {
                dms.Close();
                dms.Dispose();
            }

            return rtnDic;
        }

        /// <summary>
        /// Same flow as MakeTaxbillTempImg, using _MakeBillImg and the tax2_ prefix.
        /// </summary>
        public Dictionary<string, string> MakeBillTempImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPrint)
        {
            Dictionary<string, string> rtnDic = new Dictionary<string, string>();
            MemoryStream dms = new MemoryStream();

            try
            {
                _MakeBillImg(dicDocInfo, lstItemList, dicSenderInfo, sStamp, sColor, sPrint, ref dms);

                bool isCheck = false;
                Random random = new Random();

                // 난수로 랜덤이미지이름 ex)tax2_1234567891.png
                string sImg_Name = "tax2_" + random.Next(1, 1000000000) + ".png";
                // 이미지 루프
                while (!isCheck)
                {
                    FileInfo fi = new FileInfo(m_TaxTmpImgPath + sImg_Name);
                    // 이미지파일 있으면
                    if (fi.Exists)
                    { //이미지 이름 다시 생성
                        sImg_Name = "tax2_" + random.Next(1, 1000000000) + ".png";
                    }
                    else
                    { //통과
                        isCheck = true;
                    }
                }

                // 이미지파일생성
                FileLib.ConvertByteArrayToFile(dms.GetBuffer(), m_TaxTmpImgPath + sImg_Name);

                // 리턴딕셔너리
                rtnDic.Add("doc_gubn", dicDocInfo["doc_gubn"].Trim());
                rtnDic.Add("img_Name", sImg_Name);
                rtnDic.Add("img_url", m_SiteUrl + "/TaxTempImg/" + sImg_Name);
                rtnDic.Add("img_width", img_width);
                rtnDic.Add("img_height", img_height);
            }
            catch
            {
            }
            finally
            {
                dms.Close();
                dms.Dispose();
            }

            return rtnDic;
        }

        /// <summary>
        /// Same flow as MakeTaxbillTempImg, using _MakeSlipImg and the tax3_ prefix; this method
        /// takes no item list.
        /// </summary>
        public Dictionary<string, string> MakeSlipTempImg(Dictionary<string, string> dicDocInfo, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPrint)
        {
            Dictionary<string, string> rtnDic = new Dictionary<string, string>();
            MemoryStream dms = new MemoryStream();

            try
            {
                _MakeSlipImg(dicDocInfo, dicSenderInfo, sStamp, sColor, sPrint, ref dms);

                bool isCheck = false;
                Random random = new Random();

                // 난수로 랜덤이미지이름 ex)tax3_1234567891.png
                string sImg_Name = "tax3_" + random.Next(1, 1000000000) + ".png";
                // 이미지 루프
                while (!isCheck)
                {
                    FileInfo fi = new FileInfo(m_TaxTmpImgPath + sImg_Name);
                    // 이미지파일 있으면
                    if (fi.Exists)
                    { //이미지 이름 다시 생성
                        sImg_Name = "tax3_" + random.Next(1, 1000000000) + ".png";
                    }
                    else
                    { //통과
                        isCheck = true;
                    }
                }

                // 이미지파일생성
                FileLib.ConvertByteArrayToFile(dms.GetBuffer(), m_TaxTmpImgPath + sImg_Name);

                // 리턴딕셔너리
                rtnDic.Add("doc_gubn", dicDocInfo["doc_gubn"].Trim());
                rtnDic.Add("img_Name", sImg_Name);
                rtnDic.Add("img_url", m_SiteUrl + "/TaxTempImg/" + sImg_Name);
                rtnDic.Add("img_width", img_width);
                rtnDic.Add("img_height", img_height);
            }
            catch
            {
            }
            finally
            {
                dms.Close();
                dms.Dispose();
            }

            return rtnDic;
        }



        #endregion

        /// <summary>
        /// 문서를 생성합니다.
        /// </summary>
        public ProcReturnInfo Insert(string sSinchNo, string sBuyGubn, drabetroHashtable hMasterData, DataTable dtItemData)
        {
            // Forwards to the six-argument overload with "0" and an empty string for its two
            // reference values.
            return Insert(sSinchNo, sBuyGubn, "0", "", hMasterData, dtItemData);
        }

        public ProcReturnInfo Insert(string sSinchNo, string sBuyGubn, string sRefBizInf, drabetroHashtable hMasterData, DataTable dtItemData)
        {
            return Insert(sSinchNo, sBuyGubn, "0", "", hMasterData, dtItemData);
        }

        public ProcReturnInfo Insert(string sSinchNo, string sBuyGubn, string sRefBizInf, string org_issue_id, drabetroHashtable hMasterData, DataTable dtItemData)
        {
            return Insert(sSinchNo, sBuyGubn, "0", "", hMasterData, dtItemData, null);
        }
    }
}
