/*
 * Builds and runs read-only statistics queries over tax-document master and slave tables and
 * returns each result wrapped in a ProcReturnInfo. Most public methods follow one path: start from
 * InitProcReturnInfo, turn optional search and paging keys from a drabetroHashtable into SQL text,
 * run it through DbUtil on the shared sqlConn, and on failure fill IsError, ReturnMessage,
 * SqlQuery and SqlMessage instead of throwing. The statistics methods without the _C suffix read
 * doclstmst and doclstslv and return raw numbers. Their _C partners choose sales or purchase
 * tables from sBuyGubn and return counts and sums as comma-grouped text. Paged list methods run a
 * total-count query before the page query and return both, while GetSummaryDocList depends on
 * GetDocKeyListQuery to turn a mode string into a dockey subquery.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using DRABETRO.CommonLibrary;


namespace DRABETRO.AlriLia.ClassLibrary
{
	/// <summary>
	/// Statistics 에 대한 요약설명입니다.
	/// </summary>
	public class clsStatistics : clsBaseClass
	{
		/// <summary>
		/// Flag string passed to DbUtil.fnGetScalarValue in every total-count step; no other code
		/// in this class reads it.
		/// </summary>
		private string m_IsWriteEventLog;
		/// <summary>
		/// Timeout string passed to fnGetScalarValue in the count steps and to fnGetSingleCol in
		/// GetDocKeyList; the fnGetDataSet calls in this class are made without it.
		/// </summary>
		private string m_DbCommandTimeout;

		/// <summary>
		/// Stores the caller's connection in the inherited sqlConn, which every query method passes
		/// by ref to DbUtil. The constructor neither opens nor checks the connection, so it must
		/// already be usable when the first query method is called.
		/// </summary>
		public clsStatistics(SqlConnection DbConn, string isWriteEventLog, string dbCommandTimeout)
		{
			sqlConn = DbConn;
			m_IsWriteEventLog = isWriteEventLog;
			m_DbCommandTimeout = dbCommandTimeout;
		}


		//----------------------------------------<<
		~clsStatistics()
		{
			// Runs only when the garbage collector finalizes the instance, so DisposeClass is
			// called on the finalizer thread at an unpredictable time rather than right after the
			// last query.
			DisposeClass();
		}

		/// <summary>
		/// Returns one row for each document kind, doc_gubn '1' to '4'. Each row has unread_count
		/// (proc_state 'S' with read_state '0') and write_count (proc_state 'W'), limited to the
		/// current calendar year. ReturnValue is the raw DataTable with integer counts.
		/// </summary>
		public ProcReturnInfo GetStatPendingDocument()
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			// The year bounds come from DateTime.Now and are written as dotted text, so dp_date is
			// compared as a string. The range matches only while dp_date is stored as zero-padded
			// year.month.day text. Rows whose doc_state or proc_state is 'D' are left out of every
			// count.
			string sYearCondition = " AND doc_state != 'D' AND proc_state != 'D'  AND dp_date >= '" + DateTime.Now.Year.ToString() + ".01.01'  AND dp_date <= '" + DateTime.Now.Year.ToString() + ".12.31' ";

			// Each UNION ALL branch is one literal label row with two scalar subqueries. The table
			// therefore always has exactly four rows, in the order 1, 2, 3, 4, even when a kind
			// has no documents. Such a kind shows 0, because COUNT never yields NULL.
			string sQuery = "SELECT " +
							"  '세금계산서' as doc_gubn_name, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '1' AND proc_state = 'S' AND read_state = '0' " + sYearCondition + ") as unread_count, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '1' AND proc_state = 'W' " + sYearCondition + ") as write_count " +
							"UNION ALL " +
							"SELECT " +
							"  '계산서' as doc_gubn_name, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '2' AND proc_state = 'S' AND read_state = '0' " + sYearCondition + ") as unread_count, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '2' AND proc_state = 'W' " + sYearCondition + ") as write_count " +
							"UNION ALL " +
							"SELECT " +
							"  '입금표' as doc_gubn_name, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '3' AND proc_state = 'S' AND read_state = '0' " + sYearCondition + ") as unread_count, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '3' AND proc_state = 'W' " + sYearCondition + ") as write_count " +
							"UNION ALL " +
							"SELECT " +
							"  '거래명세표' as doc_gubn_name, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '4' AND proc_state = 'S' AND read_state = '0' " + sYearCondition + ") as unread_count, " +
							"  (SELECT count(*) as pending_count FROM doclstmst WHERE doc_gubn = '4' AND proc_state = 'W' " + sYearCondition + ") as write_count";

			DataSet ds = new DataSet();
			// fnGetDataSet reports success as the text "1". Any other text counts as failure and
			// is returned as SqlMessage, together with the query that failed.
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sQuery, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "미결 업무 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sQuery;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			// On success only the first table of the DataSet is handed back, so callers receive a
			// DataTable.
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}
		
		/// <summary>
		/// Sales-or-purchase variant of GetStatPendingDocument that adds wait_count (proc_state 'S'
		/// with read_state '2'). It has no year filter, so its counts cover every row that is not
		/// in the 'D' state.
		/// </summary>
		public ProcReturnInfo GetStatPendingDocument_C(string sBuyGubn)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			// Only the exact string "0" selects DOC_MASTER_TABLE; null, empty or any other value
			// selects BUYDOC_MASTER_TABLE.
			string sDocTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;

			string sWhereCondition = "AND doc_state != 'D' AND proc_state != 'D'";

			// Each count is cast to MONEY and formatted with style 1, which adds thousands
			// separators and two decimals, and then '.00' is removed. A count of 1234 becomes
			// "1,234.00" and then "1,234", so these columns are strings, not integers.
			string sQuery = "SELECT " +
							"  '세금계산서' as doc_gubn_name, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '1' AND proc_state = 'S' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '1' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '1' AND proc_state = 'S' AND read_state = '2' " + sWhereCondition + ") as wait_count " +
							"UNION ALL " +
							"SELECT " +
							"  '계산서' as doc_gubn_name, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '2' AND proc_state = 'S' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '2' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '2' AND proc_state = 'S' AND read_state = '2' " + sWhereCondition + ") as wait_count " +
							"UNION ALL " +
							"SELECT " +
							"  '입금표' as doc_gubn_name, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '3' AND proc_state = 'S' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '3' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '3' AND proc_state = 'S' AND read_state = '2' " + sWhereCondition + ") as wait_count " +
							"UNION ALL " +
							"SELECT " +
							"  '거래명세표' as doc_gubn_name, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '4' AND proc_state = 'S' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '4' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"  (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, count(*)),1),'.00','') as pending_count FROM " + sDocTable + " WHERE doc_gubn = '4' AND proc_state = 'S' AND read_state = '2' " + sWhereCondition + ") as wait_count";

			DataSet ds = new DataSet();
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sQuery, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "미결 업무 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sQuery;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}

		//----------------------------------------<<

		public ProcReturnInfo GetStatSummaryByDocument(drabetroHashtable hCstmData)
		{
			// Returns four rows, one per doc_gubn, with eight figures each: customer_count
			// (distinct regist_no), issue and write counts by proc_state, read and unread counts
			// by read_state, and the sums of svc_amt, tax_amt and tot_amt. Callers can limit
			// dp_date through search__wdate1 and search__wdate2.
			ProcReturnInfo Pri = InitProcReturnInfo();

			// Base filter shared by every subquery. The date clauses are appended to this same
			// string, so all subqueries see identical bounds.
			string sWhereCondition = "AND doc_state != 'D' AND proc_state != 'D'";

			// A null hashtable leaves only the base filter. An empty value for either date key
			// skips that bound, so the range can be open at either end.
			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__wdate1") != "")
				{
					// Both bounds are inclusive and compared as text against dp_date, so the
					// caller's date must use the same format as the stored column.
					sWhereCondition += " AND dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			// The doc_gubn numbers and labels are literal columns, so the rows keep the order 1 to
			// 4 and appear even when nothing matches. ISNULL around SUM turns an empty set into 0
			// instead of NULL, and the inner ISNULL adds a NULL amount as 0.
			string sQuery = "SELECT  " + 
							"    1 as doc_gubn, " +
							"    '세금계산서' as doc_gubn_name, " +
							"    (SELECT COUNT(DISTINCT regist_no) FROM doclstmst WHERE doc_gubn = '1' " + sWhereCondition + ") as customer_count, " +
							"   (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '1' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"   (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '1' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"   (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '1' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"   (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '1' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"   (SELECT ISNULL(SUM(ISNULL(svc_amt,0)),0) FROM doclstmst WHERE doc_gubn = '1' " + sWhereCondition + ") as svc_amt, " +
							"   (SELECT ISNULL(SUM(ISNULL(tax_amt,0)),0) FROM doclstmst WHERE doc_gubn = '1' " + sWhereCondition + ") as tax_amt, " +
							"   (SELECT ISNULL(SUM(ISNULL(tot_amt,0)),0) FROM doclstmst WHERE doc_gubn = '1' " + sWhereCondition + ") as tot_amt " +
							"UNION ALL " +
							"SELECT  " +
							"      2 as doc_gubn, " +
							"      '계산서' as doc_gubn_name, " +
							"      (SELECT COUNT(DISTINCT regist_no) FROM doclstmst WHERE doc_gubn = '2' " + sWhereCondition + ") as customer_count, " +
							"     (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '2' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"     (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '2' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"     (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '2' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"     (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '2' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"     (SELECT ISNULL(SUM(ISNULL(svc_amt,0)),0) FROM doclstmst WHERE doc_gubn = '2' " + sWhereCondition + ") as svc_amt, " +
							"     (SELECT ISNULL(SUM(ISNULL(tax_amt,0)),0) FROM doclstmst WHERE doc_gubn = '2' " + sWhereCondition + ") as tax_amt, " +
							"     (SELECT ISNULL(SUM(ISNULL(tot_amt,0)),0) FROM doclstmst WHERE doc_gubn = '2' " + sWhereCondition + ") as tot_amt " +
							"UNION ALL " +
							"SELECT  " +
							"    3 as doc_gubn, " +
							"    '입금표' as doc_gubn_name, " +
							"    (SELECT COUNT(DISTINCT regist_no) FROM doclstmst WHERE doc_gubn = '3' " + sWhereCondition + ") as customer_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '3' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '3' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '3' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '3' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"    (SELECT ISNULL(SUM(ISNULL(svc_amt,0)),0) FROM doclstmst WHERE doc_gubn = '3' " + sWhereCondition + ") as svc_amt, " +
							"    (SELECT ISNULL(SUM(ISNULL(tax_amt,0)),0) FROM doclstmst WHERE doc_gubn = '3' " + sWhereCondition + ") as tax_amt, " +
							"    (SELECT ISNULL(SUM(ISNULL(tot_amt,0)),0) FROM doclstmst WHERE doc_gubn = '3' " + sWhereCondition + ") as tot_amt " +
							"UNION ALL " +
							"SELECT  " +
							"    4 as doc_gubn, " +
							"    '거래명세서' as doc_gubn_name, " +
							"    (SELECT COUNT(DISTINCT regist_no) FROM doclstmst WHERE doc_gubn = '4' " + sWhereCondition + ") as customer_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '4' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '4' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '4' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"    (SELECT COUNT(*) FROM doclstmst WHERE doc_gubn = '4' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"    (SELECT ISNULL(SUM(ISNULL(svc_amt,0)),0) FROM doclstmst WHERE doc_gubn = '4' " + sWhereCondition + ") as svc_amt, " +
							"    (SELECT ISNULL(SUM(ISNULL(tax_amt,0)),0) FROM doclstmst WHERE doc_gubn = '4' " + sWhereCondition + ") as tax_amt, " +
							"    (SELECT ISNULL(SUM(ISNULL(tot_amt,0)),0) FROM doclstmst WHERE doc_gubn = '4' " + sWhereCondition + ") as tot_amt ";

			// Writes the full query text to standard output on every call, before it runs.
			System.Console.WriteLine(sQuery);
			DataSet ds = new DataSet();
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sQuery, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "매출 문서 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sQuery;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}

		/// <summary>
		/// Sales-or-purchase variant of GetStatSummaryByDocument. It also counts proc_state 'O' and
		/// 'F' and read_state '2', and returns every count and sum as comma-grouped text.
		/// </summary>
		public ProcReturnInfo GetStatSummaryByDocument_C(string sBuyGubn, drabetroHashtable hCstmData)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			// Same "0" rule as the other _C methods: any other value reads the purchase master
			// table.
			string sDocTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;

			string sWhereCondition = "AND doc_state != 'D' AND proc_state != 'D'";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			// In a UNION ALL the result columns take their names from the first SELECT, so aliases
			// written in later branches do not rename anything. Callers should read columns by the
			// first branch's names or by position. Each sum passes through ISNULL(SUM(x),0) and
			// then MONEY style 1, so a total of 1500000 appears as "1,500,000" and 1234.5 as
			// "1,234.50".
			string sQuery = "SELECT  " + 
							"    1 as doc_gubn, " +
							"    '세금계산서' as doc_gubn_name, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(DISTINCT regist_no)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' " + sWhereCondition + ") as customer_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' AND proc_state = 'O' " + sWhereCondition + ") as agree_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' AND proc_state = 'F' " + sWhereCondition + ") as reject_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' AND read_state = '2' " + sWhereCondition + ") as reverse_count, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(svc_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' " + sWhereCondition + ") as svc_amt, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tax_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' " + sWhereCondition + ") as tax_amt, " +
							"   (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tot_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '1' " + sWhereCondition + ") as tot_amt " +
							"UNION ALL " +
							"SELECT  " +
							"      2 as doc_gubn, " +
							"      '계산서' as doc_gubn_name, " +
							"      (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(DISTINCT regist_no)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' " + sWhereCondition + ") as customer_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' AND proc_state = 'O' " + sWhereCondition + ") as agree_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' AND proc_state = 'F' " + sWhereCondition + ") as reverse_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' AND read_state = '2' " + sWhereCondition + ") as reverse_count, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(svc_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' " + sWhereCondition + ") as svc_amt, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tax_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' " + sWhereCondition + ") as tax_amt, " +
							"     (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tot_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '2' " + sWhereCondition + ") as tot_amt " +
							"UNION ALL " +
							"SELECT  " +
							"    3 as doc_gubn, " +
							"    '입금표' as doc_gubn_name, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(DISTINCT regist_no)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' " + sWhereCondition + ") as customer_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' AND proc_state = 'O' " + sWhereCondition + ") as agree_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' AND proc_state = 'F' " + sWhereCondition + ") as reject_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' AND read_state = '2' " + sWhereCondition + ") as reverse_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(svc_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' " + sWhereCondition + ") as svc_amt, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tax_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' " + sWhereCondition + ") as tax_amt, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tot_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '3' " + sWhereCondition + ") as tot_amt " +
							"UNION ALL " +
							"SELECT  " +
							"    4 as doc_gubn, " +
							"    '거래명세서' as doc_gubn_name, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(DISTINCT regist_no)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' " + sWhereCondition + ") as customer_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' AND proc_state = 'S' " + sWhereCondition + ") as issue_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' AND proc_state = 'W' " + sWhereCondition + ") as write_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' AND proc_state = 'O' " + sWhereCondition + ") as agree_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' AND proc_state = 'F' " + sWhereCondition + ") as reject_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' AND read_state = '1' " + sWhereCondition + ") as read_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' AND read_state = '0' " + sWhereCondition + ") as unread_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' AND read_state = '2' " + sWhereCondition + ") as reverse_count, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(svc_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' " + sWhereCondition + ") as svc_amt, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tax_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' " + sWhereCondition + ") as tax_amt, " +
							"    (SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, ISNULL(SUM(tot_amt),0)),1),'.00','') FROM " + sDocTable + " WHERE doc_gubn = '4' " + sWhereCondition + ") as tot_amt ";

			// Prints the query to standard output, as the non-_C summary does.
			System.Console.WriteLine(sQuery);
			DataSet ds = new DataSet();
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sQuery, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "매출 문서 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sQuery;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}

		//----------------------------------------<<

		public ProcReturnInfo GetStatListByDocument(drabetroHashtable hCstmData)
		{
			// Returns a page of non-deleted documents, newest dp_date first, plus the total count.
			// The result is an ArrayList holding a DataTable named "document" at index 0 and a
			// drabetroHashtable with "document_total_count" at index 1.
			ProcReturnInfo Pri = InitProcReturnInfo();

			// Starts empty because each appended clause begins with AND and follows the fixed
			// WHERE in both queries. The same string goes into the count query and the page query,
			// so the total matches the unpaged listing.
			string sWhereCondition = "";

			if(hCstmData != null)
			{	
				if(hCstmData.GetString("search__doc_gubn") != "")
				{
					// The doc_gubn filter applies only when search__doc_gubn is non-empty;
					// otherwise all four kinds are listed together.
					sWhereCondition += " AND doc_gubn = '" + StringLib.AddQuotation(hCstmData.GetString("search__doc_gubn")) + "' ";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "' ";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "' ";
				}
			}

			// When this stays empty the outer query has no WHERE and returns every ranked row.
			// Paging starts only when page__lines is non-empty.
			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				// A blank or "0" page number is treated as page 1.
				if(pg == "" || pg == "0")
					pg = "1";
				
				// Worked example: lines "20" and pg "3" give last = 20*3 = 60 and first =
				// (3-1)*20+1 = 41, so the outer WHERE keeps RowNumber 41 to 60 inclusive.
				// Non-numeric text in either key makes int.Parse throw; this step is outside the
				// try block below, so the exception goes to the caller.
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				// A is the alias given to the ranked derived table, so this clause is valid only
				// when appended right after ")A".
				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}

			//총 건 수 검색
			string strQry = "SELECT COUNT(*) AS total FROM doclstmst WHERE doc_state != 'D' AND proc_state != 'D'" + sWhereCondition ;

			// The scalar comes back as text and is parsed as an int. Both a parse failure and an
			// error text returned in place of a number end in the catch, with the count query
			// attached to the result.
			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				total_row = int.Parse(sqlConVal);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록의 총 건 수 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			// The total is stored as an int under "document_total_count". It counts all matching
			// rows, not just the requested page.
			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("document_total_count", total_row);

			// For doc_gubn '3', item shows the detail column; when its DATALENGTH exceeds 16 it is
			// cut to 16 characters plus '...'. Other kinds show one doclstslv item chosen by TOP 1
			// with no ORDER BY, and '-' when none exists. State codes map to display labels, and
			// stime is formatted with style 102. RowNumber is assigned over dp_date descending
			// before the outer page filter applies.
			strQry = "SELECT RowNumber, * FROM " +
				        "(SELECT  "+
					    "  doc_gubn, " +
					    "  dp_date as wdate, " +
					    "  (CASE doc_gubn WHEN '3' THEN " + 
						"       (CASE WHEN DATALENGTH(ISNULL(detail,'-')) > 16 THEN " + 
						"       LEFT(ISNULL(detail,'-'), 16) + '...' ELSE ISNULL(detail,'-') END) " + 
						"       ELSE " + 
						"       ISNULL((SELECT TOP 1 item FROM doclstslv WHERE dockey = m.dockey), '-' ) END) as item, " + 
					    "       firm_name, " +
					    "      ISNULL(tot_amt,0) as tot_amt, " + 
					    "      (CASE proc_state WHEN 'W' THEN '미발행' WHEN 'S' THEN '발행' WHEN 'D' THEN '폐기' ELSE '-' END) as proc_state, " +
					    "      (CASE read_state WHEN '0' THEN '미열람' WHEN '1' THEN '열람' ELSE '-' END) as read_state, " + 
					    "      CONVERT(varchar, stime, 102) as sdate, " +
					    "      ROW_NUMBER() OVER ( ORDER BY dp_date DESC) AS RowNumber " + 
					    "FROM doclstmst AS m WHERE doc_state != 'D' AND proc_state != 'D' " + sWhereCondition +")A " +
				    sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			// Renamed so callers and any serialisation of the table see it as "document".
			ds.Tables[0].TableName = "document";

			// Order matters to callers: index 0 is the page table and index 1 the count hashtable.
			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		/// <summary>
		/// Sales-or-purchase variant of GetStatListByDocument. It also chooses the slave table,
		/// adds labels for the approval and rejection states, and shows a read_state '2' label that
		/// depends on sBuyGubn.
		/// </summary>
		public ProcReturnInfo GetStatListByDocument_C(string sBuyGubn, drabetroHashtable hCstmData)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sDocTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
			// The slave table follows the same "0" rule as the master, so a sales master is always
			// paired with sales lines and a purchase master with purchase lines.
			string sDocSlvTable = sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;

			string sWhereCondition = "";

			if(hCstmData != null)
			{	
				if(hCstmData.GetString("search__doc_gubn") != "")
				{
					sWhereCondition += " AND doc_gubn = '" + StringLib.AddQuotation(hCstmData.GetString("search__doc_gubn")) + "' ";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "' ";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "' ";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}

			//총 건 수 검색
			string strQry = "SELECT REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') AS total FROM " + sDocTable + " WHERE doc_state != 'D' AND proc_state != 'D'" + sWhereCondition ;

			// The count arrives comma-grouped, such as "12,345". AllowThousands with the invariant
			// culture accepts ',' as the group separator and yields 12345, where a plain int.Parse
			// would fail.
			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				total_row = int.Parse(sqlConVal, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록의 총 건 수 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("document_total_count", total_row);

			// Chooses the label shown for read_state '2'; the sales side and the purchase side use
			// different texts.
			string sReverseName = "";
			if(sBuyGubn == "0")
			{
				sReverseName = "역발행";
			}
			else
			{
				sReverseName = "정발행";
			}

			// proc_state labels also depend on read_state. 'W' with read_state '2' shows '-', 'S'
			// with read_state '2' shows a separate label from ordinary 'S', and 'O' and 'F' have
			// their own labels. tot_amt stays numeric here, while the total count returned with it
			// was formatted text before parsing.
			strQry = "SELECT RowNumber, * FROM " +
				        "(SELECT  "+
					    "  doc_gubn, " +
					    "  dp_date as wdate, " +
					    "  (CASE doc_gubn WHEN '3' THEN " + 
						"       (CASE WHEN DATALENGTH(ISNULL(detail,'-')) > 16 THEN " + 
						"       LEFT(ISNULL(detail,'-'), 16) + '...' ELSE ISNULL(detail,'-') END) " + 
						"       ELSE " + 
						"       ISNULL((SELECT TOP 1 item FROM " + sDocSlvTable + " WHERE dockey = m.dockey), '-' ) END) as item, " + 
					    "       firm_name, " +
					    "      ISNULL(tot_amt,0) as tot_amt, " + 
					    "      (CASE proc_state WHEN 'W' THEN CASE read_state WHEN '2' THEN '-' ELSE '미발행' END " +
					    "                        WHEN 'S' THEN CASE read_state WHEN '2' THEN '대기' ELSE '발행' END " +
					    "                        WHEN 'O' THEN '승인' WHEN 'F' THEN '반려' WHEN 'D' THEN '폐기' ELSE '-' END) as proc_state, " +
					    "      (CASE read_state WHEN '0' THEN '미열람' WHEN '1' THEN '열람' WHEN '2' THEN '" + sReverseName + "' ELSE '-' END) as read_state, " + 
					    "      CONVERT(varchar, stime, 102) as sdate, " +
					    "      ROW_NUMBER() OVER ( ORDER BY dp_date DESC) AS RowNumber " + 
					    "FROM " + sDocTable + " AS m WHERE doc_state != 'D' AND proc_state != 'D' " + sWhereCondition +")A " +
				    sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "document";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		//----------------------------------------<<

		public ProcReturnInfo GetStatSummaryByCustomer(drabetroHashtable hCstmData)
		{
			// Groups non-deleted documents by firm_name and regist_no and returns, one page at a
			// time, each group's document count and amount sums. The number of groups is stored
			// under "stat_total_count" and the page table is named "stat".
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__firm_name") != "")
				{
					// The firm filter is exact equality on firm_name, not a LIKE search.
					sWhereCondition += " AND firm_name = '" + StringLib.AddQuotation(hCstmData.GetString("search__firm_name")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}


			//총 건 수 검색  
			string strQry = "SELECT " +
				"   COUNT(*) AS total " +
				"FROM " +
				"     ( " +
				"      SELECT firm_name, regist_no " + 
				"        FROM doclstmst " +
				"       WHERE doc_state != 'D' AND proc_state != 'D'" + sWhereCondition +
				"        GROUP BY firm_name, regist_no " +
				"     ) AS t";

			// The count is of groups, not documents. Two documents with the same firm_name and
			// regist_no count once, while one name with two regist_no values counts twice.
			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				total_row = int.Parse(sqlConVal);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "거래 현황 총 건 수 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("stat_total_count", total_row);

			// customer_key repeats firm_name as a separate column. RowNumber orders groups by
			// firm_name descending, so pages follow reverse name order, and groups that share a
			// name have no fixed order between them.
			strQry = "SELECT RowNumber, * FROM " +
				        "( " + 
				        "SELECT  " +
					    "   firm_name as customer_key,  " +
					    "   firm_name,  " +
					    "   regist_no,  " +
					    "   COUNT(*) as issue_count, " +
					    "   ISNULL(SUM(ISNULL(svc_amt,0)),0) as svc_amt, " +
					    "   ISNULL(SUM(ISNULL(tax_amt,0)),0) as tax_amt, " +
					    "   ISNULL(SUM(ISNULL(tot_amt,0)),0) as tot_amt, " +
					    "   ROW_NUMBER() OVER ( ORDER BY firm_name DESC) AS RowNumber " + 
					    "  FROM doclstmst WHERE doc_state != 'D' AND proc_state != 'D'" + sWhereCondition +
				    " GROUP BY firm_name, regist_no" +
				    ")A" + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "거래 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			// Named "stat", unlike the "document" tables returned by the list methods.
			ds.Tables[0].TableName = "stat";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		/// <summary>
		/// Customer summary for sales or purchase tables. On the purchase side the filter, the
		/// grouping and the ordering use the provider columns.
		/// </summary>
		public ProcReturnInfo GetStatSummaryByCustomer_C(string sBuyGubn, drabetroHashtable hCstmData)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sDocTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;

			// The name and code columns are chosen together so the filter, grouping, ordering and
			// customer_key always refer to the same party.
			string sFirmNameColumn = sBuyGubn == "0" ? "firm_name" : "provider_firm_name";
			string sFirmCodeColumn = sBuyGubn == "0" ? "regist_no" : "provider_regist_no";

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__firm_name") != "")
				{
					sWhereCondition += " AND " + sFirmNameColumn + " = '" + StringLib.AddQuotation(hCstmData.GetString("search__firm_name")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}


			//총 건 수 검색  
			string strQry = "SELECT " +
				"   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') AS total " +
				"FROM " +
				"     ( " +
				"      SELECT " + sFirmNameColumn + ", " + sFirmCodeColumn + 
				"         FROM " + sDocTable +
				"        WHERE doc_state != 'D' AND proc_state != 'D'" + sWhereCondition +
				"        GROUP BY " + sFirmNameColumn + ", " + sFirmCodeColumn + " " +
				"     ) AS t";

			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				// Parsed with AllowThousands because the count query formats the number with comma
				// grouping.
				total_row = int.Parse(sqlConVal, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "거래 현황 총 건 수 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("stat_total_count", total_row);

			// Sums use SUM(ISNULL(x,0)) without an outer ISNULL. A group always has at least one
			// row and each value is already non-null, so the sum is never NULL before formatting.
			strQry = "SELECT RowNumber, * FROM " +
				        "( " + 
				        "SELECT  " +
					    "   " + sFirmNameColumn + " as customer_key,  " + //--혹시 키가 하나 늘어날수도 있으므로 이런식으로 미리 뽑아 놓는다..
					    "   " + sFirmNameColumn + ",  " +
					    "   " + sFirmCodeColumn + ",  " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') as issue_count, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(svc_amt,0))),1),'.00','') as svc_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(tax_amt,0))),1),'.00','') as tax_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(tot_amt,0))),1),'.00','') as tot_amt, " +
					    "   ROW_NUMBER() OVER ( ORDER BY " + sFirmNameColumn + " DESC) AS RowNumber " + 
					    "  FROM " + sDocTable + " WHERE doc_state != 'D' AND proc_state != 'D'" + sWhereCondition +
				    " GROUP BY " + sFirmNameColumn + ", " + sFirmCodeColumn +
				    ")A" + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "거래 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "stat";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		//----------------------------------------<<

		public ProcReturnInfo GetStatListByCustomer(drabetroHashtable hCstmData)
		{
			// Returns slave lines of doc_gubn '4' documents grouped by item and detail, with
			// summed quantity and amounts, filtered by firm_name and m.dp_date. The total under
			// "document_total_count" is the number of such groups.
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__firm_name") != "")
				{
					sWhereCondition += " AND firm_name = '" + StringLib.AddQuotation(hCstmData.GetString("search__firm_name")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					// The date column is qualified with m so the bound applies to the master's
					// dp_date in the join.
					sWhereCondition += " AND m.dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND m.dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}

			//총 건 수 검색
			string strQry = "SELECT " +
				"    COUNT(*) AS total " +
				"FROM " +
				"     ( " +
				"       SELECT " +
				"            s.item, s.detail " +
				"        FROM doclstmst AS m, doclstslv AS s " +
				"        WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D' " + sWhereCondition +
				"       GROUP BY s.item, s.detail " +
				"     ) AS t";

			// The count query uses the same join, filters and grouping as the page query, so the
			// total equals the number of item-and-detail rows across all pages.
			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				total_row = int.Parse(sqlConVal);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록의 총 건 수 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("document_total_count", total_row);


			// tot_amt is the svc_amt sum plus the tax_amt sum, not a stored total. Lines with svc
			// 1000 and 2000 and tax 100 and 200 give tot_amt 3300. The inner join on dockey leaves
			// out documents that have no slave lines.
			strQry = "SELECT RowNumber, * FROM " +
				        "( " +
				        "SELECT  " +
					    "   s.item as item_key,  " +
					    "   s.item,  " +
					    "   s.detail,  " +
					    "   ISNULL(SUM(ISNULL(s.quantity,0)),0) as quantity, " +
					    "   ISNULL(SUM(ISNULL(s.svc_amt,0)),0) as svc_amt, " +
					    "   ISNULL(SUM(ISNULL(s.tax_amt,0)),0) as tax_amt, " +
					    "   ISNULL(SUM(ISNULL(s.svc_amt,0)) + ISNULL(SUM(ISNULL(s.tax_amt,0)),0), 0) as tot_amt,  " +
					    "   ROW_NUMBER() OVER ( ORDER BY s.item DESC) AS RowNumber " +
					    "  FROM doclstmst AS m, doclstslv AS s " +
					    "  WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
					    " GROUP BY s.item, s.detail" +
				    ")A " + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "document";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		/// <summary>
		/// _C variant of GetStatListByCustomer. It joins the master and slave tables chosen by
		/// sBuyGubn, applies no doc_gubn restriction, and its page query drops lines whose item is
		/// NULL.
		/// </summary>
		public ProcReturnInfo GetStatListByCustomer_C(string sBuyGubn, drabetroHashtable hCstmData)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sDocTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
			string sDocSlvTable = sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;

			// On the purchase side the firm filter uses provider_firm_name.
			string sFirmNameColumn = sBuyGubn == "0" ? "firm_name" : "provider_firm_name";

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__firm_name") != "")
				{
					sWhereCondition += " AND " + sFirmNameColumn + " = '" + StringLib.AddQuotation(hCstmData.GetString("search__firm_name")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND m.dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND m.dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}

			//총 건 수 검색
			string strQry = "SELECT " +
				"    REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') AS total " +
				"FROM " +
				"     ( " +
				"       SELECT " +
				"            s.item, s.detail " +
				"        FROM " + sDocTable + " AS m, " + sDocSlvTable + " AS s " +
				"        WHERE m.dockey = s.dockey AND m.doc_state != 'D' AND m.proc_state != 'D' " + sWhereCondition +
				"       GROUP BY s.item, s.detail " +
				"     ) AS t";

			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				// The total arrives comma-grouped, so it is parsed with AllowThousands and the
				// invariant culture.
				total_row = int.Parse(sqlConVal, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록의 총 건 수 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("document_total_count", total_row);


			// Quantity goes through MONEY style 1 like the amounts. A whole quantity of 3 shows as
			// "3", while 2.5 keeps its decimals as "2.50", because only an exact ".00" is removed.
			strQry = "SELECT RowNumber, * FROM " +
				        "( " +
				        "SELECT  " +
					    "   s.item as item_key,  " +
					    "   s.item,  " +
					    "   s.detail,  " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.quantity,0))),1),'.00','') as quantity, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.svc_amt,0))),1),'.00','') as svc_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.tax_amt,0))),1),'.00','') as tax_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.svc_amt,0)) + SUM(ISNULL(s.tax_amt,0))),1),'.00','') as tot_amt,  " +
					    "   ROW_NUMBER() OVER ( ORDER BY s.item DESC) AS RowNumber " +
					    "  FROM " + sDocTable + " AS m, " + sDocSlvTable + " AS s " +
					    "  WHERE m.dockey = s.dockey AND s.item IS NOT NULL AND  m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
					    " GROUP BY s.item, s.detail" +
				    ")A " + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "document";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		//----------------------------------------<<

		public ProcReturnInfo GetStatSummaryByItem(drabetroHashtable hCstmData)
		{
			// Item summary: doc_gubn '4' slave lines grouped by item and detail, with optional
			// exact item and date filters. It returns a table named "stat" and the group count
			// under "stat_total_count".
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__item") != "")
				{
					// The item filter is exact equality against the slave column.
					sWhereCondition += " AND s.item = '" + StringLib.AddQuotation(hCstmData.GetString("search__item")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND m.dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND m.dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}


			//총 건 수 검색
			string strQry = "SELECT " +
				"    COUNT(*) AS total " +
				"FROM " +
				"     ( " +
				"       SELECT " +
				"            s.item, s.detail " +
				"        FROM doclstmst AS m, doclstslv AS s " +
				"        WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D' " + sWhereCondition +
				"       GROUP BY s.item, s.detail " +
				"     ) AS t";

			// Parsed with plain int.Parse because COUNT(*) is returned unformatted here.
			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				total_row = int.Parse(sqlConVal);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "품목별 거래 현황 총 건 수 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("stat_total_count", total_row);

			// Grouping by both item and detail means one item with two different details forms two
			// rows; item_key repeats item.
			strQry = "SELECT RowNumber, * FROM " +
				        "( " +
				        "SELECT  " +
					    "   s.item as item_key,  " +
					    "   s.item,  " +
					    "   s.detail,  " +
					    "   ISNULL(SUM(ISNULL(s.quantity,0)),0) as quantity, " +
					    "   ISNULL(SUM(ISNULL(s.svc_amt,0)),0) as svc_amt, " +
					    "   ISNULL(SUM(ISNULL(s.tax_amt,0)),0) as tax_amt, " +
					    "   ISNULL(SUM(ISNULL(s.svc_amt,0)) + ISNULL(SUM(ISNULL(s.tax_amt,0)),0), 0) as tot_amt, " +					
					    "   ROW_NUMBER() OVER ( ORDER BY s.item DESC) AS RowNumber " +
					    "  FROM doclstmst AS m, doclstslv AS s " +
					    "  WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
					    " GROUP BY s.item, s.detail" +
				    ")A " + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "품목별 거래 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "stat";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		/// <summary>
		/// _C item summary: same grouping and filters, with the tables chosen by sBuyGubn and the
		/// figures returned as formatted text.
		/// </summary>
		public ProcReturnInfo GetStatSummaryByItem_C(string sBuyGubn, drabetroHashtable hCstmData)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sDocTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
			string sDocSlvTable = sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__item") != "")
				{
					sWhereCondition += " AND s.item = '" + StringLib.AddQuotation(hCstmData.GetString("search__item")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND m.dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND m.dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}


			//총 건 수 검색
			string strQry = "SELECT " +
				"    REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') AS total " +
				"FROM " +
				"     ( " +
				"       SELECT " +
				"            s.item, s.detail " +
				"        FROM " + sDocTable + " AS m, " + sDocSlvTable + " AS s " +
				"        WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D' " + sWhereCondition +
				"       GROUP BY s.item, s.detail " +
				"     ) AS t";

			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				// The comma-grouped count is parsed back to an int with AllowThousands.
				total_row = int.Parse(sqlConVal, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "품목별 거래 현황 총 건 수 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("stat_total_count", total_row);

			// The two sums are added inside CONVERT, so formatting applies to the total: sums of
			// 1000 and 100 give "1,100".
			strQry = "SELECT RowNumber, * FROM " +
				        "( " +
				        "SELECT  " +
					    "   s.item as item_key,  " +
					    "   s.item,  " +
					    "   s.detail,  " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.quantity,0))),1),'.00','') as quantity, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.svc_amt,0))),1),'.00','') as svc_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.tax_amt,0))),1),'.00','') as tax_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.svc_amt,0)) + SUM(ISNULL(s.tax_amt,0))),1),'.00','') as tot_amt, " +					
					    "   ROW_NUMBER() OVER ( ORDER BY s.item DESC) AS RowNumber " +
					    "  FROM " + sDocTable + " AS m, " + sDocSlvTable + " AS s " +
					    "  WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
					    " GROUP BY s.item, s.detail" +
				    ")A " + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "품목별 거래 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "stat";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		//----------------------------------------<<

		public ProcReturnInfo GetStatListByItem(drabetroHashtable hCstmData)
		{
			// Groups the doc_gubn '4' master/slave join by firm_name and regist_no, with optional
			// item and date filters, and returns each firm's line totals a page at a time.
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__item") != "")
				{
					// Filtering on s.item keeps only matching lines, so each firm's quantity and
					// amounts cover just that item.
					sWhereCondition += " AND s.item = '" + StringLib.AddQuotation(hCstmData.GetString("search__item")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND m.dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND m.dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}


			//총 건 수 검색
			string strQry = 
				" SELECT " +
				"    COUNT(*) AS total " +
				" FROM " +
				"     ( " +
				"       SELECT  " +
				"      m.firm_name, m.regist_no " +
				" FROM doclstmst AS m, doclstslv AS s " +
				" WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
				" GROUP BY m.firm_name, m.regist_no " +
				"     ) AS t";

			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				total_row = int.Parse(sqlConVal);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록의 총 건 수 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("document_total_count", total_row);

			// COUNT(*) counts joined slave lines, not documents: two documents with three lines
			// each give an issue_count of 6.
			strQry = "SELECT RowNumber, * FROM " +
				        "( " +
				        "SELECT  " +
					    "   m.firm_name as customer_key,  " +
					    "   m.firm_name,  " +
					    "   m.regist_no,  " +
					    "   COUNT(*) as issue_count, " +
					    "   ISNULL(SUM(ISNULL(s.quantity,0)),0) as quantity, " +
					    "   ISNULL(SUM(ISNULL(s.svc_amt,0)),0) as svc_amt, " +
					    "   ISNULL(SUM(ISNULL(s.tax_amt,0)),0) as tax_amt, " +
					    "   ISNULL(SUM(ISNULL(s.svc_amt,0)) + ISNULL(SUM(ISNULL(s.tax_amt,0)),0), 0) as tot_amt,  " +
					    "   ROW_NUMBER() OVER ( ORDER BY m.firm_name DESC) AS RowNumber " +
					    "  FROM doclstmst AS m, doclstslv AS s " +
					    "  WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
					    " GROUP BY m.firm_name, m.regist_no" +
				    ")A " + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "document";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}

		/// <summary>
		/// _C variant of GetStatListByItem: same join and grouping over the tables chosen by
		/// sBuyGubn, with figures returned as formatted text.
		/// </summary>
		public ProcReturnInfo GetStatListByItem_C(string sBuyGubn, drabetroHashtable hCstmData)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sDocTable = sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE;
			string sDocSlvTable = sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE;

			string sWhereCondition = "";

			if(hCstmData != null)
			{
				if(hCstmData.GetString("search__item") != "")
				{
					sWhereCondition += " AND s.item = '" + StringLib.AddQuotation(hCstmData.GetString("search__item")) + "'";
				}
				if(hCstmData.GetString("search__wdate1") != "")
				{
					sWhereCondition += " AND m.dp_date >= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate1")) + "'";
				}
				if(hCstmData.GetString("search__wdate2") != "")
				{
					sWhereCondition += " AND m.dp_date <= '" + StringLib.AddQuotation(hCstmData.GetString("search__wdate2")) + "'";
				}
			}

			string sLimitCondition = "";

			//lines가 있으면 페이징 인식..
			if(hCstmData.GetString("page__lines") != string.Empty && hCstmData.GetString("page__lines") != "")
			{
				string lines = hCstmData.GetString("page__lines");
				string pg = hCstmData.GetString("page__pg");
				if(pg == "" || pg == "0")
					pg = "1";
				
				int last    = int.Parse(lines) * int.Parse(pg);
				int first = (int.Parse(pg) - 1) * int.Parse(lines) + 1;

				sLimitCondition =  " WHERE A.RowNumber BETWEEN " + first.ToString() + " and " + last.ToString();
			}


			//총 건 수 검색
			string strQry = 
				" SELECT " +
				"    REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') AS total " +
				" FROM " +
				"     ( " +
				"       SELECT  " +
				"      m.firm_name, m.regist_no " +
				" FROM " + sDocTable + " AS m, " + sDocSlvTable + " AS s " +
				" WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
				" GROUP BY m.firm_name, m.regist_no " +
				"     ) AS t";

			string sqlConVal = DbUtil.fnGetScalarValue(ref this.sqlConn, strQry, m_IsWriteEventLog, m_DbCommandTimeout);
			int total_row = 0;
			try
			{
				// The formatted count is parsed back with AllowThousands and the invariant
				// culture.
				total_row = int.Parse(sqlConVal, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록의 총 건 수 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			drabetroHashtable hCstmSum = new drabetroHashtable();
			((Hashtable)hCstmSum).Add("document_total_count", total_row);

			// issue_count here also counts joined lines, and it is formatted the same way as the
			// sums.
			strQry = "SELECT RowNumber, * FROM " +
				        "( " +
				        "SELECT  " +
					    "   m.firm_name as customer_key,  " +
					    "   m.firm_name,  " +
					    "   m.regist_no,  " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, COUNT(*)),1),'.00','') as issue_count, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.quantity,0))),1),'.00','') as quantity, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.svc_amt,0))),1),'.00','') as svc_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.tax_amt,0))),1),'.00','') as tax_amt, " +
					    "   REPLACE(CONVERT(VARCHAR,CONVERT(MONEY, SUM(ISNULL(s.svc_amt,0)) + SUM(ISNULL(s.tax_amt,0))),1),'.00','') as tot_amt,  " +
					    "   ROW_NUMBER() OVER ( ORDER BY m.firm_name DESC) AS RowNumber " +
					    "  FROM " + sDocTable + " AS m, " + sDocSlvTable + " AS s " +
					    "  WHERE m.dockey = s.dockey AND m.doc_gubn = '4' AND m.doc_state != 'D' AND m.proc_state != 'D'" + sWhereCondition +
					    " GROUP BY m.firm_name, m.regist_no" +
				    ")A " + sLimitCondition ;

			DataSet ds = new DataSet();
			sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strQry, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "해당 목록 검색 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = strQry;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			ds.Tables[0].TableName = "document";

			ArrayList arylstReturn = new ArrayList();
			arylstReturn.Add(ds.Tables[0]);
			arylstReturn.Add(hCstmSum);

			Pri.Result = true;
			Pri.ReturnValue = arylstReturn;
			return Pri;
		}
		//------------------------------------------------

		public ProcReturnInfo GetMainSummary(string sMonth, string sDocGubn)
		{
			// Runs the stored procedure spTaxBillMainSummary with the month and document kind as
			// quoted text arguments and returns its first result table. On failure it uses the
			// same error text as GetStatPendingDocument.
			ProcReturnInfo Pri = InitProcReturnInfo();

			// Each argument passes through StringLib.AddQuotation and is then placed inside single
			// quotes in the EXEC text.
			string sExec = "EXEC dbo.spTaxBillMainSummary '" + StringLib.AddQuotation(sMonth) + "','" + StringLib.AddQuotation(sDocGubn) + "'";
			
			DataSet ds = new DataSet();
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sExec, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "미결 업무 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sExec;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}

		/// <summary>
		/// Runs spTaxBillNtsSummary with the from and to dates, user id and document kind, and
		/// returns only the first result table.
		/// </summary>
		public ProcReturnInfo GetNtsSummary(string sDateFrom, string sDateTo, string sUserId, string sDocGubn)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sExec = "EXEC dbo.spTaxBillNtsSummary '" + StringLib.AddQuotation(sDateFrom) + "', '" + StringLib.AddQuotation(sDateTo) + 
				           "', '" + StringLib.AddQuotation(sUserId) + "','" + StringLib.AddQuotation(sDocGubn) + "'";

			DataSet ds = new DataSet();
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sExec, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "국세청 전송 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sExec;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}

		/// <summary>
		/// Runs spTaxBillSalesSummary with the same four arguments and the same handling as
		/// GetNtsSummary.
		/// </summary>
		public ProcReturnInfo GetSalesSummary(string sDateFrom, string sDateTo, string sUserId, string sDocGubn)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sExec = "EXEC dbo.spTaxBillSalesSummary '" + StringLib.AddQuotation(sDateFrom) + "', '" + StringLib.AddQuotation(sDateTo) + 
				"', '" + StringLib.AddQuotation(sUserId) + "','" + StringLib.AddQuotation(sDocGubn) + "'";

			DataSet ds = new DataSet();
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sExec, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "매출 세금계산서 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sExec;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}

		/// <summary>
		/// Runs spTaxBillBuySummary with the same four arguments and the same handling as
		/// GetNtsSummary.
		/// </summary>
		public ProcReturnInfo GetBuySummary(string sDateFrom, string sDateTo, string sUserId, string sDocGubn)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			string sExec = "EXEC dbo.spTaxBillBuySummary '" + StringLib.AddQuotation(sDateFrom) + "', '" + StringLib.AddQuotation(sDateTo) +
				"', '" + StringLib.AddQuotation(sUserId) + "','" + StringLib.AddQuotation(sDocGubn) + "'";

			DataSet ds = new DataSet();
			string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, sExec, ref ds);
			if(sqlConVal.Trim() != "1")
			{
				Pri.IsError = true;
				Pri.ReturnMessage = "매입 세금계산서 현황 조회 도중 오류가 발생하였습니다.";
				Pri.SqlQuery = sExec;
				Pri.SqlMessage = sqlConVal;
				return Pri;
			}

			Pri.Result = true;
			Pri.ReturnValue = ds.Tables[0];
			return Pri;
		}



		/// <summary>
		/// Returns full document rows for one cell of a summary screen. sMode picks the tables and
		/// conditions, GetDocKeyListQuery builds a dockey subquery, and each master row comes back
		/// with its first four slave lines flattened into i1_ to i4_ columns. Errors surface as
		/// exceptions, so only IsError and ReturnMessage are set.
		/// </summary>
		public ProcReturnInfo GetSummaryDocList(string sMode, string sDateFrom, string sDateTo, string sUserId, string sDocGubn)
		{
			ProcReturnInfo Pri = InitProcReturnInfo();

			try
			{
				// sMode is split on '_' into a screen kind, a doc_gubn and a status code. For
				// example, "SALES_1_11" means the sales tables, doc_gubn '1' and status code 11.
				// Fewer parts make the array indexing throw, which the catch below reports.
				string[] astrMode = sMode.Trim().Split('_');

				string sDocTable = "";
				string sDocSlvTable = "";

				// This comparison ignores case, so "sales_1_11" still selects the sales tables.
				// Any other first part throws here, before any query runs.
				if(astrMode[0].Trim().ToUpper() == "NTS" || astrMode[0].Trim().ToUpper() == "SALES")
				{
					sDocTable = DOC_MASTER_TABLE;
					sDocSlvTable = DOC_SLAVE_TABLE;
				}
				else if(astrMode[0].Trim().ToUpper() == "BUY")
				{
					sDocTable = BUYDOC_MASTER_TABLE;
					sDocSlvTable = BUYDOC_SLAVE_TABLE;
				}
				else
				{
					throw new Exception("실행 모드가 잘못 지정 되었습니다.(mode=" + sMode + ")");
				}

				//도큐먼트 key 추츨을 위한 variable...
				string sDockeyList = GetDocKeyListQuery(sMode, sDateFrom, sDateTo, sUserId, sDocGubn);

				// sDockeyList is a full SELECT used as an IN subquery four times for the slave
				// derived tables and once for the master. Each derived table numbers a document's
				// lines by sid, and the joins keep line numbers 1 to 4. A two-line document gets
				// NULL i3_ and i4_ columns, and lines after the fourth are not returned.
				// surtax_gubn gets a leading '0', with NULL treated as '1', giving '01'.
				string strDetailQuery = "\tSELECT m.dockey, m.bill_no, nts.issue_id, '0' + ISNULL(m.surtax_gubn,'1') as surtax_gubn, m.dp_date,  \n" +
										"\t\t   m.provider_regist_no, m.provider_jong_mng_no, \n" +
										"\t\t   m.provider_firm_name, m.provider_owner_name, m.provider_addr, m.provider_upte, m.provider_jongmok, '' as provider_email, \n" +
										"\t\t   m.regist_no, m.jong_mng_no, \n" + 
										"\t\t   m.firm_name, m.owner_name, m.addr, m.upte, m.jongmok, m.mng_email, m.mng_email2, \n" +
										"\t\t   m.svc_amt, m.tax_amt, m.remark, \n" +
										"\t\t   i1.day as i1_day, i1.item as i1_item, i1.detail as i1_detail, i1.quantity as i1_quantity, i1.price as i1_price, i1.svc_amt as i1_svc_amt, i1.tax_amt as i1_tax_amt, i1.rmk as i1_rmk, \n" +
										"\t\t   i2.day as i2_day, i2.item as i2_item, i2.detail as i2_detail, i2.quantity as i2_quantity, i2.price as i2_price, i2.svc_amt as i2_svc_amt, i2.tax_amt as i2_tax_amt, i2.rmk as i2_rmk, \n" +
										"\t\t   i3.day as i3_day, i3.item as i3_item, i3.detail as i3_detail, i3.quantity as i3_quantity, i3.price as i3_price, i3.svc_amt as i3_svc_amt, i3.tax_amt as i3_tax_amt, i3.rmk as i3_rmk, \n" +
										"\t\t   i4.day as i4_day, i4.item as i4_item, i4.detail as i4_detail, i4.quantity as i4_quantity, i4.price as i4_price, i4.svc_amt as i4_svc_amt, i4.tax_amt as i4_tax_amt, i4.rmk as i4_rmk, \n" +
										"\t\t   m.cash_amt, m.check_amt, m.bill_amt, m.credit_amt, '0' + m.ask_gubn as ask_gubn \n" +
										"\t  FROM " + sDocTable + " m \n" +
										"\t\t   left outer join (\t\t\t\t\t\t\t \n" +
										"\t\t\t\t\t\t\tselect day, item, detail, quantity, price, svc_amt, tax_amt, rmk, dockey, ROW_NUMBER() OVER (PARTITION BY dockey order by sid) g_idx \n" +
										"\t\t\t\t\t\t\tfrom " + sDocSlvTable + " \n" +
										"\t\t\t\t\t\t\twhere dockey in (" + sDockeyList + ") \n" +
										"\t\t\t\t\t\t\t) i1 on i1.dockey = m.dockey and i1.g_idx = 1 \n" +
										"\t\t   left outer join (\t\t\t\t\t\t\t \n" +
										"\t\t\t\t\t\t\tselect day, item, detail, quantity, price, svc_amt, tax_amt, rmk, dockey, ROW_NUMBER() OVER (PARTITION BY dockey order by sid) g_idx \n" +
										"\t\t\t\t\t\t\tfrom " + sDocSlvTable + " \n" +
										"\t\t\t\t\t\t\twhere dockey in (" + sDockeyList + ") \n" +
										"\t\t\t\t\t\t\t) i2 on i2.dockey = m.dockey and i2.g_idx = 2 \n" +
										"\t\t   left outer join (\t\t\t\t\t\t\t \n" +
										"\t\t\t\t\t\t\tselect day, item, detail, quantity, price, svc_amt, tax_amt, rmk, dockey, ROW_NUMBER() OVER (PARTITION BY dockey order by sid) g_idx \n" +
										"\t\t\t\t\t\t\tfrom " + sDocSlvTable + " \n" +
										"\t\t\t\t\t\t\twhere dockey in (" + sDockeyList + ") \n" +
										"\t\t\t\t\t\t\t) i3 on i3.dockey = m.dockey and i3.g_idx = 3 \n" +
										"\t\t   left outer join (\t\t\t\t\t\t\t \n" +
										"\t\t\t\t\t\t\tselect day, item, detail, quantity, price, svc_amt, tax_amt, rmk, dockey, ROW_NUMBER() OVER (PARTITION BY dockey order by sid) g_idx \n" +
										"\t\t\t\t\t\t\tfrom " + sDocSlvTable + " \n" +
										"\t\t\t\t\t\t\twhere dockey in (" + sDockeyList + ") \n" +
										"\t\t\t\t\t\t\t) i4 on i4.dockey = m.dockey and i4.g_idx = 4 \n" +
										"\t\t   left outer join ntstaxinvoice nts on nts.dockey = m.dockey \n" +
										"\t WHERE m.dockey in (" + sDockeyList + ") ";

				DataSet dsReturn = new DataSet();
				// A failure text from fnGetDataSet is thrown and ends up as ReturnMessage via the
				// catch.
				string sqlConVal = DbUtil.fnGetDataSet(ref this.sqlConn, strDetailQuery, ref dsReturn);
				if(sqlConVal.Trim() != "1")
				{
					throw new Exception(sqlConVal);
				}

				Pri.Result = true;
				Pri.ReturnValue = dsReturn.Tables[0];
			} 
			catch(Exception exp)
			{
				// Every exception ends here: a short mode string, a bad first part, a non-numeric
				// NTS date or a failed query. Only the message is kept; SqlQuery and SqlMessage
				// stay as InitProcReturnInfo left them.
				Pri.IsError = true;
				Pri.ReturnMessage = exp.Message;
			}
			return Pri;
		}


		/// <summary>
		/// Applies the same mode rules as GetDocKeyListQuery but runs the query and returns the
		/// keys as one comma-separated string. On failure it returns an empty string, the same
		/// value as a query with no matching keys.
		/// </summary>
		private string GetDocKeyList(string sMode , string sDateFrom, string sDateTo, string sUserId, string sDocGubn)
		{
			string sReturn = "";

			//모드와 문서 구분 분리..
			string[] astrMode = sMode.Trim().Split('_');

			// Table choice ignores case. Any first part other than NTS, SALES or BUY leaves
			// sDocTable empty.
			string sDocTable = "";
			if(astrMode[0].Trim().ToUpper() == "NTS" || astrMode[0].Trim().ToUpper() == "SALES")
			{
				sDocTable = DOC_MASTER_TABLE;
			}
			else if(astrMode[0].Trim().ToUpper() == "BUY")
			{
				sDocTable = BUYDOC_MASTER_TABLE;
			}

			//기본 where 조건 구성..
				
			System.Text.StringBuilder sbCondition = new System.Text.StringBuilder();
			// Base conditions are doc_gubn from the second mode part, an inclusive dp_date text
			// range, and last_id matched with LIKE. An empty user id becomes '%', and ISNULL turns
			// a NULL last_id into '' so those rows still match. Any '%' or '_' inside a given user
			// id acts as a wildcard.
			sbCondition.Append(" doc_gubn = '" + StringLib.AddQuotation(astrMode[1].Trim()) + "' ");
			sbCondition.Append(" AND dp_date >= '" + StringLib.AddQuotation(sDateFrom)+ "' ");
			sbCondition.Append(" AND dp_date <= '" + StringLib.AddQuotation(sDateTo)+ "' ");	
			sbCondition.Append(" AND ISNULL(last_id,'') LIKE '" + StringLib.AddQuotation(sUserId.Trim() == "" ? "%" : sUserId.Trim()) + "' ");

			//추가 조건 구성..
			switch(astrMode[0].Trim())
			{
				// This switch compares the first part exactly, so only upper-case NTS, SALES or
				// BUY add status conditions; other spellings keep the base conditions only.
				case "NTS" : //#1. 홈텍스 전송현황
					// The issue_id window uses the dates with dots removed. Its upper bound is the
					// end date plus one as an integer: "12.34" becomes 1234 and then 1235.
					// Non-numeric text or a value beyond int range makes int.Parse throw.
					string sDate1 = sDateFrom.Trim().Replace(".","");
					string sDate2 = sDateTo.Trim().Replace(".","");
					int nDate2 = int.Parse(sDate2);
					nDate2 ++;
					sDate2 = nDate2.ToString();
            
					switch(astrMode[2].Trim())
					{
						// Code "1" keeps documents that have no ntstaxinvoice row with an issue_id
						// inside the inclusive text window.
						case "1" : //홈텍스 미전송건..
							sbCondition.Append(" AND dockey NOT IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "') " );
							break;
							
						case "2" : //홈텍스 오류건...
							// Code "2" keeps documents that have an invoice row in the window with
							// return_state 1 or 2.
							sbCondition.Append(" AND dockey IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "' AND return_state IN (1,2)) " );
							break;
							
						case "3" : //홈텍스 거부건...
							// Code "3" needs return_state 3 with a status code other than
							// 'SUC001', and code "4" needs return_state 3 with exactly 'SUC001',
							// so the two never overlap.
							sbCondition.Append(" AND dockey IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "' AND return_state = 3 AND failreson_statuscode <> 'SUC001') " );
							break;
							
						case "4" : //홈텍스 전송완료..
							sbCondition.Append(" AND dockey IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "' AND return_state = 3 AND failreson_statuscode = 'SUC001') " );
							break;
					}
					break;
				
				// For SALES and BUY the third part is a two-digit code. The 1x codes combine a
				// proc_state with read_state '0' or '1', the 2x codes need read_state '2', and 31
				// joins both groups with OR. An unknown code adds no condition, so every status
				// matches.
				case "SALES" : case "BUY" : //#2. 매출 세금계산서 현황
					switch(astrMode[2].Trim())
					{
						case "11" : //미발행  
							sbCondition.Append(" AND proc_state = 'W' AND read_state IN ('0','1') ");
							break;
							
						case "12" : //미열람 
							sbCondition.Append(" AND proc_state = 'S' AND read_state = '0' ");
							break;

						case "13" : //수신문서 
							sbCondition.Append(" AND proc_state = 'S' AND read_state IN ('0','1') ");
							break;
							
						case "14" : //승인  
							sbCondition.Append(" AND proc_state = 'O' AND read_state IN ('0','1') ");
							break;
							
						case "15" : //반려 
							sbCondition.Append(" AND proc_state = 'F' AND read_state IN ('0','1') ");
							break;
							
						case "16" : //전체문서 
							// Code 16 covers all four proc_state values but only read_state '0' or
							// '1'; read_state '2' rows need code 24 or 31.
							sbCondition.Append(" AND (proc_state IN ('W','S','O','F') AND read_state IN ('0','1')) ");
							break;
							
						case "21" : //대기중 
							sbCondition.Append(" AND proc_state = 'S' AND read_state = '2' ");
							break;
							
						case "22" : //대기승인  
							sbCondition.Append(" AND proc_state = 'O' AND read_state = '2' ");
							break;
							
						case "23" : //대기반려 
							sbCondition.Append(" AND proc_state = 'F' AND read_state = '2' ");
							break;
							
						case "24" : //대기문서 
							sbCondition.Append(" AND proc_state IN ('S','O','F') AND read_state = '2' ");
							break;
							
						case "31" : //전체문서 
							sbCondition.Append(" AND (");
							sbCondition.Append(" (proc_state IN ('W','S','O','F') AND read_state IN ('0','1')) OR " );
							sbCondition.Append(" (proc_state IN ('S','O','F') AND read_state = '2') ");							
							sbCondition.Append(" ) ");
							break;
					}
					break;
			}
			

			// The statement has no ORDER BY, so the key order is whatever the database returns.
			string sQry = " SELECT dockey FROM " + sDocTable + " WHERE " + sbCondition.ToString();

			string[] aryValues = new string[0];

			// fnGetSingleCol fills aryValues with the returned keys and reports success as "1".
			string sqlConVal = DbUtil.fnGetSingleCol(ref this.sqlConn, sQry, ref aryValues, m_DbCommandTimeout);

			if(sqlConVal.Trim()=="1")
			{
				System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
				// Keys are trimmed and joined with commas, with no quoting added: keys a, b and c
				// become "a,b,c".
				for(int i=0 ; i < aryValues.Length ;i++)
				{
					if(i > 0)
						sbReturn.Append(",");
					sbReturn.Append(aryValues[i].Trim());
				}
			
				// sReturn is replaced only on success; on failure, or when no keys match, the
				// method returns "".
				sReturn = sbReturn.ToString();
			}
		
			return sReturn;
		}

		/// <summary>
		/// Builds, without running, a "SELECT dockey FROM table WHERE ..." statement from the mode
		/// parts, dates and user id, which GetSummaryDocList embeds as a subquery. Its conditions
		/// match GetDocKeyList except for NTS: code "1" also excludes proc_state 'D', and code "5"
		/// adds only that exclusion.
		/// </summary>
		private string GetDocKeyListQuery(string sMode , string sDateFrom, string sDateTo, string sUserId, string sDocGubn)
		{
			//모드와 문서 구분 분리..
			string[] astrMode = sMode.Trim().Split('_');

			// Table choice ignores case. An unrecognised first part leaves the table name empty;
			// GetSummaryDocList has already rejected that case before calling here.
			string sDocTable = "";
			if(astrMode[0].Trim().ToUpper() == "NTS" || astrMode[0].Trim().ToUpper() == "SALES")
			{
				sDocTable = DOC_MASTER_TABLE;
			}
			else if(astrMode[0].Trim().ToUpper() == "BUY")
			{
				sDocTable = BUYDOC_MASTER_TABLE;
			}

			//기본 where 조건 구성..
				
			System.Text.StringBuilder sbCondition = new System.Text.StringBuilder();
			// Base conditions: doc_gubn from the second part, an inclusive text dp_date range, and
			// a LIKE on last_id where an empty user id becomes '%'.
			sbCondition.Append(" doc_gubn = '" + StringLib.AddQuotation(astrMode[1].Trim()) + "' ");
			sbCondition.Append(" AND dp_date >= '" + StringLib.AddQuotation(sDateFrom)+ "' ");
			sbCondition.Append(" AND dp_date <= '" + StringLib.AddQuotation(sDateTo)+ "' ");	
			sbCondition.Append(" AND ISNULL(last_id,'') LIKE '" + StringLib.AddQuotation(sUserId.Trim() == "" ? "%" : sUserId.Trim()) + "' ");

			//추가 조건 구성..
			switch(astrMode[0].Trim())
			{
				case "NTS" : //#1. 홈텍스 전송현황
					// Same window arithmetic as GetDocKeyList: the digits of the end date plus one
					// form the inclusive upper issue_id bound. A parse failure throws into
					// GetSummaryDocList's catch.
					string sDate1 = sDateFrom.Trim().Replace(".","");
					string sDate2 = sDateTo.Trim().Replace(".","");
					int nDate2 = int.Parse(sDate2);
					nDate2 ++;
					sDate2 = nDate2.ToString();
            
					switch(astrMode[2].Trim())
					{
						case "1" : //홈텍스 미전송건..
							// Code "1" also drops proc_state 'D', so discarded documents without
							// an invoice row are not listed.
							sbCondition.Append(" AND dockey NOT IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "') AND proc_state <> 'D' " );
							break;
							
						case "2" : //홈텍스 오류건...
							sbCondition.Append(" AND dockey IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "' AND return_state IN (1,2)) " );
							break;
							
						case "3" : //홈텍스 거부건...
							sbCondition.Append(" AND dockey IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "' AND return_state = 3 AND failreson_statuscode <> 'SUC001') " );
							break;
							
						case "4" : //홈텍스 전송완료..
							sbCondition.Append(" AND dockey IN (SELECT dockey FROM ntstaxinvoice WHERE issue_id BETWEEN '" + StringLib.AddQuotation(sDate1) + "' AND '" + StringLib.AddQuotation(sDate2) + "' AND return_state = 3 AND failreson_statuscode = 'SUC001') " );
							break;
							
						// Code "5" adds no invoice condition and only excludes proc_state 'D', so
						// it lists every other document of that kind in the date range.
						case "5" :
							sbCondition.Append(" AND proc_state <> 'D' ");
							break;
					}
					break;
				
				// SALES and BUY share the same status codes; the table was already chosen above
				// from the first part.
				case "SALES" : case "BUY" : //#2. 매출 세금계산서 현황
					switch(astrMode[2].Trim())
					{
						case "11" : //미발행  
							sbCondition.Append(" AND proc_state = 'W' AND read_state IN ('0','1') ");
							break;
							
						case "12" : //미열람 
							sbCondition.Append(" AND proc_state = 'S' AND read_state = '0' ");
							break;

						case "13" : //수신문서 
							sbCondition.Append(" AND proc_state = 'S' AND read_state IN ('0','1') ");
							break;
							
						case "14" : //승인  
							sbCondition.Append(" AND proc_state = 'O' AND read_state IN ('0','1') ");
							break;
							
						case "15" : //반려 
							sbCondition.Append(" AND proc_state = 'F' AND read_state IN ('0','1') ");
							break;
							
						case "16" : //전체문서 
							sbCondition.Append(" AND (proc_state IN ('W','S','O','F') AND read_state IN ('0','1')) ");
							break;
							
						case "21" : //대기중 
							sbCondition.Append(" AND proc_state = 'S' AND read_state = '2' ");
							break;
							
						case "22" : //대기승인  
							sbCondition.Append(" AND proc_state = 'O' AND read_state = '2' ");
							break;
							
						case "23" : //대기반려 
							sbCondition.Append(" AND proc_state = 'F' AND read_state = '2' ");
							break;
							
						case "24" : //대기문서 
							sbCondition.Append(" AND proc_state IN ('S','O','F') AND read_state = '2' ");
							break;
							
						case "31" : //전체문서 
							sbCondition.Append(" AND (");
							sbCondition.Append(" (proc_state IN ('W','S','O','F') AND read_state IN ('0','1')) OR " );
							sbCondition.Append(" (proc_state IN ('S','O','F') AND read_state = '2') ");							
							sbCondition.Append(" ) ");
							break;
					}
					break;
			}
			

			// Returned as text for the caller to wrap in parentheses; it has a leading space and
			// no ORDER BY, so it stays valid as an IN subquery.
			string sQry = " SELECT dockey FROM " + sDocTable + " WHERE " + sbCondition.ToString();
			return sQry;
		}


	}
}
