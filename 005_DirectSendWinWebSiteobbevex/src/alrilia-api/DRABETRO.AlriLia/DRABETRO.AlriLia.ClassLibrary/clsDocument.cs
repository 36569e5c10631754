/*
 * Approves documents and reads their state in a document master table, choosing the sale table
 * (DOC_MASTER_TABLE) when the input type or gubn value is "0" and the buy table
 * (BUYDOC_MASTER_TABLE) otherwise. Agreement_AccKey and GetState_AccKey turn an access key into a
 * server number, input type and dockey through CheckDocAccKey, then get a database connection for
 * that server number from service.GetDbInfoBySinchNo. Agreement_AccKey reads the document's linked
 * rows, then sets proc_state to 'O' with the comment on up to three databases, each in its own
 * transaction, and commits only after every batch has run. GetState reads the same state columns
 * through the shared sqlConn for a comma-separated key list that TryBuildDocKeyList checks first.
 * Every method reports through a ProcReturnInfo, setting IsError, ReturnMessage, SqlQuery and
 * SqlMessage on failure and Result with ReturnValue on success.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using System.Transactions;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
	/// <summary>
    /// 문서의 정보를 가져오거나 처리하는 클래스
	/// </summary>
	public partial class clsDocument  : clsBaseClass
	{

        //신속하고 확실한 요청을 위한 Log 쓰기 여부
        //sqlCommand TimeOut

        #region 문서의 상태(취소일 경우 취소대기)를 승인으로 변경하여 준다.
        public ProcReturnInfo Agreement_AccKey(string sAccKey, string sComment)
        {
            // Every early return below fills in IsError and ReturnMessage on this object, so a
            // caller must check IsError or Result before using anything else in it.
            ProcReturnInfo rtInfo = InitProcReturnInfo();

            // All three connections are declared outside the try so the finally block can close
            // whichever were obtained. docConn holds the document's own database, cnsgn_docConn
            // the one resolved from reverse_sinch_no, and per_docConn the one resolved from
            // cnsgn_sinch_no.
            SqlConnection docConn = null;
            SqlConnection cnsgn_docConn = null;
            SqlConnection per_docConn = null;

            try
            {
                // A null sAccKey throws here and ends in the outer catch with the (900) message.
                string sAccKey_ = sAccKey.Trim();

                string svrSinchNo_ = string.Empty;
                string inputType_ = string.Empty;
                string dockey_ = string.Empty;

                string sFrontData = string.Empty;

                string sMessage = string.Empty;

                // On failure, the message from CheckDocAccKey is returned as-is and the untrimmed
                // key is put in SqlMessage. On success it supplies the server number, input type
                // and dockey used for all later steps.
                bool blnData = CheckDocAccKey(sAccKey_, out svrSinchNo_, out inputType_, out dockey_, out sMessage);
                if (blnData == false)
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = sMessage;
                    rtInfo.SqlMessage = sAccKey;

                    return rtInfo;
                }

                //입력키로부터 사업자 문서함이 연결되어 있는 장비정보를 가져온다.
                ProcReturnInfo dbRtn = service.GetDbInfoBySinchNo(svrSinchNo_);
                // ReturnValue carries the connection only when Result is true; otherwise the
                // lookup's own message is passed back to the caller.
                if (dbRtn.Result == true)
                {
                    docConn = dbRtn.ReturnValue as System.Data.SqlClient.SqlConnection;
                }
                else
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = dbRtn.ReturnMessage;
                    rtInfo.SqlMessage = sAccKey;

                    return rtInfo;
                }

                // The opposite table holds the mirrored documents. For example, inputType "1"
                // makes master_table the buy table and opposite_master_table the sale table.
                string master_table = (inputType_ == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
                bool bSale = (inputType_ == "0");
                string opposite_master_table = (inputType_ == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE);
                bool bOppositeSale = (inputType_ == "0");

                string sqlQuery = string.Empty;
                string sqlMessage = string.Empty;

                DataSet dsData = new DataSet();

                // The sale table is joined to itself three times. s holds rows whose pkey points
                // at this document, p is the row this document's pkey points at, and n is another
                // row sharing ntstax_groupkey and a non-zero ntstax_pairkey. ISNULL turns a
                // missing join into '' or 0, which is why the later checks compare against "" and
                // "0".
                if (inputType_ == "0")
                {
                    sqlQuery = "SELECT  s.dockey AS subkey, m.pkey, n.dockey AS ntskey, "
                        + " ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey, "
                        + " ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey, "
                        + " ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey, "
                        + " ISNULL(n.reverse_sinch_no,'') AS n_reverse_sinch_no, ISNULL(n.reverse_dockey,0) AS n_reverse_dockey, "
                        + " ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey, "
                        + " ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey, "
                        + " ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey, "
                        + " ISNULL(n.cnsgn_sinch_no,'') AS n_cnsgn_sinch_no, ISNULL(n.cnsgn_dockey,0) AS n_cnsgn_dockey "
                        + " FROM doclstmst m LEFT OUTER JOIN doclstmst s ON m.dockey = s.pkey "
                        + "				    LEFT OUTER JOIN doclstmst p ON m.pkey = p.dockey "
                        + "                   LEFT OUTER JOIN doclstmst n ON m.ntstax_groupkey = n.ntstax_groupkey AND m.ntstax_pairkey = n.ntstax_pairkey AND n.ntstax_pairkey <> 0 AND n.dockey <> m.dockey "
                        + " WHERE m.dockey = " + StringLib.AddQuotation(dockey_);
                }
                else
                {
                    // The buy table has no ntstax pairing, so the n columns are fixed at '' and 0.
                    // This keeps the column names identical and makes every n branch below skip.
                    sqlQuery = "SELECT  s.dockey AS subkey, m.pkey, 0 AS ntskey, "
                        + " ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey, "
                        + " ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey, "
                        + " ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey, "
                        + " '' AS n_reverse_sinch_no, 0 AS n_reverse_dockey, "
                        + " ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey, "
                        + " ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey, "
                        + " ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey, "
                        + " '' AS n_cnsgn_sinch_no, 0 AS n_cnsgn_dockey "
                        + " FROM buydoclstmst m LEFT OUTER JOIN buydoclstmst s ON m.dockey = s.pkey "
                        + "				       LEFT OUTER JOIN buydoclstmst p ON m.pkey = p.dockey "
                        + " WHERE m.dockey = " + StringLib.AddQuotation(dockey_);
                }


                // Exactly one row is required. The LEFT JOIN on s can multiply rows, so a document
                // with two rows pointing at it gives a count of 2, and approval stops here with
                // this error.
                sqlMessage = DbUtil.fnGetDataSet(ref docConn, sqlQuery, ref dsData);
                if (sqlMessage.Trim() != "1" || dsData.Tables[0].Rows.Count != 1)
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                    rtInfo.SqlQuery = sqlQuery;
                    rtInfo.SqlMessage = sqlMessage;

                    // The event log is written only when m_IsWriteEventLog is "1", under the
                    // source name "AlriLiaApi".
                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string exceptionLog = "clsDocument>Agreement_Exception : \nReturnMessage : " + rtInfo.ReturnMessage + "\nSqlQuery : " + rtInfo.SqlQuery + "\nSqlMessage : " + rtInfo.SqlMessage;                        
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", exceptionLog);                      
                    }

                    return rtInfo;
                }

                //원 문서의 수정문서
                string subkey_ = dsData.Tables[0].Rows[0]["subkey"].ToString();
                //원 문서
                string pkey_ = dsData.Tables[0].Rows[0]["pkey"].ToString();
                //위수탁 문서
                string ntskey_ = dsData.Tables[0].Rows[0]["ntskey"].ToString();

                //취소서류번호정보
                string reverse_sinch_no_ = dsData.Tables[0].Rows[0]["reverse_sinch_no"].ToString();
                // The values are kept as strings. A link that did not match arrives as "0" through
                // the ISNULL defaults.
                string reverse_dockey_ = dsData.Tables[0].Rows[0]["reverse_dockey"].ToString();
                string sub_reverse_dockey_ = dsData.Tables[0].Rows[0]["sub_reverse_dockey"].ToString();
                string p_reverse_dockey_ = dsData.Tables[0].Rows[0]["p_reverse_dockey"].ToString();
                string n_reverse_dockey_ = dsData.Tables[0].Rows[0]["n_reverse_dockey"].ToString();

                //위수탁문서정보
                string cnsgn_sinch_no_ = dsData.Tables[0].Rows[0]["cnsgn_sinch_no"].ToString().Trim();
                // cnsgn_dockey_ is tested for "0" below, together with cnsgn_sinch_no_, to decide
                // whether a third connection is needed.
                string cnsgn_dockey_ = dsData.Tables[0].Rows[0]["cnsgn_dockey"].ToString();
                string sub_cnsgn_dockey_ = dsData.Tables[0].Rows[0]["sub_cnsgn_dockey"].ToString();
                string p_cnsgn_dockey_ = dsData.Tables[0].Rows[0]["p_cnsgn_dockey"].ToString();
                string n_cnsgn_dockey_ = dsData.Tables[0].Rows[0]["n_cnsgn_dockey"].ToString();

                // A second connection is obtained only when a reverse server number exists. If
                // that lookup fails, cnsgn_docConn stays null and the whole opposite-table batch
                // is skipped without an error.
                if (reverse_sinch_no_.Trim() != "")
                {
                    ProcReturnInfo ReverseDbRtn = service.GetDbInfoBySinchNo(reverse_sinch_no_);
                    if (ReverseDbRtn.Result == true)
                    {
                        cnsgn_docConn = ReverseDbRtn.ReturnValue as System.Data.SqlClient.SqlConnection;
                        string cnsgn_tax_id_ = ReverseDbRtn.ReturnMessage.Trim();
                    }
                }

                // This branch runs when either the server number is non-empty or the dockey is
                // non-zero. Result is not consulted here, so if ReturnValue is not a
                // SqlConnection, per_docConn stays null and the cnsgn batch is skipped.
                if (cnsgn_sinch_no_.Trim() != "" || cnsgn_dockey_.Trim() != "0")
                {
                    ProcReturnInfo cnsgn_DbRtn = service.GetDbInfoBySinchNo(cnsgn_sinch_no_.Trim());
                    per_docConn = cnsgn_DbRtn.ReturnValue as System.Data.SqlClient.SqlConnection;
                    string cnsgn_tax_id_ = cnsgn_DbRtn.ReturnMessage.Trim();
                }

                // Connections are opened only if they are closed, because BeginTransaction needs
                // an open connection.
                if ((int)docConn.State == (int)ConnectionState.Closed)
                    docConn.Open();
                if (cnsgn_docConn != null)
                {
                    if ((int)cnsgn_docConn.State == (int)ConnectionState.Closed)
                        cnsgn_docConn.Open();
                }
                if (per_docConn != null)
                {
                    if ((int)per_docConn.State == (int)ConnectionState.Closed)
                        per_docConn.Open();
                }

                // A transaction is begun on every obtained connection before any update is sent.
                // This lets a failure in any batch roll back all three.
                SqlTransaction sqlTran = docConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                SqlTransaction sqlCnsgnTran = null;
                if (cnsgn_docConn != null)
                    sqlCnsgnTran = cnsgn_docConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                SqlTransaction sqlPerTran = null;
                if (per_docConn != null)
                    sqlPerTran = per_docConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                // The batch holds one UPDATE for the document itself plus one for each linked key
                // that is neither "" nor "0". For example, dockey 100 with subkey 101, pkey 0 and
                // ntskey 0 produces two UPDATEs, joined by newlines and sent as a single command.
                sqlQuery = " UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "' ";
                sqlQuery += " WHERE dockey = " + StringLib.AddQuotation(dockey_);

                if (subkey_.Trim() != "" && subkey_.Trim() != "0")
                {
                    sqlQuery += "\n UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "' ";
                    sqlQuery += " WHERE dockey = " + StringLib.AddQuotation(subkey_);
                }

                if (pkey_.Trim() != "" && pkey_.Trim() != "0")
                {
                    sqlQuery += "\n UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "' ";
                    sqlQuery += " WHERE dockey = " + StringLib.AddQuotation(pkey_);
                }

                if (ntskey_.Trim() != "" && ntskey_.Trim() != "0")
                {
                    sqlQuery += "\n UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "' ";
                    sqlQuery += " WHERE dockey = " + StringLib.AddQuotation(ntskey_);
                }


                // intRows is reused as the affected-row count for each of the three batches.
                int intRows = 0;

                //트랜젝션 시작
                try
                {
                    // For this first batch, only an exception counts as failure; the returned
                    // count is not compared.
                    intRows = DbUtil.fnTranExecuteCommand(ref docConn, ref sqlTran, sqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                }
                catch (Exception ex)
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(001)";
                    rtInfo.SqlQuery = sqlQuery.Trim();
                    rtInfo.SqlMessage = ex.Message;

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string exceptionLog = "clsDocument>Agreement_Exception : \nReturnMessage : " + rtInfo.ReturnMessage + "\nSqlQuery : " + rtInfo.SqlQuery + "\nSqlMessage : " + rtInfo.SqlMessage;
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", exceptionLog);
                    }

                    // Every obtained transaction is rolled back, not only the one whose command
                    // failed.
                    DbUtil.fnTranRollback(ref docConn, ref sqlTran);
                    if (cnsgn_docConn != null)
                        DbUtil.fnTranRollback(ref cnsgn_docConn, ref sqlCnsgnTran);
                    if (per_docConn != null)
                        DbUtil.fnTranRollback(ref per_docConn, ref sqlPerTran);

                    return rtInfo;
                }

                // The mirrored documents live in the opposite table on the reverse connection. The
                // UPDATE for reverse_dockey_ is always included, while the sub, parent and pair
                // reverse keys are added only when non-zero.
                if (cnsgn_docConn != null)
                {
                    sqlQuery = " UPDATE " + opposite_master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + "  WHERE dockey = " + StringLib.AddQuotation(reverse_dockey_);

                    if (sub_reverse_dockey_.Trim() != "" && sub_reverse_dockey_.Trim() != "0")
                    {
                        sqlQuery += "\n UPDATE " + opposite_master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + "  WHERE dockey = " + StringLib.AddQuotation(sub_reverse_dockey_);
                    }

                    if (p_reverse_dockey_.Trim() != "" && p_reverse_dockey_.Trim() != "0")
                    {
                        sqlQuery += "\n UPDATE " + opposite_master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + "  WHERE dockey = " + StringLib.AddQuotation(p_reverse_dockey_);
                    }


                    if (n_reverse_dockey_.Trim() != "" && n_reverse_dockey_.Trim() != "0")
                    {
                        sqlQuery += "\n UPDATE " + opposite_master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + "  WHERE dockey = " + StringLib.AddQuotation(n_reverse_dockey_);
                    }


                    intRows = 0;

                    //트랜젝션 시작
                    try
                    {
                        intRows = DbUtil.fnTranExecuteCommand(ref cnsgn_docConn, ref sqlCnsgnTran, sqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);

                        // Zero affected rows is turned into an exception with an empty message, so
                        // SqlMessage ends up empty while SqlQuery shows the batch that was sent.
                        if (intRows <= 0)
                        {
                            throw new Exception("");
                        }
                    }
                    catch (Exception ex)
                    {
                        rtInfo.IsError = true;
                        rtInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                        rtInfo.SqlQuery = sqlQuery.Trim();
                        rtInfo.SqlMessage = ex.Message;

                        if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                        {
                            string exceptionLog = "clsDocument>Agreement_Exception : \nReturnMessage : " + rtInfo.ReturnMessage + "\nSqlQuery : " + rtInfo.SqlQuery + "\nSqlMessage : " + rtInfo.SqlMessage;
                            System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", exceptionLog);
                        }

                        // docConn is rolled back here as well, which undoes the first batch even
                        // though it already succeeded.
                        DbUtil.fnTranRollback(ref docConn, ref sqlTran);
                        if (cnsgn_docConn != null)
                            DbUtil.fnTranRollback(ref cnsgn_docConn, ref sqlCnsgnTran);
                        if (per_docConn != null)
                            DbUtil.fnTranRollback(ref per_docConn, ref sqlPerTran);

                        return rtInfo;
                    }
                }

                // The cnsgn documents are updated in master_table, the same side as the approved
                // document, but through per_docConn.
                if (per_docConn != null)
                {
                    sqlQuery = " UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                              + "  WHERE dockey = " + StringLib.AddQuotation(cnsgn_dockey_);

                    if (sub_cnsgn_dockey_.Trim() != "" && sub_cnsgn_dockey_.Trim() != "0")
                    {
                        sqlQuery += "\n UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + "  WHERE dockey = " + StringLib.AddQuotation(sub_cnsgn_dockey_);
                    }

                    if (p_cnsgn_dockey_.Trim() != "" && p_cnsgn_dockey_.Trim() != "0")
                    {
                        sqlQuery += "\n UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + "  WHERE dockey = " + StringLib.AddQuotation(p_cnsgn_dockey_);
                    }


                    if (n_cnsgn_dockey_.Trim() != "" && n_cnsgn_dockey_.Trim() != "0")
                    {
                        sqlQuery += "\n UPDATE " + master_table + " SET proc_state='O', okfail_memo='" + StringLib.AddQuotation(sComment.Trim()) + "'"
                                  + "  WHERE dockey = " + StringLib.AddQuotation(n_cnsgn_dockey_);
                    }


                    intRows = 0;

                    //트랜젝션 시작
                    try
                    {
                        intRows = DbUtil.fnTranExecuteCommand(ref per_docConn, ref sqlPerTran, sqlQuery, m_IsWriteEventLog, m_DbCommandTimeout);

                        if (intRows <= 0)
                        {
                            throw new Exception("");
                        }
                    }
                    catch (Exception ex)
                    {
                        rtInfo.IsError = true;
                        // This uses the same (002) code as the reverse batch; the SqlQuery content
                        // tells the two apart.
                        rtInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                        rtInfo.SqlQuery = sqlQuery.Trim();
                        rtInfo.SqlMessage = ex.Message;

                        if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                        {
                            string exceptionLog = "clsDocument>Agreement_Exception : \nReturnMessage : " + rtInfo.ReturnMessage + "\nSqlQuery : " + rtInfo.SqlQuery + "\nSqlMessage : " + rtInfo.SqlMessage;
                            System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", exceptionLog);
                        }

                        DbUtil.fnTranRollback(ref docConn, ref sqlTran);
                        if (cnsgn_docConn != null)
                            DbUtil.fnTranRollback(ref cnsgn_docConn, ref sqlCnsgnTran);
                        if (per_docConn != null)
                            DbUtil.fnTranRollback(ref per_docConn, ref sqlPerTran);

                        return rtInfo;
                    }
                }

                // The commits are separate calls in this order: document database first, then the
                // reverse connection, then the cnsgn connection. They run only after all batches
                // above have completed.
                DbUtil.fnTranCommit(ref docConn, ref sqlTran);
                if (cnsgn_docConn != null)
                    DbUtil.fnTranCommit(ref cnsgn_docConn, ref sqlCnsgnTran);
                if (per_docConn != null)
                    DbUtil.fnTranCommit(ref per_docConn, ref sqlPerTran);

                rtInfo.Result = true;
            }
            catch (Exception ex)
            {
                // This covers failures outside the inner handlers, such as a null key or a
                // connection that cannot open. Closing a connection in finally rolls back any
                // SqlTransaction still pending on it.
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(900)";
                rtInfo.SqlMessage = ex.Message;
            }
            finally
            {
                // This runs on every exit path, including the early returns, so each connection
                // obtained by this method is closed and disposed here.
                if (docConn != null)
                {
                    docConn.Close();
                    docConn.Dispose();
                }

                if (cnsgn_docConn != null)
                {
                    cnsgn_docConn.Close();
                    cnsgn_docConn.Dispose();
                }

                if (per_docConn != null)
                {
                    per_docConn.Close();
                    per_docConn.Dispose();
                }
            }
            return rtInfo;
        }

        #endregion

        #region 문서 상태 정보 가져오기
        /// <summary>
        /// sBuyGubn "0" selects the sale table, and any other value selects the buy table. sDocKey
        /// may hold several comma-separated keys, but only one row is returned.
        /// </summary>
        public ProcReturnInfo GetState(string sBuyGubn, string sDocKey)
        {
            ProcReturnInfo rtInfo = InitProcReturnInfo();

            string master_table = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
            bool bSale = (sBuyGubn == "0");

            string docKeyList_;
            // Keys are validated before any query is built. A list that cannot be parsed is
            // reported with the same message used when no document exists.
            if (!TryBuildDocKeyList(sDocKey, out docKeyList_))
            {
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "이미 삭제되었거나 없는 문서입니다.";
                rtInfo.SqlMessage = sDocKey;

                return rtInfo;
            }

            string sqlQuery_ = "";
            // The column list tests for "1" while the table choice tests for "0". For the buy
            // case, cnsgn_gubn is a literal '0', so callers always find that column.
            if (sBuyGubn == "1")
            {
                sqlQuery_ += "SELECT A.org_issue_id, A.doc_state, A.proc_state, A.read_state, A.doc_gubn, A.gkey, A.dockey, A.last_id, '0' AS cnsgn_gubn, A.surtax_gubn, "
                           + "       B.doc_state AS sub_doc_state, B.proc_state AS sub_proc_state, B.read_state AS sub_read_state, B.doc_gubn AS sub_doc_gubn, B.gkey AS sub_gkey, B.dockey AS subkey,  "
                           + "       A.issue_id, C.issue_id AS nts_issue_id, C.return_state, C.failreson_statuscode, A.okfail_memo ";
            }
            else
            {
                sqlQuery_ += "SELECT A.org_issue_id, A.doc_state, A.proc_state, A.read_state, A.doc_gubn, A.gkey, A.dockey, A.last_id, A.cnsgn_gubn, A.surtax_gubn, "
                           + "       B.doc_state AS sub_doc_state, B.proc_state AS sub_proc_state, B.read_state AS sub_read_state, B.doc_gubn AS sub_doc_gubn, B.gkey AS sub_gkey, B.dockey AS subkey,  "
                           + "       A.issue_id, C.issue_id AS nts_issue_id, C.return_state, C.failreson_statuscode, A.okfail_memo ";
            }

            // B is a document whose pkey points at A, and C is the ntstaxinvoice row with the same
            // issue_id. Because both joins are LEFT, missing matches leave their columns null.
            sqlQuery_ += "FROM " + master_table + " A LEFT OUTER JOIN " + master_table + " B On A.dockey = B.pkey "
                       + "LEFT OUTER JOIN ntstaxinvoice C On A.issue_id = C.issue_id "
                       + "WHERE A.dockey IN (" + docKeyList_ + ") ";

            DataSet dsData_ = new DataSet();
            // This uses the class-level sqlConn rather than a connection looked up per request,
            // and this method neither opens nor closes it.
            string resultMsg = DbUtil.fnGetDataSet(ref sqlConn, sqlQuery_, ref dsData_);
            if (resultMsg != "1")
            {
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "문서 정보를 확인하는 도중 오류가 발생하였습니다.";
                rtInfo.SqlQuery = sqlQuery_;
                rtInfo.SqlMessage = resultMsg;

                return rtInfo;
            }

            // Only the first row is returned. With several keys, or several B rows for one key,
            // the other rows are dropped, and with no ORDER BY which row comes first is not fixed.
            if (dsData_.Tables[0].Rows.Count <= 0)
            {
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "이미 삭제되었거나 없는 문서입니다.";
                rtInfo.SqlQuery = sqlQuery_;

                return rtInfo;
            }
            else
            {
                rtInfo.Result = true;
                rtInfo.ReturnValue = dsData_.Tables[0].Rows[0];
            }

            return rtInfo;
        }

        /// <summary>
        /// Rebuilds the list from parsed numbers so only integer text reaches the IN clause. For
        /// example, " 12, 0034 ,-5" becomes "12,34,-5", while "12,,5", "12,a", an empty string and
        /// null all return false.
        /// </summary>
        private static bool TryBuildDocKeyList(string sDocKeys, out string sKeyList)
        {
            sKeyList = null;
            if (sDocKeys == null)
                return false;

            // Splitting an empty string yields one empty part, which fails to parse, so an empty
            // list is rejected.
            string[] parts = sDocKeys.Split(',');
            string[] keys = new string[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                long key;
                // long.TryParse also rejects values beyond the range of long, and a single bad
                // part rejects the whole list.
                if (!long.TryParse(parts[i].Trim(), out key))
                    return false;
                keys[i] = key.ToString();
            }

            sKeyList = string.Join(",", keys);
            return true;
        }

        #endregion

        #region 문서 상태 정보 가져오기(AccessKey로 정상적으로 등록된 건인지 확인하고 반환)

        /// <summary>
        /// Resolves a single document by access key, exactly as Agreement_AccKey does, and reads
        /// its state on a connection that belongs to this call and is closed in finally.
        /// </summary>
        public ProcReturnInfo GetState_AccKey(string sAccKey)
        {
            ProcReturnInfo rtInfo = InitProcReturnInfo();

            SqlConnection docConn = null;

            string sqlQuery_ = string.Empty;

            try
            {
                string sAccKey_ = sAccKey.Trim();

                string svrSinchNo_ = string.Empty;
                string inputType_ = string.Empty;
                string dockey_ = string.Empty;

                string sMessage = string.Empty;

                // The outputs of CheckDocAccKey drive both the connection lookup and the table
                // choice; a false result returns its message immediately.
                bool blnData = CheckDocAccKey(sAccKey_, out svrSinchNo_, out inputType_, out dockey_, out sMessage);
                if (blnData == false)
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = sMessage;
                    rtInfo.SqlMessage = sAccKey;

                    return rtInfo;
                }

                //입력키로부터 사업자 문서함이 연결되어 있는 장비정보를 가져온다.
                ProcReturnInfo dbRtn = service.GetDbInfoBySinchNo(svrSinchNo_);
                // The connection comes from the lookup's ReturnValue, so it exists only when
                // Result is true.
                if (dbRtn.Result == true)
                {
                    docConn = dbRtn.ReturnValue as System.Data.SqlClient.SqlConnection;
                }
                else
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = dbRtn.ReturnMessage;
                    rtInfo.SqlMessage = sAccKey;

                    return rtInfo;
                }

                string master_table = (inputType_ == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
                bool bSale = (inputType_ == "0");

                string txes_mail_query = string.Empty;

                // taxasp_email is read only from the sale table. The buy side selects '' under the
                // same name, so callers can read the column either way.
                if (inputType_ == "0")
                {
                    txes_mail_query = " A.taxasp_email ";
                }
                else
                {
                    txes_mail_query = " '' AS taxasp_email ";
                }

                // Compared with GetState, this adds the ntstaxinvoice create_time and
                // procresult_time columns and filters on one dockey instead of a list.
                sqlQuery_ = "SELECT A.doc_state, A.proc_state, A.read_state, A.doc_gubn, A.gkey, A.dockey, A.last_id, "
                           + "       B.doc_state AS sub_doc_state, B.proc_state AS sub_proc_state, B.read_state AS sub_read_state, B.doc_gubn AS sub_doc_gubn, B.gkey AS sub_gkey, B.dockey AS subkey,  "
                           + "       A.issue_id, C.issue_id AS nts_issue_id, C.return_state, C.failreson_statuscode, C.create_time, C.procresult_time, A.okfail_memo, "
                           + txes_mail_query
                           + "FROM " + master_table + " A LEFT OUTER JOIN " + master_table + " B On A.dockey = B.pkey "
                           + "LEFT OUTER JOIN ntstaxinvoice C On A.issue_id = C.issue_id "
                           + "WHERE A.dockey = " + StringLib.AddQuotation(dockey_.Trim()) + " ";

                DataSet dsData_ = new DataSet();
                // fnGetDataSet reports success with the string "1"; anything else is passed back
                // in SqlMessage.
                string resultMsg = DbUtil.fnGetDataSet(ref docConn, sqlQuery_, ref dsData_);
                if (resultMsg != "1")
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = "문서 정보를 확인하는 도중 오류가 발생하였습니다.";
                    rtInfo.SqlQuery = sqlQuery_;
                    rtInfo.SqlMessage = resultMsg;

                    return rtInfo;
                }

                // No row means the dockey from the access key has no matching document in the
                // chosen table.
                if (dsData_.Tables[0].Rows.Count <= 0)
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = "이미 삭제되었거나 없는 문서입니다.";
                    rtInfo.SqlQuery = sqlQuery_;

                    return rtInfo;
                }
                else
                {
                    rtInfo.Result = true;
                    // The first row is returned; if several B rows match, the rest are dropped.
                    rtInfo.ReturnValue = dsData_.Tables[0].Rows[0];
                }
            }
            catch (Exception ex)
            {
                // This also catches a null sAccKey, and it reports the query built so far, which
                // is empty if the failure came before the query was built.
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "문서 정보를 확인하는 도중 오류가 발생하였습니다.";
                rtInfo.SqlQuery = sqlQuery_;
                rtInfo.SqlMessage = ex.Message;
            }
            finally
            {
                // The connection was obtained for this call alone, so it is closed and disposed on
                // every path.
                if (docConn != null)
                {
                    docConn.Close();
                    docConn.Dispose();
                }
            }

            return rtInfo;
        }


        #endregion


    }
}
