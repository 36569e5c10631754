/*
 * Rejects a tax document by setting proc_state to 'F' and writing the trimmed comment into
 * okfail_memo, both for the document and for its related rows, across up to three databases.
 * Reject uses the class's sqlConn and a numeric document key. Reject_AccKey first resolves an
 * access key through CheckDocAccKey, then opens its own connection with
 * service.GetDbInfoBySinchNo. Both methods read one self-joined row that lists the child, parent
 * and paired documents together with their linked (reverse_*) and consignor (cnsgn_*) copies. Each
 * database gets its own ReadUncommitted transaction and its UPDATE batch runs in the order main,
 * linked, consignor; the first failure rolls all of them back, and success commits them in the
 * same order. Agreement(sBuyGubn, sDocKey) only forwards to its three-argument overload.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRABETRO.CommonLibrary;
using System.Net.Security;
using System.Xml.Serialization;
using System.Drawing.Imaging;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 계산서 공급자교부 문서관련처리용 클래스 (완동형전자계산서)
    /// </summary>
    /// 
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// 승인거부처리용 함수
        /// </summary>   
        public ProcReturnInfo Reject(string sBuyGubn, string sDocKey, string sComment)
        {
            // This is the result object for every return path. Result is set to true only at the
            // very end of the success path, so each early return below sets IsError and a message
            // instead.
            ProcReturnInfo procResult = InitProcReturnInfo();

            // sBuyGubn chooses the side. Exactly "0" selects DOC_MASTER_TABLE for this document,
            // and any other value, including null, selects BUYDOC_MASTER_TABLE.
            string strMasterTable = ((sBuyGubn == "0") ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
            string strItemTable = ((sBuyGubn == "0") ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE);

            // strDataSource is the opposite side's master table, and it is the table updated on
            // the linked connection. Example: with sBuyGubn "0", the main and consignor batches
            // update DOC_MASTER_TABLE and the linked batch updates BUYDOC_MASTER_TABLE.
            string strDataSource = ((sBuyGubn == "0") ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE);
            string strTargetTable = ((sBuyGubn == "0") ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE);

            string strSqlDocInfo = "";
            string strSqlQuery = "";

            DataSet dsDocInfo = new DataSet();

            // 문서키는 숫자만 허용
            long lDocKey;
            // The parse acts only as a gate: lDocKey is not used afterwards, and the untrimmed
            // sDocKey is what goes into every query. Null or non-numeric input such as "abc"
            // returns the same message as a document that cannot be found.
            if (sDocKey == null || !long.TryParse(sDocKey.Trim(), out lDocKey))
            {
                procResult.IsError = true;
                procResult.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";

                return procResult;
            }

            // 문서정보 가져오기
            strSqlDocInfo = ""
                            + "SELECT  s.dockey AS subkey, m.pkey, n.dockey AS ntskey, "
                            + " ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey, "
                            + " ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey, "
                            + " ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey, "
                            + " ISNULL(n.reverse_sinch_no,'') AS n_reverse_sinch_no, ISNULL(n.reverse_dockey,0) AS n_reverse_dockey, "
                            + " ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey, "
                            + " ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey, "
                            + " ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey, "
                            + " ISNULL(n.cnsgn_sinch_no,'') AS n_cnsgn_sinch_no, ISNULL(n.cnsgn_dockey,0) AS n_cnsgn_dockey "
                            + " FROM " + strMasterTable + " m LEFT OUTER JOIN " + strMasterTable + " s ON m.dockey = s.pkey "
                            + " \t\t\t\t    LEFT OUTER JOIN " + strMasterTable + " p ON m.pkey = p.dockey "
                            + "                  LEFT OUTER JOIN " + strMasterTable + " n ON m.ntstax_groupkey = n.ntstax_groupkey AND m.ntstax_pairkey = n.ntstax_pairkey AND n.ntstax_pairkey <> 0 AND n.dockey <> m.dockey "
                            + " WHERE m.dockey = " + StringLib.AddQuotation(sDocKey);

            // The query above self-joins the master table. s is a row whose pkey equals this
            // dockey (read as subkey), p is the row whose dockey equals this pkey, and n is
            // another row sharing ntstax_groupkey and a nonzero ntstax_pairkey. ISNULL turns a
            // missing sinch_no into '' and a missing dockey into 0, which is why the key tests
            // below check both "" and "0".
            strSqlQuery = DbUtil.fnGetDataSet(ref sqlConn, strSqlDocInfo, ref dsDocInfo);

            // The || short-circuits, so Tables[0] is read only after fnGetDataSet returned "1".
            // Exactly one row is required. No match gives zero rows. Because LEFT JOINs multiply
            // rows, a document with two child rows in s or two paired rows in n also ends here
            // with the lookup error.
            if (strSqlQuery.Trim() != "1" || dsDocInfo.Tables[0].Rows.Count != 1)
            {
                procResult.IsError = true;
                procResult.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                procResult.SqlQuery = strSqlDocInfo;

                return procResult;
            }

            // 종량제문서키, 연동문서키와 역분개문서키 변수에 담기
            string subkey = dsDocInfo.Tables[0].Rows[0]["subkey"].ToString();
            // Every value is read as a string. A NULL from an unmatched join, as in s.dockey,
            // n.dockey, or m.pkey (which has no ISNULL), becomes "" through DBNull.ToString, while
            // the ISNULL'd dockeys become "0". Example: with no child row, subkey is ""; with no
            // linked copy, reverse_dockey is "0".
            string pkey = dsDocInfo.Tables[0].Rows[0]["pkey"].ToString();
            string ntskey = dsDocInfo.Tables[0].Rows[0]["ntskey"].ToString();
            // reverse_sinch_no decides whether a linked database takes part. The reverse dockeys
            // from m, s, p and n name the rows to update in that database.
            string reverse_sinch_no = dsDocInfo.Tables[0].Rows[0]["reverse_sinch_no"].ToString();
            string reverse_dockey = dsDocInfo.Tables[0].Rows[0]["reverse_dockey"].ToString();
            string sub_reverse_dockey = dsDocInfo.Tables[0].Rows[0]["sub_reverse_dockey"].ToString();
            string p_reverse_dockey = dsDocInfo.Tables[0].Rows[0]["p_reverse_dockey"].ToString();
            string n_reverse_dockey = dsDocInfo.Tables[0].Rows[0]["n_reverse_dockey"].ToString();

            // Only cnsgn_sinch_no is trimmed when read; the other key strings are trimmed where
            // they are tested.
            string cnsgn_sinch_no = dsDocInfo.Tables[0].Rows[0]["cnsgn_sinch_no"].ToString().Trim();
            string cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["cnsgn_dockey"].ToString();
            string sub_cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["sub_cnsgn_dockey"].ToString();
            string p_cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["p_cnsgn_dockey"].ToString();
            string n_cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["n_cnsgn_dockey"].ToString();

            // 연동연결 정보 가져오기
            SqlConnection reverse_sqlConn = null;
            // A linked connection is taken only when the document names a reverse sinch_no and the
            // lookup reports Result true. Otherwise reverse_sqlConn stays null, and every linked
            // step below, from opening through rollback, commit and close, is skipped.
            if (reverse_sinch_no.Trim() != "")
            {
                ProcReturnInfo procTemp = service.GetDbInfoBySinchNo(reverse_sinch_no);
                if (procTemp.Result)
                {
                    reverse_sqlConn = procTemp.ReturnValue as SqlConnection;
                    procTemp.ReturnMessage.Trim();
                }
            }

            // 위수탁사업자 연동연결 정보 가져오기
            SqlConnection cnsgn_sqlConn = null;
            // The consignor lookup runs when the sinch_no is set or the consignor dockey is
            // nonzero. Result is not consulted here. If ReturnValue is not a SqlConnection, the
            // as-cast leaves cnsgn_sqlConn null and all consignor steps are skipped.
            if (cnsgn_sinch_no.Trim() != "" || cnsgn_dockey.Trim() != "0")
            {
                ProcReturnInfo procTemp = service.GetDbInfoBySinchNo(cnsgn_sinch_no.Trim());
                cnsgn_sqlConn = procTemp.ReturnValue as SqlConnection;
                procTemp.ReturnMessage.Trim();
            }

            // 리모트 DB 연결
            if (sqlConn.State == ConnectionState.Closed)
            {
                // sqlConn is opened outside the try, and only if it is closed. A failure to open
                // goes to the caller as an exception, and the finally below does not touch this
                // connection.
                sqlConn.Open();
            }

            // The finally of this try closes and disposes the linked and consignor connections on
            // every path, including the early error returns inside it.
            try
            {
            // 연동연결
            if ((reverse_sqlConn != null) && reverse_sqlConn.State == ConnectionState.Closed)
            {
                // Each connection present is opened before any transaction starts, because
                // BeginTransaction needs an open connection.
                reverse_sqlConn.Open();
            }

            // 위수탁사업자 연동연결
            if ((cnsgn_sqlConn != null) && cnsgn_sqlConn.State == ConnectionState.Closed)
            {
                cnsgn_sqlConn.Open();
            }

            // 리모트 DB 연결 트랜잭션
            System.Data.SqlClient.SqlTransaction sqlTrans = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

            // 연동연결 트랜잭션
            System.Data.SqlClient.SqlTransaction reverse_Trans = null;
            if (reverse_sqlConn != null)
                reverse_Trans = reverse_sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

            // 위수탁사업자 연동연결 트랜잭션
            System.Data.SqlClient.SqlTransaction cnsgn_Trans = null;
            if (cnsgn_sqlConn != null)
                cnsgn_Trans = cnsgn_sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

            // 리모트 DB문서테이블 상태 Cancel로 변경
            strSqlQuery = ""
                        + " UPDATE " + strMasterTable
                        + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                        + " WHERE dockey = " + StringLib.AddQuotation(sDocKey);

            // 종량제문서
            if (subkey.Trim() != "" && subkey.Trim() != "0")
            {
                // Further statements are appended with newlines, so one batch updates the main
                // document and, when present, its child, parent and paired rows with the same
                // comment. A key of "" or "0" means there is no such row and adds nothing.
                strSqlQuery += ""
                          + "\n UPDATE " + strMasterTable
                          + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                          + " WHERE dockey = " + StringLib.AddQuotation(subkey);
            }

            // 수정된 원본문서
            if (pkey.Trim() != "" && pkey.Trim() != "0")
            {
                // A pkey that is neither empty nor zero means this document points to a parent
                // row, which is updated together with it.
                strSqlQuery += ""
                          + "\n UPDATE " + strMasterTable
                          + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                          + " WHERE dockey = " + StringLib.AddQuotation(pkey);
            }

            // 쌍문서
            if (ntskey.Trim() != "" && ntskey.Trim() != "0")
            {
                // ntskey comes from the n join, which excludes m's own dockey, so this statement
                // never targets the main row a second time.
                strSqlQuery += ""
                          + "\n UPDATE " + strMasterTable
                          + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                          + " WHERE dockey = " + StringLib.AddQuotation(ntskey);
            }

            int iCount = 0;

            try
            {
                // For the main batch, only an exception leads to rollback; the affected count is
                // not tested here, unlike in the linked and consignor batches.
                iCount = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTrans, strSqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);
            }
            catch (Exception ex)
            {
                // The suffix (001) marks a failure in the main database; (002) marks a failure in
                // the linked or consignor database.
                procResult.IsError = true;
                procResult.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(001)";
                procResult.SqlQuery = strSqlQuery.Trim();
                procResult.SqlMessage = ex.Message;

                // Every transaction is rolled back, not only the one that failed, so none of the
                // databases keeps a partial rejection.
                DbUtil.fnTranRollback(ref sqlConn, ref sqlTrans);
                if (reverse_sqlConn != null)
                    DbUtil.fnTranRollback(ref reverse_sqlConn, ref reverse_Trans);
                if (cnsgn_sqlConn != null)
                    DbUtil.fnTranRollback(ref cnsgn_sqlConn, ref cnsgn_Trans);

                return procResult;
            }


            // 연동문서테이블 상태 Cancel로 변경
            if (reverse_sqlConn != null)
            {
                // The linked batch runs on reverse_sqlConn against strDataSource, the opposite
                // side's table. It is keyed by reverse_dockey, and the related rows use the
                // reverse dockeys read from the s, p and n rows rather than the keys of this
                // database.
                strSqlQuery = ""
                            + " UPDATE " + strDataSource
                            + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                            + " WHERE dockey = " + StringLib.AddQuotation(reverse_dockey);

                // 종량제문서
                if (sub_reverse_dockey.Trim() != "" && sub_reverse_dockey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strDataSource
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(sub_reverse_dockey);
                }

                // 수정된 원본문서
                if (p_reverse_dockey.Trim() != "" && p_reverse_dockey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strDataSource
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(p_reverse_dockey);
                }

                // 쌍문서
                if (n_reverse_dockey.Trim() != "" && n_reverse_dockey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strDataSource
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(n_reverse_dockey);
                }

                iCount = 0;

                try
                {
                    iCount = DbUtil.fnTranExecuteCommand(ref reverse_sqlConn, ref reverse_Trans, strSqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                    // A returned count of zero or less becomes an exception with an empty message.
                    // That sends control to the catch below with SqlMessage set to an empty
                    // string, and all transactions roll back.
                    if (iCount <= 0)
                    {
                        throw (new Exception(""));
                    }
                }
                catch (Exception ex)
                {
                    // This catch handles both real SQL errors and the zero-count exception above,
                    // so the (002) message covers a batch that failed and a batch that changed
                    // nothing.
                    procResult.IsError = true;
                    procResult.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                    procResult.SqlQuery = strSqlQuery.Trim();
                    procResult.SqlMessage = ex.Message;

                    // The main transaction is rolled back as well, even though its batch already
                    // succeeded.
                    DbUtil.fnTranRollback(ref sqlConn, ref sqlTrans);
                    if (reverse_sqlConn != null)
                        DbUtil.fnTranRollback(ref reverse_sqlConn, ref reverse_Trans);
                    if (cnsgn_sqlConn != null)
                        DbUtil.fnTranRollback(ref cnsgn_sqlConn, ref cnsgn_Trans);

                    return procResult;
                }
            }


            // 위수탁사업자 문서테이블 상태 Cancel로 변경
            if (cnsgn_sqlConn != null)
            {
                // The consignor batch uses strMasterTable, the same side as the main document, but
                // it runs on the consignor's connection with the cnsgn_* keys.
                strSqlQuery = ""
                            + " UPDATE " + strMasterTable
                            + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                            + " WHERE dockey = " + StringLib.AddQuotation(cnsgn_dockey);

                // 종량제문서
                if (sub_cnsgn_dockey.Trim() != "" && sub_cnsgn_dockey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strMasterTable
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(sub_cnsgn_dockey);
                }

                // 수정된 원본문서
                if (p_cnsgn_dockey.Trim() != "" && p_cnsgn_dockey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strMasterTable
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(p_cnsgn_dockey);
                }

                // 쌍문서
                if (n_cnsgn_dockey.Trim() != "" && n_cnsgn_dockey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strMasterTable
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(n_cnsgn_dockey);
                }

                iCount = 0;

                try
                {
                    iCount = DbUtil.fnTranExecuteCommand(ref cnsgn_sqlConn, ref cnsgn_Trans, strSqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                    // The same zero-count rule as the linked batch applies here.
                    if (iCount <= 0)
                    {
                        throw (new Exception(""));
                    }
                }
                catch (Exception ex)
                {
                    procResult.IsError = true;
                    // The consignor failure reuses code (002), so the message alone does not tell
                    // it apart from a linked failure; SqlQuery holds the batch that failed.
                    procResult.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                    procResult.SqlQuery = strSqlQuery.Trim();
                    procResult.SqlMessage = ex.Message;

                    DbUtil.fnTranRollback(ref sqlConn, ref sqlTrans);
                    if (reverse_sqlConn != null)
                        DbUtil.fnTranRollback(ref reverse_sqlConn, ref reverse_Trans);
                    if (cnsgn_sqlConn != null)
                        DbUtil.fnTranRollback(ref cnsgn_sqlConn, ref cnsgn_Trans);

                    return procResult;
                }
            }

            // Commits run in the fixed order main, linked, consignor, and only after all batches
            // succeeded. Result becomes true only after these calls return.
            DbUtil.fnTranCommit(ref sqlConn, ref sqlTrans);
            if (reverse_sqlConn != null)
                DbUtil.fnTranCommit(ref reverse_sqlConn, ref reverse_Trans);
            if (cnsgn_sqlConn != null)
                DbUtil.fnTranCommit(ref cnsgn_sqlConn, ref cnsgn_Trans);

            procResult.Result = true;

            return procResult;
            }
            finally
            {
                // Only the connections obtained from GetDbInfoBySinchNo are closed here; sqlConn
                // is left in the state it is in.
                if (reverse_sqlConn != null)
                {
                    reverse_sqlConn.Close();
                    reverse_sqlConn.Dispose();
                }

                if (cnsgn_sqlConn != null)
                {
                    cnsgn_sqlConn.Close();
                    cnsgn_sqlConn.Dispose();
                }
            }
        }


        /// <summary>
        /// 승인거부처리용 함수
        /// </summary>   
        public ProcReturnInfo Reject_AccKey(string sAccKey, string sComment)
        {
            // Unlike Reject, everything from the Trim of the access key onward sits inside one
            // try. A null sAccKey or any unexpected exception therefore ends in the (901) result
            // instead of reaching the caller.
            ProcReturnInfo procResult = InitProcReturnInfo();

            // All three connections are declared before the try so the finally can close whichever
            // ones were assigned; each stays null until then.
            SqlConnection sqlSubCon = null;
            SqlConnection reverse_sqlConn = null;
            SqlConnection cnsgn_sqlConn = null;

            try
            {
                string strAccKey = sAccKey.Trim();
                string strSinchNo = string.Empty;
                string strGubun = string.Empty;
                string strDocKey = string.Empty;
                string strErrMsg = string.Empty;

                // CheckDocAccKey turns the access key into the owning sinch_no, the side flag and
                // the document key. When it returns false, its strErrMsg becomes the message and
                // the raw key is stored in SqlMessage.
                bool bResult = CheckDocAccKey(strAccKey, out strSinchNo, out strGubun, out strDocKey, out strErrMsg);

                // 공인인증번호 체크
                if (!bResult)
                {
                    procResult.IsError = true;
                    procResult.ReturnMessage = strErrMsg;
                    procResult.SqlMessage = sAccKey;

                    return procResult;
                }

                // DB 커넥션 가져오기
                ProcReturnInfo procDBInfo = service.GetDbInfoBySinchNo(strSinchNo);
                // The document's own database is reached through its sinch_no instead of the
                // class's sqlConn. A failed lookup returns the service's message unchanged.
                if (procDBInfo.Result)
                {
                    sqlSubCon = procDBInfo.ReturnValue as SqlConnection;
                }
                else
                {
                    procResult.IsError = true;
                    procResult.ReturnMessage = procDBInfo.ReturnMessage;
                    procResult.SqlMessage = sAccKey;

                    return procResult;
                }


                // strGubun plays the role of Reject's sBuyGubn: "0" selects DOC_MASTER_TABLE for
                // the document and BUYDOC_MASTER_TABLE for the linked side, and any other value
                // swaps them.
                string strMasterTable = ((strGubun == "0") ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
                string strItemTable = ((strGubun == "0") ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE);

                string strDataSource = ((strGubun == "0") ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE);
                string strTargetTable = ((strGubun == "0") ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE);

                string strSqlDocInfo = "";
                string strSqlQuery = "";

                DataSet dsDocInfo = new DataSet();

                // 문서정보 가져오기
                strSqlDocInfo = ""
                                + "SELECT  s.dockey AS subkey, m.pkey, n.dockey AS ntskey, "
                                + " ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey, "
                                + " ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey, "
                                + " ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey, "
                                + " ISNULL(n.reverse_sinch_no,'') AS n_reverse_sinch_no, ISNULL(n.reverse_dockey,0) AS n_reverse_dockey, "
                                + " ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey, "
                                + " ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey, "
                                + " ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey, "
                                + " ISNULL(n.cnsgn_sinch_no,'') AS n_cnsgn_sinch_no, ISNULL(n.cnsgn_dockey,0) AS n_cnsgn_dockey "
                                + " FROM " + strMasterTable + " m LEFT OUTER JOIN " + strMasterTable + " s ON m.dockey = s.pkey "
                                + " \t\t\t\t    LEFT OUTER JOIN " + strMasterTable + " p ON m.pkey = p.dockey "
                                + "                  LEFT OUTER JOIN " + strMasterTable + " n ON m.ntstax_groupkey = n.ntstax_groupkey AND m.ntstax_pairkey = n.ntstax_pairkey AND n.ntstax_pairkey <> 0 AND n.dockey <> m.dockey "
                                + " WHERE m.dockey = " + StringLib.AddQuotation(strDocKey);

                // This is the same self-join lookup as in Reject, run on sqlSubCon. strDocKey
                // comes from CheckDocAccKey and is not parsed as a number here.
                strSqlQuery = DbUtil.fnGetDataSet(ref sqlSubCon, strSqlDocInfo, ref dsDocInfo);

                // Exactly one row is required, as in Reject. This method also logs the failure
                // when event logging is switched on.
                if (strSqlQuery.Trim() != "1" || dsDocInfo.Tables[0].Rows.Count != 1)
                {
                    procResult.IsError = true;
                    procResult.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                    procResult.SqlQuery = strSqlDocInfo;

                    // Logging happens only when the flag string is exactly "1"; any other value,
                    // including null, skips it.
                    if ((m_IsWriteEventLog != null) && (m_IsWriteEventLog == "1"))
                    {
                        string logMsg = "clsDocument>Reject_Exception : " + "\n" +
                                        "ReturnMessage : " + procResult.ReturnMessage + "\n" +
                                        "SqlQuery : " + procResult.SqlQuery + "\n" +
                                        "SqlMessage : " + procResult.SqlMessage;
                        // If writing to the event log throws, the outer catch takes over and the
                        // result becomes the (901) error instead of the lookup error.
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", logMsg);
                    }

                    return procResult;
                }

                // 종량제문서키, 연동문서키와 역분개문서키 변수에 담기
                string subkey = dsDocInfo.Tables[0].Rows[0]["subkey"].ToString();
                // As in Reject, keys from unmatched joins come back as "" and ISNULL'd dockeys
                // come back as "0".
                string pkey = dsDocInfo.Tables[0].Rows[0]["pkey"].ToString();
                string ntskey = dsDocInfo.Tables[0].Rows[0]["ntskey"].ToString();
                string reverse_sinch_no = dsDocInfo.Tables[0].Rows[0]["reverse_sinch_no"].ToString();
                string reverse_dockey = dsDocInfo.Tables[0].Rows[0]["reverse_dockey"].ToString();
                string sub_reverse_dockey = dsDocInfo.Tables[0].Rows[0]["sub_reverse_dockey"].ToString();
                string p_reverse_dockey = dsDocInfo.Tables[0].Rows[0]["p_reverse_dockey"].ToString();
                string n_reverse_dockey = dsDocInfo.Tables[0].Rows[0]["n_reverse_dockey"].ToString();

                string cnsgn_sinch_no = dsDocInfo.Tables[0].Rows[0]["cnsgn_sinch_no"].ToString().Trim();
                string cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["cnsgn_dockey"].ToString();
                string sub_cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["sub_cnsgn_dockey"].ToString();
                string p_cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["p_cnsgn_dockey"].ToString();
                string n_cnsgn_dockey = dsDocInfo.Tables[0].Rows[0]["n_cnsgn_dockey"].ToString();

                // 연동연결 정보 가져오기
                
                if (reverse_sinch_no.Trim() != "")
                {
                    // The linked connection is kept only when the lookup succeeds; otherwise
                    // reverse_sqlConn stays null and all linked steps are skipped.
                    ProcReturnInfo procTemp = service.GetDbInfoBySinchNo(reverse_sinch_no);
                    if (procTemp.Result)
                    {
                        reverse_sqlConn = procTemp.ReturnValue as SqlConnection;
                        procTemp.ReturnMessage.Trim();
                    }
                }

                // 위수탁사업자 연동연결 정보 가져오기
                
                if (cnsgn_sinch_no.Trim() != "" || cnsgn_dockey.Trim() != "0")
                {
                    // As in Reject, the consignor lookup's Result is not checked; a ReturnValue
                    // that is not a SqlConnection leaves cnsgn_sqlConn null.
                    ProcReturnInfo procTemp = service.GetDbInfoBySinchNo(cnsgn_sinch_no.Trim());
                    cnsgn_sqlConn = procTemp.ReturnValue as SqlConnection;
                    procTemp.ReturnMessage.Trim();
                }

                // 리모트 DB 연결
                if (sqlSubCon.State == ConnectionState.Closed)
                {
                    // Opening happens inside the try here, so a failure to open becomes the (901)
                    // result, and the finally still closes every connection that was assigned.
                    sqlSubCon.Open();
                }

                // 연동연결
                if ((reverse_sqlConn != null) && reverse_sqlConn.State == ConnectionState.Closed)
                {
                    reverse_sqlConn.Open();
                }

                // 위수탁사업자 연동연결
                if ((cnsgn_sqlConn != null) && cnsgn_sqlConn.State == ConnectionState.Closed)
                {
                    cnsgn_sqlConn.Open();
                }

                // 리모트 DB 연결 트랜잭션
                System.Data.SqlClient.SqlTransaction sqlSubTrans = sqlSubCon.BeginTransaction(IsolationLevel.ReadUncommitted);

                // 연동연결 트랜잭션
                System.Data.SqlClient.SqlTransaction reverse_Trans = null;
                // Transactions begin only after every connection present has been opened.
                if (reverse_sqlConn != null)
                    reverse_Trans = reverse_sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

                // 위수탁사업자 연동연결 트랜잭션
                System.Data.SqlClient.SqlTransaction cnsgn_Trans = null;
                if (cnsgn_sqlConn != null)
                    cnsgn_Trans = cnsgn_sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

                // 리모트 DB문서테이블 상태 Cancel로 변경
                strSqlQuery = ""
                            + " UPDATE " + strMasterTable
                            + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                            + " WHERE dockey = " + StringLib.AddQuotation(strDocKey);

                // 종량제문서
                if (subkey.Trim() != "" && subkey.Trim() != "0")
                {
                    // This is the same batch as in Reject: the main row keyed by strDocKey, plus
                    // the child, parent and paired rows when their keys are neither "" nor "0".
                    strSqlQuery += ""
                              + "\n UPDATE " + strMasterTable
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(subkey);
                }

                // 수정된 원본문서
                if (pkey.Trim() != "" && pkey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strMasterTable
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(pkey);
                }

                // 쌍문서
                if (ntskey.Trim() != "" && ntskey.Trim() != "0")
                {
                    strSqlQuery += ""
                              + "\n UPDATE " + strMasterTable
                              + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + " WHERE dockey = " + StringLib.AddQuotation(ntskey);
                }

                int iCount = 0;

                try
                {
                    // As in Reject, only an exception from the main batch leads to rollback.
                    iCount = DbUtil.fnTranExecuteCommand(ref sqlSubCon, ref sqlSubTrans, strSqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                }
                catch (Exception ex)
                {
                    procResult.IsError = true;
                    procResult.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(001)";
                    procResult.SqlQuery = strSqlQuery.Trim();
                    procResult.SqlMessage = ex.Message;

                    // The failure is logged before rollback, so the event text records the failed
                    // batch even if a rollback call then throws into the outer catch.
                    if ((m_IsWriteEventLog != null) && (m_IsWriteEventLog == "1"))
                    {
                        string logMsg = "clsDocument>Reject_Exception : \n" +
                                        "ReturnMessage : " + procResult.ReturnMessage
                                        + "\nSqlQuery : " + procResult.SqlQuery
                                        + "\nSqlMessage : " + procResult.SqlMessage;

                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", logMsg);
                    }

                    // A failure in the main batch rolls back all three transactions.
                    DbUtil.fnTranRollback(ref sqlSubCon, ref sqlSubTrans);
                    if (reverse_sqlConn != null)
                        DbUtil.fnTranRollback(ref reverse_sqlConn, ref reverse_Trans);
                    if (cnsgn_sqlConn != null)
                        DbUtil.fnTranRollback(ref cnsgn_sqlConn, ref cnsgn_Trans);

                    return procResult;
                }


                // 연동문서테이블 상태 Cancel로 변경
                if (reverse_sqlConn != null)
                {
                    // The linked batch runs on the opposite side's table with the reverse dockeys,
                    // on reverse_sqlConn.
                    strSqlQuery = ""
                                + " UPDATE " + strDataSource
                                + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                + " WHERE dockey = " + StringLib.AddQuotation(reverse_dockey);

                    // 종량제문서
                    if (sub_reverse_dockey.Trim() != "" && sub_reverse_dockey.Trim() != "0")
                    {
                        strSqlQuery += ""
                                  + "\n UPDATE " + strDataSource
                                  + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + " WHERE dockey = " + StringLib.AddQuotation(sub_reverse_dockey);
                    }

                    // 수정된 원본문서
                    if (p_reverse_dockey.Trim() != "" && p_reverse_dockey.Trim() != "0")
                    {
                        strSqlQuery += ""
                                  + "\n UPDATE " + strDataSource
                                  + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + " WHERE dockey = " + StringLib.AddQuotation(p_reverse_dockey);
                    }

                    // 쌍문서
                    if (n_reverse_dockey.Trim() != "" && n_reverse_dockey.Trim() != "0")
                    {
                        strSqlQuery += ""
                                  + "\n UPDATE " + strDataSource
                                  + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + " WHERE dockey = " + StringLib.AddQuotation(n_reverse_dockey);
                    }

                    iCount = 0;

                    try
                    {
                        iCount = DbUtil.fnTranExecuteCommand(ref reverse_sqlConn, ref reverse_Trans, strSqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                        // A count of zero or less becomes an empty-message exception and gets the
                        // (002) handling below.
                        if (iCount <= 0)
                        {
                            throw (new Exception(""));
                        }
                    }
                    catch(Exception ex)
                    {
                        procResult.IsError = true;
                        procResult.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                        procResult.SqlQuery = strSqlQuery.Trim();
                        procResult.SqlMessage = ex.Message;

                        if ((m_IsWriteEventLog != null) && (m_IsWriteEventLog == "1"))
                        {
                            string logMsg = "clsDocument>Reject_Exception : \n" +
                                            "ReturnMessage : " + procResult.ReturnMessage
                                            + "\nSqlQuery : " + procResult.SqlQuery
                                            + "\nSqlMessage : " + procResult.SqlMessage;

                            System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", logMsg);
                        }

                        // The main transaction is rolled back together with the linked and
                        // consignor transactions.
                        DbUtil.fnTranRollback(ref sqlSubCon, ref sqlSubTrans);
                        if (reverse_sqlConn != null)
                            DbUtil.fnTranRollback(ref reverse_sqlConn, ref reverse_Trans);
                        if (cnsgn_sqlConn != null)
                            DbUtil.fnTranRollback(ref cnsgn_sqlConn, ref cnsgn_Trans);

                        return procResult;
                    }
                }


                // 위수탁사업자 문서테이블 상태 Cancel로 변경
                if (cnsgn_sqlConn != null)
                {
                    // The consignor batch uses the document's own side table with the cnsgn_*
                    // keys, on the consignor's connection.
                    strSqlQuery = ""
                                + " UPDATE " + strMasterTable
                                + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                + " WHERE dockey = " + StringLib.AddQuotation(cnsgn_dockey);

                    // 종량제문서
                    if (sub_cnsgn_dockey.Trim() != "" && sub_cnsgn_dockey.Trim() != "0")
                    {
                        strSqlQuery += ""
                                  + "\n UPDATE " + strMasterTable
                                  + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + " WHERE dockey = " + StringLib.AddQuotation(sub_cnsgn_dockey);
                    }

                    // 수정된 원본문서
                    if (p_cnsgn_dockey.Trim() != "" && p_cnsgn_dockey.Trim() != "0")
                    {
                        strSqlQuery += ""
                                  + "\n UPDATE " + strMasterTable
                                  + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + " WHERE dockey = " + StringLib.AddQuotation(p_cnsgn_dockey);
                    }

                    // 쌍문서
                    if (n_cnsgn_dockey.Trim() != "" && n_cnsgn_dockey.Trim() != "0")
                    {
                        strSqlQuery += ""
                                  + "\n UPDATE " + strMasterTable
                                  + " SET proc_state='F', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + " WHERE dockey = " + StringLib.AddQuotation(n_cnsgn_dockey);
                    }

                    iCount = 0;

                    try
                    {
                        iCount = DbUtil.fnTranExecuteCommand(ref cnsgn_sqlConn, ref cnsgn_Trans, strSqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                        // The same zero-count rule as the linked batch applies here.
                        if (iCount <= 0)
                        {
                            throw (new Exception(""));
                        }
                    }
                    catch(Exception ex)
                    {
                        procResult.IsError = true;
                        procResult.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                        procResult.SqlQuery = strSqlQuery.Trim();
                        procResult.SqlMessage = ex.Message;

                        if ((m_IsWriteEventLog != null) && (m_IsWriteEventLog == "1"))
                        {
                            string logMsg = "clsDocument>Reject_Exception : \n" +
                                            "ReturnMessage : " + procResult.ReturnMessage
                                            + "\nSqlQuery : " + procResult.SqlQuery
                                            + "\nSqlMessage : " + procResult.SqlMessage;

                            System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", logMsg);
                        }

                        DbUtil.fnTranRollback(ref sqlSubCon, ref sqlSubTrans);
                        if (reverse_sqlConn != null)
                            DbUtil.fnTranRollback(ref reverse_sqlConn, ref reverse_Trans);
                        if (cnsgn_sqlConn != null)
                            DbUtil.fnTranRollback(ref cnsgn_sqlConn, ref cnsgn_Trans);

                        return procResult;
                    }
                }

                // Commits run in the order main, linked, consignor, and Result is set to true only
                // after all of these calls return.
                DbUtil.fnTranCommit(ref sqlSubCon, ref sqlSubTrans);
                if (reverse_sqlConn != null)
                    DbUtil.fnTranCommit(ref reverse_sqlConn, ref reverse_Trans);
                if (cnsgn_sqlConn != null)
                    DbUtil.fnTranCommit(ref cnsgn_sqlConn, ref cnsgn_Trans);

                procResult.Result = true;
            }
            catch (Exception ex)
            {
                // This catch handles exceptions not handled above: a null sAccKey, failures to
                // open a connection or begin a transaction, event-log failures, and any exception
                // thrown during commit or rollback. It replaces ReturnMessage and SqlMessage with
                // the (901) text and the exception message.
                procResult.IsError = true;
                procResult.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(901)";
                procResult.SqlMessage = ex.Message;
            }finally
            {
                // All three connections, including sqlSubCon, are closed and disposed here on
                // every path. Closing a SqlConnection rolls back any transaction still pending on
                // it, which covers transactions left open when the (901) catch ran.
                if (sqlSubCon != null)
                {
                    sqlSubCon.Close();
                    sqlSubCon.Dispose();
                }

                if (reverse_sqlConn != null)
                {
                    reverse_sqlConn.Close();
                    reverse_sqlConn.Dispose();
                }

                if (cnsgn_sqlConn != null)
                {
                    cnsgn_sqlConn.Close();
                    cnsgn_sqlConn.Dispose();
                }
            }
            // This is the exit for both the success path and the (901) path; the earlier error
            // branches return from inside the try after the finally has run.
            return procResult;
        }

        /// <summary>
        /// 승인완료처리용 함수
        ///             승인(부분승인),승인거부,미승인을 연속처리 할수 있도록
        /// </summary>   
        public ProcReturnInfo Agreement(string sBuyGubn, string sDocKey)
        {
            // Passes an empty string as the third argument of the three-parameter Agreement
            // overload and returns that overload's result unchanged.
            return Agreement(sBuyGubn, sDocKey, "");
        }
    }
}
