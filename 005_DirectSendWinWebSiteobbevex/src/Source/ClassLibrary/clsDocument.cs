/*
 * Reads tax-invoice documents for either the sales side (sBuyGubn "0") or the purchase side (any
 * other value) and builds the SQL pieces that list screens use to search and page them. GetDetail
 * assembles per-document bundles of master row, item rows and linked statement rows.
 * GetDetailConsign and GetOkFailMsg read single fields for one document. MakeCondition,
 * MakeOrderBy and MakeLimit each return one SQL fragment; GetTotalCount builds its WHERE with
 * MakeCondition. MakeImg, DelImg and the MakeXml overloads handle image descriptors, temporary
 * image files and bulk XML output, and every database call goes through the shared sqlConn
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Configuration;

using DRABETRO.CommonLibrary;
using System.Drawing.Imaging;
using System.Web;

using System.Xml.Linq;


/*****************************************************************************************/
// 시  스  템  명 :  세금계산서
// 서  브  시  스  템  명 :  D/B 대행
// 수  정  접  속  자 :  2014.12.09
// 업    무    구    :  ClassLibrary
/*****************************************************************************************/

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// 문서 상세 내역
        /// </summary>
        /// <param name="sBuyGubn">매입/매출</param>
        /// <param name="aDocKeys">전송키</param>
        /// <returns></returns>
        public ProcReturnInfo GetDetail(string sBuyGubn, string[] aDocKeys)
        {
            // Returns a SortedList keyed 0..n-1 in dockey order; each value is a hashtable with
            // "master" (the document row), "jmnstate" (the provider/consignor number state row),
            // "slave" (item rows) and "details" (item rows of the linked statement document).
            ProcReturnInfo ReturnValue = this.InitProcReturnInfo();

            //전송키
            string sDocKeys = "";
            int i;
            // Builds a quoted, comma-separated IN list, e.g. keys {A1, B2} give 'A1','B2'; each
            // key is escaped and a null key becomes ''.
            for (i = 0; i < aDocKeys.Length; i++)
            {
                if (sDocKeys.Trim() != "")
                {
                    sDocKeys += ",";
                }
                sDocKeys += "'" + StringLib.AddQuotation(aDocKeys[i] ?? "") + "'";
            }

            // hDataKey maps a dockey string to its position in slDocList, so later item rows can
            // find their owning document bundle.
            drabetroHashtable hDataKey = new drabetroHashtable();
            SortedList slDocList = new SortedList();

            // The buy/sell flag picks a consistent set of four tables; any value other than "0"
            // selects the purchase tables.
            string sMasterTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
            string sProducttTable = (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE);
            string sTaxTable = (sBuyGubn == "0" ? DOC_NTSTAXINVOICE_TABLE : BUYDOC_NTSTAXINVOICE_TABLE);
            string sTableConsign = (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE);
            string sQryBuyGubn = StringLib.AddQuotation(sBuyGubn ?? "");
            
            //문서 정보 조회
            string qry_DocSql = "SELECT  *, (SELECT dockey FROM " + sMasterTable + " WHERE pkey = m.dockey) AS subkey,  '" + sQryBuyGubn + "' AS buy_gubn, " +
                                "     (SELECT TOP 1 issue_id FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_issue_id, " +
                                "     (SELECT TOP 1 create_time FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_create_time, " +
                                "     (SELECT TOP 1 procresult_time FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_procresult_time, " +
                                "     (SELECT TOP 1 refsubmit_id FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_refsubmit_id, " +
                                "     (SELECT TOP 1 receipt_id FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_receipt_id, " +
                                "     (SELECT TOP 1 ntsrespon_time FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_ntsrespon_time, " +
                                "     (SELECT TOP 1 return_state FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_return_state, " +
                                "     (SELECT TOP 1 process_statuscode FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_process_statuscode, " +
                                "     (SELECT TOP 1 failreson_statuscode FROM " + sTaxTable + " WHERE dockey = m.dockey ORDER BY issue_id DESC) AS NTS_result_statuscode, " +
                                "     (SELECT CASE ISNULL(surtax_gubn, '') WHEN '4' THEN 'Y' " +
                                "                                         WHEN '5' THEN 'Y' " +
                                "                                         ELSE 'N' END) AS cnsgn_yn, "+
                                "    (SELECT COUNT(*) FROM attachfile WHERE buy_gubn = '" + sQryBuyGubn + "' AND dockey = m.dockey) AS attach_cnt, '' AS acckey " +
                                " FROM " + sMasterTable + " AS m " +
                                " WHERE dockey IN (" + sDocKeys + ") " +
                                " ORDER BY dockey";
            
            DataSet ds1 = new DataSet();
            // DbUtil returns "1" on success; any other string is kept as the SQL error message.
            string Query = DbUtil.fnGetDataSet(ref this.sqlConn, qry_DocSql, ref ds1);
            if (Query != "1")
            {
                //동시 접근시 세금계산서가 이미 삭제된 경우
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = "문서 상세 내역 조회 도중 오류가 발생하였습니다.";
                ReturnValue.SqlQuery = qry_DocSql;
                ReturnValue.SqlMessage = Query;

                return ReturnValue;
            }

            // An empty result means none of the requested keys exist, for example when the
            // documents were deleted by a concurrent request.
            if (ds1.Tables[0].Rows.Count <= 0)
            {
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = "이미 삭제되었거나 없는 정보입니다.";
                ReturnValue.SqlQuery = qry_DocSql;
                return ReturnValue;
            }

            DataSet ds3 = new DataSet();
            DataRow drwJmnState = null;

            // Works out a one-letter state from the provider number on the master table and the
            // consignor number on the consign table: 'S' when only the provider number is set, 'C'
            // when only the consignor number is set, 'D' when both are set, 'N' when neither is.
            // It returns the letter as a single row of a temporary table.
            qry_DocSql = "BEGIN TRAN " +
                         "CREATE TABLE #jong_mng_no_state(" +
                         "   jong_mng_no_state varchar(20) null" +
                         ")" +
                         "DECLARE @doclstmst varchar(1) " +
                         "DECLARE @consign varchar(1) " +
                         "DECLARE @result varchar(1) " +

                         "IF EXISTS (SELECT ISNULL(provider_jong_mng_no, '') FROM " + sMasterTable + " WHERE dockey in(" + sDocKeys + ")) " + 
                         "   SET @doclstmst = (SELECT ISNULL(provider_jong_mng_no, '') FROM " + sMasterTable + " WHERE dockey in(" + sDocKeys + ")) ELSE " + 
                         "   SET @doclstmst = ''" +

                         "IF EXISTS (SELECT ISNULL(consignor_jong_mng_no, '') FROM " + sTableConsign + " WHERE dockey in(" + sDocKeys + ")) " + 
                         "   SET @consign = (SELECT ISNULL(consignor_jong_mng_no, '') FROM " + sTableConsign + " WHERE dockey in(" + sDocKeys + ")) ELSE " + 
                         "   SET @consign = ''" +

                         "IF @doclstmst != '' AND @consign = '' " +
                         "	SET @result = 'S' " +
                         "ELSE IF @doclstmst = '' AND @consign != ''" +
                         "   SET @result = 'C' " +
                         "ELSE IF @doclstmst != '' AND @consign !='' " +
                         "	SET @result = 'D' " +
                         "ELSE " +
                         "	SET @result ='N' " +

                         "BEGIN " +
                         "	EXEC('INSERT INTO #jong_mng_no_state VALUES(''' + @result + ''')') " +
                         "END " +

                         "SELECT * FROM #jong_mng_no_state " +
                         "DROP TABLE #jong_mng_no_state " +
                         "COMMIT TRAN";
            
            // The result of this call is not checked, so ds3 is only read below when exactly one
            // document was found.
            Query = DbUtil.fnGetDataSet(ref this.sqlConn, qry_DocSql, ref ds3);

            for (i = 0; i < ds1.Tables[0].Rows.Count; i++)
            {
                // The access key is built from the account number, the buy/sell flag and the
                // trimmed dockey, overwriting the empty acckey placeholder from the query.
                ds1.Tables[0].Rows[i]["acckey"] = MakeDocAccKey(m_SinchNo, sBuyGubn, ds1.Tables[0].Rows[i]["dockey"].ToString().Trim());

                DataRow drw = ds1.Tables[0].Rows[i];

                // The state row is taken only when a single document was returned; with several
                // documents drwJmnState stays null in every bundle.
                if (ds1.Tables[0].Rows.Count <= 1)
                {
                    drwJmnState = ds3.Tables[0].Rows[i];
                }

                // A repeated dockey in the result would make Add throw, so each master row is
                // expected to have a distinct dockey.
                hDataKey.Add(drw["dockey"].ToString(), i);

                drabetroHashtable hDoc = new drabetroHashtable();
                hDoc.Add("master", drw);
                hDoc.Add("jmnstate", drwJmnState);
                hDoc.Add("slave", new ArrayList());
                hDoc.Add("details", new ArrayList());
                
                // The loop index is used as the key, so the list's order follows the ORDER BY
                // dockey of the master query.
                slDocList.Add(i, hDoc);
            }


            //문서 품목 정보 조회
            qry_DocSql = "SELECT  month, day, item, detail, ISNULL(svc_amt,0) + ISNULL(tax_amt,0) AS cost, quantity, price, svc_amt, tax_amt, rmk, dockey " +
                         " FROM " + sProducttTable +
                         " WHERE dockey IN (" + sDocKeys + ") " +
                         " ORDER BY dockey, sid ";
            DataSet ds2 = new DataSet();
            Query = DbUtil.fnGetDataSet(ref this.sqlConn, qry_DocSql, ref ds2);
            if (Query != "1")
            {
                //동시 접근시 세금계산서 품목이 이미 삭제된 경우
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = "문서에 기록된 품목 상세 내역 조회 도중 오류가 발생하였습니다.";
                ReturnValue.SqlQuery = qry_DocSql;
                ReturnValue.SqlMessage = Query;
                return ReturnValue;
            }

            // Each item row is appended to the "slave" list of its document by looking up its
            // dockey in hDataKey; GetByIndex works here because the keys are 0..n-1 in order.
            for (i = 0; i < ds2.Tables[0].Rows.Count; i++)
            {
                DataRow drw = ds2.Tables[0].Rows[i];
                string dockey = drw["dockey"].ToString();

                ((ArrayList)((drabetroHashtable)slDocList.GetByIndex(int.Parse(hDataKey[dockey].ToString())))["slave"]).Add(drw);
            }


            //거래명세서 자료 조회
            string sDocKeys2 = "";
            // Collects the non-empty subkeys into a second quoted IN list; documents without a
            // linked statement contribute nothing.
            for (i = 0; i < ds1.Tables[0].Rows.Count; i++)
            {
                if (ds1.Tables[0].Rows[i]["subkey"].ToString().Trim() != "")
                {
                    if (sDocKeys2.Trim() != "")
                    {
                        sDocKeys2 += ",";
                    }
                    sDocKeys2 += "'" + StringLib.AddQuotation(ds1.Tables[0].Rows[i]["subkey"].ToString().Trim()) + "'";
                }
            }

            // The statement query runs only when at least one document has a linked statement.
            if (sDocKeys2.Trim() != "")
            {
                // The LEFT JOIN keeps a statement master row even when it has no items, giving one
                // row with null item columns. m.pkey is selected because it equals the original
                // document's dockey.
                qry_DocSql = "SELECT  s.month, s.day, s.item, s.detail, ISNULL(s.svc_amt,0) + ISNULL(s.tax_amt,0) AS cost, s.quantity, s.price, s.svc_amt, s.tax_amt, s.rmk, m.pkey " +
                             " FROM " + sMasterTable + " AS m " +
                             " LEFT OUTER JOIN " + sProducttTable + " AS s " +
                             " ON m.dockey = s.dockey " +
                             " WHERE m.dockey IN (" + sDocKeys2 + ") " +
                             " ORDER BY m.dockey, s.sid ";
                DataSet ds4 = new DataSet();
                Query = DbUtil.fnGetDataSet(ref this.sqlConn, qry_DocSql, ref ds4);
                if (Query != "1")
                {
                    //동시 접근시 세금계산서 품목이 이미 삭제된 경우
                    ReturnValue.IsError = true;
                    ReturnValue.ReturnMessage = "문서에 첨부된 거래명세 내역 조회 도중 오류가 발생하였습니다.";
                    ReturnValue.SqlQuery = qry_DocSql;
                    ReturnValue.SqlMessage = Query;
                    return ReturnValue;
                }

                // pkey is looked up in hDataKey to attach each statement row to the "details" list
                // of the document that refers to it, not to the statement document itself.
                for (i = 0; i < ds4.Tables[0].Rows.Count; i++)
                {
                    DataRow drw = ds4.Tables[0].Rows[i];
                    string pkey = drw["pkey"].ToString();

                    ((ArrayList)((drabetroHashtable)slDocList[int.Parse(hDataKey[pkey].ToString())])["details"]).Add(drw);
                }
            }

            ReturnValue.Result = true;
            ReturnValue.ReturnValue = slDocList;

            return ReturnValue;
        }

        /// <summary>
        /// 문서 수신자 상세 내역
        /// </summary>
        /// <param name="sBuyGubn">매입/매출</param>
        /// <param name="aDocKeys">전송키</param>
        /// <returns></returns>
        public Dictionary<string, string> GetDetailConsign(string sBuyGubn, string[] aDocKeys)
        {
            // Returns a name-to-value map of the consignor fields of one document, or the same
            // keys with empty values when no consignor row exists.
            ProcReturnInfo ReturnValue = new ProcReturnInfo();
            var dicConsign = new Dictionary<string, string>();
            string sqlQuery = string.Empty;

            //전송키
            string sDocKeys = "";
            int i;
            // Keys are joined with commas and no quotes, and the whole string is then compared
            // with = below, so passing a single key matches that document.
            for (i = 0; i < aDocKeys.Length; i++)
            {
                if (sDocKeys.Trim() != "")
                {
                    sDocKeys += ",";
                }
                sDocKeys += aDocKeys[i];
            }

            string tableConsign = sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE;

            try
            {
                // consignor_mng_selgubn is normalised to '2' or '0'; null and any other value
                // become '0'.
                sqlQuery = "SELECT cid, dockey, " +
                                  "       consignor_firm_name, consignor_regist_no, consignor_jong_mng_no, consignor_owner_name, " +
                                  "       consignor_zip_no, consignor_addr, consignor_upte, consignor_jongmok, " +
                                  "       consignor_mng_name, consignor_mng_tel, consignor_mng_htel, consignor_mng_email, consignor_mng_name2, consignor_mng_tel2, consignor_mng_htel2, consignor_mng_email2, " +
                                  "       consignor_rmk, " +
                                  "       (CASE ISNULL( consignor_mng_selgubn, '0') WHEN '2' THEN '2'" +
                                  "                                           ELSE '0' END) AS consignor_mng_selgubn" +
                                  " FROM " + tableConsign +
                                  " WHERE dockey = '" + StringLib.AddQuotation(sDocKeys) + "' ";
                DataSet drSet = new DataSet();
                // The status string from DbUtil is ignored here; if the query fails, the code
                // further down raises an exception that the catch block handles.
                DbUtil.fnGetDataSet(ref this.sqlConn, sqlQuery, ref drSet);
                
                // cid and dockey are removed so the dictionary holds only consignor_* fields.
                drSet.Tables[0].Columns.Remove(drSet.Tables[0].Columns["cid"]);
                drSet.Tables[0].Columns.Remove(drSet.Tables[0].Columns["dockey"]);

                // When no row exists, every field key is still added with an empty value, so
                // callers can index any field without a missing-key check.
                if (drSet.Tables[0].Rows.Count == 0)
                {
                    //사용자 미입력 정보일 경우
                    dicConsign.Add("consignor_firm_name", "");
                    dicConsign.Add("consignor_regist_no", "");
                    dicConsign.Add("consignor_jong_mng_no", "");
                    dicConsign.Add("consignor_owner_name", "");

                    dicConsign.Add("consignor_zip_no", "");
                    dicConsign.Add("consignor_addr", "");
                    dicConsign.Add("consignor_upte", "");
                    dicConsign.Add("consignor_jongmok", "");

                    dicConsign.Add("consignor_mng_name", "");
                    dicConsign.Add("consignor_mng_tel", "");
                    dicConsign.Add("consignor_mng_htel", "");
                    dicConsign.Add("consignor_mng_email", "");

                    dicConsign.Add("consignor_mng_name2", "");
                    dicConsign.Add("consignor_mng_tel2", "");
                    dicConsign.Add("consignor_mng_htel2", "");
                    dicConsign.Add("consignor_mng_email2", "");

                    dicConsign.Add("consignor_mng_selgubn", "");
                    dicConsign.Add("consignor_rmk", "");
                }
                else {
                    //사용자 입력 정보일 경우
                    foreach(DataRow oRow in drSet.Tables[0].Rows)
                    {
                        // Each column name becomes a key; a second row would repeat the names, Add
                        // would throw, and the catch path would return the entries added so far.
                        for (i = 0; i < oRow.Table.Columns.Count; i++)
                        {
                            dicConsign.Add(oRow.Table.Columns[i].ColumnName.Trim(), oRow[i].ToString());
                        }
                    }
                }
                
                // Returning from inside try still runs the finally block, so DisposeClass runs on
                // every path.
                return dicConsign;
            }
            catch (Exception ex)
            {
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = ex.Message;
                ReturnValue.SqlQuery = sqlQuery;
            }
            finally
            {
                // DisposeClass runs after the query, whether it succeeded or failed.
                this.DisposeClass();
            }
            return dicConsign;
        }

        /// <summary>
        /// 국세청 재발행 사유
        /// </summary>
        /// <param name="sBuyGubn">매출/매입</param>
        /// <param name="sDocKey">문서 전송키</param>
        /// <returns></returns>
        public ProcReturnInfo GetOkFailMsg (string sBuyGubn, string sDocKey)
        {
            // Result is always true here; the memo travels in ReturnMessage, and an empty string
            // is returned when the query fails or finds no row.
            ProcReturnInfo ReturnValue = this.InitProcReturnInfo();
            string sMasterTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);

            string sqlQuery = "SELECT okfail_memo " +
                              " FROM " + sMasterTable + 
                              " WHERE dockey = '" + StringLib.AddQuotation(sDocKey ?? "") + "' ";
            DataSet ds1 = new DataSet();
            string Query = DbUtil.fnGetDataSet(ref this.sqlConn, sqlQuery, ref ds1);
            if (Query != "1" || ds1.Tables[0].Rows.Count <= 0)
            {
                ReturnValue.Result = true;
                ReturnValue.ReturnMessage = "";
                return ReturnValue;
            }

            ReturnValue.Result = true;
            ReturnValue.ReturnMessage = ds1.Tables[0].Rows[0]["okfail_memo"].ToString();

            return ReturnValue;
        }
        
        /// <summary>
        /// 문서 총 건 수 조회
        /// </summary>
        /// <param name="sBuyGubn">매출/매입</param>
        /// <param name="hDocData">조건</param>
        /// <returns></returns>
        public ProcReturnInfo GetTotalCount(string sBuyGubn, drabetroHashtable hDocData)
        {
            // Counts the documents that match the same filters the list uses, plus an optional NTS
            // status filter, and returns the count as an int in ReturnValue.
            ProcReturnInfo ReturnValue = this.InitProcReturnInfo();

            string sMasterTable = (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE);
            string sTaxTable = (sBuyGubn == "0" ? DOC_NTSTAXINVOICE_TABLE : BUYDOC_NTSTAXINVOICE_TABLE);

            string sQryCond = MakeCondition(hDocData, sBuyGubn ?? "");
            string qry_DocSql = "";

            // The derived table collapses the tax rows to one per dockey by taking the MAX of each
            // column on its own, so the status columns do not all have to come from the same row.
            // The LEFT JOIN keeps documents that have no tax rows, and their s.* columns are null.
            qry_DocSql = " SELECT COUNT(*) AS total FROM " + sMasterTable + " AS m " +
                         " LEFT OUTER JOIN " +
                         "   (SELECT ISNULL(MAX(issue_id),'') AS issue_id, " +
                         "          MAX(create_time) as create_time, " +
                         "          MAX(procresult_time) as procresult_time, " +
                         "          MAX(refsubmit_id) as refsubmit_id, " +
                         "          MAX(receipt_id) as receipt_id, " +
                         "          MAX(ntsrespon_time) as ntsrespon_time, " +
                         "          ISNULL(MAX(return_state),'') as return_state, " +
                         "          ISNULL(MAX(process_statuscode),'') as process_statuscode, " +
                         "          MAX(failreson_statuscode) as failreson_statuscode, " +
                         "          dockey" +
                         "   FROM " + sTaxTable + " GROUP BY dockey) s on s.dockey = m.dockey " +
                         (sQryCond.Trim() != "" ? " WHERE " + sQryCond : "");
                
            // Status codes map to NTS states: "00" has no issue_id, "10" and "20" are return_state
            // 1 or 2 with no process code, "31" is success, "32" is process code '02' and "33" is
            // any failure reason other than SUC001. Any other code adds no filter.
            if (hDocData.GetString("search__NTS_return_state") != null && hDocData.GetString("search__NTS_return_state").Trim () != "")
            {
                switch (  hDocData.GetString("search__NTS_return_state").Trim ())
                {
                    case "00": //전송전 작성 중
                        // The extra condition is appended after the WHERE built from sQryCond, so
                        // it is joined with AND only when that condition is non-empty.
                        if (sQryCond.Trim() != "") { qry_DocSql += " AND "; }
                        qry_DocSql += " ISNULL(s.issue_id,'') = '' ";
                        break;
                    case "10": //전송접수
                        if (sQryCond.Trim() != "") { qry_DocSql += " AND "; }
                        qry_DocSql += " s.return_state = '1' AND ISNULL(s.process_statuscode,'') = '' ";
                        break;
                    case "20": //전송접수중
                        if (sQryCond.Trim() != "") { qry_DocSql += " AND "; }
                        qry_DocSql += " s.return_state = '2' AND ISNULL(s.process_statuscode,'') = '' ";
                        break;
                    case "31": //전송완료
                        if (sQryCond.Trim() != "") { qry_DocSql += " AND "; }
                        qry_DocSql += " s.return_state = '3' AND s.process_statuscode = '01' AND s.failreson_statuscode = 'SUC001' ";
                        break;
                    case "32": //전송실패
                        if (sQryCond.Trim() != "") { qry_DocSql += " AND "; }
                        qry_DocSql += " s.return_state = '3' AND s.process_statuscode = '02' ";
                        break;
                    case "33": //전송실패
                        if (sQryCond.Trim() != "") { qry_DocSql += " AND "; }
                        qry_DocSql += " s.return_state = '3' AND s.failreson_statuscode <> 'SUC001' ";
                        break;
                }
            }
            
            // The scalar is returned as a string; a non-numeric result such as an error message
            // makes int.Parse fail, which is reported as an error with that text in SqlMessage.
            string iRetVal = DbUtil.fnGetScalarValue(ref this.sqlConn, qry_DocSql, this.m_IsWriteEventLog, this.m_DbCommandTimeout);
            int iCnt = 0;

            try {
                iCnt = int.Parse(iRetVal);
            } catch {
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = "총 검색 건 수 조회 도중 오류가 발생하였습니다.";
                ReturnValue.SqlQuery = qry_DocSql;
                ReturnValue.SqlMessage = iRetVal;
                return ReturnValue;
            }

            ReturnValue.Result = true;
            ReturnValue.ReturnValue = iCnt;
            return ReturnValue;
        }

        /// <summary>
        /// 해시테이블을 SQL조건절로 변환하여 반환(세금계산서 테이블 Alias: m)
        /// </summary>
        /// <param name="hDocData">조건</param>
        /// <returns></returns>
        public string MakeCondition(drabetroHashtable hDocData)
        {
            // Defaults to the sales side.
            return this.MakeCondition(hDocData, "0");
        }

        /// <summary>
        /// 해시테이블을 SQL조건절로 변환하여 반환(세금계산서 테이블 Alias: m)
        /// </summary>
        /// <param name="hDocData">조건</param>
        /// <param name="sBuyGubn">매출(0)/매입(1)</param>
        /// <returns></returns>
        public string MakeCondition(drabetroHashtable hDocData, string sBuyGubn)
        {
            // A blank flag is treated as the sales side; a null flag would throw on Trim.
            if (sBuyGubn.Trim() == "")
            {
                sBuyGubn = "0";
            }

            System.Text.StringBuilder strCondi = new System.Text.StringBuilder();

            // A group key overrides every other filter, and the result then holds only the gkey
            // condition, with no state or proc_state filters.
            string gkey = hDocData.GetString("gkey").Trim();
            if (gkey != "")
            {
                strCondi.Append(" gkey = '" + StringLib.AddQuotation(gkey) + "' ");
                return strCondi.ToString();
            }

            // With "Y", rows with a null proc_state are dropped and only rows whose doc_state is
            // 'D' and proc_state is 'S' together are excluded. Otherwise any row with doc_state or
            // proc_state 'D' is excluded.
            string sSearch_del = hDocData.GetString("search__del").Trim();
            if (sSearch_del == "Y")
            {
                strCondi.Append(" proc_state LIKE '%' ");
                strCondi.Append(" AND (doc_state <> 'D' OR proc_state <> 'S') ");
            }
            else {
                strCondi.Append(" doc_state <> 'D' AND proc_state <> 'D' ");
            }

            // An explicit dockey list returns right away, so the date, keyword and state filters
            // and the final proc_state check are not added.
            if (hDocData.GetString("dockey").Trim() != "")
            {
                // Each comma-separated key is trimmed, escaped and quoted, e.g. "A1, B2" becomes
                // m.dockey IN ('A1','B2').
                string[] aCondKeys = hDocData["dockey"].ToString().Trim().Split(',');
                for (int k = 0; k < aCondKeys.Length; k++)
                {
                    aCondKeys[k] = "'" + StringLib.AddQuotation(aCondKeys[k].Trim()) + "'";
                }
                strCondi.Append(" AND m.dockey IN (" + string.Join(",", aCondKeys) + ") ");
                return strCondi.ToString();
            }

            string search__wdate1 = hDocData.GetString("search__wdate1").Trim();
            string search__wdate2 = hDocData.GetString("search__wdate2").Trim();
            string search__firm_name = hDocData.GetString("search__firm_name").Trim();
            string search__mng_name = hDocData.GetString("search__mng_name").Trim();
            string search__dockey = hDocData.GetString("search__dockey").Trim();
            string search__bill_no = hDocData.GetString("search__bill_no").Trim();
            string search__doc_gubn = hDocData.GetString("search__doc_gubn").Trim();
            string search__doc_state = hDocData.GetString("search__doc_state").Trim();
            string search__proc_state = hDocData.GetString("search__proc_state").Trim();
            string search__read_state = hDocData.GetString("search__read_state").Trim();
            string search__print_state = hDocData.GetString("search__print_state").Trim();
            string search__regist_no = hDocData.GetString("search__regist_no").Trim();
            string search__doc_user = hDocData.GetString("search__doc_user").Trim();
            string search__keyword = hDocData.GetString("search__keyword").Trim();
            string qryKeyword = StringLib.AddQuotation(search__keyword);

            // The dates are compared as strings against dp_date, so both bounds are inclusive and
            // must use the same format as the stored value.
            if (search__wdate1 != "")
            {
                strCondi.Append(" AND dp_date >= '" + StringLib.AddQuotation(search__wdate1) + "' ");
            }

            if (search__wdate2 != "")
            {
                strCondi.Append(" AND dp_date <= '" + StringLib.AddQuotation(search__wdate2) + "' ");
            }

            // Keyword fields flagged "Y" are combined with OR inside one parenthesised group, e.g.
            // keyword "abc" with firm and bill flags gives AND ( firm_name LIKE '%abc%' OR bill_no
            // LIKE '%abc%' ). With a keyword but no flags, nothing is added.
            if (search__keyword != "")
            {
                if (search__firm_name == "Y" || search__mng_name == "Y" || search__dockey == "Y" || search__bill_no == "Y" || search__regist_no == "Y")
                {
                    strCondi.Append(" AND ( ");
                }

                if (search__firm_name == "Y")
                {
                    // On the purchase side ("1") the provider's firm name is searched; otherwise
                    // firm_name is searched.
                    strCondi.Append(" " + (sBuyGubn.Trim() == "1" ? "provider_firm_name" : "firm_name") + " LIKE '%" + qryKeyword + "%' ");
                }

                if (search__mng_name == "Y")
                {
                    // Each OR is written only when one of the earlier fields in the group was
                    // flagged, so the group never starts with OR.
                    if (search__firm_name == "Y") { strCondi.Append(" OR "); }
                    strCondi.Append(" mng_name LIKE '%" + qryKeyword + "%' ");
                }

                if (search__dockey == "Y")
                {
                    if (search__firm_name == "Y" || search__mng_name == "Y") { strCondi.Append(" OR "); }
                    strCondi.Append(" dockey LIKE '%" + qryKeyword + "%' ");
                }

                if (search__bill_no == "Y")
                {
                    if (search__firm_name == "Y" || search__mng_name == "Y" || search__dockey == "Y") { strCondi.Append(" OR "); }
                    strCondi.Append(" bill_no LIKE '%" + qryKeyword + "%' ");
                }

                if (search__regist_no == "Y")
                {
                    if (search__firm_name == "Y" || search__mng_name == "Y" || search__dockey == "Y" || search__bill_no == "Y") { strCondi.Append(" OR "); }
                    // Registration numbers match by prefix only (no leading %), unlike the other
                    // keyword fields, which match anywhere.
                    strCondi.Append(" " + (sBuyGubn.Trim() == "1" ? "provider_regist_no" : "regist_no") + " LIKE '" + qryKeyword + "%' ");
                }

                if (search__firm_name == "Y" || search__mng_name == "Y" || search__dockey == "Y" || search__bill_no == "Y" || search__regist_no == "Y")
                {
                    strCondi.Append(" ) ");
                }
            }

            if (search__doc_gubn != "")
            {
                // Codes "1" to "4" filter doc_gubn directly. "5" and "6" mean doc_gubn 1 or 2 with
                // a modification cause, "7" means any document with a modification cause, and "8"
                // means doc_gubn 1 with surtax_gubn '4' or '5'. Other codes are ignored.
                if (search__doc_gubn == "1" || search__doc_gubn == "2" || search__doc_gubn == "3" || search__doc_gubn == "4")
                {
                    strCondi.Append(" AND doc_gubn = '" + StringLib.AddQuotation(search__doc_gubn) + "' ");
                }
                else if (search__doc_gubn == "5")
                {
                    strCondi.Append(" AND doc_gubn = '1' AND ISNULL(modcause_gubn,'') <> '' ");
                }
                else if (search__doc_gubn == "6")
                {
                    strCondi.Append(" AND doc_gubn = '2' AND ISNULL(modcause_gubn,'') <> '' ");
                }
                else if (search__doc_gubn == "7")
                {
                    strCondi.Append(" AND ISNULL(modcause_gubn,'') <> '' ");
                }
                else if (search__doc_gubn == "8")
                {
                    strCondi.Append(" AND doc_gubn = '1' AND ISNULL(surtax_gubn, '') in('4','5') ");
                }
            }

            if (search__doc_state != "")
            {
                strCondi.Append(" AND doc_state = '" + StringLib.AddQuotation(search__doc_state) + "' ");
            }

            if (search__proc_state != "")
            {
                strCondi.Append(" AND proc_state = '" + StringLib.AddQuotation(search__proc_state) + "' ");
            }


            if (search__read_state != "")
            {
                // A null read_state counts as '0', so searching for "0" also finds rows where it
                // was never set; print_state below works the same way.
                strCondi.Append(" AND ISNULL(read_state,'0') = '" + StringLib.AddQuotation(search__read_state) + "' ");
            }

            if (search__print_state != "")
            {
                strCondi.Append(" AND ISNULL(print_state,'0') = '" + StringLib.AddQuotation(search__print_state) + "' ");
            }

            if (search__doc_user.Trim() != "")
            {
                strCondi.Append(" AND last_id = '" + StringLib.AddQuotation(search__doc_user) + "' ");
            }

            //임시저장 건 제외
            strCondi.Append(" AND proc_state <> '' ");

            return strCondi.ToString();
        }
        
        /// <summary>
        /// 해시테이블을 SQL Order By 조건절로 변환하여 반환(세금계산서 테이블 Alias: m)
        /// </summary>
        /// <param name="hDocData">조건</param>
        /// <returns></returns>
        public string MakeOrderBy(drabetroHashtable hDocData)
        {
            // Builds the ORDER BY clause from orderby__ordname and orderby__ordtype, falling back
            // to dp_date DESC.
            string strOrderBy = "";

            if (hDocData.GetString("orderby__ordname").Trim() != "")
            {
                string ord_name = hDocData["orderby__ordname"].ToString();
                // "WDATE" in any case is mapped to the dp_date column.
                if (ord_name.Trim().ToUpper() == "WDATE") { ord_name = "dp_date"; }
                // Only names made of letters, digits, underscore and dot are accepted; any other
                // name yields no clause and the default order is used.
                if (Regex.IsMatch(ord_name.Trim(), @"^[A-Za-z0-9_\.]+$"))
                {
                    strOrderBy = " ORDER BY " + StringLib.AddQuotation(ord_name.Trim()) + " ";
                    string ord_type = hDocData.GetString("orderby__ordtype").Trim();
                    // The direction is kept only if it is ASC or DESC in any case, e.g. "desc"
                    // gives ORDER BY firm_name desc; anything else leaves the database default
                    // ascending order.
                    strOrderBy = strOrderBy + " " + (ord_type.ToUpper() == "ASC" || ord_type.ToUpper() == "DESC" ? ord_type : "");
                }
            }

            if (strOrderBy.Trim() == "")
            {
                strOrderBy = " ORDER BY dp_date DESC ";
            }
            return strOrderBy;
        }

        /// <summary>
        /// 해시테이블을 SQL Limit 조건절로 변환하여 반환(세금계산서 테이블 Alias: m)
        /// </summary>
        /// <param name="hDocData">조건</param>
        /// <returns></returns>
        public string MakeLimit(drabetroHashtable hDocData)
        {
            // Returns a WHERE over an outer query aliased A with a RowNumber column, or an empty
            // string when page__lines is blank or either value is not an integer.
            string strLimite = "";
            if (hDocData.GetString("page__lines").Trim() == "") { return strLimite; }

            string lines = hDocData.GetString("page__lines").Trim();
            string page = hDocData.GetString("page__pg").Trim();
            // A blank or "0" page means the first page.
            if (page == "" || page == "0") { page = "1"; }

            int iLines, iPage;
            if (!int.TryParse(lines, out iLines) || !int.TryParse(page, out iPage)) { return strLimite; }

            strLimite = " WHERE A.RowNumber > " + lines + " * (" + page + " - 1)  AND A.RowNumber <= " + lines + " * " + page;

            return strLimite;
        }

        /// <summary>
        /// 계산서 이미지 생성 
        /// </summary>
        /// <param name="taxImgBase64">세금계산서 문서구분 </param>
        /// <returns></returns>
        public ProcReturnInfo MakeImg(ref List<Dictionary<string, string>> taxImgBase64)
        {
            // Turns each image descriptor into a ROWS element with CDATA columns and returns the
            // concatenated fragment as a string; the fragment has no single root element.
            ProcReturnInfo ReturnValue = this.InitProcReturnInfo();
            
            if (taxImgBase64.Count == 0) {
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = "유효하지 않은 입력 데이터입니다.";
                return ReturnValue;
            };

            System.Text.StringBuilder xml = new System.Text.StringBuilder();

            // Only the first dictionary is checked for entries; every dictionary must contain all
            // five keys read below, or the indexer throws.
            if (taxImgBase64[0].Count > 0)
            {
                //응답데이터
                for (int i = 0; i < taxImgBase64.Count; i++)
                {
                    Dictionary<string, string> oDic = taxImgBase64[i];

                    xml.Append("<ROWS>\n");
                    xml.Append("<COLUMN NAME=\"doc_gubn\"><![CDATA[" + oDic["doc_gubn"] + "]]></COLUMN>\n");
                    xml.Append("<COLUMN NAME=\"img_Name\"><![CDATA[" + oDic["img_Name"] + "]]></COLUMN>\n");
                    xml.Append("<COLUMN NAME=\"img_url\"><![CDATA[" + oDic["img_url"] + "]]></COLUMN>\n");
                    xml.Append("<COLUMN NAME=\"img_width\"><![CDATA[" + oDic["img_width"] + "]]></COLUMN>\n");
                    xml.Append("<COLUMN NAME=\"img_height\"><![CDATA[" + oDic["img_height"] + "]]></COLUMN>\n");
                    xml.Append("</ROWS>\n");
                }

                ReturnValue.Result = true;
                ReturnValue.ReturnValue = xml.ToString();
                return ReturnValue;
            }
            else
            {
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = "데이터가 존재하지 않습니다.";
                return ReturnValue;
            }
            
        }

        /// <summary>
        /// 임시 이미지 폴더 삭제
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo DelImg(string file_name)
        {
            // Deletes each ';'-separated file name resolved against m_TaxTmpImgPath, skipping any
            // name whose full path falls outside the folder of that path.
            ProcReturnInfo ReturnValue = new ProcReturnInfo();

            try
            {
                string[] strAry = file_name.Split(';');
                // Appending "_" before taking the directory name gives the folder itself when
                // m_TaxTmpImgPath ends with a separator, and its parent folder when it is a
                // file-name prefix.
                string sImgDir = Path.GetDirectoryName(Path.GetFullPath(m_TaxTmpImgPath + "_"));
                // The trailing separator stops a sibling folder whose name starts with the same
                // text from passing the StartsWith check.
                if (!sImgDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    sImgDir += Path.DirectorySeparatorChar;
                }
                for (int i = 0; i < strAry.Length; i++)
                {
                    string sFullPath = Path.GetFullPath(m_TaxTmpImgPath + strAry[i]);
                    // Names that resolve outside the image folder, e.g. through "..", are passed
                    // over silently rather than reported.
                    if (!sFullPath.StartsWith(sImgDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // File.Delete does not throw when the file is missing, so names already
                    // removed count as success.
                    System.IO.File.Delete(sFullPath);
                }

                //Image_file 성공 처리
                ReturnValue.IsError = false;
                ReturnValue.ReturnMessage = "성공적으로 처리완료되었습니다.";

            }
            catch(Exception ex)
            {
                // The first failing delete stops the loop; files later in the list are left in
                // place.
                ReturnValue.IsError = true;
                ReturnValue.ReturnMessage = ex.Message;
                
            }
            finally
            {
                this.DisposeClass();
            }
            return ReturnValue;
        }


        /// <summary>
        /// 대량 문서 XML 생성
        /// </summary>
        /// <param name="sSinchNo">신청계좌</param>
        /// <param name="slDocInfo">문서 정보</param>
        /// <returns></returns>
        public ProcReturnInfo MakeXml(string sSinchNo, SortedList slDocInfo)
        {
            // Uses a same-day return flag of false and UTF-8 encoding.
            return this.MakeXml(sSinchNo, slDocInfo, false, "utf-8");
        }

        /// <summary>
        /// 대량 문서 XML 생성
        /// </summary>
        /// <param name="sSinchNo">신청계좌</param>
        /// <param name="slDocInfo">문서 정보</param>
        /// <param name="IsSendReturn">당일돌려보내기여부</param>
        /// <returns></returns>
        public ProcReturnInfo MakeXml(string sSinchNo, SortedList slDocInfo, bool IsSendReturn)
        {
            // Keeps the caller's same-day return flag and uses UTF-8 encoding.
            return this.MakeXml(sSinchNo, slDocInfo, IsSendReturn, "utf-8");
        }
    }
}
