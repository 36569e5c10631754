/*
 * Builds SQL Server queries that list documents for one side of a sale and returns the rows as a
 * DataTable inside a ProcReturnInfo. Each method picks its tables from sBuyGubn: "0" selects the
 * DOC_ tables, and any other value, including null, selects the BUYDOC_ tables. The list methods
 * turn hDocData into condition, ordering and limit text through MakeCondition, MakeOrderBy and
 * MakeLimit. They run the finished text through DbUtil.fnGetDataSet on the shared sqlConn and then
 * fill a placeholder acckey column in C#. On a database error a method returns early with IsError,
 * the message and the query text set, and Result left as InitProcReturnInfo produced it.
 */
using System;
using System.Data;
using DRABETRO.CommonLibrary;
using System.Diagnostics;
using System.Text;

namespace DRABETRO.AlriLia.ClassLibrary
{
	/// <summary>
	/// 문서 클래스입니다.
	/// </summary>
	public partial class clsDocument : clsBaseClass
	{

        /// <summary>
        /// Returns the main document list with display labels, national tax service (NTS)
        /// transmission columns and a computed acckey per row. The query is one derived table A
        /// that numbers rows with ROW_NUMBER. Optional NTS-state predicates are added after the
        /// main condition, and Limit and a final ordering are applied outside A.
        /// </summary>
        public ProcReturnInfo GetList(String sBuyGubn, drabetroHashtable hDocData)

