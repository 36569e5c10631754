/*
 * Records print, receipt and send-log state for tax invoice documents kept in sales or purchase
 * master tables, and looks up a sent document again by registration number and send key. Each
 * public method starts from InitProcReturnInfo and sets Result on success, or sets IsError with a
 * message, the failing SQL and the exception text. Methods that take a document key run on the
 * shared sqlConn. The _AccKey variants first resolve the access key through CheckDocAccKey, open a
 * connection with service.GetDbInfoBySinchNo and close it in finally. Print updates also bring a
 * linked reverse document in another database, and any consignment document, into line with the
 * local one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

using System.ServiceModel;
using System.Web;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// Writes the trimmed address into taxasp_email of the doclstmst row for sDocKey on
        /// sqlConn. A null address or any database error is caught and dropped, so the caller gets
        /// no sign of whether the row changed.
        /// </summary>
        private void UpdateTaxAspEmail(string sDocKey, string sTaxAspEmail)
        {
            try
            {
                string sql =
                    "UPDATE doclstmst " +
                    "SET taxasp_email = '" + StringLib.AddQuotation(sTaxAspEmail.Trim()) + "' " +
                    "WHERE dockey = " + sDocKey;

                DbUtil.fnExecuteCommand(ref sqlConn, sql, m_DbCommandTimeout);
            }
            catch
            { }
        }

        #region 공용함수 - 발행, 인쇄, 발송용 UI들에서 사용

        #region 세금계산서 발행로그 기록용 함수
        /// <summary>
        /// 세금계산서 발행로그 기록용 함수
        /// <para>> 보낸쪽에서 발행로그 폼에서만 사용함</para>
        /// </summary>
        /// <param name="sendlog"></param>
        /// <returns></returns>
        public ProcReturnInfo InsertSendLog(SendTaxLogInfo sendlog)
        {
            // Result stays false unless the insert reports exactly one affected row.
            ProcReturnInfo returnInfo = this.InitProcReturnInfo();

            string sSql = "";

            try
            {
                // INSERT ... SELECT stamps stime with the server's GETDATE(). Every string field
                // is trimmed, so a null field throws before sSql is assigned, and the catch then
                // reports an empty SqlQuery. nTotAmt is written unquoted as a number.
                sSql =
                    " INSERT INTO sendtaxlog (" +
                    "stime, send_state, proc_msg, dockey, doc_gubn, proc_state, " +
                    "item, dp_date, regist_no, firm_name, tot_amt, mng_name, mng_htel, mng_email) " +
                    " SELECT GETDATE(), " +
                    " '" + StringLib.AddQuotation(sendlog.sSendState.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sProcMsg.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sDockey.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sDocGubn.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sProcState.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sItem.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sDpDate.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sRegistNo.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sFirmName.Trim()) + "', " +
                    " " + sendlog.nTotAmt.ToString() + ", " +
                    " '" + StringLib.AddQuotation(sendlog.sMngName.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sMngHtel.Trim()) + "', " +
                    " '" + StringLib.AddQuotation(sendlog.sMngEmail.Trim()) + "' ";

                int nRowAffected = DbUtil.fnExecuteCommand(ref sqlConn, sSql, m_DbCommandTimeout);

                // Zero rows, or more than one, leaves both Result and IsError false.
                if (nRowAffected == 1)
                {
                    returnInfo.Result = true;
                }
            }
            catch (Exception ex)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "세금계산서 발행로그 기록도중 오류가 발생하였습니다.";
                returnInfo.SqlMessage = ex.Message;
                returnInfo.SqlQuery = sSql;

                // The event log is written only when m_IsWriteEventLog is exactly "1", under the
                // source "AlriLiaApi".
                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string sEventMsg = "clsDocument>InsertSendLog_Exception : " + "\n" +
                           "ReturnMessage : " + returnInfo.ReturnMessage + "\n" +
                           "SqlMessage : " + returnInfo.SqlMessage + "\n" +
                           "SqlQuery : " + returnInfo.SqlQuery;

                    EventLog.WriteEntry("AlriLiaApi", sEventMsg);
                }
            }

            return returnInfo;
        }
        #endregion

        #region 문서 인쇄정보 갱신용 함수 - 다른업체, 자체 인쇄시 sPrintGubn = "2", 공급자 인쇄시 sPrintGubn = "1"
        /// <summary>
        /// Adds the sPrintGubn bit to print_state for each listed document in sMasterTable1 on
        /// sqlConn. It then adds the opposite bit to the linked reverse document, and recomputes
        /// any consignment document from the two resulting states.
        /// </summary>
        public ProcReturnInfo UpdatePrintInfo(string sBuyGubn, string[] aDocKeys, string sPrintGubn)
        {
            ProcReturnInfo returnInfo = this.InitProcReturnInfo();

            string sSql = string.Empty;

            try
            {
                // sBuyGubn "0" picks the DOC_* master for the listed documents and the BUYDOC_*
                // master for their reverse documents; any other value swaps them. cnsgnMasterTable
                // always resolves to the same table as sMasterTable1.
                string sMasterTable1 = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
                string sMasterTable2 = sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE;
                string cnsgnMasterTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;

                string sDocKeyList = string.Empty;
                // Builds a quoted IN list and skips blank keys, so {"10", " ", "11"} becomes
                // '10','11'.
                for (int i = 0; i < aDocKeys.Length; i++)
                {
                    if (aDocKeys[i].Trim() == "")
                        continue;
                    if (sDocKeyList.Trim() != "")
                        sDocKeyList += ",";
                    sDocKeyList += "'" + StringLib.AddQuotation(aDocKeys[i]) + "'";
                }

                sSql =
                    "SELECT dockey, print_state, reverse_sinch_no, reverse_dockey, cnsgn_sinch_no, cnsgn_dockey " +
                    " FROM " + sMasterTable1 + " WHERE dockey IN (" + sDocKeyList + ") ";

                DataSet ds = new DataSet();
                // fnGetDataSet returns "1" on success; any other return value is treated as the
                // error text and sent to the outer catch.
                string sRtn = DbUtil.fnGetDataSet(ref this.sqlConn, sSql, ref ds);

                if (sRtn.Trim() != "1")
                {
                    throw new Exception(sRtn);
                }

                StringBuilder sbDoc = new StringBuilder();

                for (int nRow = 0; nRow < ds.Tables[0].Rows.Count; nRow++)
                {
                    // An error inside one row is swallowed, so the remaining rows are still
                    // processed, and any writes that row already made stay in place.
                    try
                    {
                        string sDocKey = ds.Tables[0].Rows[nRow]["dockey"].ToString().Trim();
                        string sPrintState = ds.Tables[0].Rows[nRow]["print_state"].ToString().Trim();
                        string sReverseSinchNo = ds.Tables[0].Rows[nRow]["reverse_sinch_no"].ToString().Trim();
                        string sReverseDocKey = ds.Tables[0].Rows[nRow]["reverse_dockey"].ToString().Trim();
                        string sCnsgnSinchNo = ds.Tables[0].Rows[nRow]["cnsgn_sinch_no"].ToString().Trim();
                        string sCnsgnDocKey = ds.Tables[0].Rows[nRow]["cnsgn_dockey"].ToString().Trim();

                        // State "3" already holds both bits 1 and 2, so nothing can be added.
                        if (sPrintState == "3")
                            continue;

                        // print_state is treated as bit flags. With state "1" and sPrintGubn "2",
                        // 1 & 2 = 0, so the new state is 1 + 2 = 3. With state "2" and sPrintGubn
                        // "2", nCheck is 2 and the row is skipped without any update.
                        if (sPrintState.Trim() == "") sPrintState = "0";
                        int nNewPrintState = 0;
                        int nCheck = (int.Parse(sPrintState) & int.Parse(sPrintGubn));
                        if (nCheck == int.Parse(sPrintGubn)) continue;
                        if (nCheck == 0)
                        {
                            nNewPrintState = int.Parse(sPrintState) + int.Parse(sPrintGubn);
                        }
                        sPrintState = nNewPrintState.ToString();

                        sSql =
                            "UPDATE " + sMasterTable1 +
                            " SET print_state = '" + sPrintState + "', last_ptime = GETDATE() " +
                            " WHERE dockey = " + sDocKey + " ";
                        DbUtil.fnExecuteCommand(ref this.sqlConn, sSql, m_DbCommandTimeout);

                        //다른업체와 연결 문서라면 해당 문서 갱신
                        ProcReturnInfo procReturn1 = service.GetDbInfoBySinchNo(sReverseSinchNo);
                        // The reverse document is touched only when the lookup reports Result and
                        // its ReturnValue is a SqlConnection.
                        SqlConnection conn = null;
                        if (procReturn1.Result)
                        {
                            conn = procReturn1.ReturnValue as SqlConnection;
                            string sServerDb = procReturn1.ReturnMessage.Trim();
                        }
                        if (conn != null)
                        {
                            // The reverse document is read from the opposite master table, in the
                            // database found for reverse_sinch_no.
                            sSql =
                                "SELECT dockey, print_state FROM " + sMasterTable2 + " WHERE dockey = " + sReverseDocKey + " ";
                            string[] aParams = new string[0];
                            sRtn = DbUtil.fnGetSingleRow(ref conn, sSql, ref aParams, m_DbCommandTimeout);
                            // If the reverse row is missing or the read fails, this connection is
                            // closed and the loop moves to the next document. The consignment step
                            // is skipped as well.
                            if (sRtn.Trim() != "1")
                            {
                                conn.Close();
                                conn.Dispose();
                                continue;
                            }
                            // aParams holds the selected columns in order, so index 1 is
                            // print_state.
                            string sPrintState2 = aParams[1].Trim();
                            if (sPrintState2 == "3")
                            { conn.Close(); conn.Dispose(); continue; }

                            if (sPrintState2.Trim() == "") sPrintState2 = "0";
                            int nNewPrintState2 = 0;
                            // The reverse document gets the other bit: bit 2 when sPrintGubn is
                            // "1", otherwise bit 1. For example, a provider print ("1") turns a
                            // reverse state of "0" into "2", while a reverse state of "2" is left
                            // unchanged.
                            int nCheck2 = (int.Parse(sPrintState2) & int.Parse((sPrintGubn == "1" ? "2" /*자체인쇄*/ : "1" /*그외인쇄*/)));
                            if (nCheck2 == int.Parse((sPrintGubn == "1" ? "2" /*자체인쇄*/ : "1" /*그외인쇄*/))) { conn.Close(); conn.Dispose(); continue; }
                            if (nCheck2 == 0)
                            {
                                nNewPrintState2 = int.Parse(sPrintState2) + int.Parse((sPrintGubn == "1" ? "2" /*자체인쇄*/ : "1" /*그외인쇄*/));
                            }
                            sPrintState2 = nNewPrintState2.ToString();

                            sSql =
                                "UPDATE " + sMasterTable2 +
                                " SET print_state = '" + sPrintState2 + "', last_ptime = GETDATE() " +
                                " WHERE dockey = " + sReverseDocKey + " ";
                            DbUtil.fnExecuteCommand(ref conn, sSql, m_DbCommandTimeout);
                        }

                        //수탁문서냐 아니냐에 따라서 DP상태 갱신방법 변경 - 2019.08.28
                        SqlConnection ccConn = null;
                        // A consignment document is looked up only when at least one of
                        // cnsgn_sinch_no and cnsgn_dockey is non-blank.
                        if (!(sCnsgnSinchNo.Trim() == "" && sCnsgnDocKey.Trim() == ""))
                        {
                            ProcReturnInfo ccInfo = service.GetDbInfoBySinchNo(sCnsgnSinchNo.Trim());
                            // Unlike the reverse lookup, Result is not checked here. ccConn is
                            // null only when ReturnValue is not a SqlConnection.
                            ccConn = ccInfo.ReturnValue as SqlConnection;
                            string sServerDb = ccInfo.ReturnMessage.Trim();
                        }
                        if (ccConn != null)
                        {
                            // Default "0" applies when neither side is printed and the two sides
                            // are not both "3".
                            string sResultPrintState = "0";
                            //원본 3도 있지만 4건으로 묶어서 사용하다보니 지금은 3건만 사용
                            sSql = "SELECT print_state FROM " + sMasterTable1 + " WHERE  dockey = " + sDocKey;
                            // Both states are read again after the updates above, so the
                            // consignment state reflects this call's changes. The local state
                            // comes from sqlConn and the reverse state from conn.
                            string sPsOrp = DbUtil.fnGetScalarValue(ref this.sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
                            sSql = "SELECT print_state FROM " + sMasterTable2 + " WHERE  dockey = " + sReverseDocKey;
                            string sPsRev = DbUtil.fnGetScalarValue(ref conn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);

                            // The consignment state is "1" if either side is "1" or "2", and "3"
                            // only when both sides are "3". For example, local "3" with reverse
                            // "2" gives "1", and local "3" with reverse "" gives "0".
                            if (sPsOrp == "1" || sPsOrp == "2" || sPsRev == "1" || sPsRev == "2")
                            {
                                sResultPrintState = "1";
                            }
                            if (sPsOrp == "3" && sPsRev == "3")
                            {
                                sResultPrintState = "3";
                            }

                            sSql =
                                "UPDATE " + cnsgnMasterTable +
                                " SET print_state = '" + sResultPrintState + "', last_ptime = GETDATE() " +
                                " WHERE dockey = " + sCnsgnDocKey + " ";
                            DbUtil.fnExecuteCommand(ref ccConn, sSql, m_DbCommandTimeout);
                        }
                        // Connections opened for this row are closed before the next row begins.
                        if (conn != null)
                        {
                            conn.Close();
                            conn.Dispose();
                        }

                        if (ccConn != null)
                        {
                            ccConn.Close();
                            ccConn.Dispose();
                        }
                    }
                    catch
                    { }
                }//for문 끝(인쇄정보 갱신)
            }
            catch (Exception ex)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "인쇄 정보 기록 도중 오류가 발생하였습니다.";
                returnInfo.SqlQuery = sSql.Trim();
                returnInfo.SqlMessage = ex.Message;

                return returnInfo;
            }

            // Result is set to true once the loop ends, even if some rows were skipped or failed
            // inside the per-row catch.
            returnInfo.Result = true;
            return returnInfo;
        }
        #endregion

        #region 문서 승접코드로 수신처리 함수
        /// <summary>
        /// Single-document form of UpdatePrintInfo for an access key. Every table access goes
        /// through connections opened here, never through sqlConn.
        /// </summary>
        public ProcReturnInfo UpdatePrintInfo_AccKey(string sAccKey, string sPrintGubn)
        {
            ProcReturnInfo returnInfo = this.InitProcReturnInfo();

            SqlConnection conn = null;
            SqlConnection conn2 = null;
            SqlConnection ccConn = null;

            string sSql = string.Empty;

            try
            {
                string sKey = sAccKey.Trim();
                string sSinchNo = string.Empty;
                string sBuyGubn = string.Empty;
                string sMasterTable1 = string.Empty;
                string sMasterTable2 = string.Empty;
                string cnsgnMasterTable = string.Empty;
                string sDockey = string.Empty;

                string sErrMsg = string.Empty;

                // CheckDocAccKey supplies the sinch number, the buy flag and the dockey. On
                // failure its message is returned, with the raw access key placed in SqlMessage.
                bool bResult = CheckDocAccKey(sKey, out sSinchNo, out sBuyGubn, out sDockey, out sErrMsg);
                if (!bResult)
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = sErrMsg;
                    returnInfo.SqlMessage = sAccKey;
                    return returnInfo;
                }

                // The document's own database connection comes from the sinch number. If the
                // lookup fails, its message is passed straight back to the caller.
                ProcReturnInfo ret = service.GetDbInfoBySinchNo(sSinchNo);
                if (ret.Result)
                {
                    conn = ret.ReturnValue as SqlConnection;
                }
                else
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = ret.ReturnMessage;
                    returnInfo.SqlMessage = sAccKey;
                    return returnInfo;
                }

                // sMasterTable1 and cnsgnMasterTable always name the same table; sMasterTable2 is
                // the opposite one.
                sMasterTable1 = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
                sMasterTable2 = sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE;
                cnsgnMasterTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;

                sSql =
                    "SELECT dockey, print_state, reverse_sinch_no, reverse_dockey, cnsgn_sinch_no, cnsgn_dockey " +
                    " FROM " + sMasterTable1 + " WHERE dockey = " + StringLib.AddQuotation(sDockey);

                Dictionary<string, string> ds = new Dictionary<string, string>();
                // This overload fills a dictionary keyed by column name, and the values below are
                // read by those names.
                string sRtn = DbUtil.fnGetSingleRow(ref conn, sSql, out ds, m_DbCommandTimeout);

                if (sRtn.Trim() != "1")
                {
                    throw new Exception(sRtn);
                }

                StringBuilder sbDoc = new StringBuilder();

                string sDocKey = ds["dockey"].Trim();
                string sPrintState = ds["print_state"].Trim();
                string sReverseSinchNo = ds["reverse_sinch_no"].Trim();
                string sReverseDocKey = ds["reverse_dockey"].Trim();
                string sCnsgnSinchNo = ds["cnsgn_sinch_no"].ToString().Trim();
                string sCnsgnDocKey = ds["cnsgn_dockey"].ToString().Trim();

                // An already-printed document returns success at once, without touching the
                // reverse or consignment documents.
                if (sPrintState == "3")
                {
                    returnInfo.Result = true;
                    return returnInfo;
                }

                if (sPrintState.Trim() == "") sPrintState = "0";
                int nNewPrintState = 0;
                // Same bit rule as UpdatePrintInfo: state "1" with sPrintGubn "2" becomes "3", and
                // a bit that is already set returns success without writing.
                int nCheck = (int.Parse(sPrintState) & int.Parse(sPrintGubn));
                if (nCheck == int.Parse(sPrintGubn))
                {
                    returnInfo.Result = true;
                    return returnInfo;
                }

                if (nCheck == 0)
                {
                    nNewPrintState = int.Parse(sPrintState) + int.Parse(sPrintGubn);
                }
                sPrintState = nNewPrintState.ToString();

                sSql =
                    "UPDATE " + sMasterTable1 +
                    " SET print_state = '" + sPrintState + "', last_ptime = GETDATE() " +
                    " WHERE dockey = " + sDocKey + " ";
                // The local update runs on conn, the connection for the resolved sinch number.
                DbUtil.fnExecuteCommand(ref conn, sSql, m_DbCommandTimeout);

                //다른업체와 연결 문서라면 해당 문서 갱신
                ProcReturnInfo procReturn1 = service.GetDbInfoBySinchNo(sReverseSinchNo);
                if (procReturn1.Result)
                {
                    conn2 = procReturn1.ReturnValue as SqlConnection;
                    string sServerDb = procReturn1.ReturnMessage.Trim();
                }
                if (conn2 != null)
                {
                    sSql =
                        "SELECT dockey, print_state FROM " + sMasterTable2 + " WHERE dockey = " + sReverseDocKey + " ";
                    string[] aParams = new string[0];
                    sRtn = DbUtil.fnGetSingleRow(ref conn2, sSql, ref aParams, m_DbCommandTimeout);
                    // Here, unlike the loop version, each early exit on the reverse side returns
                    // success and also skips the consignment step.
                    if (sRtn.Trim() != "1")
                    {
                        returnInfo.Result = true;
                        return returnInfo;
                    }

                    string sPrintState2 = aParams[1].Trim();
                    if (sPrintState2 == "3")
                    {
                        returnInfo.Result = true;
                        return returnInfo;
                    }

                    if (sPrintState2.Trim() == "") sPrintState2 = "0";
                    int nNewPrintState2 = 0;
                    // The reverse side gets the opposite bit: 2 when sPrintGubn is "1", otherwise
                    // 1.
                    int nCheck2 = (int.Parse(sPrintState2) & int.Parse((sPrintGubn == "1" ? "2" /*자체인쇄*/ : "1" /*그외인쇄*/)));
                    if (nCheck2 == int.Parse((sPrintGubn == "1" ? "2" /*자체인쇄*/ : "1" /*그외인쇄*/)))
                    {
                        returnInfo.Result = true;
                        return returnInfo;
                    }

                    if (nCheck2 == 0)
                    {
                        nNewPrintState2 = int.Parse(sPrintState2) + int.Parse((sPrintGubn == "1" ? "2" /*자체인쇄*/ : "1" /*그외인쇄*/));
                    }
                    sPrintState2 = nNewPrintState2.ToString();

                    sSql =
                        "UPDATE " + sMasterTable2 +
                        " SET print_state = '" + sPrintState2 + "', last_ptime = GETDATE() " +
                        " WHERE dockey = " + sReverseDocKey + " ";
                    DbUtil.fnExecuteCommand(ref conn2, sSql, m_DbCommandTimeout);
                }

                //수탁문서냐 아니냐에 따라서 DP상태 갱신방법 변경 - 2019.08.28
                if (!(sCnsgnSinchNo.Trim() == "" && sCnsgnDocKey.Trim() == ""))
                {
                    // As in the loop version, ccInfo.Result is not checked, only whether
                    // ReturnValue is a SqlConnection.
                    ProcReturnInfo ccInfo = service.GetDbInfoBySinchNo(sCnsgnSinchNo.Trim());
                    ccConn = ccInfo.ReturnValue as SqlConnection;
                    string sServerDb = ccInfo.ReturnMessage.Trim();
                }
                if (ccConn != null)
                {
                    string sResultPrintState = "0";
                    //원본 3도 있지만 4건으로 묶어서 사용하다보니 지금은 3건만 사용
                    sSql = "SELECT print_state FROM " + sMasterTable1 + " WHERE  dockey = " + sDocKey;
                    // The local state is read through conn and the reverse state through conn2,
                    // after both updates have run.
                    string sPsOrp = DbUtil.fnGetScalarValue(ref conn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
                    sSql = "SELECT print_state FROM " + sMasterTable2 + " WHERE  dockey = " + sReverseDocKey;
                    string sPsRev = DbUtil.fnGetScalarValue(ref conn2, sSql, m_IsWriteEventLog, m_DbCommandTimeout);

                    // Same consignment rule: "1" if either side is printed, "3" only when both
                    // sides are "3", otherwise "0".
                    if (sPsOrp == "1" || sPsOrp == "2" || sPsRev == "1" || sPsRev == "2")
                    {
                        sResultPrintState = "1";
                    }
                    if (sPsOrp == "3" && sPsRev == "3")
                    {
                        sResultPrintState = "3";
                    }

                    sSql =
                        "UPDATE " + cnsgnMasterTable +
                        " SET print_state = '" + sResultPrintState + "', last_ptime = GETDATE() " +
                        " WHERE dockey = " + sCnsgnDocKey + " ";
                    DbUtil.fnExecuteCommand(ref ccConn, sSql, m_DbCommandTimeout);
                }
            }
            catch (Exception ex)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "인쇄 정보 기록 도중 오류가 발생하였습니다.";
                returnInfo.SqlQuery = sSql.Trim();
                returnInfo.SqlMessage = ex.Message;

                return returnInfo;
            }
            finally
            {
                // finally closes all three connections on every exit, including the early success
                // returns and the catch.
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
                if (conn2 != null)
                {
                    conn2.Close();
                    conn2.Dispose();
                }
                if (ccConn != null)
                {
                    ccConn.Close();
                    ccConn.Dispose();
                }
            }

            returnInfo.Result = true;
            return returnInfo;
        }
        #endregion

        #region 수신확인 처리용 함수
        /// <summary>
        /// 수신확인 처리용 함수
        /// </summary>
        /// <param name="sBuyGubn">매출문서냐 매입문서냐</param>
        /// <param name="sDocKey">문서키</param>
        /// <returns>ProcReturnInfo (결과정보 클래스)</returns>
        public ProcReturnInfo Accept(string sBuyGubn, string sDocKey)
        {
            ProcReturnInfo returnInfo = this.InitProcReturnInfo();

            // sBuyGubn "0" uses the sales master; any other value uses the purchase master.
            string sMasterTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
            string sSlaveTable = sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;

            // The first update marks the first read only while read_state is '0' and proc_state is
            // not 'W'. Matching zero rows, as for a document already read, is not an error.
            string sSql = "UPDATE " + sMasterTable + " SET read_state='1', first_rtime=GETDATE() " +
                          "WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "'" +
                          " AND proc_state != 'W' AND read_state = '0'";

            //문서수신처리결과(첫수신)
            int nRowsAffected = 0;
            try
            {
                // Only an exception from this update fails the call; its row count is not checked.
                nRowsAffected = DbUtil.fnExecuteCommand(ref this.sqlConn, sSql, m_DbCommandTimeout);
            }
            catch (Exception ex)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "수신 승인 기록 도중 오류가 발생하였습니다.";
                returnInfo.SqlQuery = sSql.Trim();
                returnInfo.SqlMessage = ex.Message;

                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string sEventMsg = "clsDocument>AcceptC_Exception : " + "\n" +
                           "ReturnMessage : " + returnInfo.ReturnMessage + "\n" +
                           "SqlQuery : " + returnInfo.SqlQuery + "\n" +
                           "SqlMessage : " + returnInfo.SqlMessage;

                    EventLog.WriteEntry("AlriLiaApi", sEventMsg);
                }

                return returnInfo;
            }

            //문서수신처리결과(최종수신)
            sSql = "UPDATE " + sMasterTable + " SET last_rtime=GETDATE() " +
                   "WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' ";

            // The second update stamps last_rtime on every call. Zero rows means no document has
            // that key, so an empty-message exception turns it into an error result.
            nRowsAffected = 0;
            try
            {
                nRowsAffected = DbUtil.fnExecuteCommand(ref this.sqlConn, sSql, m_DbCommandTimeout);
                if (nRowsAffected <= 0)
                {
                    throw new Exception("");
                }
            }
            catch (Exception ex)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "수신 기록 도중 오류가 발생하였습니다.";
                returnInfo.SqlQuery = sSql.Trim();
                returnInfo.SqlMessage = ex.Message;

                return returnInfo;
            }

            returnInfo.Result = true;
            return returnInfo;
        }

        /// <summary>
        /// Access-key form of Accept: the same two updates run on the connection resolved from the
        /// key. One catch covers the key check, the lookup and both updates, so every failure
        /// carries the same message and is logged when m_IsWriteEventLog is "1".
        /// </summary>
        public ProcReturnInfo Accept_AccKey(string sAccKey)
        {
            ProcReturnInfo returnInfo = this.InitProcReturnInfo();

            SqlConnection conn = null;
            string sSql = string.Empty;

            try
            {
                string sKey = sAccKey.Trim();
                string sSinchNo = string.Empty;
                string sBuyGubn = string.Empty;
                string sMasterTable = string.Empty;

                string sErrMsg = string.Empty;

                string sDocKey = string.Empty;

                // CheckDocAccKey returns the sinch number, the buy flag and the dockey; if it
                // fails, its error message is returned.
                bool bResult = CheckDocAccKey(sKey, out sSinchNo, out sBuyGubn, out sDocKey, out sErrMsg);
                if (!bResult)
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = sErrMsg;
                    returnInfo.SqlMessage = sAccKey;
                    return returnInfo;
                }

                ProcReturnInfo ret = service.GetDbInfoBySinchNo(sSinchNo);
                if (ret.Result)
                {
                    conn = ret.ReturnValue as SqlConnection;
                }
                else
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = ret.ReturnMessage;
                    returnInfo.SqlMessage = sAccKey;
                    return returnInfo;
                }

                sMasterTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
                string sSlaveTable = sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;

                int nRowsAffected = -1;
                sSql =
                    "UPDATE " + sMasterTable + " SET read_state='1', first_rtime=GETDATE() " +
                    "WHERE dockey = " + StringLib.AddQuotation(sDocKey) +
                    " AND proc_state != 'W' AND read_state = '0'";

                // The row count from the first-read update is overwritten without being checked,
                // so an already-read document still succeeds.
                nRowsAffected = DbUtil.fnExecuteCommand(ref conn, sSql, m_DbCommandTimeout);

                sSql =
                    "UPDATE " + sMasterTable + " SET last_rtime=GETDATE() " +
                    "WHERE dockey = " + StringLib.AddQuotation(sDocKey) + " ";

                nRowsAffected = DbUtil.fnExecuteCommand(ref conn, sSql, m_DbCommandTimeout);
                // Only a missing document, seen as zero rows on the last_rtime update, fails here.
                if (nRowsAffected <= 0)
                {
                    throw new Exception("");
                }
            }
            catch (Exception ex)
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "수신 승인 기록 도중 오류가 발생하였습니다.";
                returnInfo.SqlQuery = sSql.Trim();
                returnInfo.SqlMessage = ex.Message;

                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string sEventMsg = "clsDocument>AcceptC_Exception : " + "\n" +
                           "ReturnMessage : " + returnInfo.ReturnMessage + "\n" +
                           "SqlQuery : " + returnInfo.SqlQuery + "\n" +
                           "SqlMessage : " + returnInfo.SqlMessage;

                    EventLog.WriteEntry("AlriLiaApi", sEventMsg);
                }

                return returnInfo;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            returnInfo.Result = true;
            return returnInfo;
        }
        #endregion

        #region 문서 재확인용 함수
        /// <summary>
        /// 문서 재확인용 함수
        /// <para>> 작업했어야 하는데 못한 문서에 사용한다고함.</para>
        /// </summary>
        /// <param name="sBuyGubn">매출문서냐 매입문서냐</param>
        /// <param name="sSendKey">문서연계번호</param>
        /// <returns>ProcReturnInfo (결과정보 클래스)</returns>
        public ProcReturnInfo GetSendingInfo(string sBuyGubn, string sRegistNo, string sSendKey)
        {
            ProcReturnInfo returnInfo = this.InitProcReturnInfo();

            // The registration column depends on the side: sales compare regist_no, purchases
            // compare provider_regist_no.
            string sMasterTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
            string sSlaveTable = sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;
            string sRegNo = sBuyGubn == "0" ? "regist_no" : "provider_regist_no";

            string sRiskCost = "";
            // For sales without a modcause_gubn, subkey is the document whose pkey points at this
            // one. With a modcause, it is the other document sharing the same non-zero ntstax
            // group and pair keys. For purchases it is always the pkey lookup.
            if (sBuyGubn == "0")
            {
                sRiskCost = " CASE ISNULL(modcause_gubn,'') " +
                            "  WHEN '' THEN " +
                            "  (SELECT dockey FROM " + sMasterTable + " WHERE pkey = m.dockey) " +
                            " ELSE " +
                            "  (SELECT dockey FROM " + sMasterTable + " WHERE ntstax_groupkey = m.ntstax_groupkey " +
                                  "AND ntstax_pairkey = m.ntstax_pairkey " +
                                  " AND ntstax_pairkey <> 0 AND dockey <> m.dockey)" +
                            " END ";
            }
            else
            {
                sRiskCost = " (SELECT dockey FROM " + sMasterTable + " WHERE pkey = m.dockey) ";
            }

            // For doc_gubn '3', item is detail cut to 16 characters plus '...' when longer, so a
            // 20-character detail shows 16 characters and then '...'. Otherwise item is the first
            // detail line's item ordered by sid, or '-' if there is none. Hyphens are stripped
            // from both registration numbers before comparing, so "123-45-67890" matches
            // "1234567890".
            string sql =
                " SELECT  dockey, dp_date, " +
                " (CASE doc_gubn " +
                " WHEN '3' " +
                "     THEN (CASE WHEN LEN(ISNULL(detail,'-')) > 16 " +
                "             THEN SUBSTRING(ISNULL(detail,'-'), 1, 16) + '...' " +
                "             ELSE ISNULL(detail,'-') END) " +
                "     ELSE ISNULL((SELECT TOP 1 item FROM " + sSlaveTable + " WHERE dockey = m.dockey ORDER BY sid),'-') END) AS item, " +
                " tot_amt, provider_firm_name, firm_name, doc_gubn, doc_state, proc_state, " + sRiskCost + " AS subkey, " +
                " signature, accountdata, confirmkey, doc_state, proc_state, '' AS acckey " +
                " FROM " + sMasterTable + " AS m " +
                "  WHERE REPLACE(" + sRegNo + ",'-','') = '" + StringLib.AddQuotation(sRegistNo.Trim().Replace("-", "")) + "' " +
                "  AND sendkey = '" + StringLib.AddQuotation(sSendKey) + "' ";

            DataSet retDs = new DataSet();
            string result = DbUtil.fnGetDataSet(ref this.sqlConn, sql, ref retDs);

            // fnGetDataSet returns "1" on success; any other return is reported as SqlMessage.
            if (result != "1")
            {
                returnInfo.IsError = true;
                returnInfo.ReturnMessage = "문서 확인 도중 오류가 발생하였습니다.";
                returnInfo.SqlQuery = sql;
                returnInfo.SqlMessage = result;

                return returnInfo;
            }
            else
            {
                // No matching document is reported as an error, together with the query that was
                // run.
                if (retDs.Tables[0].Rows.Count <= 0)
                {
                    returnInfo.IsError = true;
                    returnInfo.ReturnMessage = "해당 정보로 발행된 문서가 없습니다.";
                    returnInfo.SqlQuery = sql;
                    return returnInfo;
                }

                // Only the first row gets an acckey, built by MakeDocAccKey from this instance's
                // m_SinchNo, the buy flag and the dockey. That row alone becomes ReturnValue; any
                // further matches are dropped.
                retDs.Tables[0].Rows[0]["acckey"] =
                        MakeDocAccKey(this.m_SinchNo, sBuyGubn, retDs.Tables[0].Rows[0]["dockey"].ToString().Trim());
            }

            returnInfo.Result = true;
            returnInfo.ReturnValue = retDs.Tables[0].Rows[0];
            return returnInfo;
        }
        #endregion

        #region 수신거부 처리용 함수 - 오버로딩
        public ProcReturnInfo Reject(string sBuyGubn, string sDocKey)
        {
            // Forwards to the three-argument Reject with an empty string as the last argument.
            return this.Reject(sBuyGubn, sDocKey, "");
        }

        #endregion

        #endregion
    }
}
