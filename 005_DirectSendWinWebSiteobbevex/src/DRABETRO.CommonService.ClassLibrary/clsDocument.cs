/*
 * Cancels, deletes and mails tax invoices and receipts kept in master and item tables, choosing
 * the sales or purchase tables by sBuyGubn ("0" picks the DOC tables, any other value the BUYDOC
 * tables). Cancel and Delete first read a linked counterpart document
 * (reverse_sinch_no/reverse_dockey, and for Cancel also cnsgn_*) from the same master row. They
 * get a connection for that company through service.GetDbInfoBySinchNo and open one transaction
 * per connection. They then change the document and its links and commit each transaction in turn,
 * or roll every open one back on the first failure. DeleteSend reads one document and hands its
 * details to function.SendBillMail without writing to the database, while the Send overloads only
 * fill defaults and forward to a longer overload.
 */
using System;
using System.Data.SqlClient;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 계산서/영수증의 생성 및 발행, 폐기, 취소와 관련된 모듈
    /// </summary>
    /// <history>
    /// 리팩토링 : 주석 표준화
    /// 1. public ProcReturnInfo Cancel(string sSinchNo, string sBuyGubn, string sDocKey) - 계산서/영수증의 발행을 취소하는 함수\n
    /// 2. public ProcReturnInfo Cancel(string sSinchNo, string sBuyGubn, string sDocKey, string sMngMemo, string sMemo) - 계산서/영수증의 발행을 취소하는 함수\n
    /// 3. public ProcReturnInfo Delete(string sBuyGubn, string sDocKey) - 계산서/영수증을 삭제하는 함수\n
    /// 4. public ProcReturnInfo DeleteSend(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sSignature, string sAccountData, string sConfirmKey, string sSubSignature, string sSubAccountData, string sSubConfirmKey) - 계산서/영수증을 발행 메일을 발생시키며 발행하는 함수   // 업무에 사용되지 않고 있음\n
    /// 5. public ProcReturnInfo DeleteSend(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo) - 계산서/영수증을 발행 메일을 발생시키며 발행하는 함수\n
    /// 6. public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo) - 계산서/영수증을 발행하는 함수\n
    /// 7. public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, bool bNtsModify) - 계산서/영수증을 발행하는 함수\n
    /// 8. public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sMngName, string sMngEmail, string sMngHtel, string sModifyMngInfo) - 계산서/영수증을 발행하는 함수\n
    /// 9. public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sMngName, string sMngEmail, string sMngHtel, string sModifyMngInfo, bool bNtsModifyYn) - 계산서/영수증을 발행하는 함수\n
    /// </history>
    public partial class clsDocument : clsBaseClass
    {
        #region Instance Method...
        #region public ProcReturnInfo Cancel(string sSinchNo, string sBuyGubn, string sDocKey) - 계산서/영수증의 발행을 취소하는 함수
        /// <summary>
        /// 계산서/영수증의 발행을 취소하는 함수
        /// - 국세청 전송 전에만 발행을 취소할 수 있다.
        /// </summary>
        /// <param name="sSinchNo">회사 코드</param>
        /// <param name="sBuyGubn">매출/매입 구분</param>
        /// <param name="sDocKey">발행을 취소할 계산서/영수증의 도큐먼트 키</param>
        public ProcReturnInfo Cancel(String sSinchNo, String sBuyGubn, String sDocKey)
        {
            // Forwards with empty manager memo and memo, so the rows updated by the longer
            // overload get mng_memo = '' and memo = ''.
            return Cancel(sSinchNo, sBuyGubn, sDocKey, "", "");
        }
        #endregion

        #region public ProcReturnInfo Cancel(string sSinchNo, string sBuyGubn, string sDocKey, string sMngMemo, string sMemo) - 계산서/영수증의 발행을 취소하는 함수
        /// <summary>
        /// 계산서/영수증의 발행을 취소하는 함수
        /// - 국세청 전송 전에만 발행을 취소할 수 있다.
        /// </summary>
        /// <param name="sSinchNo">회사 코드</param>
        /// <param name="sBuyGubn">매출/매입 구분</param>
        /// <param name="sDocKey">발행을 취소할 계산서/영수증의 도큐먼트 키</param>
        /// <param name="sMngMemo">관리 메모</param>
        /// <param name="sMemo">메모</param>
        public ProcReturnInfo Cancel(String sSinchNo, String sBuyGubn, String sDocKey, string sMngMemo, string sMemo)
        {
            // returnInfo comes from InitProcReturnInfo; every exit below either sets IsError with
            // a message, or, only after all commits, sets Result to true with the document key as
            // ReturnValue.
            var returnInfo = InitProcReturnInfo();
            var rtnString = "";
            // rts holds the affected-row count of each UPDATE; it starts at -1 and is overwritten
            // before every check that reads it.
            var rts = -1;
            //--------------------------------------------------------------------------
            // 1. 해당 문서 상태 가져오기..
            var procReturnInfo1 = GetState(sBuyGubn, sDocKey);
            // GetState returns the document's state row in ReturnValue; a failure there stops the
            // cancel before any connection is opened or any transaction begun.
            if (procReturnInfo1.IsError)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "폐기 할 문서의 상태를 가져오는 도중 오류가 발생 했습니다.";
                return returnInfo;
            }

            // dr is used without a null check, so GetState must return a DataRow whenever IsError
            // is false.
            var dr = procReturnInfo1.ReturnValue as System.Data.DataRow;
            // A document with an NTS issue id but no failure status code is refused here. Worked
            // cases: issue id empty lets the cancel continue whatever the code is; issue id set
            // with code empty is refused here; issue id set with a non-empty code goes on to the
            // next check.
            if (dr["nts_issue_id"].ToString().Trim() != "" && dr["failreson_statuscode"].ToString().Trim() == "")
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "국세청 전송 중인 문서는 폐기할 수 없습니다.";
                return returnInfo;
            }

            if (dr["nts_issue_id"].ToString().Trim() != "")
            {
                // With an issue id present, only the three status codes listed here block the
                // cancel; any other non-empty code lets it continue. The codes are compared after
                // Trim, so padding in the column does not change the outcome.
                if (dr["failreson_statuscode"].ToString().Trim() == "SUC001" ||
                    dr["failreson_statuscode"].ToString().Trim() == "SYN003" || dr["failreson_statuscode"].ToString().Trim() == "SYN004")
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = "국세청 전송 결과가 SUC001, SYN003, SYN004 인 문서는 폐기할 수 없습니다.";
                    return returnInfo;
                }
            }
            //--------------------------------------------------------------------------
            // 2. 해당 문서가 매출인 경우에는 reverse 인 매입 문서 정보 가져오기..
            var tempDataSet = new System.Data.DataSet();
            // ISNULL turns missing links into '' for the company numbers and 0 for the document
            // keys, so the values read below are never DBNull. Both the reverse and the consign
            // links are read from the master table that sBuyGubn selects.
            rtnString = " SELECT ISNULL(reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(reverse_dockey,0) AS reverse_dockey " +
                        " , ISNULL(cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(cnsgn_dockey,0) AS cnsgn_dockey " +
                        " FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " WHERE dockey = '" +
                        StringLib.AddQuotation(sDocKey) + "'";
            var result = DbUtil.fnGetDataSet(ref sqlConn, rtnString, ref tempDataSet);
            // fnGetDataSet signals success with the string "1", and the result must hold exactly
            // one row, so a missing dockey and a duplicated dockey both end the cancel here before
            // any write.
            if (result.Trim() != "1" || tempDataSet.Tables[0].Rows.Count != 1)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                returnInfo.SqlQuery = rtnString;
                return returnInfo;
            }

            // reverseDocKey keeps its raw text here; each UPDATE below trims it where it is placed
            // into SQL.
            var reverseSinchNo = tempDataSet.Tables[0].Rows[0]["reverse_sinch_no"].ToString();
            var reverseDocKey = tempDataSet.Tables[0].Rows[0]["reverse_dockey"].ToString();
            var cnsgnSinchNo = tempDataSet.Tables[0].Rows[0]["cnsgn_sinch_no"].ToString().Trim();
            var cnsgnDocKey = tempDataSet.Tables[0].Rows[0]["cnsgn_dockey"].ToString();
            SqlConnection reverseSqlConn = null;
            ProcReturnInfo procReturnInfo2;
            // A counterpart connection is only obtained when reverse_sinch_no is non-empty and the
            // lookup reports Result; otherwise reverseSqlConn stays null and every reverse step
            // below is skipped.
            if (reverseSinchNo.Trim() != "")
            {
                procReturnInfo2 = service.GetDbInfoBySinchNo(reverseSinchNo);
                if (procReturnInfo2.Result)
                {
                    // The connection comes back as ReturnValue; the as-cast leaves reverseSqlConn
                    // null if that value is not a SqlConnection.
                    reverseSqlConn = procReturnInfo2.ReturnValue as SqlConnection;
                    procReturnInfo2.ReturnMessage.Trim();
                }
            }

            SqlConnection cnsgnSqlConn = null;

            // The consign lookup runs when either the company number or the document key is
            // non-empty. The as-cast alone decides whether a consign connection exists, and a null
            // cnsgnSqlConn skips every consign step below.
            if (cnsgnSinchNo.Trim() != "" || cnsgnDocKey.Trim() != "")
            {
                ProcReturnInfo procReturnInfo;
                procReturnInfo = service.GetDbInfoBySinchNo(cnsgnSinchNo);
                cnsgnSqlConn = procReturnInfo.ReturnValue as SqlConnection;

                procReturnInfo.ReturnMessage.Trim();
            }
            //--------------------------------------------------------------------------
            // 3. db접속.
            if (sqlConn.State == System.Data.ConnectionState.Closed) sqlConn.Open();
            // All connections are opened before any transaction starts, because BeginTransaction
            // needs an open connection; connections that are already open are left as they are.
            if (reverseSqlConn != null && reverseSqlConn.State == System.Data.ConnectionState.Closed) reverseSqlConn.Open();
            if (cnsgnSqlConn != null && cnsgnSqlConn.State == System.Data.ConnectionState.Closed) cnsgnSqlConn.Open();

            // Each connection gets its own transaction at ReadUncommitted. They are separate
            // transactions, so the code keeps them in step by rolling back every open one on any
            // failure and committing them one after another at the end.
            var myTrans = sqlConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            System.Data.SqlClient.SqlTransaction reverseMyTrans = null;
            if (reverseSqlConn != null) reverseMyTrans = reverseSqlConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            System.Data.SqlClient.SqlTransaction cnsgnMyTrans = null;
            if (cnsgnSqlConn != null) cnsgnMyTrans = cnsgnSqlConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            //--------------------------------------------------------------------------

            // -------------------------------------------------------------------------
            // 4. 해당 문서 폐기 확정..
            try
            {
                // The cancel is a soft delete: the row stays, proc_state becomes 'D', dtime takes
                // the server time and the caller's memos are stored trimmed. AddQuotation is
                // applied to each value placed inside quotes.
                rtnString = "UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " SET " +
                            " proc_state = 'D', " + " dtime = GETDATE(), " +
                            " mng_memo = '" + StringLib.AddQuotation(sMngMemo.Trim()) + "', " +
                            " memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "' " +
                            " WHERE dockey = '" + StringLib.AddQuotation(sDocKey.Trim()) + "' ";
                rts = DbUtil.fnTranExecuteCommand(ref sqlConn, ref myTrans, rtnString, m_IsWriteEventLog, m_DbCommandTimeout);
                // fnTranExecuteCommand returns the affected-row count. Zero means no row had this
                // dockey and is handled like a failure: all transactions are rolled back and the
                // query text is returned in SqlQuery.
                if (rts <= 0)
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = "문서 폐기 처리 도중 오류가 발생하였습니다.(001)";
                    returnInfo.SqlQuery = rtnString;
                    DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                    if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                    if (cnsgnSqlConn != null) DbUtil.fnTranRollback(ref cnsgnSqlConn, ref cnsgnMyTrans);
                    return returnInfo;
                }

                if (reverseSqlConn != null)
                {
                    // The counterpart lives in the opposite table. With sBuyGubn "0" the main row
                    // is in DOC_MASTER_TABLE and the counterpart in BUYDOC_MASTER_TABLE, and the
                    // other way round otherwise. Its memos are cleared rather than copied.
                    rtnString = "UPDATE " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) + " SET " +
                                " proc_state = 'D', dtime = GETDATE(), mng_memo = '', memo = '' " +
                                " WHERE dockey = '" + StringLib.AddQuotation(reverseDocKey.Trim()) + "' ";
                    rts = DbUtil.fnTranExecuteCommand(ref reverseSqlConn, ref reverseMyTrans, rtnString, m_IsWriteEventLog,
                        m_DbCommandTimeout);
                    if (rts <= 0)
                    {
                        returnInfo.IsError = true;
                        // The (002) suffix marks a failure on the counterpart update, as opposed
                        // to (001) for the main and consign updates.
                        returnInfo.ReturnMessage = "문서 폐기 처리 도중 오류가 발생하였습니다.(002)";
                        returnInfo.SqlQuery = rtnString;
                        DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                        if (reverseSqlConn != null)
                            DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                        if (cnsgnSqlConn != null)
                            DbUtil.fnTranRollback(ref cnsgnSqlConn, ref cnsgnMyTrans);
                        return returnInfo;
                    }
                }

                if (cnsgnSqlConn != null)
                {
                    // The consign row is updated in the same table as the main document but on the
                    // consign connection, and it receives the same trimmed memos as the main row.
                    rtnString = "UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " SET " +
                                " proc_state = 'D', dtime = GETDATE(), " +
                                " mng_memo = '" + StringLib.AddQuotation(sMngMemo.Trim()) + "', " +
                                " memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "' " +
                                " WHERE dockey = '" + StringLib.AddQuotation(cnsgnDocKey.Trim()) + "' ";
                    rts = DbUtil.fnTranExecuteCommand(ref cnsgnSqlConn, ref cnsgnMyTrans, rtnString, m_IsWriteEventLog,
                        m_DbCommandTimeout);
                    if (rts <= 0)
                    {
                        returnInfo.IsError = true;
                        returnInfo.ReturnMessage = "문서 폐기 처리 도중 오류가 발생하였습니다.(001)";
                        returnInfo.SqlQuery = rtnString;
                        DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                        if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                        if (cnsgnSqlConn != null) DbUtil.fnTranRollback(ref cnsgnSqlConn, ref cnsgnMyTrans);
                        return returnInfo;
                    }
                }

                // MakeXml runs after the state updates and before any commit, and it is handed the
                // main and counterpart transactions so it works inside them. A one-element key
                // array is built because MakeXml takes a list of keys.
                var docKeys = new []{ sDocKey };
                var xmlInfo = MakeXml(sSinchNo, sBuyGubn, docKeys, false, false, "UTF-8", myTrans, reverseSqlConn, reverseMyTrans);
                if (xmlInfo.IsError)
                {
                    // A MakeXml error is raised as an exception rather than returned, so the catch
                    // below rolls back every transaction and prefixes the message with
                    // "CANCEL_C>".
                    throw new Exception("데이터 입력 도중 오류가 발생하였습니다.(101)");
                }

                // The generated XML is Base64-encoded once, and the same string is written to the
                // main, counterpart and consign rows, so all linked documents carry identical
                // accountdata.
                var accountData = StringLib.Base64Encode(xmlInfo.ReturnValue.ToString(), "SYSTEMDEFAULT");

                rtnString = " UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                            " SET " +
                            " accountdata = '" + StringLib.AddQuotation(accountData) + "' " +
                            " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' \n";
                rts = DbUtil.fnTranExecuteCommand(ref sqlConn, ref myTrans, rtnString, m_IsWriteEventLog, m_DbCommandTimeout);
                // Failures in the accountdata updates return code (102) for the main row and (202)
                // for the counterpart and consign rows, each after rolling back every open
                // transaction.
                if (rts <= 0)
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(102)";
                    returnInfo.SqlQuery = rtnString.Trim();
                    DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                    if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                    if (cnsgnSqlConn != null) DbUtil.fnTranRollback(ref cnsgnSqlConn, ref cnsgnMyTrans);
                    return returnInfo;
                }

                // The counterpart receives accountdata in the opposite master table, the same
                // table where its state update went.
                if (reverseSqlConn != null)
                {
                    rtnString = " UPDATE " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) +
                                " SET " +
                                " accountdata = '" + StringLib.AddQuotation(accountData) + "' " +
                                " WHERE dockey = '" + StringLib.AddQuotation(reverseDocKey.Trim()) + "' \n";
                    rts = DbUtil.fnTranExecuteCommand(ref reverseSqlConn, ref reverseMyTrans, rtnString, m_IsWriteEventLog,
                        m_DbCommandTimeout);
                    if (rts <= 0)
                    {
                        returnInfo.IsError = true;
                        returnInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(202)";
                        returnInfo.SqlQuery = rtnString.Trim();
                        DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                        if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                        if (cnsgnSqlConn != null) DbUtil.fnTranRollback(ref cnsgnSqlConn, ref cnsgnMyTrans);
                        return returnInfo;
                    }
                }

                // The consign row receives the same accountdata, again in the main document's
                // table on the consign connection.
                if (cnsgnSqlConn != null)
                {
                    rtnString = " UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                                " SET " +
                                " accountdata = '" + StringLib.AddQuotation(accountData) + "' " +
                                " WHERE dockey = '" + StringLib.AddQuotation(cnsgnDocKey.Trim()) + "' \n";
                    rts = DbUtil.fnTranExecuteCommand(ref cnsgnSqlConn, ref cnsgnMyTrans, rtnString, m_IsWriteEventLog,
                        m_DbCommandTimeout);
                    if (rts <= 0)
                    {
                        returnInfo.IsError = true;
                        returnInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(202)";
                        returnInfo.SqlQuery = rtnString.Trim();
                        DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                        if (reverseSqlConn != null)
                            DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                        if (cnsgnSqlConn != null)
                            DbUtil.fnTranRollback(ref cnsgnSqlConn, ref cnsgnMyTrans);
                        return returnInfo;
                    }
                }

                // Commits run in a fixed order: main, then counterpart, then consign. Each is a
                // separate commit on its own connection.
                DbUtil.fnTranCommit(ref sqlConn, ref myTrans);
                if (reverseSqlConn != null) DbUtil.fnTranCommit(ref reverseSqlConn, ref reverseMyTrans);
                if (cnsgnSqlConn != null) DbUtil.fnTranCommit(ref cnsgnSqlConn, ref cnsgnMyTrans);

                // Result is set only after every commit has returned, and ReturnValue echoes the
                // key that was cancelled.
                returnInfo.Result = true;
                returnInfo.ReturnValue = sDocKey;
            }
            catch (Exception ex)
            {
                // Any exception lands here, including one from MakeXml or from a commit. A
                // rollback is attempted on every transaction that exists.
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "CANCEL_C>" + ex.Message;
                DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                if (cnsgnSqlConn != null) DbUtil.fnTranRollback(ref cnsgnSqlConn, ref cnsgnMyTrans);
            }
            // -------------------------------------------------------------------------
            return returnInfo;
        }
        #endregion

        #region public ProcReturnInfo Delete(string sBuyGubn, string sDocKey) - 계산서/영수증을 삭제하는 함수
        /// <summary>
        /// 계산서/영수증을 삭제하는 함수\n
        /// - 국세청 전송 전에만 삭제할 수 있다.
        /// </summary>
        /// <param name="sBuyGubn">매출/매입 구분</param>
        /// <param name="sDocKey">삭제할 계산서/영수증의 도큐먼트 키</param>
        /// <returns>처리 결과</returns>
        public ProcReturnInfo Delete(String sBuyGubn, String sDocKey)
        {
            // Delete removes rows outright rather than marking them. It touches the main document
            // and, when linked, its counterpart; there is no consign step here.
            var returnInfo = InitProcReturnInfo();

            // 신고하려는 문서 상태 값 조회..
            var procReturnInfo1 = CheckNtsTaxDoc(sBuyGubn, sDocKey);
            // CheckNtsTaxDoc decides eligibility. Any Result other than true produces the same
            // refusal message, whatever the cause.
            if (!procReturnInfo1.Result)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "이미 국세청에 전송처리된 문서는 삭제할 수 없습니다.";
                return returnInfo;
            }

            // ------------------------------------------------
            // 해당 문서가 매출인 경우에는 reverse 인 매입 문서 정보 가져오기..
            var tempDataSet = new System.Data.DataSet();
            var rtnString = "";
            // Only the counterpart link is read here. The exactly-one-row rule is the same as in
            // Cancel.
            rtnString = " SELECT ISNULL(reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(reverse_dockey,0) AS reverse_dockey " +
                        " FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " WHERE dockey = '" +
                        StringLib.AddQuotation(sDocKey) + "'";
            var result = DbUtil.fnGetDataSet(ref sqlConn, rtnString, ref tempDataSet);
            if (result.Trim() != "1" || tempDataSet.Tables[0].Rows.Count != 1)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                returnInfo.SqlQuery = rtnString;
                return returnInfo;
            }

            var reverseSinchNo = tempDataSet.Tables[0].Rows[0]["reverse_sinch_no"].ToString();
            var reverseDocKey = tempDataSet.Tables[0].Rows[0]["reverse_dockey"].ToString();
            SqlConnection reverseSqlConn = null;
            ProcReturnInfo procReturnInfo;
            // As in Cancel, the counterpart connection is used only when the company number is
            // non-empty and the lookup reports Result.
            if (reverseSinchNo.Trim() != "")
            {
                procReturnInfo = service.GetDbInfoBySinchNo(reverseSinchNo);
                if (procReturnInfo.Result)
                {
                    reverseSqlConn = procReturnInfo.ReturnValue as SqlConnection;
                    procReturnInfo.ReturnMessage.Trim();
                }
            }

            // -------------------------------------------------------------------------
            // db접속..
            if (sqlConn.State == System.Data.ConnectionState.Closed) sqlConn.Open();
            if (reverseSqlConn != null && reverseSqlConn.State == System.Data.ConnectionState.Closed) reverseSqlConn.Open();

            // Each connection gets one ReadUncommitted transaction. The transactions are rolled
            // back together on failure and committed main first at the end.
            var myTrans = sqlConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            System.Data.SqlClient.SqlTransaction reverseMyTrans = null;
            if (reverseSqlConn != null) reverseMyTrans = reverseSqlConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            // -------------------------------------------------------------------------

            try
            {
                //--------------------------------------------------------------------------
                // 1. 기존에 등록된 전표 품목 정보 삭제..

                rtnString = "DELETE FROM " + (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE) +
                            " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "'";
                // Item rows are deleted before the master row, first for the main side and then
                // for the counterpart. The affected-row count is not checked, so a document with
                // no item rows carries on; only an exception aborts, and its message is returned
                // in SqlMessage.
                try
                {
                    DbUtil.fnTranExecuteCommand(ref sqlConn, ref myTrans, rtnString, m_IsWriteEventLog, m_DbCommandTimeout);
                }
                catch (Exception sqle)
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = "문서에 기록한 품목을 삭제하는 도중 오류가 발생하였습니다.(001)";
                    returnInfo.SqlQuery = rtnString.Trim();
                    returnInfo.SqlMessage = sqle.Message;
                    DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                    if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                    return returnInfo;
                }

                if (reverseSqlConn != null)
                {
                    // The counterpart's items are in the opposite slave table: BUYDOC_SLAVE_TABLE
                    // when sBuyGubn is "0", DOC_SLAVE_TABLE otherwise.
                    rtnString = "DELETE FROM " + (sBuyGubn == "0" ? BUYDOC_SLAVE_TABLE : DOC_SLAVE_TABLE) +
                                " WHERE dockey = '" +
                                StringLib.AddQuotation(reverseDocKey) + "'";
                    try
                    {
                        DbUtil.fnTranExecuteCommand(ref reverseSqlConn, ref reverseMyTrans, rtnString, m_IsWriteEventLog,
                            m_DbCommandTimeout);
                    }
                    catch (Exception sqle)
                    {
                        returnInfo.IsError = true;
                        returnInfo.ReturnMessage = "문서에 기록한 품목을 삭제하는 도중 오류가 발생하였습니다.(002)";
                        returnInfo.SqlQuery = rtnString.Trim();
                        returnInfo.SqlMessage = sqle.Message;
                        DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                        if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                        return returnInfo;
                    }
                }

                //--------------------------------------------------------------------------
                // 2. 전표 삭제..
                rtnString = "DELETE FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                            " WHERE dockey IN ('" + StringLib.AddQuotation(sDocKey) + "') ";
                // The master delete uses IN with a single quoted key, which matches the same rows
                // as an equality test. The (001) and (002) suffixes tell the main side from the
                // counterpart.
                try
                {
                    DbUtil.fnTranExecuteCommand(ref sqlConn, ref myTrans, rtnString, m_IsWriteEventLog, m_DbCommandTimeout);
                }
                catch (Exception sqle)
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = "문서를 삭제하는 도중 오류가 발생하였습니다.(001)";
                    returnInfo.SqlQuery = rtnString.Trim();
                    returnInfo.SqlMessage = sqle.Message;
                    DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                    if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                    return returnInfo;
                }

                if (reverseSqlConn != null)
                {
                    rtnString = "DELETE FROM " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) +
                                " WHERE dockey IN ('" + StringLib.AddQuotation(reverseDocKey) + "') ";
                    try
                    {
                        DbUtil.fnTranExecuteCommand(ref reverseSqlConn, ref reverseMyTrans, rtnString, m_IsWriteEventLog,
                            m_DbCommandTimeout);
                    }
                    catch (Exception sqle)
                    {
                        returnInfo.IsError = true;
                        returnInfo.ReturnMessage = "문서를 삭제하는 도중 오류가 발생하였습니다.(002)";
                        returnInfo.SqlQuery = rtnString.Trim();
                        returnInfo.SqlMessage = sqle.Message;
                        DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                        if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
                        return returnInfo;
                    }
                }

                //--------------------------------------------------------------------------

                DbUtil.fnTranCommit(ref sqlConn, ref myTrans);
                // The counterpart commits after the main one, and Result becomes true only after
                // both.
                if (reverseSqlConn != null) DbUtil.fnTranCommit(ref reverseSqlConn, ref reverseMyTrans);

                returnInfo.Result = true;
            }
            catch (Exception ex)
            {
                returnInfo.IsError = true;
                // Exceptions outside the inner try blocks, such as one from a commit, roll back
                // both transactions and prefix the message with "DELETE_C>".
                returnInfo.ReturnMessage = "DELETE_C>" + ex.Message;
                DbUtil.fnTranRollback(ref sqlConn, ref myTrans);
                if (reverseSqlConn != null) DbUtil.fnTranRollback(ref reverseSqlConn, ref reverseMyTrans);
            }

            return returnInfo;
        }
        #endregion

        #region public ProcReturnInfo DeleteSend(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sSignature, string sAccountData, string sConfirmKey, string sSubSignature, string sSubAccountData, string sSubConfirmKey) - 계산서/영수증을 발행 메일을 발생시키며 발행하는 함수
        /// <summary>
        ///  계산서/영수증을 발행 메일을 발생시키며 발행하는 함수
        /// </summary>
        /// <param name="sBuyGubn">매출매입 구분</param>
        /// <param name="aDocKeys">문서 키 목록</param>
        /// <param name="userinfo">사용자 정보</param>
        /// <param name="sStampId">스탬프 ID</param>
        /// <param name="bIsSmsSend">매입쪽에만 있음 입금통보 문서 송부시 문자발생 여부</param>
        /// <param name="sMemo">입금통보시 입력할 메모..</param>
        /// <param name="sSignature">사용되지 않음</param>
        /// <param name="sAccountData">사용되지 않음</param>
        /// <param name="sConfirmKey">사용되지 않음</param>
        /// <param name="sSubSignature">사용되지 않음</param>
        /// <param name="sSubAccountData">사용되지 않음</param>
        /// <param name="sSubConfirmKey">사용되지 않음</param>
        /// <returns>처리결과</returns>
        /// <history>
        /// 오류메시지 재정의..(2012.03.26)
        /// 기능 삭제하여 사용되지 않음을 명시(2015.05.07)
        /// </history>
        public ProcReturnInfo DeleteSend(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sSignature, string sAccountData, string sConfirmKey, string sSubSignature, string sSubAccountData, string sSubConfirmKey)
        {
            // 이하 기능 삭제..
            return DeleteSend(sBuyGubn, aDocKeys, userinfo, sStampId, bIsSmsSend, sMemo);
        }
        #endregion

        #region public ProcReturnInfo DeleteSend(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo) - 계산서/영수증을 발행 메일을 발생시키며 발행하는 함수
        /// <summary>
        ///  계산서/영수증을 발행 메일을 발생시키며 발행하는 함수
        ///  
        /// </summary>
        /// <param name="sBuyGubn">매출매입 구분</param>
        /// <param name="aDocKeys">문서 키 목록</param>
        /// <param name="userinfo">사용자 정보</param>
        /// <param name="sStampId">스탬프 ID</param>
        /// <param name="bIsSmsSend">매입쪽에만 있음 입금통보 문서 송부시 문자발생 여부</param>
        /// <param name="sMemo">입금통보시 입력할 메모..</param>
        /// <returns></returns>
        public ProcReturnInfo DeleteSend(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo)
        {
            // Only a read and a mail call happen here; no row is changed and no transaction is
            // opened. aDocKeys must hold at least one key, because only aDocKeys[0] is queried
            // while the whole array is passed on in param.DocKeys.
            var returnInfo = InitProcReturnInfo();
            var tableName = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
            var itemTableName = (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE);

            // mng_selgubn picks which contact set is mailed: '2' gives the columns ending in 2,
            // and '1' or any other value gives the plain ones. The subqueries return the first
            // item by sid and the item count. The left join keeps the master row even when no row
            // has pkey equal to its dockey.
            var sSql = "SELECT m.dp_date, " +
                " CASE m.mng_selgubn WHEN '1' THEN m.mng_name WHEN '2' THEN m.mng_name2 ELSE m.mng_name END AS mng_name, " +
                " CASE m.mng_selgubn WHEN '1' THEN m.mng_email WHEN '2' THEN m.mng_email2 ELSE m.mng_email END AS mng_email, " +
                " CASE m.mng_selgubn WHEN '1' THEN m.mng_htel WHEN '2' THEN m.mng_htel2 ELSE m.mng_htel END AS mng_htel, " +
                " m.sendkey, m.doc_gubn, m.doc_state, m.proc_state, m.svc_amt, m.tax_amt, m.tot_amt, m.regist_no, m.firm_name, " +
                " (SELECT TOP 1 item FROM " + itemTableName + " WHERE dockey = m.dockey ORDER BY sid) AS item, " +
                " (SELECT COUNT(*) FROM " + itemTableName + " where dockey = m.dockey) AS item_rows, " +

                " m.accountdata, m.confirmkey, s.accountdata as subaccountdata, s.confirmkey as subconfirmkey, m.issue_id " +

                " FROM " + tableName + " AS m LEFT OUTER JOIN " + tableName + " AS s ON m.dockey = s.pkey " +
                " WHERE m.dockey = '" + StringLib.AddQuotation(aDocKeys[0].Trim()) + "' ";



            var dataSet = new System.Data.DataSet();
            var rts = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref dataSet);
            // fnGetDataSet reports success as "1"; any other string is returned to the caller in
            // SqlMessage. A successful query with no rows is reported separately below.
            if (rts.Trim() != "1")
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "발행하려는 문서의 정보를 조회하는 도중 오류가 발생하였습니다.(002)";
                returnInfo.SqlQuery = sSql;
                returnInfo.SqlMessage = rts;
                return returnInfo;
            }

            if (dataSet.Tables[0].Rows.Count == 0)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "발행하려는 문서 정보를 찾을 수 없습니다.";
                returnInfo.SqlQuery = sSql;
                return returnInfo;
            }

            // 계산서/영수증 데이터 처리를 이쪽에서 사용하는 BillMailParam 변수로 통합하도록 처리..
            var param = InitBillMailParam();

            // param starts from InitBillMailParam. The caller's user, direction, full key list and
            // SMS flag are copied in before the document fields.
            param.UserInfo = userinfo;
            param.BuyGubn = sBuyGubn;
            param.DocKeys = aDocKeys;
            param.IsSmsSendYn = bIsSmsSend;

            param.RcptName = dataSet.Tables[0].Rows[0]["mng_name"].ToString().Trim();
            param.RcptEmail = dataSet.Tables[0].Rows[0]["mng_email"].ToString().Trim();
            param.RcptHtel = dataSet.Tables[0].Rows[0]["mng_htel"].ToString().Trim();
            param.SendKey = dataSet.Tables[0].Rows[0]["sendkey"].ToString().Trim();
            param.DocGubn = dataSet.Tables[0].Rows[0]["doc_gubn"].ToString().Trim();
            // DocState is fixed to "D" for every document mailed through this method, whatever the
            // doc_state column holds.
            param.DocState = "D";

            param.DpDate = dataSet.Tables[0].Rows[0]["dp_date"].ToString().Trim();
            // Amounts are parsed as long and formatted with thousands separators; for example
            // 1234567 becomes "1,234,567". An empty column leaves the field empty. A value that
            // long.Parse cannot read throws, and this method does not catch it.
            if (
                !string.IsNullOrEmpty(dataSet.Tables[0].Rows[0]["svc_amt"].ToString().Trim())
                   )
            {
                long _svcAmt = long.Parse(dataSet.Tables[0].Rows[0]["svc_amt"].ToString().Trim());
                param.SvcAmt = _svcAmt.ToString("#,##0");
            }
            else
            {
                param.SvcAmt = string.Empty;
            }
            if (
                !string.IsNullOrEmpty(dataSet.Tables[0].Rows[0]["tax_amt"].ToString().Trim())
                   )
            {
                long _taxAmt = long.Parse(dataSet.Tables[0].Rows[0]["tax_amt"].ToString().Trim());
                param.TaxAmt = _taxAmt.ToString("#,##0");
            }
            else
            {
                param.TaxAmt = string.Empty;
            }
            if (
                !string.IsNullOrEmpty(dataSet.Tables[0].Rows[0]["tot_amt"].ToString().Trim())
                )
            {
                param.TotAmt = long.Parse(dataSet.Tables[0].Rows[0]["tot_amt"].ToString().Trim()).ToString("#,##0");
            }
            else
            {
                param.TotAmt = string.Empty;
            }
            param.Memo = sMemo;
            param.RegistNo = dataSet.Tables[0].Rows[0]["regist_no"].ToString().Trim();
            param.FirmName = dataSet.Tables[0].Rows[0]["firm_name"].ToString().Trim();
            // TaxInvoiceXml is left empty, and Memo comes straight from the caller's sMemo.
            param.TaxInvoiceXml = string.Empty;
            param.IssueId = dataSet.Tables[0].Rows[0]["issue_id"].ToString().Trim();

            var item = dataSet.Tables[0].Rows[0][ITEM_TABLE].ToString().Trim();
            // item_rows comes from COUNT(*), so it is always a whole number. With no item rows the
            // subquery yields null, which gives an empty item name with no suffix.
            var itemRows = int.Parse(dataSet.Tables[0].Rows[0]["item_rows"].ToString().Trim());
            if (itemRows > 1)
            {
                // The item text names the first item and counts the rest. For example, item "Pen"
                // with item_rows 3 becomes "Pen 외 2건", while a single row leaves the name alone.
                item = item + " 외 " + ((itemRows) - 1).ToString() + "건";
            }
            param.Item = item;

            // getMailInfo must run first because it fills the shared dMailInfo read on the next
            // line. A non-empty refer_email is passed on as AutoRcptEmail; otherwise that field
            // keeps its InitBillMailParam value.
            getMailInfo(userinfo.SinchNo);
            if (dMailInfo.refer_email != null && dMailInfo.refer_email != "")
            {
                param.AutoRcptEmail = dMailInfo.refer_email.Trim();
            }

            var info = function.SendBillMail(param);
            // On failure only Result is set to false and the mail function's message is copied;
            // IsError keeps the value InitProcReturnInfo gave it.
            if (!info.Result)
            {
                returnInfo.Result = false;
                returnInfo.ReturnMessage = info.ReturnMessage;
            }
            else
            {
                returnInfo.Result = true;
            }

            return returnInfo;
        }
        #endregion

        #region public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo) - 계산서/영수증을 발행하는 함수
        /// <summary>
        /// 계산서/영수증을 발행하는 함수
        /// </summary>
        /// <param name="sBuyGubn">매출매입 구분</param>
        /// <param name="aDocKeys">문서 키 목록</param>
        /// <param name="userinfo">사용자 정보</param>
        /// <param name="sStampId">스탬프 ID</param>
        /// <param name="bIsSmsSend">매입의 입금통보 시에 발행 문자 발송 여부(현재 미사용)</param>
        /// <param name="sMemo">입금통보시 입력할 메모..</param>
        /// <returns></returns>
        public ProcReturnInfo Send(String sBuyGubn, String[] aDocKeys, UserInfo userinfo, String sStampId, bool bIsSmsSend, String sMemo)
        {
            // Forwards with bNtsModify false.
            return Send(sBuyGubn, aDocKeys, userinfo, sStampId, bIsSmsSend, sMemo, false);
        }
        #endregion

        #region public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, bool bNtsModify) - 계산서/영수증을 발행하는 함수
        /// <summary>
        /// 계산서/영수증을 발행하는 함수
        /// </summary>
        /// <param name="sBuyGubn">매출매입 구분</param>
        /// <param name="aDocKeys">문서 키 목록</param>
        /// <param name="userinfo">사용자 정보</param>
        /// <param name="sStampId">스탬프 ID</param>
        /// <param name="bIsSmsSend">매입의 입금통보 시에 발행 문자 발송 여부(현재 미사용)</param>
        /// <param name="sMemo">입금통보시 입력할 메모..</param>
        /// <param name="bNtsModify">국세청전송 확정여부</param>
        /// <returns></returns>
        public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, bool bNtsModify)
        {
            // Forwards with empty manager name, email, phone and modify flag, so the longer
            // overload receives no manager override.
            return Send(sBuyGubn, aDocKeys, userinfo, sStampId, bIsSmsSend, sMemo, "", "", "", "", bNtsModify);
        }
        #endregion

        #region public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sMngName, string sMngEmail, string sMngHtel, string sModifyMngInfo) - 계산서/영수증을 발행하는 함수
        /// <summary>
        /// 계산서/영수증을 발행하는 함수
        /// </summary>
        /// <param name="sBuyGubn">매출매입 구분</param>
        /// <param name="aDocKeys">문서 키 목록</param>
        /// <param name="userinfo">사용자 정보</param>
        /// <param name="sStampId">스탬프 ID</param>
        /// <param name="bIsSmsSend">매입의 입금통보 시에 발행 문자 발송 여부(현재 미사용)</param>
        /// <param name="sMemo">입금통보시 입력할 메모..</param>
        /// <param name="sMngName">담당자명</param>
        /// <param name="sMngEmail">담당자 이메일</param>
        /// <param name="sMngHtel">담당자 연락처</param>
        /// <param name="sModifyMngInfo">담당자 정보 수정 여부(Y : 수정, 기본 = 공백)</param>
        /// <returns></returns>
        public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sMngName, string sMngEmail, string sMngHtel, string sModifyMngInfo)
        {
            // Forwards the manager fields unchanged, with the NTS flag fixed to false.
            return Send(sBuyGubn, aDocKeys, userinfo, sStampId, bIsSmsSend, sMemo, sMngName, sMngEmail, sMngHtel, sModifyMngInfo, false);
        }
        #endregion

        #region public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sMngName, string sMngEmail, string sMngHtel, string sModifyMngInfo, bool bNtsModifyYn) - 계산서/영수증을 발행하는 함수
        /// <summary>
        /// 계산서/영수증을 발행하는 함수
        /// </summary>
        /// <param name="sBuyGubn">매출매입 구분</param>
        /// <param name="aDocKeys">문서 키 목록</param>
        /// <param name="userinfo">사용자 정보</param>
        /// <param name="sStampId">스탬프 ID</param>
        /// <param name="bIsSmsSend">매입의 입금통보 시에 발행 문자 발송 여부(현재 미사용)</param>
        /// <param name="sMemo">입금통보시 입력할 메모..</param>
        /// <param name="sMngName">담당자명</param>
        /// <param name="sMngEmail">담당자 이메일</param>
        /// <param name="sMngHtel">담당자 연락처</param>
        /// <param name="sModifyMngInfo">담당자 정보 수정 여부(Y : 수정, 기본 = 공백)</param>
        /// <param name="bNtsModifyYn">국세청전송 확정여부</param>
        /// <returns></returns>
        public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sMngName, string sMngEmail, string sMngHtel, string sModifyMngInfo, bool bNtsModifyYn)
        {
            // All of the Send overloads shown end here, which adds an empty final string argument
            // and calls the longer Send overload.
            return Send(sBuyGubn, aDocKeys, userinfo, sStampId, bIsSmsSend, sMemo, sMngName, sMngEmail, sMngHtel, sModifyMngInfo, bNtsModifyYn, "");
        }
        #endregion
        #endregion
    }
}