        {
            ProcReturnInfo procReturn = InitProcReturnInfo();

            // The same comparison is repeated for every table name, so a null or unexpected
            // sBuyGubn consistently lands on the BUYDOC_ tables rather than mixing the two sides.
            String MasterTable = (sBuyGubn == "0") ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
            String SlaveTable = (sBuyGubn == "0") ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;
            String NtsTable = (sBuyGubn == "0") ? DOC_NTSTAXINVOICE_TABLE : BUYDOC_NTSTAXINVOICE_TABLE;
            // These column names are spliced straight into the SELECT list. The caller therefore
            // always gets the counterparty name and registration number, whichever side is
            // queried. ByWriteTitle becomes the label for read_state '2'.
            String WiseKeyName = (sBuyGubn == "0") ? "firm_name" : "provider_firm_name";
            String WiseBizNo = (sBuyGubn == "0") ? "regist_no" : "provider_regist_no";
            String ByWriteTitle = (sBuyGubn == "0") ? "역발행" : "정발행";

            String ntstax_groupkey = "";
            // The non-"0" side selects a constant 0 under the same alias, so the DataTable has the
            // same columns for both sides and callers can read ntstax_groupkey and ntstax_pairkey
            // unconditionally.
            if(sBuyGubn == "0")
            { 
                ntstax_groupkey = " ntstax_groupkey, ";
            }
            else
            {
                ntstax_groupkey = " 0 AS ntstax_groupkey, "; 
            }
            String ntstax_pairkey = "";
            if (sBuyGubn == "0")
            {
                ntstax_pairkey = " ntstax_pairkey, ";
            }
            else
            {
                ntstax_pairkey = " 0 AS ntstax_pairkey, ";
            }

            // Only this method passes sBuyGubn to MakeCondition. The result is placed after "
            // WHERE " with no other wrapping, so it must be bare predicates. An empty or
            // whitespace-only result means no WHERE clause at all.
            String Cond = MakeCondition(hDocData, sBuyGubn);
            String OrderBy = MakeOrderBy(hDocData);
            String Limit = MakeLimit(hDocData);

            // The clause ends up inside ROW_NUMBER() OVER(...), so a non-empty value must be a
            // full ORDER BY clause like the default. When it mentions dockey in any case, the
            // whole clause is uppercased and DOCKEY becomes m.dockey. For example, " order by
            // dockey asc " turns into " ORDER BY m.dockey ASC ". This qualification is needed
            // because the joined subquery s also exposes a dockey column, and an unqualified
            // reference would be ambiguous.
            if (OrderBy.Trim() == "")
                OrderBy = " ORDER BY dp_date DESC ";
            else if (OrderBy.Trim().ToUpper().Contains("DOCKEY") == true)
                OrderBy = OrderBy.ToUpper().Replace("DOCKEY", "m.dockey");

            // The item column shows the detail text for doc_gubn '3': a null becomes '-', and text
            // longer than 16 characters keeps its first 16 followed by '...'. Any other kind shows
            // the first item row by sid, or '-' if none exists. proc_state combines doc_state
            // N/U/D with proc_state W/S/D/O/F, and any other pair gives '-'. For 'S', a NULL
            // failreson_statuscode, which also covers documents with no NTS row, selects the
            // provisional label. For example, N/S with read_state '1' and no NTS row gives '임시발행'.
            // sendkey is exposed only for non-'D' documents in S, O or F that have a non-empty
            // key.
            String sQuery = "SELECT RowNumber, * FROM "
                + "     ( SELECT " +
                        "      m.dockey,   " +
                        "       dp_date as wdate,   " +
                        "       (CASE doc_gubn WHEN '3'   " +
                        "	    THEN (CASE WHEN LEN(ISNULL(detail,'-')) > 16   " +
                        "			    THEN SUBSTRING(ISNULL(detail,'-'), 1, 16) + '...'   " +
                        "			    ELSE ISNULL(detail,'-') END)   " +
                        "	    ELSE ISNULL((SELECT TOP 1 item FROM " + SlaveTable + " WHERE dockey = m.dockey ORDER BY sid), '-' ) END) AS item,   " +
                        "       " + WiseKeyName + ",   " +
                        "       " + WiseBizNo + ",   " +
                        "       m.bill_no ,   " +
                        "       REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(tot_amt,0)),1),'.00','') AS tot_amt,   " +
                        "       (CASE doc_gubn WHEN '1' THEN CASE ISNULL(surtax_gubn, '') WHEN '4' THEN CASE ISNULL(modcause_gubn,'') WHEN '' THEN '위수탁세금계산서' ELSE '수정위수탁세금계산서' END " +
                        "                                                               WHEN '5' THEN CASE ISNULL(modcause_gubn,'') WHEN '' THEN '위수탁세금계산서' ELSE '수정위수탁세금계산서' END " +
                        "                                                                ELSE CASE ISNULL(modcause_gubn,'') WHEN '' THEN '세금계산서' ELSE '수정세금계산서' END END " +
                        "                    WHEN '2' THEN CASE ISNULL(modcause_gubn,'') WHEN '' THEN '계산서' ELSE '수정계산서' END  " +
                        "                    WHEN '3' THEN '입금표'  " +
                        "                    WHEN '4' THEN '거래명세서'  " +
                        "                    ELSE '-' END) as doc_gubn,  " +
                        "      (CASE  " +                     
                        "	WHEN doc_state = 'N' AND proc_state = 'W'  " +
                        "		THEN '저장'  " +
                        "	WHEN doc_state = 'N' AND proc_state = 'S'  " +
                        "		THEN (CASE ISNULL(read_state,'0') WHEN '2' THEN '대기' ELSE (CASE WHEN s.failreson_statuscode is null THEN '임시발행' ELSE '발행' END) END) " +
                        "	WHEN doc_state = 'N' AND proc_state = 'D'  " +
                        "		THEN '폐기'  " +
                        "	WHEN doc_state = 'N' AND proc_state = 'O'  " +
                        "		THEN '승인'  " +
                        "	WHEN doc_state = 'N' AND proc_state = 'F'  " +
                        "		THEN '반려'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'W'  " +
                        "		THEN '수정저장'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'S'  " +
                        "		THEN (CASE WHEN s.failreson_statuscode is null THEN '수정임시발행' ELSE '발행' END) " +
                        "	WHEN doc_state = 'U' AND proc_state = 'D'  " +
                        "		THEN '수정폐기'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'O'  " +
                        "		THEN '수정승인'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'F'  " +
                        "		THEN '수정반려'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'W'  " +
                        "		THEN '폐기미발행'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'S'  " +
                        "		THEN '폐기발행'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'D'  " +
                        "		THEN '폐기'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'O'  " +
                        "		THEN '폐기승인'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'F'  " +
                        "		THEN '폐기반려' ELSE '-'  " +
                        "	END) as proc_state,  " +
                        "	(CASE ISNULL(read_state,'0') WHEN '0' THEN '미열람' WHEN '1' THEN '열람' WHEN '2' THEN '" + ByWriteTitle + "' ELSE '-' END) as read_state,  " +
                        "	(CASE ISNULL(print_state,'0') WHEN '0' THEN '미인쇄' WHEN '1' THEN '거래처인쇄' WHEN '2' THEN '사용자인쇄' WHEN '3' THEN '전체인쇄' ELSE '-' END) as print_state,  " +
                        "	(CASE WHEN doc_state <> 'D' AND (proc_state = 'S' OR proc_state = 'O' OR proc_state = 'F') AND ISNULL(sendkey,'') <> '' THEN sendkey ELSE '' END) as sendkey, " +
                        "	CONVERT(VARCHAR(10), stime, 102) as stime,  " +
                        "	doc_gubn as doc_gubn_code,  " +
                        "	proc_state as proc_state_code,  " +
                        "	gkey,  " +
                        "	pkey,  " +
                        "	(SELECT dockey FROM " + MasterTable + " WHERE pkey = m.dockey) AS subkey,  " +
                        "	(SELECT doc_gubn FROM " + MasterTable + " WHERE dockey = m.pkey) AS p_doc_gubn,  " +
                        "	doc_state AS doc_state_code,  " +
                        "	okfail_memo,  " +
                        "   m.ntstax_doctype,  " +
                        "   modcause_gubn, "+ntstax_groupkey+ntstax_pairkey+
                        "      s.issue_id AS NTS_issue_id,  " +
                        "      s.create_time AS NTS_create_time,  " +
                        "      s.procresult_time AS NTS_procresult_time,   " +
                        "      s.refsubmit_id AS NTS_refsubmit_id,  " +
                        "      s.receipt_id AS NTS_receipt_id,  " +
                        "      s.ntsrespon_time AS NTS_ntsrespon_time,  " +
                        "      s.return_state AS NTS_return_state,  " +
                        "      s.process_statuscode AS NTS_process_statuscode,  " +
                        "      s.failreson_statuscode AS NTS_result_statuscode,  " +
                        "      dtime,  " +
                        "      last_time,  " +
                        "      apireq_gubn, ";

            // Only the DOC_ master table gets the cnsgn_gubn code mapped to labels, with '0', null
            // or unknown mapping to ''. The other table gets an empty literal under the same name,
            // using SQL Server's alias = expression form, so the column set stays identical.
            if(MasterTable.Equals(DOC_MASTER_TABLE) == true)
            {
                sQuery = sQuery +
                         "     (CASE ISNULL(cnsgn_gubn, '0') WHEN '1' THEN '위탁자' WHEN '2' THEN '수탁자' ELSE '' END) AS cnsgn_gubn,";
            }
            else
            {
                sQuery = sQuery +
                        "     cnsgn_gubn = '',";
            }

           // Amounts go through MONEY and CONVERT style 1, which adds thousands separators and two
           // decimals; then '.00' is stripped. For example, 1234567 becomes '1,234,567.00' and
           // then '1,234,567', while 1234.5 stays '1,234.50'. The NTS subquery groups by dockey
           // with MAX on every column, so at most one NTS row joins each document. The LEFT OUTER
           // JOIN keeps documents that have no NTS rows, with their s columns NULL.
           sQuery += "     m.issue_id AS MST_issue_id, " +
                     "     CASE mng_selgubn WHEN '2' THEN mng_email2 ELSE mng_email END AS mng_email, " +
                     "     (SELECT COUNT(*) FROM attachfile WHERE buy_gubn = '" + (sBuyGubn ?? "").Replace("'", "''") + "' AND dockey = m.dockey) AS attach_cnt, " +
                     "     taxasp_email, " +
                     "     '' AS acckey, "+
                     "     REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(svc_amt,0)),1),'.00','') AS svc_amt, " +
                     "     REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(tax_amt,0)),1),'.00','') AS tax_amt, " +
                     "     ROW_NUMBER() OVER (" + OrderBy + ") AS RowNumber  " +
                     " FROM " + MasterTable + " AS m " +
                     " LEFT OUTER JOIN " + //nts정보
                     "  (SELECT ISNULL(MAX(issue_id),'') AS issue_id,  " +
                     "       	 MAX(create_time) as create_time, " +
                     "	    MAX(procresult_time) as procresult_time, " +
                     "	    MAX(refsubmit_id) as refsubmit_id, " +
                     "	    MAX(receipt_id) as receipt_id, " +
                     "	    MAX(ntsrespon_time) as ntsrespon_time, " +
                     "	    ISNULL(MAX(return_state),'') as return_state, " +
                     "	    ISNULL(MAX(process_statuscode),'') as process_statuscode, " +
                     "	    MAX(failreson_statuscode) as failreson_statuscode, " +
                     "	    dockey   " +
                     "   FROM " + NtsTable + ""+
                     "   GROUP BY dockey) s on s.dockey = m.dockey " +
                      (Cond.Trim() != "" ? " WHERE " + Cond : "");

            //국세청전송상테 condition
            if (hDocData.GetString("search__NTS_return_state") != null && hDocData.GetString("search__NTS_return_state").Trim() != "")
            {
                // The NTS-state predicate is appended after the WHERE clause already built from
                // Cond. " AND " joins it to that clause when Cond is non-empty. Codes other than
                // the six listed add nothing.
                switch (hDocData.GetString("search__NTS_return_state").Trim())
                {
                    // ISNULL is applied again here because a document with no NTS row gets NULL
                    // from the LEFT JOIN, not the '' that the subquery's own ISNULL produces
                    // inside a group. Both cases count as waiting.
                    case "00":  //대기
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " ISNULL(s.issue_id,'') = '' ";
                        break;
                    // An empty or NULL process_statuscode separates received or in-progress rows
                    // from ones that already carry a processing result.
                    case "10": //접수
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '1' AND ISNULL(s.process_statuscode,'') = '' ";
                        break;
                    case "20": //처리중
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '2' AND ISNULL(s.process_statuscode,'') = '' ";
                        break;
                    // Completion requires all three values together. A return_state '3' row with
                    // any other status or result code falls into one of the two error filters
                    // instead.
                    case "31": //완료
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '3' AND s.process_statuscode = '01' AND s.failreson_statuscode = 'SUC001' ";
                        break;
                    case "32": //작성오류
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '3' AND s.process_statuscode = '02' ";
                        break;
                    // A NULL failreson_statuscode never satisfies <>, so return_state '3' rows
                    // without a result code are excluded here.
                    case "33": //전송오류
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '3' AND s.failreson_statuscode <> 'SUC001' ";
                        break;
                    default:
                        break;
                }

            }

            // Limit is appended after the alias A, where RowNumber is already a plain column. SQL
            // Server cannot reference a window function result in the WHERE of the SELECT that
            // computes it.
            sQuery += ") A " + Limit;

            // The outer SELECT needs its own ORDER BY; without it SQL Server may return rows in
            // any order despite the numbering inside A.
            sQuery += " ORDER BY A.RowNumber ASC ";

            DataSet ds = new DataSet();
            // fnGetDataSet reports success as the string "1". Any other string is treated as the
            // error text and stored in SqlMessage below.
            String dbRet = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref ds);


