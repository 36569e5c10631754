/*
 * Resets the approval or rejection state of a sales or purchase document, and of the documents
 * linked to it, back to 'S' with an empty okfail_memo. It checks the arguments first, then reads
 * the document's linked keys in one query, then reads proc_state separately. It then opens the
 * local connection and up to two other connections, found through the reverse and cnsgn sinch
 * numbers, and starts a transaction on each. One batch of UPDATEs runs on each open connection; if
 * any batch fails, every open transaction is rolled back. All of them are committed only after
 * every batch has succeeded, and errors come back in ProcReturnInfo rather than as exceptions.
 */
using System;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Drawing.Imaging;
using System.Transactions;
using System.ServiceModel;
using DRABETRO.CommonLibrary;


namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// instance 의 이름은 "clsDocument" 이어야 합니다.
    /// </summary>
    public partial class clsDocument : clsBaseClass
    {
        /**********************************************************************************
        문서의 승인/반려 상태를 초기화 합니다.(관련된 모든 문서 일괄 초기화)
        **********************************************************************************/
        /// <summary>
        /// 문서의 승인/반려 상태를 초기화 합니다.(관련된 모든 문서 일괄 초기화)
        /// //반드시 호출전에 문서갱신권한이 있는지 확인해야 합니다.
        /// </summary>
        /// <param name="sBuyGubn">매입/매출 구분(0:매출, 1:매입)</param>
        /// <param name="sDocKey">문서 키</param>
        /// <returns>ProcReturnInfo</returns>
        public ProcReturnInfo ResetApprovalState(string sBuyGubn, string sDocKey)
        {
            // recordInfo comes from InitProcReturnInfo, and every early exit returns it with
            // IsError true and a message. Only the final success path sets Result to true.
            ProcReturnInfo recordInfo = InitProcReturnInfo();

            //정지값 체크 s
            try
            {
                // These validation exceptions are caught just below and turned into a returned
                // error, so bad arguments never escape as exceptions.
                if (string.IsNullOrEmpty(sBuyGubn))
                {
                    throw new Exception("매입/매출 구분(buy_gubn) 값은 반드시 지정 되어야 합니다.");
                }
                // Only the exact strings "0" and "1" pass, because nothing is trimmed; for example
                // " 1" with a leading space is rejected.
                if (sBuyGubn != "0" && sBuyGubn != "1")
                {
                    throw new Exception("매입/매출 구분(buy_gubn) 값은 반드시 0 혹은 1 이 지정 되어야 합니다.");
                }
                if (string.IsNullOrEmpty(sDocKey))
                {
                    throw new Exception("문서키(dockey)는 반드시 지정되어야 합니다.");
                }

            }
            catch (Exception e)
            {
                recordInfo.IsError = true;
                recordInfo.ReturnMessage = e.Message;
                return recordInfo;
            }
            //정지값 체크 e

            //버니스 로직 s
            //////////////////////////////////////////////////
            String sDocType = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
            // sDocType is the table that holds the document itself, and sBuyDocType is the table
            // of the opposite side. For "0" they are DOC_MASTER_TABLE and BUYDOC_MASTER_TABLE, and
            // for "1" they are swapped. The reverse-linked updates below use sBuyDocType.
            String sBuyDocType = sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE;
            
            //0-문서의 진행 상태를 확인
            String sSql1 = "";
            String sReturn = "";
            String sResult = "";
            DataSet ds = new DataSet();
            // The sales query joins doclstmst four times. m is the document, s is a row whose pkey
            // points at m, and p is m's parent through m.pkey. n is the other row in the same
            // ntstax group and pair, where pairkey is nonzero and dockey differs. ISNULL turns a
            // missing joined value into '' or 0.
            if (sBuyGubn == "0")
            {
                sSql1 = "SELECT  s.dockey AS subkey, m.pkey, n.dockey AS ntskey, " +
                        "        ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey, " +
                        "        ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey, " +
                        "        ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey, " +
                        "        ISNULL(n.reverse_sinch_no,'') AS n_reverse_sinch_no, ISNULL(n.reverse_dockey,0) AS n_reverse_dockey, " +
                        "        ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey, " +
                        "        ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey, " +
                        "        ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey, " +
                        "        ISNULL(n.cnsgn_sinch_no,'') AS n_cnsgn_sinch_no, ISNULL(n.cnsgn_dockey,0) AS n_cnsgn_dockey " +
                        "FROM doclstmst m " +
                        "    LEFT OUTER JOIN doclstmst s ON m.dockey = s.pkey " + 
                        "    LEFT OUTER JOIN doclstmst p ON m.pkey = p.dockey " +
                        "    LEFT OUTER JOIN doclstmst n ON m.ntstax_groupkey = n.ntstax_groupkey AND m.ntstax_pairkey = n.ntstax_pairkey AND n.ntstax_pairkey <> 0 AND n.dockey <> m.dockey " +
                        "WHERE m.dockey = " + StringLib.AddQuotation(sDocKey);
            }
            else
            {
                // Purchase documents have no ntstax pairing, so ntskey and the n_ columns are the
                // constants 0 and ''. This keeps the column names the same as in the sales query,
                // so the reads below work for both branches.
                sSql1 = "SELECT  s.dockey AS subkey, m.pkey, 0 AS ntskey, " +
                        "        ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey, " +
                        "        ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey, " +
                        "        ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey, " +
                        "        '' AS n_reverse_sinch_no, 0 AS n_reverse_dockey, " +
                        "        ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey, " +
                        "        ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey, " +
                        "        ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey, " +
                        "        '' AS n_cnsgn_sinch_no, 0 AS n_cnsgn_dockey " +
                        "FROM buydoclstmst m " +
                        "    LEFT OUTER JOIN buydoclstmst s ON m.dockey = s.pkey " +
                        "    LEFT OUTER JOIN buydoclstmst p ON m.pkey = p.dockey " +
                        "WHERE m.dockey = " + StringLib.AddQuotation(sDocKey);
            }

            // Work continues only if fnGetDataSet returns "1" and exactly one row comes back. If
            // several rows in s point at m, the join yields several rows, and that case also stops
            // here.
            sReturn = DbUtil.fnGetDataSet(ref this.sqlConn, sSql1, ref ds);
            if (sReturn.Trim() != "1" || ds.Tables[0].Rows.Count != 1)
            {
                    recordInfo.IsError = true;
                    recordInfo.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                    recordInfo.SqlQuery = sSql1;
                    recordInfo.SqlMessage = sReturn;

                    // The event log entry is written only when m_IsWriteEventLog is "1", under the
                    // source name "AlriLiaApi".
                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        String sMsg = "clsDocument>ResetApprovalState_Exception : \n" +
                                      "ReturnMessage : " + recordInfo.ReturnMessage + "\n" +
                                      "SqlQuery : " + recordInfo.SqlQuery + "\n" +
                                      "SqlMessage : " + recordInfo.SqlMessage;
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", sMsg);
                    }

                return recordInfo;
            }
            // A NULL subkey from the LEFT JOIN becomes "" through ToString. That is why every key
            // check further down tests for both "" and "0".
            String sSubKey = ds.Tables[0].Rows[0]["subkey"].ToString();
            String sPkey = ds.Tables[0].Rows[0]["pkey"].ToString();
            String sNtsKey = ds.Tables[0].Rows[0]["ntskey"].ToString();

            // The reverse_ columns locate documents that live in the database named by
            // reverse_sinch_no. These keys are updated later in sBuyDocType on the sqlConnNts
            // connection.
            String sNtsSinchNo = ds.Tables[0].Rows[0]["reverse_sinch_no"].ToString();
            String sNtsDocKey = ds.Tables[0].Rows[0]["reverse_dockey"].ToString();
            String sNtsSubKey = ds.Tables[0].Rows[0]["sub_reverse_dockey"].ToString();
            String sNtsPKey = ds.Tables[0].Rows[0]["p_reverse_dockey"].ToString();
            String sNtsNKey = ds.Tables[0].Rows[0]["n_reverse_dockey"].ToString();

            // The cnsgn_ columns do the same for a second database, but those updates use
            // sDocType, the same side's table as the original document.
            String sDbSinchNo = ds.Tables[0].Rows[0]["cnsgn_sinch_no"].ToString().Trim();
            String sDbMasterKey = ds.Tables[0].Rows[0]["cnsgn_dockey"].ToString();
            String sDbSubKey = ds.Tables[0].Rows[0]["sub_cnsgn_dockey"].ToString();
            String sDbPKey = ds.Tables[0].Rows[0]["p_cnsgn_dockey"].ToString();
            String sDbNKey = ds.Tables[0].Rows[0]["n_cnsgn_dockey"].ToString();

            try
            {
                // proc_state is read in its own query. "D" is refused outright, and only "O" or
                // "F" may be reset; any other value ends the method with an error.
                sSql1 = "SELECT proc_state FROM " + sDocType + " WHERE dockey = " + StringLib.AddQuotation(sDocKey);
                sReturn = DbUtil.fnGetScalarValue(ref this.sqlConn, sSql1, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                if (sReturn == "D")
                {
                    throw new Exception("폐기 상태의 문서는 수정이 불가능 합니다.");
                }
                else if (sReturn != "O" && sReturn != "F")
                {
                    throw new Exception("승인 혹은 반려 상태의 문서만 승인/반려 상태를 초기화 할 수 있습니다.");
                }
            }
            catch (Exception e)
            {
                recordInfo.IsError = true;
                recordInfo.ReturnMessage = "문서의 진행 상태(proc_state) 를 확인하는 도중 오류가 발생 했습니다.(" + e.Message + ")";
                return recordInfo;
            }

            // The reverse connection is used only when GetDbInfoBySinchNo reports Result true and
            // ReturnValue is a SqlConnection. Otherwise sqlConnNts stays null and the whole
            // reverse batch is skipped.
            SqlConnection sqlConnNts = null;
            ProcReturnInfo procNtsInfo;
            if (sNtsSinchNo.Trim() != "")
            {
                procNtsInfo = service.GetDbInfoBySinchNo(sNtsSinchNo);
                if (procNtsInfo.Result == true)
                {
                    sqlConnNts = procNtsInfo.ReturnValue as SqlConnection;
                    sResult = procNtsInfo.ReturnMessage.Trim();        //빈공백 은 local DB
                }
            }

            SqlConnection sqlConnDb = null;
            ProcReturnInfo procDbInfo;
            // The cnsgn lookup runs when the sinch number is set or the master key is not "0". The
            // `as` cast yields null when ReturnValue is not a SqlConnection, and in that case the
            // cnsgn batch is skipped.
            if (sDbSinchNo.Trim() != "" || sDbMasterKey.Trim() != "0")
            {
                procDbInfo = service.GetDbInfoBySinchNo(sDbSinchNo.Trim());
                sqlConnDb = procDbInfo.ReturnValue as SqlConnection;
                sResult = procDbInfo.ReturnMessage.Trim();        //빈공백 은 local DB
            }
        
            // Each connection must be open before it can start a transaction, so every connection
            // that is closed is opened here.
            if (this.sqlConn.State == System.Data.ConnectionState.Closed) this.sqlConn.Open();
            if(sqlConnNts != null && sqlConnNts.State == System.Data.ConnectionState.Closed) sqlConnNts.Open();
            if (sqlConnDb != null && sqlConnDb.State == System.Data.ConnectionState.Closed) sqlConnDb.Open();

            // Each connection gets its own ReadUncommitted transaction, and the three are
            // independent of each other. The method ties them together by hand: every failure path
            // rolls back all of them, and commits happen only at the end.
            System.Data.SqlClient.SqlTransaction tran = this.sqlConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            System.Data.SqlClient.SqlTransaction tranNts = null;
            System.Data.SqlClient.SqlTransaction tranDb = null;
            
            if (sqlConnNts != null)
            {
                tranNts = sqlConnNts.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            }
            
            if (sqlConnDb != null)
            {
                tranDb = sqlConnDb.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            }
            ///////////////////////////////////////////////////////
            //0-문서의 종류에 따라 승인문서 반려상태를 초기화
            sSql1 = " UPDATE " + sDocType + " SET proc_state='S', okfail_memo='' ";
            // All local updates go into one newline-separated batch of UPDATE statements. Each
            // statement sets proc_state to 'S' and clears okfail_memo for one dockey.
            sSql1 += " WHERE dockey = " + StringLib.AddQuotation(sDocKey);

            //6-2-자기측 종속문서, 분리세금계산서 문서
            if (sSubKey.Trim() != "" && sSubKey.Trim() != "0")
            {
                // A linked key is added only when it is neither "" nor "0". For example, a
                // document with no child row gets subkey "" from the LEFT JOIN, so no second
                // UPDATE is added.
                sSql1 += "\n UPDATE " + sDocType + " SET proc_state='S', okfail_memo='' ";
                sSql1 += " WHERE dockey = " + StringLib.AddQuotation(sSubKey);
            }
            if (sPkey.Trim() != "" && sPkey.Trim() != "0")
            {
                    sSql1 += "\n UPDATE " + sDocType + " SET proc_state='S', okfail_memo='' ";
                    sSql1 += " WHERE dockey = " + StringLib.AddQuotation(sPkey);
            }
            //org_ntskey
            if (sNtsKey.Trim() != "" && sNtsKey.Trim() != "0")
            {
                // sNtsKey is always "0" for purchase documents, so this statement is added only
                // for a sales document that has an ntstax partner.
                sSql1 += "\n UPDATE " + sDocType + " SET proc_state='S', okfail_memo='' ";
                sSql1 += " WHERE dockey = " + StringLib.AddQuotation(sNtsKey);
            }

            int iReturn = 0;
            try
            {
                // The local batch fails only by throwing. The value it returns is stored in
                // iReturn, and the remote batches below test their own returned value.
                iReturn = DbUtil.fnTranExecuteCommand(ref this.sqlConn, ref tran, sSql1, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
            }
            catch (Exception e)
            {
                // Code (001) marks a failure in the local batch. SqlQuery keeps the trimmed batch
                // text and SqlMessage keeps the exception text.
                recordInfo.IsError = true;
                recordInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(001)";
                recordInfo.SqlQuery = sSql1.Trim();
                recordInfo.SqlMessage = e.Message;

                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    String sMsg = "clsDocument>ResetApprovalState_Exception : \n" +
                                  "ReturnMessage : " + recordInfo.ReturnMessage + "\n" +
                                  "SqlQuery : " + recordInfo.SqlQuery + "\n" +
                                  "SqlMessage : " + recordInfo.SqlMessage;
                    System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", sMsg);
                }

                // The rollback covers every transaction begun so far, including remote ones that
                // have not run any command yet.
                DbUtil.fnTranRollback(ref this.sqlConn, ref tran);
                if (sqlConnNts != null)
                {
                    DbUtil.fnTranRollback(ref sqlConnNts, ref tranNts);
                }
                if (sqlConnDb != null)
                {
                    DbUtil.fnTranRollback(ref sqlConnDb, ref tranDb);
                }

                return recordInfo;
            }
            if (sqlConnNts != null)
            {
                //6-2-원거래처 측 종속문서, 분리세금계산서 문서
                sSql1 = " UPDATE " + sBuyDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sNtsDocKey);
                // The reverse batch always starts with reverse_dockey itself. It then adds the
                // sub, parent and ntstax counterparts read from the same row, each only when it is
                // nonzero.
                if (sNtsSubKey.Trim() != "" && sNtsSubKey.Trim() != "0")
                {
                    sSql1 += "\n UPDATE " + sBuyDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sNtsSubKey);
                }
                if (sNtsPKey.Trim() != "" && sNtsPKey.Trim() != "0")
                {
                    sSql1 += "\n UPDATE " + sBuyDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sNtsPKey);
                }
                if (sNtsNKey.Trim() != "" && sNtsNKey.Trim() != "0")
                {
                    sSql1 += "\n UPDATE " + sBuyDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sNtsNKey);
                }
                
                iReturn = 0;
                try
                {
                    iReturn = DbUtil.fnTranExecuteCommand(ref sqlConnNts, ref tranNts, sSql1, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                    // A returned value of zero or less is treated as failure by throwing an
                    // exception with an empty message, so SqlMessage is empty in that case. For
                    // example, if reverse_dockey is 0 and no row matches, the batch is rolled back
                    // and reports (002).
                    if (iReturn <= 0)
                    {
                        throw new Exception("");
                    }
                }
                catch (Exception e)
                {
                    recordInfo.IsError = true;
                    recordInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                    recordInfo.SqlQuery = sSql1.Trim();
                    recordInfo.SqlMessage = e.Message;

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        String sMsg = "clsDocument>ResetApprovalState_Exception : \n" +
                                      "ReturnMessage : " + recordInfo.ReturnMessage + "\n" +
                                      "SqlQuery : " + recordInfo.SqlQuery + "\n" +
                                      "SqlMessage : " + recordInfo.SqlMessage;
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", sMsg);
                    }

                    // All three transactions are rolled back, so the local updates that already
                    // ran in the first batch are undone as well.
                    DbUtil.fnTranRollback(ref this.sqlConn, ref tran);
                    if (sqlConnNts != null)
                    {
                        DbUtil.fnTranRollback(ref sqlConnNts, ref tranNts);
                    }
                    if (sqlConnDb != null)
                    {
                        DbUtil.fnTranRollback(ref sqlConnDb, ref tranDb);
                    }

                    return recordInfo;
                }
            }
            if (sqlConnDb != null)
            {
                //6-2-원거래처 측 종속문서, 분리세금계산서 문서
                sSql1 = " UPDATE " + sDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sDbMasterKey);
                // The cnsgn batch follows the same pattern as the reverse batch: the master key is
                // always included, and the linked keys only when they are nonzero.
                if (sDbSubKey.Trim() != "" && sDbSubKey.Trim() != "0")
                {
                    sSql1 += "\n UPDATE " + sDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sDbSubKey);
                }
                if (sDbPKey.Trim() != "" && sDbPKey.Trim() != "0")
                {
                    sSql1 += "\n UPDATE " + sDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sDbPKey);
                }
                if (sDbNKey.Trim() != "" && sDbNKey.Trim() != "0")
                {
                    sSql1 += "\n UPDATE " + sDocType + " SET proc_state='S', okfail_memo=''  WHERE dockey = " + StringLib.AddQuotation(sDbNKey);
                }

                iReturn = 0;
                try
                {
                    // This batch runs on sqlConnDb inside tranDb, so its changes stay apart from
                    // the local and reverse transactions until the commits below.
                    iReturn = DbUtil.fnTranExecuteCommand(ref sqlConnDb, ref tranDb, sSql1, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
                    // The same rule applies here: a zero or negative result counts as failure.
                    // This branch reports the same (002) code as the reverse branch, so only
                    // SqlQuery shows which batch failed.
                    if (iReturn <= 0)
                    {
                        throw new Exception("");
                    }
                }
                catch (Exception e)
                {
                    recordInfo.IsError = true;
                    recordInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                    recordInfo.SqlQuery = sSql1.Trim();
                    recordInfo.SqlMessage = e.Message;

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        String sMsg = "clsDocument>ResetApprovalState_Exception : \n" +
                                      "ReturnMessage : " + recordInfo.ReturnMessage + "\n" +
                                      "SqlQuery : " + recordInfo.SqlQuery + "\n" +
                                      "SqlMessage : " + recordInfo.SqlMessage;
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", sMsg);
                    }

                    // As in the earlier failure paths, every transaction begun is rolled back
                    // before returning.
                    DbUtil.fnTranRollback(ref this.sqlConn, ref tran);
                    if (sqlConnNts != null)
                    {
                        DbUtil.fnTranRollback(ref sqlConnNts, ref tranNts);
                    }
                    if (sqlConnDb != null)
                    {
                        DbUtil.fnTranRollback(ref sqlConnDb, ref tranDb);
                    }

                    return recordInfo;
                }
            }
            
            // Commits run only after all batches have succeeded, in the order local, then reverse,
            // then cnsgn.
            DbUtil.fnTranCommit(ref this.sqlConn, ref tran);
            if (sqlConnNts != null)
            {
                DbUtil.fnTranCommit(ref sqlConnNts, ref tranNts);
            }
            if (sqlConnDb != null)
            {
                DbUtil.fnTranCommit(ref sqlConnDb, ref tranDb);
            }
            // Result true is the only success signal. ReturnMessage keeps whatever value
            // InitProcReturnInfo gave it.
            recordInfo.Result = true;
            return recordInfo;
            ////////////////////////////////////////////////////
            //버니스 로직 e
        }
    }
}
