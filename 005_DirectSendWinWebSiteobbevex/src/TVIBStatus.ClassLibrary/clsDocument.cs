/*
 * Approves a sales or purchase document and marks its linked documents as approved across up to
 * three databases. Agreement first reads the document's row joined to its child, parent and
 * tax-pair rows to collect related keys, plus the reverse and consignment link keys that point
 * into other databases. GetDbInfoBySinchNo supplies the connections for those other databases. A
 * transaction is opened on each connection, and one batch of UPDATEs runs per connection through
 * ExecuteDocCommand. Any failure rolls back every open transaction; otherwise they are committed
 * one after another.
 */
#region ▶ Comment... 문서 조회/변경 및 관련 처리.
#endregion

using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using DRABETRO.CommonLibrary;


namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 문서 처리 class
    /// </summary>
    public partial class clsDocument : clsBaseClass
    {

        #region ▶ Methods...

        /// <summary>
        /// 문서승인 처리(구매여부, 문서키, 코멘트)
        /// </summary>
        /// <param name="sBuyGubn">구매여부(0:매출, 1:매입)</param>
        /// <param name="sDocKey">문서키</param>
        /// <param name="sComment">코멘트</param>
        /// <returns></returns>
        public ProcReturnInfo Agreement(string sBuyGubn, string sDocKey, string sComment)
        {
            //단건문서 승인 처리
            ProcReturnInfo processReturnInfo = this.InitProcReturnInfo();

            // For sBuyGubn "0" the own table is DOC_MASTER_TABLE and the opposite table is
            // BUYDOC_MASTER_TABLE. Any other value, such as "1", swaps the two.
            string sDocTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);   //자기문서 DB
            string sDocTable2 = (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE);  //짝문서 DB

            string sSql = "";
            string sReturnValue = "";

            //DB에서 문서정보 조회
            DataSet userDataSet = new DataSet();

            if (sBuyGubn == "0")    //매출문서
            {
                // m is the document itself. s holds rows whose pkey equals m.dockey, and p is the
                // row that m.pkey points to. n is the other document with the same nonzero tax
                // group and pair keys. More than one matching s or n row yields several result
                // rows, which the check after the fill treats as a failure.
                sSql = "SELECT  s.dockey AS subkey, m.pkey, n.dockey AS ntskey,  " +
                       "ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey,  " +
                       "ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey,  " +
                       "ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey,  " +
                       "ISNULL(n.reverse_sinch_no,'') AS n_reverse_sinch_no, ISNULL(n.reverse_dockey,0) AS n_reverse_dockey,  " +
                       "ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey,  " +
                       "ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey,  " +
                       "ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey,  " +
                       "ISNULL(n.cnsgn_sinch_no,'') AS n_cnsgn_sinch_no, ISNULL(n.cnsgn_dockey,0) AS n_cnsgn_dockey  " +
                       "FROM doclstmst m LEFT OUTER JOIN doclstmst s ON m.dockey = s.pkey  " +
                       "\t\t\t\t    LEFT OUTER JOIN doclstmst p ON m.pkey = p.dockey                   " +
                       "LEFT OUTER JOIN doclstmst n ON m.ntstax_groupkey = n.ntstax_groupkey AND m.ntstax_pairkey = n.ntstax_pairkey AND n.ntstax_pairkey <> 0 AND n.dockey <> m.dockey  " +
                       "WHERE m.dockey = @dockey";
            }
            else
            {
                // Purchase documents have no tax-pair join, so literal 0 and '' columns stand in
                // for ntskey and the n_ fields. This keeps the column names the same as the sales
                // query, so the reads below work for both.
                sSql = "SELECT  s.dockey AS subkey, m.pkey, 0 AS ntskey,  " +
                       "ISNULL(m.reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(m.reverse_dockey,0) AS reverse_dockey,  " +
                       "ISNULL(s.reverse_sinch_no,'') AS sub_reverse_sinch_no, ISNULL(s.reverse_dockey,0) AS sub_reverse_dockey,  " +
                       "ISNULL(p.reverse_sinch_no,'') AS p_reverse_sinch_no, ISNULL(p.reverse_dockey,0) AS p_reverse_dockey,  " +
                       "'' AS n_reverse_sinch_no, 0 AS n_reverse_dockey,  " +
                       "ISNULL(m.cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(m.cnsgn_dockey,0) AS cnsgn_dockey,  " +
                       "ISNULL(s.cnsgn_sinch_no,'') AS sub_cnsgn_sinch_no, ISNULL(s.cnsgn_dockey,0) AS sub_cnsgn_dockey,  " +
                       "ISNULL(p.cnsgn_sinch_no,'') AS p_cnsgn_sinch_no, ISNULL(p.cnsgn_dockey,0) AS p_cnsgn_dockey,  " +
                       "'' AS n_cnsgn_sinch_no, 0 AS n_cnsgn_dockey  " +
                       "FROM buydoclstmst m LEFT OUTER JOIN buydoclstmst s ON m.dockey = s.pkey  " +
                       "\t\t\t\t       LEFT OUTER JOIN buydoclstmst p ON m.pkey = p.dockey  " +
                       "WHERE m.dockey = @dockey";
            }

            try
            {
                using (SqlCommand selectCmd = new SqlCommand(sSql, this.sqlConn))
                using (SqlDataAdapter adapter = new SqlDataAdapter(selectCmd))
                {
                    // The key is passed as a parameter rather than concatenated into the query
                    // text.
                    selectCmd.Parameters.AddWithValue("@dockey", sDocKey);
                    adapter.Fill(userDataSet);
                }
                // "1" marks success, and a caught exception replaces it with the exception
                // message.
                sReturnValue = "1";
            }
            catch (Exception ex)
            {
                sReturnValue = ex.Message;
            }
            // The || short-circuits, so when the fill failed and the DataSet may have no table,
            // Tables[0] is never evaluated. A document that is not found (0 rows) or that joins to
            // several rows is reported as a read error.
            if ((sReturnValue.Trim() != "1") || userDataSet.Tables[0].Rows.Count != 1)
            {
                processReturnInfo.IsError = true;
                processReturnInfo.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                processReturnInfo.SqlQuery = sSql;
                processReturnInfo.SqlMessage = sReturnValue;

                // Writing to the Windows event log happens only when m_IsWriteEventLog is exactly
                // "1".
                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                {
                    //DB 이벤트로그에 데이터 저장하기
                    string strPushMessage = "clsDocument>Agreement_Exception : " +
                                            "\nReturnMessage : " + processReturnInfo.ReturnMessage +
                                            "\nSqlQuery : " + processReturnInfo.SqlQuery +
                                            "\nSqlMessage : " + processReturnInfo.SqlMessage;
                    System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", strPushMessage);
                }

                return processReturnInfo;
            }

            // Columns coming from unmatched LEFT JOINs are DBNull and become "" through
            // ToString(). The ISNULL columns become "0" instead. The key checks below treat both
            // "" and "0" as absent.
            string sSubkey = userDataSet.Tables[0].Rows[0]["subkey"].ToString();    //자기문서 연관키
            string spKey = userDataSet.Tables[0].Rows[0]["pkey"].ToString();    //자기문서 연계문서키(자동생성)
            // For purchase documents this is always "0" because of the literal in the query, so no
            // tax-pair update is added.
            string sNTSkey = userDataSet.Tables[0].Rows[0]["ntskey"].ToString();    //자기문서 자기문서 매출 문서키(입력한)


            // A non-empty reverse_sinch_no is what selects the database for the reverse-linked
            // documents.
            string sSinchNo = userDataSet.Tables[0].Rows[0]["reverse_sinch_no"].ToString();    //자기문서 활성화 전표번호(연동번호)
            string iDocKeyR = userDataSet.Tables[0].Rows[0]["reverse_dockey"].ToString();      //자기문서 활성화 문서번호(연동번호)

            // These three keys go positionally to @key1..@key3 in the reverse-database batch, with
            // iDocKeyR as @key0.
            string iDocKeyRSub = userDataSet.Tables[0].Rows[0]["sub_reverse_dockey"].ToString();    //자기문서 연관키 활성화 문서번호(연동번호)
            string iDocKeyRP = userDataSet.Tables[0].Rows[0]["p_reverse_dockey"].ToString();        //자기문서 연계문서키(자동생성) 활성화 문서번호(연동번호)
            string iDocKeyRN = userDataSet.Tables[0].Rows[0]["n_reverse_dockey"].ToString();        //자기문서 자기문서 매출 문서키(입력한)  활성화 문서번호(연동번호)


            // The consignment keys are applied to the pair database with the same positional
            // @key0..@key3 mapping.
            string sSinchNo2 = userDataSet.Tables[0].Rows[0]["cnsgn_sinch_no"].ToString().Trim();     //짝문서 연동번호
            string iDocKey2 = userDataSet.Tables[0].Rows[0]["cnsgn_dockey"].ToString();       //짝문서 문서번호(연동번호)

            string iDocKey2Sub = userDataSet.Tables[0].Rows[0]["sub_cnsgn_dockey"].ToString();     //짝문서 연관키의 문서번호(연동번호)
            string iDocKey2P = userDataSet.Tables[0].Rows[0]["p_cnsgn_dockey"].ToString();       //짝문서 연계문서키(자동생성)의 문서번호(연동번호)
            string iDocKey2N = userDataSet.Tables[0].Rows[0]["n_cnsgn_dockey"].ToString();       //짝문서 자기문서 매출 문서키(입력한)의 문서번호(연동번호)


            //문서승인처리DB 조회
            SqlConnection sqlConnR = null;
            // sqlConnR is set only when the lookup reports Result true. Otherwise it stays null,
            // and the reverse step, its transaction, rollback and commit are all skipped.
            if (sSinchNo.Trim() != "")
            {
                ProcReturnInfo dbInfoReturnInfo = this.service.GetDbInfoBySinchNo(sSinchNo);
                if (dbInfoReturnInfo.Result == true)
                {
                    sqlConnR = dbInfoReturnInfo.ReturnValue as SqlConnection;
                    string errMsg = dbInfoReturnInfo.ReturnMessage.Trim();
                }
            }

            //짝문서 DB 조회
            SqlConnection sqlConn2 = null;
            // Lookup runs when either the consignment number is set or cnsgn_dockey is not "0".
            // The connection is taken without checking Result; if ReturnValue is not a
            // SqlConnection, the as cast leaves sqlConn2 null and the pair step is skipped.
            if ((sSinchNo2.Trim() != "") || (iDocKey2.Trim() != "0"))
            {
                ProcReturnInfo dbInfoReturnInfo2 = this.service.GetDbInfoBySinchNo(sSinchNo2.Trim());
                sqlConn2 = dbInfoReturnInfo2.ReturnValue as SqlConnection;
                string errMsg = dbInfoReturnInfo2.ReturnMessage.Trim();
            }


            // BeginTransaction requires an open connection, so each connection that exists is
            // opened first.
            if (this.sqlConn.State == ConnectionState.Closed) this.sqlConn.Open();
            if (sqlConnR != null && sqlConnR.State == ConnectionState.Closed) sqlConnR.Open();
            if (sqlConn2 != null && sqlConn2.State == ConnectionState.Closed) sqlConn2.Open();


            // All transactions use ReadUncommitted. They are independent local transactions, one
            // per connection.
            SqlTransaction sqlTran = this.sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
            SqlTransaction sqlTranR = null;
            if (sqlConnR != null) sqlTranR = sqlConnR.BeginTransaction(IsolationLevel.ReadUncommitted);
            SqlTransaction sqlTran2 = null;
            if (sqlConn2 != null) sqlTran2 = sqlConn2.BeginTransaction(IsolationLevel.ReadUncommitted);


            //doclstmst.proc_state 업데이트시
            //멀티본사는 2 문서만 업데이트 하면 되지만 
            //2 Step 매입의 경우는 본사 2문서, 세무서 2문서를 한꺼번에 업데이트 하기 때문에 4 문서를 동시에 업데이트 해야한다.

            sSql = " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo ";
            // The UPDATE statements are concatenated into one batch executed by a single command.
            // @key0 always targets the approved document itself, and each optional statement is
            // added only when its key is present.
            sSql = sSql + " WHERE dockey = @key0";

            //관련 본사 문서 업데이트
            if (sSubkey.Trim() != "" && sSubkey.Trim() != "0")
            {
                // Example: subkey "105", pkey "0" and ntskey "". Only the @key0 and @key1
                // statements are in the batch, so ExecuteNonQuery returns the total rows affected,
                // 2 if both rows exist.
                sSql = sSql + "\n" + " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo ";
                sSql = sSql + " WHERE dockey = @key1";
            }

            if (spKey.Trim() != "" && spKey.Trim() != "0")
            {
                sSql = sSql + "\n" + " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo ";
                sSql = sSql + " WHERE dockey = @key2";
            }

            if (sNTSkey.Trim() != "" && sNTSkey.Trim() != "0")
            {
                sSql = sSql + "\n" + " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo ";
                sSql = sSql + " WHERE dockey = @key3";
            }

            int iReturn = 0;
            try
            {
                // All four keys are passed even when their statement was not added. Their
                // parameters are then unused by the batch. For this first batch, only an
                // exception, not the affected-row count, leads to rollback.
                iReturn = this.ExecuteDocCommand(this.sqlConn, sqlTran, sSql, sComment.Trim(), sDocKey, sSubkey, spKey, sNTSkey);
            }
            catch (Exception excpt)
            {
                processReturnInfo.IsError = true;
                processReturnInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(001)";
                processReturnInfo.SqlQuery = sSql.Trim();
                processReturnInfo.SqlMessage = excpt.Message;

                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                {
                    //DB 이벤트로그에 데이터 저장하기
                    string strPushMessage = "clsDocument>Agreement_Exception : " +
                                            "\nReturnMessage : " + processReturnInfo.ReturnMessage +
                                            "\nSqlQuery : " + processReturnInfo.SqlQuery +
                                            "\nSqlMessage : " + processReturnInfo.SqlMessage;
                    System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", strPushMessage);
                }

                // Rolls back the main transaction plus any reverse or pair transaction that was
                // started, so no partial approval stays on any connection.
                DbUtil.fnTranRollback(ref this.sqlConn, ref sqlTran);
                if (sqlConnR != null) DbUtil.fnTranRollback(ref sqlConnR, ref sqlTranR);
                if (sqlConn2 != null) DbUtil.fnTranRollback(ref sqlConn2, ref sqlTran2);

                return processReturnInfo;
            }


            if (sqlConnR != null)
            {
                //관련 문서가 존재하면 관련 문서도 승인처리
                sSql = " UPDATE " + sDocTable2 + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key0";

                if (iDocKeyRSub.Trim() != "" && iDocKeyRSub.Trim() != "0")
                {
                    sSql = sSql + "\n" + " UPDATE " + sDocTable2 + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key1";
                }

                if (iDocKeyRP.Trim() != "" && iDocKeyRP.Trim() != "0")
                {
                    sSql = sSql + "\n" + " UPDATE " + sDocTable2 + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key2";
                }

                if (iDocKeyRN.Trim() != "" && iDocKeyRN.Trim() != "0")
                {
                    sSql = sSql + "\n" + " UPDATE " + sDocTable2 + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key3";
                }

                iReturn = 0;
                try
                {
                    iReturn = this.ExecuteDocCommand(sqlConnR, sqlTranR, sSql, sComment.Trim(), iDocKeyR, iDocKeyRSub, iDocKeyRP, iDocKeyRN);
                    // Zero affected rows counts as failure here. The empty-message exception
                    // routes to the catch, so SqlMessage is "" and the code is (002).
                    if (iReturn <= 0)
                    {
                        throw new Exception("");
                    }
                }
                catch (Exception excpt)
                {
                    processReturnInfo.IsError = true;
                    processReturnInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                    processReturnInfo.SqlQuery = sSql.Trim();
                    processReturnInfo.SqlMessage = excpt.Message;

                    if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                    {
                        //DB 이벤트로그에 데이터 저장하기
                        string strPushMessage = "clsDocument>Agreement_Exception : " +
                                                "\nReturnMessage : " + processReturnInfo.ReturnMessage +
                                                "\nSqlQuery : " + processReturnInfo.SqlQuery +
                                                "\nSqlMessage : " + processReturnInfo.SqlMessage;
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", strPushMessage);
                    }

                    // Same three-way rollback as above, so the already-executed main batch is
                    // undone too.
                    DbUtil.fnTranRollback(ref this.sqlConn, ref sqlTran);
                    if (sqlConnR != null) DbUtil.fnTranRollback(ref sqlConnR, ref sqlTranR);
                    if (sqlConn2 != null) DbUtil.fnTranRollback(ref sqlConn2, ref sqlTran2);

                    return processReturnInfo;
                }
            }




            // The pair batch runs on sqlConn2 against the table name held in sDocTable. Its keys
            // come from the cnsgn_dockey columns.
            if (sqlConn2 != null)
            {
                //관련 문서가 존재하면 관련 문서도 승인처리
                sSql = " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key0";

                if (iDocKey2Sub.Trim() != "" && iDocKey2Sub.Trim() != "0")
                {
                    sSql = sSql + "\n" + " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key1";
                }

                if (iDocKey2P.Trim() != "" && iDocKey2P.Trim() != "0")
                {
                    sSql = sSql + "\n" + " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key2";
                }

                if (iDocKey2N.Trim() != "" && iDocKey2N.Trim() != "0")
                {
                    sSql = sSql + "\n" + " UPDATE " + sDocTable + " SET proc_state='O', okfail_memo=@memo  WHERE dockey = @key3";
                }

                iReturn = 0;
                try
                {
                    iReturn = this.ExecuteDocCommand(sqlConn2, sqlTran2, sSql, sComment.Trim(), iDocKey2, iDocKey2Sub, iDocKey2P, iDocKey2N);
                    // As with the reverse batch, a count of zero is turned into an exception so
                    // that everything rolls back.
                    if (iReturn <= 0)
                    {
                        throw new Exception("");
                    }
                }
                catch (Exception excpt)
                {
                    processReturnInfo.IsError = true;
                    processReturnInfo.ReturnMessage = "문서상태 변경 도중 오류가 발생하였습니다.(002)";
                    processReturnInfo.SqlQuery = sSql.Trim();
                    processReturnInfo.SqlMessage = excpt.Message;

                    if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                    {
                        //DB 이벤트로그에 데이터 저장하기
                        string strPushMessage = "clsDocument>Agreement_Exception : " +
                                                "\nReturnMessage : " + processReturnInfo.ReturnMessage +
                                                "\nSqlQuery : " + processReturnInfo.SqlQuery +
                                                "\nSqlMessage : " + processReturnInfo.SqlMessage;
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi", strPushMessage);
                    }

                    DbUtil.fnTranRollback(ref this.sqlConn, ref sqlTran);
                    if (sqlConnR != null) DbUtil.fnTranRollback(ref sqlConnR, ref sqlTranR);
                    if (sqlConn2 != null) DbUtil.fnTranRollback(ref sqlConn2, ref sqlTran2);

                    return processReturnInfo;
                }
            }

            // Commits are issued one connection at a time in the order main, reverse, pair, and
            // only after every batch has succeeded.
            DbUtil.fnTranCommit(ref this.sqlConn, ref sqlTran);
            if (sqlConnR != null) DbUtil.fnTranCommit(ref sqlConnR, ref sqlTranR);
            if (sqlConn2 != null) DbUtil.fnTranCommit(ref sqlConn2, ref sqlTran2);


            // Result is set true only on this path. Every error path returns with IsError set and
            // Result left as InitProcReturnInfo produced it.
            processReturnInfo.Result = true;
            return processReturnInfo;
        }

        /// <summary>
        /// 문서상태 변경 쿼리 실행(@memo, @key0..)
        /// </summary>
        private int ExecuteDocCommand(SqlConnection conn, SqlTransaction tran, string sSql, string sComment, params string[] sKeys)
        {
            // The command is bound to the transaction because a command on a connection with a
            // pending local transaction must carry that transaction to execute.
            using (SqlCommand cmd = new SqlCommand(sSql, conn, tran))
            {
                int iTimeout;
                // CommandTimeout is overridden only when m_DbCommandTimeout converts to a string
                // that parses as an int. Otherwise the default timeout stays.
                if (int.TryParse(Convert.ToString(this.m_DbCommandTimeout), out iTimeout)) cmd.CommandTimeout = iTimeout;
                // The same @memo value is shared by every UPDATE in the batch.
                cmd.Parameters.AddWithValue("@memo", sComment);
                for (int i = 0; i < sKeys.Length; i++)
                {
                    // Parameter names follow argument position. For example, the third key (i = 2)
                    // becomes @key2, which the callers use for the parent-document statement.
                    cmd.Parameters.AddWithValue("@key" + i, sKeys[i]);
                }
                // For a multi-statement batch this returns the rows affected summed over all
                // UPDATE statements. Callers compare it against zero.
                return cmd.ExecuteNonQuery();
            }
        }

        #endregion

    }
}