            if (dbRet.Trim() != "1")
            {
                procReturn.IsError = true;
                procReturn.ReturnMessage = "문서 목록 검색 도중 오류가 발생하였습니다.";
                procReturn.SqlQuery = sQuery;
                procReturn.SqlMessage = dbRet;

                // The event log entry is written only when m_IsWriteEventLog is exactly "1". It
                // carries the full query text and database message under the "AlriLiaApi" source.
                if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                {
                    string sBody = "clsDocument>GetList_Exception : \n" +
                        "ReturnMessage : 문서 목록 검색 도중 오류가 발생하였습니다.\n" +
                        "SqlQuery : " + sQuery + "\n" +
                        "SqlMessage : " + dbRet;
                    EventLog.WriteEntry("AlriLiaApi", sBody);
                }
                return procReturn;
            }


            // acckey was selected as an empty literal so the DataTable already has that column.
            // Assigning to a column a DataTable does not contain throws ArgumentException. The
            // value is computed per row from m_SinchNo, sBuyGubn and the trimmed dockey.
            int iRow = ds.Tables[0].Rows.Count;

            for (int i = 0; i < iRow; i++)
            {
                ds.Tables[0].Rows[i]["acckey"] =  MakeDocAccKey(this.m_SinchNo, sBuyGubn, ds.Tables[0].Rows[i]["dockey"].ToString().Trim());
            }

