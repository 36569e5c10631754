/*
 * Marks one document, and optionally a second one, as issued, then sends the notification mail for
 * the first. The method reads the master rows for the given keys and sorts their fields into
 * per-key dictionaries. It uses the first key's stored counterpart data to open up to two more
 * databases, the pair database and the TosinchNo database. It begins a transaction on every open
 * connection and runs one UPDATE per document on each database involved; any failed or zero-row
 * update rolls back every open transaction and returns early. After all commits it re-reads the
 * first document, fills a BillMailParam and calls function.SendBillMail; for sBuyGubn "0" it may
 * also resend and store the taxasp mail address. It depends on the shared sqlConn,
 * m_IsWriteEventLog and m_DbCommandTimeout, and on dMailInfo being filled by getMailInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 문서 발행요청
    /// </summary>
    public partial class clsDocument
    {
        /// <summary>
        /// sBuyGubn "0" selects the DOC tables, and any other value selects the BUYDOC tables.
        /// aDocKeys[0] is the main document, and aDocKeys[1] is read as an optional second
        /// document, with null or blank meaning none. The returned info has IsError set on database
        /// failures, and Result set to true only after the mail call succeeds.
        /// </summary>
        public ProcReturnInfo Send(string sBuyGubn, string[] aDocKeys, UserInfo userinfo, string sStampId, bool bIsSmsSend, string sMemo, string sMngName, string sMngEmail, string sMngHtel, string sModifyMngInfo, bool bNtsModifyYn, string sTaxAspEmail)
        {
            // Every early return hands back this same object, after IsError, ReturnMessage,
            // SqlQuery and SqlMessage have been filled for the failing step.
            ProcReturnInfo info = InitProcReturnInfo();

            // 변수설정
            string tbMaster = (sBuyGubn == "0") ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
            // tbSlave follows the same sBuyGubn switch as tbMaster, while tbPair takes the
            // opposite master table. So a sales-side send updates the buy-side copy in the pair
            // database, and the reverse holds for a buy-side send.
            string tbSlave = (sBuyGubn == "0") ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;
            string tbPair = (sBuyGubn == "0") ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE;

            // ds is read after the try block, so the dictionary loop below works from whatever
            // this first query put into it.
            DataSet ds = new DataSet();
            string sQuery = "";
            string sResult = "";

            try
            {
                // Builds the IN list for the query below, skipping null or blank keys and running
                // each remaining key through AddQuotation. Example: {"A1", "", "B2"} becomes
                // 'A1','B2'.
                string sDocKeyList = "";
                for (int i = 0; i < aDocKeys.Length; i++)
                {
                    // 1건의 문서만 발행하는 경우 1건 추가
                    // 세금계산서, 거래명세서를 동시에 발행하는 경우 각 문서 생성
                    // 대금청구서 등과 같은 다른 종류의 문서를 발행하는 경우 각 문서 생성
                    if (aDocKeys[i] != null && aDocKeys[i].Trim() != "")
                    {
                        // A comma is added only once the list already holds an entry, so the list
                        // has no leading comma.
                        if (sDocKeyList.Trim() != "")
                            sDocKeyList += ",";
                        sDocKeyList += "'" + StringLib.AddQuotation(aDocKeys[i]) + "'";
                    }
                }

                // The ISNULL defaults make reverse_dockey come back as 0 and the text columns as
                // '' when unset. The later tests against "" and "0" rely on these defaults.
                sQuery = " SELECT dockey,"
                       + " ISNULL(reverse_sinch_no,'') AS reverse_sinch_no,"
                       + " ISNULL(reverse_dockey,0) AS reverse_dockey,"
                       + " ISNULL(sendkey,'') AS sendkey,"
                       + " ISNULL(mng_selgubn,'') AS mng_selgubn,"
                       + " proc_state ,"
                       + " ISNULL(cnsgn_sinch_no, '') AS cnsgn_sinch_no,"
                       + " ISNULL(cnsgn_dockey, '') AS cnsgn_dockey,"
                       + " ISNULL(surtax_gubn, '') AS surtax_gubn "
                       + " FROM "
                       + tbMaster
                       + "  WHERE dockey IN (" + sDocKeyList + ") ";

                // A return value of "1" means success; any other string is treated as the database
                // error text and copied into SqlMessage.
                sResult = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref ds);

                if (sResult.Trim() != "1")
                {
                    info.IsError = true;
                    info.ReturnMessage = "문서 정보를 가져오는 도중 오류가 발생하였습니다.(001)";
                    info.SqlQuery = sQuery;
                    info.SqlMessage = sResult;

                    // The event-log entry is written only when m_IsWriteEventLog is exactly "1";
                    // the error is returned to the caller in either case.
                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string sLogMsg = "clsDocument>Send_Exception : \n"
                                       + "ReturnMessage : " + info.ReturnMessage + "\n"
                                       + "SqlQuery : " + info.SqlQuery + "\n"
                                       + "SqlMessage : " + info.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                    }
                    return info;
                }
            }
            catch (Exception ex)
            {
                // An exception from the read is only logged under a separate debug source.
                // Execution then continues into the dictionary loop instead of returning.
                string sErrMsg = "clsDocument>SEND: \n"
                                 + "Function : fnGetDataSet: \n"
                                 + "Error : " + ex.Message.ToString();
                EventLog.WriteEntry("AlriLiaApi_debug_Send", sErrMsg);
            }


            // 변수설정
            Dictionary<string, string[]> ntsInfos = new Dictionary<string, string[]>();
            // All these dictionaries are keyed by the dockey text exactly as the query returns it.
            // Later lookups use aDocKeys[0] and aDocKeys[1], sometimes trimmed and sometimes not,
            // so those strings must match the stored keys.
            Dictionary<string, string> sendKeys = new Dictionary<string, string>();
            Dictionary<string, string> mngSelGubn = new Dictionary<string, string>();
            Dictionary<string, string> proc_states = new Dictionary<string, string>();
            Dictionary<string, string> surtax_gubns = new Dictionary<string, string>();
            // Each value array holds cnsgn_sinch_no at [0] and cnsgn_dockey at [1], paired with
            // the surtax_gubns entry of the same key.
            Dictionary<string, string[]> TosinchNoDockey = new Dictionary<string, string[]>();
            // Every returned row goes into sendKeys, mngSelGubn and proc_states. Only rows that
            // carry counterpart data also go into ntsInfos, surtax_gubns and TosinchNoDockey.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string key = ds.Tables[0].Rows[i]["dockey"].ToString();
                string[] values = new string[2];
                values[0] = ds.Tables[0].Rows[i]["reverse_sinch_no"].ToString();
                values[1] = ds.Tables[0].Rows[i]["reverse_dockey"].ToString();

                sendKeys.Add(key, ds.Tables[0].Rows[i]["sendkey"].ToString().Trim());
                mngSelGubn.Add(key, ds.Tables[0].Rows[i]["mng_selgubn"].ToString().Trim());
                proc_states.Add(key, ds.Tables[0].Rows[i]["proc_state"].ToString().Trim());

                // A row counts as having a counterpart only when reverse_sinch_no is non-blank and
                // reverse_dockey is not "0". Example: reverse_sinch_no "" or a NULL
                // reverse_dockey, which the query turned into 0, skips the row.
                if (values[0].Trim() != "" && values[1].Trim() != "0")
                {
                    // ntsInfos[key][0] is the counterpart's sinch number, used to locate the pair
                    // database. ntsInfos[key][1] is the counterpart dockey that the pair UPDATE
                    // targets.
                    ntsInfos.Add(key, values);
                    // 위탁발행시 수탁자의 회원정보 추가
                    string[] nstvalues = new string[2];
                    nstvalues[0] = ds.Tables[0].Rows[i]["cnsgn_sinch_no"].ToString();
                    nstvalues[1] = ds.Tables[0].Rows[i]["cnsgn_dockey"].ToString();

                    // These entries exist only for counterpart rows, so the TosinchNo branch below
                    // can run only when the first document also has reverse data.
                    surtax_gubns.Add(key, ds.Tables[0].Rows[i]["surtax_gubn"].ToString());
                    TosinchNoDockey.Add(key, nstvalues);
                }
            }

            // pairDB stays null unless the first document has counterpart data and the lookup
            // returns a SqlConnection. Every pair-side step further down is skipped while it is
            // null.
            SqlConnection pairDB = null;
            string sinchNoForPair = "";
            if (ntsInfos.Count > 0)
            {
                // Only the first document's counterpart sinch number selects the pair database.
                // The second document's pair update later reuses this same connection.
                sinchNoForPair = ntsInfos[aDocKeys[0]][0].Trim();

                ProcReturnInfo ntsInfo = service.GetDbInfoBySinchNo(sinchNoForPair);

                if (ntsInfo.Result == true)
                {
                    // The as-cast yields null when ReturnValue is not a SqlConnection, which
                    // leaves the pair side disabled.
                    pairDB = (ntsInfo.ReturnValue as SqlConnection);
                    string sResultMsg = ntsInfo.ReturnMessage.Trim();
                }
            }

            //수탁왔을 때
            SqlConnection TosinchNoDB = null;
            string surtax_gubn = "";
            string tosinchno = "";
            if (TosinchNoDockey.Count > 0) {
                // The first document's surtax_gubn decides alone whether the TosinchNo database is
                // used; only the values "4" and "5" open it.
                surtax_gubn = surtax_gubns[aDocKeys[0]].Trim();
                tosinchno = TosinchNoDockey[aDocKeys[0]][0].Trim();
                if (surtax_gubn == "4" || surtax_gubn == "5")
                {
                    ProcReturnInfo ntsInfo = service.GetDbInfoBySinchNo(tosinchno);
                    // Unlike the pair lookup, Result is not checked here. A null or non-connection
                    // ReturnValue leaves TosinchNoDB null through the as-cast.
                    TosinchNoDB = (ntsInfo.ReturnValue as SqlConnection);
                    string sResultMsg = ntsInfo.ReturnMessage.Trim();
                }

            }

            // 대사요청시, 자신/대사대상 문서 공동의 보안키 생성
            Hashtable hashSendKey1 = function.GenSendKey(ref this.sqlConn, sBuyGubn, userinfo.SinchNo);
            // Two keys are generated on the own database: key1 for aDocKeys[0] and key2 for
            // aDocKeys[1]. Each Hashtable supplies "key" for the sendkey column and "count" for
            // sendkey_gen_count.
            Hashtable hashSendKey2 = function.GenSendKey(ref this.sqlConn, sBuyGubn, userinfo.SinchNo);

            // Regenerates the second key until it differs from the first, so the two documents
            // never share a send key.
            while (hashSendKey1["key"].ToString() == hashSendKey2["key"].ToString())
            {
                hashSendKey2 = function.GenSendKey(ref this.sqlConn, sBuyGubn, userinfo.SinchNo);
            }

            // These stay empty drabetroHashtable instances when there is no pair database. They
            // are indexed only inside pairDB branches.
            Hashtable hashPairSendKey1 = new drabetroHashtable();
            Hashtable hashPairSendKey2 = new drabetroHashtable();
            if (pairDB != null)
            {
                // The buy flag is flipped ("0" becomes "1", anything else becomes "0") and the
                // counterpart's sinch number is passed, so the keys are generated for the opposite
                // side in the pair database.
                hashPairSendKey1 = function.GenSendKey(ref pairDB, sBuyGubn == "0" ? "1" : "0", sinchNoForPair);
                hashPairSendKey2 = function.GenSendKey(ref pairDB, sBuyGubn == "0" ? "1" : "0", sinchNoForPair);

                // Same distinctness loop as the own side: pair key1 goes with the first document,
                // pair key2 with the second.
                while (hashPairSendKey1["key"].ToString() == hashPairSendKey2["key"].ToString())
                {
                    hashPairSendKey2 = function.GenSendKey(ref pairDB, sBuyGubn == "0" ? "1" : "0", sinchNoForPair);
                }
            }

            Hashtable hashTOSendKey1 = new drabetroHashtable();
            Hashtable hashTOSendKey2 = new drabetroHashtable();
            if (TosinchNoDB != null) {
                // Generated from the TosinchNo connection with the own sBuyGubn and tosinchno, and
                // repeated until the two keys differ.
                hashTOSendKey1 = function.GenSendKey(ref TosinchNoDB, sBuyGubn, tosinchno);
                hashTOSendKey2 = function.GenSendKey(ref TosinchNoDB, sBuyGubn, tosinchno);

                while (hashTOSendKey1["key"].ToString() == hashTOSendKey2["key"].ToString())
                {
                    hashTOSendKey2 = function.GenSendKey(ref TosinchNoDB, sBuyGubn, tosinchno);
                }
            }

            // Key generation runs on the connections before any transaction begins. Each
            // connection is then opened only if closed, because BeginTransaction needs an open
            // connection.
            if (sqlConn.State == ConnectionState.Closed)
                sqlConn.Open();

            if (pairDB != null && pairDB.State == ConnectionState.Closed)
                pairDB.Open();

            //수탁db
            if (TosinchNoDB != null && TosinchNoDB.State == ConnectionState.Closed)
                TosinchNoDB.Open();

            // 트랜잭션 객체 생성
            SqlTransaction tran = sqlConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

            // 연결되어 있는 경우에만...
            SqlTransaction pairDBTran = null;
            // A pair transaction exists only when pairDB is set, and pairDBTran stays null
            // otherwise.
            if (pairDB != null)
            {
                // 트랜잭션 객체 생성
                pairDBTran = pairDB.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            }

            //수탁
            SqlTransaction TosinchNoDBTran = null;
            // The TosinchNo transaction is likewise created only when that connection exists.
            if (TosinchNoDB != null)
            {
                // 트랜잭션 객체 생성
                TosinchNoDBTran = TosinchNoDB.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            }

            // 자신문서 상태정보 변경
            string proc_state = "";
            // O, F and D are kept as they are; any other current state becomes S. Example: "W"
            // becomes "S" and "F" stays "F". The result is written to the own row and, below, to
            // the pair and TosinchNo rows of the first document.
            if (proc_states[aDocKeys[0].Trim()].Trim() == "O" || proc_states[aDocKeys[0].Trim()].Trim() == "F" || proc_states[aDocKeys[0].Trim()].Trim() == "D")
            {
                proc_state = proc_states[aDocKeys[0].Trim()].Trim();
            }
            else
            {
                proc_state = "S";
            }

            sQuery = "UPDATE " + tbMaster + " SET ";
            // The sendkey and gen count are written only when the row had a blank sendkey, so an
            // existing key is kept on a resend.
            if (sendKeys[aDocKeys[0].Trim()].Trim() == "")
            {
                sQuery += " sendkey = '" + hashSendKey1["key"].ToString() + "', "
                        + " sendkey_gen_count = " + hashSendKey1["count"].ToString() + ", ";
            }
            // With sModifyMngInfo "1" the contact values are overwritten. A stored mng_selgubn of
            // "2" targets the columns suffixed 2, and anything else targets the unsuffixed ones.
            // Each fragment ends with ", " because the stamp_id assignment always follows.
            if (sModifyMngInfo.Trim() == "1")
            {
                string sMngCol = mngSelGubn[aDocKeys[0].Trim()].Trim() == "2" ? "2" : "";
                sQuery += " mng_name" + sMngCol + " = '" + StringLib.AddQuotation(sMngName) + "', "
                        + " mng_email" + sMngCol + " = '" + StringLib.AddQuotation(sMngEmail) + "', "
                        + " mng_htel" + sMngCol + " = '" + StringLib.AddQuotation(sMngHtel) + "', ";
            }
            // A blank stamp id is stored as "0". The own row gets read_state 0. stime is set only
            // when it is still null, so a repeated send keeps the first send time.
            sQuery += " stamp_id = '" + StringLib.AddQuotation(sStampId.Trim() == "" ? "0" : sStampId.Trim()) + "', "
                    + " proc_state = '" + proc_state + "', "
                    + " read_state = 0, "
                    + " stime = (CASE WHEN stime is null THEN GETDATE() ELSE stime END), "
                    + " mng_memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "' "
                    + " WHERE dockey = '" + StringLib.AddQuotation(aDocKeys[0].Trim()) + "' ";

            int nResult = 0;
            try
            {
                // Zero affected rows is turned into an exception, so a dockey that matches nothing
                // fails the step like an SQL error.
                nResult = DbUtil.fnTranExecuteCommand(ref sqlConn, ref tran, sQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                if (nResult <= 0)
                    throw new Exception("");
            }
            catch (Exception ex)
            {
                info.IsError = true;
                info.ReturnMessage = "문서 발행 기록 도중 오류가 발생하였습니다.(001)";
                info.SqlQuery = sQuery;
                info.SqlMessage = ex.Message;

                // The failure path rolls back TosinchNo, then own, then pair, skipping any
                // connection that is absent, and then logs and returns.
                if (TosinchNoDB != null)
                {
                    DbUtil.fnTranRollback(ref TosinchNoDB, ref TosinchNoDBTran);
                }
                DbUtil.fnTranRollback(ref sqlConn, ref tran);
                if (pairDB != null)
                {
                    DbUtil.fnTranRollback(ref pairDB, ref pairDBTran);
                }

                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string sLogMsg = "clsDocument>Send_Exception : \n"
                                   + "ReturnMessage : " + info.ReturnMessage + "\n"
                                   + "SqlQuery : " + info.SqlQuery + "\n"
                                   + "SqlMessage : " + info.SqlMessage;
                    EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                }

                return info;
            }

            // 상대문서 관련 update
            if (pairDB != null)
            {
                // The pair row is addressed by the stored reverse_dockey, not by the caller's key.
                string sinchNoPairDoc = ntsInfos[aDocKeys[0]][1].Trim();

                // Mirrors the own update on tbPair in the pair database, with the pair send key
                // and read_state 2. The contact column suffix still comes from the own document's
                // mng_selgubn.
                sQuery = "UPDATE " + tbPair + " SET ";
                if (sendKeys[aDocKeys[0].Trim()].Trim() == "")
                {
                    sQuery += " sendkey = '" + hashPairSendKey1["key"].ToString() + "', "
                            + " sendkey_gen_count = " + hashPairSendKey1["count"].ToString() + ", ";
                }
                if (sModifyMngInfo.Trim() == "1")
                {
                    string sMngCol = mngSelGubn[aDocKeys[0].Trim()].Trim() == "2" ? "2" : "";
                    sQuery += " mng_name" + sMngCol + " = '" + StringLib.AddQuotation(sMngName) + "', "
                            + " mng_email" + sMngCol + " = '" + StringLib.AddQuotation(sMngEmail) + "', "
                            + " mng_htel" + sMngCol + " = '" + StringLib.AddQuotation(sMngHtel) + "', ";
                }
                sQuery += " stamp_id = '" + StringLib.AddQuotation(sStampId.Trim() == "" ? "0" : sStampId.Trim()) + "', "
                        + " proc_state = '" + proc_state + "', "
                        + " read_state = 2, "
                        + " stime = (CASE WHEN stime is null THEN GETDATE() ELSE stime END), "
                        + " mng_memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "' "
                        + " WHERE dockey = '" + StringLib.AddQuotation(sinchNoPairDoc) + "' ";

                // Any failure here also undoes the own update, because no transaction has been
                // committed yet.
                nResult = 0;
                try
                {
                    nResult = DbUtil.fnTranExecuteCommand(ref pairDB, ref pairDBTran, sQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (nResult <= 0)
                        throw new Exception("");
                }
                catch (Exception ex)
                {
                    info.IsError = true;
                    info.ReturnMessage = "문서 발행 기록 도중 오류가 발생하였습니다.(002)";
                    info.SqlQuery = sQuery;
                    info.SqlMessage = ex.Message;

                    if (TosinchNoDB != null)
                    {
                        DbUtil.fnTranRollback(ref TosinchNoDB, ref TosinchNoDBTran);
                    }
                    DbUtil.fnTranRollback(ref sqlConn, ref tran);
                    if (pairDB != null)
                    {
                        DbUtil.fnTranRollback(ref pairDB, ref pairDBTran);
                    }

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string sLogMsg = "clsDocument>Send_Exception : \n"
                                       + "ReturnMessage : " + info.ReturnMessage + "\n"
                                       + "SqlQuery : " + info.SqlQuery + "\n"
                                       + "SqlMessage : " + info.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                    }

                    return info;
                }
            }

            //수탁개체
            if (TosinchNoDB != null) {
                // The TosinchNo row is addressed by cnsgn_dockey from TosinchNoDockey.
                string sinchNoTosinchNo = TosinchNoDockey[aDocKeys[0]][1].Trim();

                // Updates tbMaster (the same side as the caller) in the TosinchNo database. It
                // writes only stamp, state, read_state 0, stime and memo, with no sendkey or
                // contact columns.
                sQuery = "UPDATE " + tbMaster
                       + " SET  stamp_id = '" + StringLib.AddQuotation(sStampId.Trim() == "" ? "0" : sStampId.Trim()) + "', "
                       + " proc_state = '" + proc_state + "', "
                       + " read_state = 0, "
                       + " stime = (CASE WHEN stime is null THEN GETDATE() ELSE stime END), "
                       + " mng_memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "' "
                       + " WHERE dockey = '" + StringLib.AddQuotation(sinchNoTosinchNo) + "' ";

                nResult = 0;
                try
                {
                    nResult = DbUtil.fnTranExecuteCommand(ref TosinchNoDB, ref TosinchNoDBTran, sQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (nResult <= 0)
                        throw new Exception("");
                }
                catch (Exception ex)
                {
                    // This path gives the same message suffix as the pair failure and rolls back
                    // in the order own, pair, TosinchNo.
                    info.IsError = true;
                    info.ReturnMessage = "문서 발행 기록 도중 오류가 발생하였습니다.(002)";
                    info.SqlQuery = sQuery;
                    info.SqlMessage = ex.Message;

                    DbUtil.fnTranRollback(ref sqlConn, ref tran);
                    if (pairDB != null)
                    {
                        DbUtil.fnTranRollback(ref pairDB, ref pairDBTran);
                    }

                    if (TosinchNoDB != null)
                    {
                        DbUtil.fnTranRollback(ref TosinchNoDB, ref TosinchNoDBTran);
                    }

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string sLogMsg = "clsDocument>Send_Exception : \n"
                                       + "ReturnMessage : " + info.ReturnMessage + "\n"
                                       + "SqlQuery : " + info.SqlQuery + "\n"
                                       + "SqlMessage : " + info.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                    }

                    return info;
                }
            }

            // 상대문서 상태정보 변경
            string proc_state_another = "";
            // The second document is optional: a null or blank aDocKeys[1] leaves
            // proc_state_another empty and skips every second-document step. The O/F/D rule
            // matches the first document's.
            if (aDocKeys[1] != null && aDocKeys[1].Trim() != "")
            {
                if (proc_states[aDocKeys[1].Trim()].Trim() == "O" || proc_states[aDocKeys[1].Trim()].Trim() == "F" || proc_states[aDocKeys[1].Trim()].Trim() == "D")
                {
                    proc_state_another = proc_states[aDocKeys[1].Trim()].Trim();
                }
                else
                {
                    proc_state_another = "S";
                }
            }

            if (aDocKeys[1] != null && aDocKeys[1].Trim() != "")
            {
                // Same shape as the first own update, but with key2 from the distinct pair
                // generated earlier and the second document's own sendkey and mng_selgubn entries.
                sQuery = "UPDATE " + tbMaster + " SET ";
                if (sendKeys[aDocKeys[1].Trim()].Trim() == "")
                {
                    sQuery += " sendkey = '" + hashSendKey2["key"].ToString() + "', "
                            + " sendkey_gen_count = " + hashSendKey2["count"].ToString() + ", ";
                }
                if (sModifyMngInfo.Trim() == "1")
                {
                    string sMngCol = mngSelGubn[aDocKeys[1].Trim()].Trim() == "2" ? "2" : "";
                    sQuery += " mng_name" + sMngCol + " = '" + StringLib.AddQuotation(sMngName) + "', "
                            + " mng_email" + sMngCol + " = '" + StringLib.AddQuotation(sMngEmail) + "', "
                            + " mng_htel" + sMngCol + " = '" + StringLib.AddQuotation(sMngHtel) + "', ";
                }
                sQuery += " stamp_id = '" + StringLib.AddQuotation(sStampId.Trim() == "" ? "0" : sStampId.Trim()) + "', "
                        + " proc_state = '" + proc_state_another + "', "
                        + " read_state = 0, "
                        + " stime = (CASE WHEN stime is null THEN GETDATE() ELSE stime END), "
                        + " mng_memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "'"
                        + " WHERE dockey = '" + StringLib.AddQuotation(aDocKeys[1].Trim()) + "' ";

                nResult = 0;
                try
                {
                    // Runs in the same own transaction, so failure rolls back the first document's
                    // updates too.
                    nResult = DbUtil.fnTranExecuteCommand(ref sqlConn, ref tran, sQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (nResult <= 0)
                        throw new Exception("");
                }
                catch (Exception ex)
                {
                    info.IsError = true;
                    info.ReturnMessage = "문서 발행 기록 도중 오류가 발생하였습니다.(003)";
                    info.SqlQuery = sQuery;
                    info.SqlMessage = ex.Message;

                    if (TosinchNoDB != null)
                    {
                        DbUtil.fnTranRollback(ref TosinchNoDB, ref TosinchNoDBTran);
                    }
                    DbUtil.fnTranRollback(ref sqlConn, ref tran);
                    if (pairDB != null)
                    {
                        DbUtil.fnTranRollback(ref pairDB, ref pairDBTran);
                    }

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string sLogMsg = "clsDocument>Send_Exception : \n"
                                       + "ReturnMessage : " + info.ReturnMessage + "\n"
                                       + "SqlQuery : " + info.SqlQuery + "\n"
                                       + "SqlMessage : " + info.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                    }

                    return info;
                }
            }

            // 상대 문서 관련 update
            if (pairDB != null && aDocKeys[1] != null && aDocKeys[1].Trim() != "" && ntsInfos.ContainsKey(aDocKeys[1].Trim()))
            {
                // Pair dockey from the second document's reverse_dockey, updated with pair key2
                // and read_state 2.
                string sinchNoPairDoc = ntsInfos[aDocKeys[1]][1].Trim();

                sQuery = "UPDATE " + tbPair + " SET ";
                if (sendKeys[aDocKeys[1].Trim()].Trim() == "")
                {
                    sQuery += " sendkey = '" + hashPairSendKey2["key"].ToString() + "', "
                            + " sendkey_gen_count = " + hashPairSendKey2["count"].ToString() + ", ";
                }
                if (sModifyMngInfo.Trim() == "1")
                {
                    string sMngCol = mngSelGubn[aDocKeys[1].Trim()].Trim() == "2" ? "2" : "";
                    sQuery += " mng_name" + sMngCol + " = '" + StringLib.AddQuotation(sMngName) + "', "
                            + " mng_email" + sMngCol + " = '" + StringLib.AddQuotation(sMngEmail) + "', "
                            + " mng_htel" + sMngCol + " = '" + StringLib.AddQuotation(sMngHtel) + "', ";
                }
                sQuery += " stamp_id = '" + StringLib.AddQuotation(sStampId.Trim() == "" ? "0" : sStampId.Trim()) + "', "
                        + " proc_state = '" + proc_state_another + "', "
                        + " read_state = 2, "
                        + " stime = (CASE WHEN stime is null THEN GETDATE() ELSE stime END), "
                        + " mng_memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "' "
                        + " WHERE dockey = '" + StringLib.AddQuotation(sinchNoPairDoc) + "' ";

                nResult = 0;
                try
                {
                    nResult = DbUtil.fnTranExecuteCommand(ref pairDB, ref pairDBTran, sQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (nResult <= 0)
                        throw new Exception("");
                }
                catch (Exception ex)
                {
                    info.IsError = true;
                    info.ReturnMessage = "문서 발행 기록 도중 오류가 발생하였습니다.(004)";
                    info.SqlQuery = sQuery;
                    info.SqlMessage = ex.Message;

                    if (TosinchNoDB != null)
                    {
                        DbUtil.fnTranRollback(ref TosinchNoDB, ref TosinchNoDBTran);
                    }
                    DbUtil.fnTranRollback(ref sqlConn, ref tran);
                    if (pairDB != null)
                    {
                        DbUtil.fnTranRollback(ref pairDB, ref pairDBTran);
                    }

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string sLogMsg = "clsDocument>Send_Exception : \n"
                                       + "ReturnMessage : " + info.ReturnMessage + "\n"
                                       + "SqlQuery : " + info.SqlQuery + "\n"
                                       + "SqlMessage : " + info.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                    }

                    return info;
                }
            }

            // 상대 문서 관련 update
            if (TosinchNoDB != null && aDocKeys[1] != null && aDocKeys[1].Trim() != "" && TosinchNoDockey.ContainsKey(aDocKeys[1].Trim()))
            {
                // cnsgn_dockey of the second document; this row gets read_state 2, not the 0 given
                // to the first document's row.
                string sinchNoPairDoc = TosinchNoDockey[aDocKeys[1]][1].Trim();

                sQuery = "UPDATE " + tbMaster
                       + " SET  stamp_id = '" + StringLib.AddQuotation(sStampId.Trim() == "" ? "0" : sStampId.Trim()) + "', "
                       + " proc_state = '" + proc_state_another + "', "
                       + " read_state = 2, "
                       + " stime = (CASE WHEN stime is null THEN GETDATE() ELSE stime END), "
                       + " mng_memo = '" + StringLib.AddQuotation(sMemo.Trim()) + "' "
                       + " WHERE dockey = '" + StringLib.AddQuotation(sinchNoPairDoc) + "' ";

                nResult = 0;
                try
                {
                    nResult = DbUtil.fnTranExecuteCommand(ref TosinchNoDB, ref TosinchNoDBTran, sQuery, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (nResult <= 0)
                        throw new Exception("");
                }
                catch (Exception ex)
                {
                    info.IsError = true;
                    info.ReturnMessage = "문서 발행 기록 도중 오류가 발생하였습니다.(004)";
                    info.SqlQuery = sQuery;
                    info.SqlMessage = ex.Message;

                    DbUtil.fnTranRollback(ref sqlConn, ref tran);
                    if (pairDB != null)
                    {
                        DbUtil.fnTranRollback(ref pairDB, ref pairDBTran);
                    }
                    if (TosinchNoDB != null) {
                        DbUtil.fnTranRollback(ref TosinchNoDB, ref TosinchNoDBTran);
                    }

                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string sLogMsg = "clsDocument>Send_Exception : \n"
                                       + "ReturnMessage : " + info.ReturnMessage + "\n"
                                       + "SqlQuery : " + info.SqlQuery + "\n"
                                       + "SqlMessage : " + info.SqlMessage;
                        EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                    }

                    return info;
                }
            }
            // Commits are issued one connection at a time: own, then pair, then TosinchNo. Each is
            // skipped when its connection is absent.
            DbUtil.fnTranCommit(ref sqlConn, ref tran);
            if (pairDB != null)
            {
                DbUtil.fnTranCommit(ref pairDB, ref pairDBTran);
            }

            if (TosinchNoDB != null)
            {
                DbUtil.fnTranCommit(ref TosinchNoDB, ref TosinchNoDBTran);
            }

            // 위수탁 사업자 메일 정보 조회
            if (!bNtsModifyYn)
            {
                // The mail data is read after the commits, outside any transaction. Contact
                // columns follow mng_selgubn ('2' picks the suffixed ones). item is the first
                // slave row by sid, and item_rows counts all slave rows. The sub columns come from
                // a row whose pkey equals this dockey.
                sQuery = "SELECT m.dp_date,"
                       + "  CASE m.mng_selgubn WHEN '1' THEN m.mng_name WHEN '2' THEN m.mng_name2 ELSE m.mng_name END AS mng_name, "
                       + " CASE m.mng_selgubn WHEN '1' THEN m.mng_email WHEN '2' THEN m.mng_email2 ELSE m.mng_email END AS mng_email, "
                       + " CASE m.mng_selgubn WHEN '1' THEN m.mng_htel WHEN '2' THEN m.mng_htel2 ELSE m.mng_htel END AS mng_htel, "
                       + " m.sendkey, m.doc_gubn, m.doc_state, m.proc_state, m.svc_amt, m.tax_amt, m.tot_amt, m.regist_no, m.firm_name, "
                       + " (SELECT TOP 1 item FROM " + tbSlave + " WHERE dockey = m.dockey ORDER BY sid) AS item, "
                       + " (SELECT COUNT(*) FROM " + tbSlave + " WHERE dockey = m.dockey) AS item_rows,"
                       + "  m.accountdata, m.confirmkey, s.accountdata as subaccountdata, s.confirmkey as subconfirmkey, m.issue_id "
                       + " FROM " + tbMaster + " AS m"
                       + " LEFT OUTER JOIN " + tbMaster + " AS s"
                       + " ON m.dockey = s.pkey "
                       + " WHERE m.dockey = '" + StringLib.AddQuotation(aDocKeys[0].Trim()) + "' ";
            }
            else
            {
                // For bNtsModifyYn the sub columns come from the second document instead, joined
                // on a matching ntstax_pairkey. This branch trims aDocKeys[1] without a null
                // check.
                sQuery = "SELECT m.dp_date,"
                       + "  CASE m.mng_selgubn WHEN '1' THEN m.mng_name WHEN '2' THEN m.mng_name2 ELSE m.mng_name END AS mng_name, "
                       + " CASE m.mng_selgubn WHEN '1' THEN m.mng_email WHEN '2' THEN m.mng_email2 ELSE m.mng_email END AS mng_email, "
                       + " CASE m.mng_selgubn WHEN '1' THEN m.mng_htel WHEN '2' THEN m.mng_htel2 ELSE m.mng_htel END AS mng_htel, "
                       + " m.sendkey, m.doc_gubn, m.doc_state, m.proc_state, m.svc_amt, m.tax_amt, m.tot_amt, m.regist_no, m.firm_name, "
                       + " (SELECT TOP 1 item FROM " + tbSlave + " WHERE dockey = m.dockey ORDER BY sid) AS item, "
                       + " (SELECT COUNT(*) FROM " + tbSlave + " WHERE dockey = m.dockey) AS item_rows,"
                       + "  m.accountdata, m.confirmkey, s.accountdata as subaccountdata, s.confirmkey as subconfirmkey, m.issue_id "
                       + " FROM " + tbMaster + " AS m"
                       + " LEFT OUTER JOIN (SELECT accountdata, confirmkey, ntstax_pairkey FROM " + tbMaster + " WHERE dockey = '" + StringLib.AddQuotation(aDocKeys[1].Trim()) + "') AS s"
                       + " ON m.ntstax_pairkey = s.ntstax_pairkey "
                       + " WHERE m.dockey = '" + StringLib.AddQuotation(aDocKeys[0].Trim()) + "' ";
            }

            DataSet ds1 = new DataSet();

            // The read uses the now-committed state, so any contact values written above are
            // already visible here.
            sResult = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref ds1);

            if (sResult.Trim() != "1")
            {
                info.IsError = true;
                info.ReturnMessage = "발행하려는 문서의 정보를 조회하는 도중 오류가 발생하였습니다.(004)";
                info.SqlQuery = sQuery;
                info.SqlMessage = sResult.Trim();

                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string sLogMsg = "clsDocument>Send_Exception : \n"
                                   + "ReturnMessage : " + info.ReturnMessage + "\n"
                                   + "SqlQuery : " + info.SqlQuery + "\n"
                                   + "SqlMessage : " + info.SqlMessage;
                    EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                }

                return info;
            }

            // An empty result returns an error, but the issue updates above remain committed.
            if (ds1.Tables[0].Rows.Count <= 0)
            {
                info.IsError = true;
                info.ReturnMessage = "발행하려는 문서 정보를 찾을 수 없습니다.";
                info.SqlQuery = sQuery;

                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string sLogMsg = "clsDocument>Send_Exception : \n"
                                   + "ReturnMessage : " + info.ReturnMessage + "\n"
                                   + "SqlQuery : " + info.SqlQuery;
                    EventLog.WriteEntry("AlriLiaApi", sLogMsg);
                }

                return info;
            }

            BillMailParam mailCfg = InitBillMailParam();
            mailCfg.BuyGubn = sBuyGubn;
            mailCfg.UserInfo = userinfo;
            mailCfg.DocKeys = aDocKeys;
            mailCfg.IsSmsSendYn = bIsSmsSend;
            // Caller-supplied contact values are used as recipient only when they were not written
            // to the document and at least one is non-blank. Otherwise the stored values are read
            // back, which with sModifyMngInfo "1" are the ones just written.
            if (sModifyMngInfo.Trim() != "1" && (sMngName.Trim() != "" || sMngEmail.Trim() != "" || sMngHtel.Trim() != ""))
            {
                mailCfg.RcptName = sMngName;
                mailCfg.RcptEmail = sMngEmail;
                mailCfg.RcptHtel = sMngHtel;
            }
            else
            {
                mailCfg.RcptName = ds1.Tables[0].Rows[0]["mng_name"].ToString().Trim();
                mailCfg.RcptEmail = ds1.Tables[0].Rows[0]["mng_email"].ToString().Trim();
                mailCfg.RcptHtel = ds1.Tables[0].Rows[0]["mng_htel"].ToString().Trim();
            }
            mailCfg.SendKey = ds1.Tables[0].Rows[0]["sendkey"].ToString().Trim();
            mailCfg.DocGubn = ds1.Tables[0].Rows[0]["doc_gubn"].ToString().Trim();
            // A document whose proc_state is D reports "D" in the mail; otherwise its doc_state is
            // used.
            mailCfg.DocState = ds1.Tables[0].Rows[0]["proc_state"].ToString().Trim().Equals("D") ? "D" : ds1.Tables[0].Rows[0]["doc_state"].ToString().Trim();

            mailCfg.DpDate = ds1.Tables[0].Rows[0]["dp_date"].ToString().Trim();
            // Each amount is parsed as a whole number and formatted with thousands separators, for
            // example 1234567 becomes "1,234,567". Blank or null columns become an empty string.
            if (!string.IsNullOrEmpty(ds1.Tables[0].Rows[0]["svc_amt"].ToString().Trim()))
            {
                mailCfg.SvcAmt = long.Parse(ds1.Tables[0].Rows[0]["svc_amt"].ToString().Trim()).ToString("#,##0");
            }
            else 
            {
                mailCfg.SvcAmt = string.Empty;
            }
            if (!string.IsNullOrEmpty(ds1.Tables[0].Rows[0]["tax_amt"].ToString().Trim()))
            {
                mailCfg.TaxAmt = long.Parse(ds1.Tables[0].Rows[0]["tax_amt"].ToString().Trim()).ToString("#,##0");
            }
            else 
            {
                mailCfg.TaxAmt = string.Empty;
            }
            if (!string.IsNullOrEmpty(ds1.Tables[0].Rows[0]["tot_amt"].ToString().Trim()))
            {
                mailCfg.TotAmt = long.Parse(ds1.Tables[0].Rows[0]["tot_amt"].ToString().Trim()).ToString("#,##0");
            }
            else 
            {
                mailCfg.TotAmt = string.Empty;
            }
            mailCfg.Memo = sMemo;
            mailCfg.RegistNo = ds1.Tables[0].Rows[0]["regist_no"].ToString().Trim();
            mailCfg.FirmName = ds1.Tables[0].Rows[0]["firm_name"].ToString().Trim();
            mailCfg.TaxInvoiceXml = string.Empty;
            mailCfg.IssueId = ds1.Tables[0].Rows[0]["issue_id"].ToString().Trim();

            // The item column is read by the name held in ITEM_TABLE.
            string productName = ds1.Tables[0].Rows[0][ITEM_TABLE].ToString().Trim();
            int itemRows = int.Parse(ds1.Tables[0].Rows[0]["item_rows"].ToString().Trim());
            // The "외 n건" suffix is added only for more than two rows, with n equal to item_rows
            // minus 1. Example: 3 rows give "X 외 2건", while 2 rows leave just the first item name.
            if (itemRows > 2)
            {
                productName = productName + " 외 " + (itemRows - 1).ToString() + "건";
            }

            mailCfg.Item = productName;         // 품목은 여러 테이블이 조인되어 있으므로 별도 처리
            mailCfg.NtsModify = bNtsModifyYn;

            //메일정보 조회
            getMailInfo(userinfo.SinchNo);
            if (dMailInfo.refer_email!=null && dMailInfo.refer_email !="")
            {
                mailCfg.AutoRcptEmail = dMailInfo.refer_email.ToString();
            }

            try
            {
                // A false result from SendBillMail passes its message through and leaves Result
                // false. An exception is only logged below, so Result keeps its initial value.
                ProcReturnInfo res1 = function.SendBillMail(mailCfg);
                if (!res1.Result)
                {
                    info.Result = false;
                    info.ReturnMessage = res1.ReturnMessage;
                }
                else
                {
                    // The follow-up for the taxasp mail address runs only for sBuyGubn "0". It
                    // queries the fixed tables doclstmst and ntstaxinvoice, not tbMaster.
                    if (sBuyGubn == "0")
                    {
                        sQuery = @"SELECT d.proc_state, d.taxasp_email, n.issue_id, n.failreson_statuscode " +
                            "  FROM doclstmst d left outer join ntstaxinvoice n on d.dockey = n.dockey " +
                            " WHERE d.dockey = '" + StringLib.AddQuotation(aDocKeys[0].Trim()) + "'";

                        Dictionary<string, string> dicDocInfo = new Dictionary<string, string>();
                        // Only a "1" result enters the branch. A failed read skips the address
                        // handling but still reaches Result = true.
                        sResult = DbUtil.fnGetSingleRow(ref this.sqlConn, sQuery, out dicDocInfo, m_DbCommandTimeout);

                        if (sResult == "1")
                        {
                            string sTaxAspMail = string.Empty;
                            // A caller-supplied address wins over the stored taxasp_email. If both
                            // are blank, nothing further is done.
                            if (sTaxAspEmail.Trim() == "")
                                sTaxAspMail = (dicDocInfo["taxasp_email"]).Trim();
                            else
                                sTaxAspMail = sTaxAspEmail.Trim();

                            if (sTaxAspMail.Trim() != "")
                            {
                                // With an issue_id and status code "SUC001", the mail is resent
                                // and the address stored only when the resend succeeds. Without an
                                // issue_id, the address is stored directly. An issue_id with any
                                // other status code changes nothing.
                                if (dicDocInfo["issue_id"].Trim() != "" && dicDocInfo["failreson_statuscode"].Trim() == "SUC001")
                                {
                                    // The clsTaxInvoice instance is built from this instance's
                                    // settings and shares the same sqlConn.
                                    clsTaxInvoice tax = new clsTaxInvoice(this.m_SinchNo, this.sqlConn, this.m_MasterDbHost, this.m_MasterDbPort, this.m_MasterDbUser, this.m_MasterDbPwd, this.m_MasterDbName, this.m_MailTemplatePath, this.m_SiteUrl, this.m_IsWriteEventLog, this.m_UserDbTimeout, this.m_SmtpServer, this.m_SmtpUserName, this.m_SmtpUserPwd, this.m_LogFilePath, this.m_CreateTableScriptFile, this.m_SpScriptFilePath, this.m_DbSelectYn, this.m_DbSelectId, this.m_NtsId, this.m_NtsAgentUrl, this.m_MailAgentUrl, this.m_DbCommandTimeout);
                                    ProcReturnInfo res2 = tax.ReSendNtsMail(dicDocInfo["issue_id"].Trim(), sTaxAspMail);
                                    if (res2.Result)
                                    {
                                        UpdateTaxAspEmail(aDocKeys[0].Trim(), sTaxAspMail);
                                    }
                                }
                                else if (dicDocInfo["issue_id"].Trim() == "")
                                {
                                    UpdateTaxAspEmail(aDocKeys[0].Trim(), sTaxAspMail);
                                }
                            }
                        }
                    }

                    // Reached whenever SendBillMail succeeds, whatever the outcome of the taxasp
                    // address handling above.
                    info.Result = true;
                }
            }
            catch (Exception ex)
            {
                string sErrMsg = "clsDocument>SEND: \n"
                                 + "Function : SendBillMail: \n"
                                 + "Error : " + ex.Message.ToString();
                EventLog.WriteEntry("AlriLiaApi_debug_Send", sErrMsg);
            }

            return info;
        }
    }

}