            // Result is set to true only here, after every row's acckey has been filled.
            procReturn.Result = true;
            procReturn.ReturnValue = (System.Data.DataTable)ds.Tables[0];

            return procReturn;

        }



        /// <summary>
        /// Returns an issue-history list from the master table alone, with no NTS join. tot_amt is
        /// returned as a number rather than formatted text, and the send time is exposed as sdate.
        /// MakeCondition is called without sBuyGubn.
        /// </summary>
        public ProcReturnInfo GetHistory(String sBuyGubn, drabetroHashtable hDocData)

        {
            ProcReturnInfo procReturn = InitProcReturnInfo();

            String MasterTable = (sBuyGubn == "0") ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
            String SlaveTable = (sBuyGubn == "0") ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;
            String WiseKeyName = (sBuyGubn == "0") ? "firm_name" : "provider_firm_name";
            String WiseBizNo = (sBuyGubn == "0") ? "regist_no" : "provider_regist_no";
            String ByWriteTitle = (sBuyGubn == "0") ? "역발행" : "정발행";

            String Cond = MakeCondition(hDocData);
            String OrderBy = MakeOrderBy(hDocData);
            String Limit = MakeLimit(hDocData);

            // Unlike GetList, any dockey mentioned by MakeOrderBy is not qualified. This works
            // here because m is the only source in the FROM clause.
            if (OrderBy.Trim() == "")
                OrderBy = " ORDER BY dp_date DESC ";

            // dockey DESC is appended after any ordering as a tie-breaker, so documents with the
            // same dp_date still get a stable RowNumber. For example, two rows on one dp_date with
            // dockeys 12 and 15 are numbered 15 first. This relies on OrderBy always holding a
            // full ORDER BY clause, which the default above guarantees when MakeOrderBy returns
            // nothing.
            OrderBy += ", dockey DESC ";

            // The status labels here do not depend on NTS data. N/S shows the read_state '2' label
            // or '발행', U/S always shows '수정발행', and W shows '미발행' instead of the saved label used
            // by GetList.
            String sQuery = "SELECT RowNumber, * FROM "
                + "     ( SELECT " +
                        "      dockey,   " +
                        "       dp_date as wdate,   " +
                        "       (CASE doc_gubn WHEN '3'   " +
                        "	    THEN (CASE WHEN LEN(ISNULL(detail,'-')) > 16   " +
                        "			    THEN SUBSTRING(ISNULL(detail,'-'), 1, 16) + '...'   " +
                        "			    ELSE ISNULL(detail,'-') END)   " +
                        "	    ELSE ISNULL((SELECT TOP 1 item FROM " + SlaveTable + " WHERE dockey = m.dockey ORDER BY sid), '-' ) END) AS item,   " +
                        "       " + WiseKeyName + ",   " +
                        "       " + WiseBizNo + ",   " +
                        "       ISNULL(tot_amt,0) AS tot_amt,   " +
                        "       (CASE doc_gubn WHEN '1' THEN CASE ISNULL(surtax_gubn, '') WHEN '1' THEN CASE ISNULL(modcause_gubn,'') WHEN '' THEN '세금계산서' ELSE '수정세금계산서' END" +
                        "                                                               WHEN '4' THEN CASE ISNULL(modcause_gubn,'') WHEN '' THEN '위수탁세금계산서' ELSE '수정위수탁세금계산서' END " +
                        "                                                                WHEN '5' THEN CASE ISNULL(modcause_gubn,'') WHEN '' THEN '위수탁세금계산서' ELSE '수정위수탁세금계산서' END END" +
                        "                    WHEN '2' THEN CASE modcause_gubn WHEN '' THEN '계산서' ELSE '수정계산서' END  " +
                        "                    WHEN '3' THEN '입금표'  " +
                        "                    WHEN '4' THEN '거래명세서'  " +
                        "                    ELSE '-' END) as doc_gubn,  " +
                        "      (CASE  " +                      
                        "	WHEN doc_state = 'N' AND proc_state = 'W'  " +
                        "		THEN '미발행'  " +
                        "	WHEN doc_state = 'N' AND proc_state = 'S'  " +
                        "		THEN (CASE ISNULL(read_state,'0') WHEN '2' THEN '대기' ELSE '발행' END) " +
                        "	WHEN doc_state = 'N' AND proc_state = 'D'  " +
                        "		THEN '폐기'  " +
                        "	WHEN doc_state = 'N' AND proc_state = 'O'  " +
                        "		THEN '승인'  " +
                        "	WHEN doc_state = 'N' AND proc_state = 'F'  " +
                        "		THEN '반려'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'W'  " +
                        "		THEN '수정미발행'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'S'  " +
                        "		THEN '수정발행'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'D'  " +
                        "		THEN '수정폐기'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'O'  " +
                        "		THEN '수정승인'  " +
                        "	WHEN doc_state = 'U' AND proc_state = 'F'  " +
                        "		THEN '수정반려'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'W'  " +
                        "		THEN '폐기미발행'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'S'  " +
                        "		THEN '폐기발행'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'D'  " +
                        "		THEN '폐기'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'O'  " +
                        "		THEN '폐기승인'  " +
                        "	WHEN doc_state = 'D' AND proc_state = 'F'  " +
                        "		THEN '폐기반려' ELSE '-'  " +
                        "	END) as proc_state,  " +
                        "	(CASE ISNULL(read_state,'0') WHEN '0' THEN '미열람' WHEN '1' THEN '열람' WHEN '2' THEN '" + ByWriteTitle + "' ELSE '-' END) as read_state,  " +
                        "	(CASE ISNULL(print_state,'0') WHEN '0' THEN '미인쇄' WHEN '1' THEN '거래처인쇄' WHEN '2' THEN '사용자인쇄' WHEN '3' THEN '전체인쇄' ELSE '-' END) as print_state,  " +
                        "	CONVERT(VARCHAR(10), stime, 102) as sdate,  " +
                        "	doc_gubn as doc_gubn_code,  " +
                        "	okfail_memo,  " +
                        "     (SELECT COUNT(*) FROM attachfile WHERE buy_gubn = '" + (sBuyGubn ?? "").Replace("'", "''") + "' AND dockey = m.dockey) AS attach_cnt,  " +
                        "   taxasp_email, " +
                        "   '' AS acckey, "+
                        "     ROW_NUMBER() OVER (" + OrderBy + ") AS RowNumber  " +
                        " FROM " + MasterTable + " AS m " +
                         (Cond.Trim() != "" ? " WHERE " + Cond : "") + ") A " + Limit;
                        
            DataSet ds = new DataSet();
            String dbRet = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref ds);

            // The failure path matches GetList but writes no event log entry.
            if (dbRet.Trim() != "1")
            {
                procReturn.IsError = true;
                procReturn.ReturnMessage = "문서 발행내역 검색 도중 오류가 발생하였습니다.";
                procReturn.SqlQuery = sQuery;
                procReturn.SqlMessage = dbRet;
                return procReturn;
            }


            int iRow = ds.Tables[0].Rows.Count;

            for (int i = 0; i < iRow; i++)
            {
                // Fills the placeholder acckey column the same way as GetList, so all three list
                // methods produce keys in one format.
                ds.Tables[0].Rows[i]["acckey"] = MakeDocAccKey(this.m_SinchNo, sBuyGubn, ds.Tables[0].Rows[i]["dockey"].ToString().Trim());
            }

            procReturn.Result = true;
            procReturn.ReturnValue = (System.Data.DataTable)ds.Tables[0];

            return procReturn;

        }


        /// <summary>
        /// Returns a detail list that carries both the receiver and provider names and registration
        /// numbers plus mng_name, with NTS columns but no status labels. It uses the one-argument
        /// MakeCondition and the same NTS-state filter as GetList.
        /// </summary>
        public ProcReturnInfo GetDetailsList(String sBuyGubn, drabetroHashtable hDocData)
        { 
            ProcReturnInfo procReturn = InitProcReturnInfo();
            
            String MasterTable = (sBuyGubn == "0") ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
            String SlaveTable = (sBuyGubn == "0") ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;
            String NtsTable = (sBuyGubn == "0") ? DOC_NTSTAXINVOICE_TABLE : BUYDOC_NTSTAXINVOICE_TABLE;

            // As in GetList, the non-"0" side selects a constant 0 so both sides return the same
            // columns.
            String ntstax_groupkey = "";
            if (sBuyGubn == "0")
            {
                ntstax_groupkey = " ntstax_groupkey, ";
            }
            else
            {
                ntstax_groupkey = " 0 AS ntstax_groupkey, ";
            }
            String ntstax_pairkey = "";
            if (sBuyGubn == "0")
            {
                ntstax_pairkey = " ntstax_pairkey, ";
            }
            else
            {
                ntstax_pairkey = " 0 AS ntstax_pairkey, ";
            }

            String Cond = MakeCondition(hDocData);
            String OrderBy = MakeOrderBy(hDocData);
            String Limit = MakeLimit(hDocData);

            // The same dockey qualification as GetList is applied, because the NTS subquery s
            // joined below also exposes dockey.
            if (OrderBy.Trim() == "")
                OrderBy = " ORDER BY dp_date DESC ";
            else if (OrderBy.Trim().ToUpper().Contains("DOCKEY") == true)
                OrderBy = OrderBy.ToUpper().Replace("DOCKEY", "m.dockey");

            // m.dockey DESC breaks ties among equal ordering values so RowNumber is stable. It
            // must be qualified here because s has a dockey column too.
            OrderBy += ", m.dockey DESC ";

            // Every non-key column is named directly from MasterTable, so the chosen master table
            // must contain firm_name, regist_no, provider_firm_name, provider_regist_no and
            // mng_name. tot_amt uses the same separator-and-strip formatting as GetList.
            String sQuery = "SELECT RowNumber, * FROM "
                + "     ( SELECT " +
                        "      m.dockey,   " +
                        "       dp_date as wdate,   " +
                        "       (CASE doc_gubn WHEN '3'   " +
                        "	    THEN (CASE WHEN LEN(ISNULL(detail,'-')) > 16   " +
                        "			    THEN SUBSTRING(ISNULL(detail,'-'), 1, 16) + '...'   " +
                        "			    ELSE ISNULL(detail,'-') END)   " +
                        "	    ELSE ISNULL((SELECT TOP 1 item FROM " + SlaveTable + " WHERE dockey = m.dockey ORDER BY sid), '-' ) END) AS item,   " +
                        "	 firm_name,  " +
                        "	 regist_no,  " +
                        "       provider_firm_name,   " +
                        "       provider_regist_no,   " +
                        "       mng_name,   " +
                        "       REPLACE(CONVERT(VARCHAR,CONVERT(MONEY,ISNULL(tot_amt,0)),1),'.00','') AS tot_amt,   " +
                        "       okfail_memo,  " +
                        "   m.ntstax_doctype,  " +
                        "   modcause_gubn, " + ntstax_groupkey + ntstax_pairkey +
                        "      s.issue_id AS NTS_issue_id,  " +
                        "      s.create_time AS NTS_create_time,  " +
                        "      s.procresult_time AS NTS_procresult_time,   " +
                        "      s.refsubmit_id AS NTS_refsubmit_id,  " +
                        "      s.receipt_id AS NTS_receipt_id,  " +
                        "      s.ntsrespon_time AS NTS_ntsrespon_time,  " +
                        "      s.return_state AS NTS_return_state,  " +
                        "      s.process_statuscode AS NTS_process_statuscode,  " +
                        "      s.failreson_statuscode AS NTS_result_statuscode,  " +
                        "      dtime,  " +
                        "      last_time,  " +
                        "      apireq_gubn,  " +
                        "      m.issue_id AS MST_issue_id, " +
                        "      (SELECT COUNT(*) FROM attachfile WHERE buy_gubn = '" + (sBuyGubn ?? "").Replace("'", "''") + "' AND dockey = m.dockey) AS attach_cnt,  " +
                        "      '' AS acckey, "+
                        "      ROW_NUMBER() OVER (" + OrderBy + ") AS RowNumber  " +
                        " FROM " + MasterTable + " AS m " +
                        " LEFT OUTER JOIN " + //nts정보
                        "  (SELECT ISNULL(MAX(issue_id),'') AS issue_id,  " +
                        "       	 MAX(create_time) as create_time, " +
                        "	    MAX(procresult_time) as procresult_time, " +
                        "	    MAX(refsubmit_id) as refsubmit_id, " +
                        "	    MAX(receipt_id) as receipt_id, " +
                        "	    MAX(ntsrespon_time) as ntsrespon_time, " +
                        "	    ISNULL(MAX(return_state),'') as return_state, " +
                        "	    ISNULL(MAX(process_statuscode),'') as process_statuscode, " +
                        "	    MAX(failreson_statuscode) as failreson_statuscode, " +
                        "	    dockey   " +
                        "   FROM " + NtsTable + "" +
                        "   GROUP BY dockey) s on s.dockey = m.dockey " +
                         (Cond.Trim() != "" ? " WHERE " + Cond : "");

            //국세청전송상테 condition
            if (hDocData.GetString("search__NTS_return_state") != null && hDocData.GetString("search__NTS_return_state").Trim() != "")
            {
                // Same six NTS-state codes and predicates as GetList. They are joined with " AND "
                // only when Cond produced a WHERE clause.
                switch (hDocData.GetString("search__NTS_return_state").Trim())
                {
                    case "00":  //대기
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " ISNULL(s.issue_id,'') = '' ";
                        break;
                    case "10": //접수
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '1' AND ISNULL(s.process_statuscode,'') = '' ";
                        break;
                    case "20": //처리중
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '2' AND ISNULL(s.process_statuscode,'') = '' ";
                        break;
                    case "31": //완료
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '3' AND s.process_statuscode = '01' AND s.failreson_statuscode = 'SUC001' ";
                        break;
                    case "32": //작성오류
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '3' AND s.process_statuscode = '02' ";
                        break;
                    case "33": //전송오류
                        if (Cond.Trim() != "")
                        {
                            sQuery += " AND ";
                        }
                        sQuery += " s.return_state = '3' AND s.failreson_statuscode <> 'SUC001' ";
                        break;
                    default:
                        break;
                }

            }


            // Limit is applied to the derived table A, where RowNumber can be referenced.
            sQuery += ") A " + Limit;
            

            DataSet ds = new DataSet();
            // As in the other methods, "1" is the only success value, and any other string is
            // returned to the caller as SqlMessage.
            String dbRet = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref ds);

            if (dbRet.Trim() != "1")
            {
                procReturn.IsError = true;
                procReturn.ReturnMessage = "관련 거래명세 목록 검색 도중 오류가 발생하였습니다.";
                procReturn.SqlQuery = sQuery;
                procReturn.SqlMessage = dbRet;
                return procReturn;
            }


            int iRow = ds.Tables[0].Rows.Count;

            for (int i = 0; i < iRow; i++)
            {
                // acckey is filled after the query because it is computed in C#. The empty literal
                // column selected above is what makes this assignment possible.
                ds.Tables[0].Rows[i]["acckey"] = MakeDocAccKey(this.m_SinchNo, sBuyGubn, ds.Tables[0].Rows[i]["dockey"].ToString().Trim());
            }

            procReturn.Result = true;
            procReturn.ReturnValue = (System.Data.DataTable)ds.Tables[0];

            return procReturn;
        }


        /// <summary>
        /// Returns the item rows of one document from the sales or purchase item table, chosen by
        /// sBuyGubn. sDocKey is passed through StringLib.AddQuotation before being placed in the
        /// WHERE clause.
        /// </summary>
        public ProcReturnInfo GetItems(String sBuyGubn, String sDocKey)
        {
            ProcReturnInfo procReturn = InitProcReturnInfo();

            String SlaveTable = (sBuyGubn == "0") ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;

            // cost treats a missing amount as zero before adding. For example, svc_amt 10000 and
            // tax_amt 1000 give 11000, and a NULL svc_amt with tax_amt 500 gives 500. The raw
            // svc_amt and tax_amt columns are still returned as stored.
            String sQuery = "SELECT  month, day, item, detail, ISNULL(svc_amt,0) + ISNULL(tax_amt,0) AS cost, " +
                            "quantity, price, svc_amt, tax_amt, rmk " +
                            " FROM " + SlaveTable +  
                            "  WHERE dockey = " + StringLib.AddQuotation(sDocKey);

            DataSet ds = new DataSet();
            String dbRet = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref ds);

            // The status string is compared without trimming here, so only an exact "1" counts as
            // success.
            if (dbRet != "1")
            {
                procReturn.IsError = true;
                procReturn.ReturnMessage = "문서 품목 내역 조회 도중 오류가 발생하였습니다.";
                procReturn.SqlQuery = sQuery;
                procReturn.SqlMessage = dbRet;
                return procReturn;
            }
            
            // A document with no item rows still succeeds and returns an empty DataTable.
            procReturn.Result = true;
            procReturn.ReturnValue = (System.Data.DataTable)ds.Tables[0];

            return procReturn;
        }

	}
}
