/*
 * Manages service application records (sinchmst and its related tables): lookups, sign-up, add-on
 * and SMS purchases, conversion, cancellation, record edits, per-application user databases named
 * "tax" plus sinch_no, and a read-only SELECT account. Each method builds SQL text, runs it
 * through DbUtil on the one connection held in sqlConn, and reports through a ProcReturnInfo whose
 * IsError, Result, ReturnMessage, ReturnValue, SqlQuery and SqlMessage the caller reads.
 * Multi-step writes run inside a TransactionScope and call Complete only after every step has
 * reported affected rows. Most public methods call DisposeClass in their finally block, which
 * closes and clears sqlConn, so an instance serves one such call. List results come back as text
 * made of ROWS elements holding one COLUMN element per column, each value wrapped in CDATA.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Text;
using System.Text.RegularExpressions;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
	/// <summary>
	/// clsService에 대한 요약 설명입니다.
	/// </summary>
	public class clsService
	{
		/// <summary>
		/// Every method passes this field by ref to DbUtil, so DbUtil works on the field itself.
		/// Once DisposeClass has run it is null, and the instance has no connection left.
		/// </summary>
		public SqlConnection sqlConn = null;

		/// <summary>
		/// Read only by CreateUserDb, which passes these values to clsCommon.InitMasterDbConn to
		/// open a second connection that is separate from sqlConn.
		/// </summary>
		private string m_MasterDbHost;
		private string m_MasterDbPort;
		private string m_MasterDbUser;
		private string m_MasterDbPwd;
		private string m_MasterDbName;

		/// <summary>
		/// Passed to clsMail and clsMailTemplate for password mails and failure notices.
		/// m_LogFilePath also goes to clsLogUtil.WriteLog when an error is recorded.
		/// </summary>
		private string m_SmtpServer;
		private string m_SmtpUserName;
		private string m_SmtpUserPwd;
		private string m_LogFilePath;

		/// <summary>
		/// Read by CreateUserDb. The first names a single table script file. The second is a folder
		/// that must hold the four procedure scripts listed there.
		/// </summary>
		private string m_CreateTableScriptFile;
		private string m_SpScriptFilePath;

		/// <summary>
		/// Checked by checkSelectDbYn. The SELECT-account methods go ahead only when m_DbSelectYn
		/// is exactly "Y" and m_DbSelectId is not empty. m_DbSelectId is placed unquoted into the
		/// login and user statements.
		/// </summary>
		private string m_DbSelectYn;
		private string m_DbSelectId;
		/// <summary>
		/// Both stay as text and are passed unchanged to DbUtil. This class never parses them.
		/// </summary>
		private string m_IsWriteEventLog;
		private string m_DbCommandTimeout;

		// API에서 Master DB 접근에 필요한 정보들을 최초 인자로 받는다.
		public clsService(SqlConnection DbConn,
			string masterDbHost, string masterDbPort, string masterDbUser, string masterDbPwd, string masterDbName, 
			string smtpServer, string smtpUserName, string smtpUserPwd, string logFilePath,
			string createTableScriptFile, string spScriptFilePath, string dbSelectYn, string dbSelectId, 
			string isWriteEventLog, string dbCommandTimeout)
		{
			// Every setting is stored as given, without validation. A bad value only shows up when
			// the method that reads it runs.
			m_MasterDbHost = masterDbHost;
			m_MasterDbPort = masterDbPort;
			m_MasterDbUser = masterDbUser;
			m_MasterDbPwd = masterDbPwd;
			m_MasterDbName = masterDbName;

			m_SmtpServer = smtpServer;
			m_SmtpUserName = smtpUserName;
			m_SmtpUserPwd = smtpUserPwd;
			m_LogFilePath = logFilePath;

			m_CreateTableScriptFile = createTableScriptFile;
			m_SpScriptFilePath = spScriptFilePath;

			m_DbSelectYn = dbSelectYn;
			m_DbSelectId = dbSelectId;

			m_IsWriteEventLog = isWriteEventLog;
			m_DbCommandTimeout = dbCommandTimeout;

			// From here on the instance treats the connection as its own: DisposeClass closes and
			// disposes it.
			sqlConn = DbConn;
		}

		/// <summary>
		/// Runs DisposeClass at garbage collection. This only has an effect if no method released
		/// the connection earlier.
		/// </summary>
		~clsService()
		{
			DisposeClass();
		}

		public void DisposeClass()
		{
			// Because of the null check, repeated calls do nothing extra: the first call closes,
			// disposes and clears the field, and later calls find null.
			if (sqlConn != null)
			{
				sqlConn.Close();
				sqlConn.Dispose();
				sqlConn = null;
			}
		}

		/// <summary>
		/// 아이디 또는 비밀번호 찾기
		/// </summary>
		/// <param name="hReqData">해시테이블 리스트</param>
		/// <returns>처리 결과</returns>
		public ProcReturnInfo FindLogin(drabetroHashtable hReqData)
		{
			// Two lookups, chosen by the "type" key. "1" finds the manager id for a company name
			// and business number. "2" checks an id against a business number and mails the
			// account details. Any other type returns a ProcReturnInfo that this method never
			// filled in. This method never calls DisposeClass, so sqlConn stays open afterwards.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;
			try
			{
				// The "type" value is compared exactly, with no Trim.
				if ( hReqData.GetString("type").Equals("1"))
				{
					// Hyphens are removed from the stored saup_no but not from the input. A stored
					// "123-45-67890" therefore matches the input "1234567890", but an input that
					// still has hyphens never matches.
					sSQL = "SELECT M.mng_id "+
						" FROM sinchmst M INNER JOIN bizinf B ON M.sinch_no = B.sinch_no AND M.saup_no = B.saup_no "+
						" WHERE B.bupin_name = '" + StringLib.AddQuotation(hReqData.GetString("firm_name").Trim()) + "' AND REPLACE(B.saup_no, '-', '') = '" + StringLib.AddQuotation(hReqData.GetString("saup_no").Trim())+ "'";
					// An empty scalar result means no joined row and is reported as an error.
					// Otherwise the trimmed id goes back in ReturnMessage, not in ReturnValue.
					string retData = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
					if (retData.Trim() == "")
					{
						procRtnInfo.IsError = true;
						procRtnInfo.ReturnMessage = "해당 사업자등록번호로 가입한 아이디가 존재하지 않습니다.";
					}
					else
					{
						procRtnInfo.IsError = false;
						procRtnInfo.ReturnMessage = retData.Trim();
					}
				} 
				else if (hReqData.GetString("type").Equals("2"))
				{
					// Both conditions must hold: the exact mng_id and the hyphen-free stored
					// number. Index 1 (mng_pwd) is read into the array but only indices 0 and 2
					// are used here.
					sSQL = "SELECT M.sinch_no, M.mng_pwd, M.mng_email "+
						" FROM sinchmst M INNER JOIN bizinf B ON M.sinch_no = B.sinch_no AND M.saup_no = B.saup_no "+
						" WHERE M.mng_id = '" + StringLib.AddQuotation(hReqData.GetString("mng_id").Trim()) + "' AND REPLACE(M.saup_no, '-', '') = '" + StringLib.AddQuotation(hReqData.GetString("saup_no").Trim())+ "'";
					
					// The three slots match the three selected columns. A fnGetSingleRow return of
					// "0" is taken to mean that no row matched.
					string[] strArr = new string[3];
					string retCnt = DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref strArr, m_DbCommandTimeout);
					if (retCnt == "0")
					{
						procRtnInfo.IsError = true;
						procRtnInfo.ReturnMessage = "해당 아이디와 사업자등록번호가 일치하지 않습니다." + Environment.NewLine + "아이디를 먼저 확인해주세요.";
					}
					else
					{
						// The template mailer gets the same connection and settings. sinch_no from
						// the matched row and send_type "1" are added to hReqData before it is
						// passed on, so the caller's table gains these keys.
						clsMailTemplate clsMailTmpl = new clsMailTemplate(sqlConn, m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath, m_DbCommandTimeout);
						hReqData.Add("sinch_no", strArr[0].Trim());
						hReqData.Add("send_type", "1");
						clsMailTmpl.SendMailManagerAuthInfo(hReqData);

						// The confirmation text names the mng_email value from the row (index 2).
						// The result itself carries no password.
						string retStr = strArr[2].Trim() + "로 패스워드 정보를 발송하였습니다.";

						procRtnInfo.IsError = false;
						procRtnInfo.ReturnMessage = retStr;
					}

				}
				
			}
			catch(Exception e)
			{
				// Any exception, including one from the mailer, becomes IsError with the exception
				// text.
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 서비스 팩키지 조회 리스트
		/// </summary>
		/// <returns></returns>
		public ProcReturnInfo GetPackageList()
		{
			// Two queries feed one XML document. The first reads active packages that have at
			// least one packageslv row. The second reads every service unit linked to any package.
			// The units are then grouped under their package in memory with DataTable.Select.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = "";
			DataSet ds = new DataSet();
			string sRtnDB = string.Empty;

			try
			{
				// Only packages with use_yn 'Y' and at least one service-unit link are listed.
				sSQL = "SELECT pack_code, pack_name, inst_amt FROM packagemst WHERE use_yn = 'Y'"
					+"AND EXISTS (select pack_code from packageslv where pack_code = packagemst.pack_code)";

				sRtnDB = DbUtil.fnGetDataSet(ref sqlConn, sSQL, ref ds);
				// The fnGetDataSet return counts as success only when it trims to "1". Any other
				// value is reported with the query and the returned text in SqlMessage.
				if (sRtnDB.Trim() != "1")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "서비스패키지 목록 조회 도중 오류가 발생했습니다.";
					procRtnInfo.SqlQuery = sSQL.Trim();
					procRtnInfo.SqlMessage = sRtnDB;
					return procRtnInfo;
				}

				// Having no active package at all is reported as an error, not as an empty list.
				if (ds.Tables[0].Rows.Count == 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "구성된 서비스패키지 정보가 없습니다.";
					procRtnInfo.SqlQuery = sSQL.Trim();
					return procRtnInfo;
				}

				// tariff_method codes '1', '2' and '3' get Korean display labels (period, prepaid,
				// metered). Any other code gives a NULL label column.
				sSQL = "SELECT a.svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, "
					+ "CASE tariff_method WHEN '1' THEN '기간제' WHEN '2' THEN '충전제' WHEN '3' THEN '종량제' END "
					+ " as tariff_method_name,"
					+ "offer_volume, offer_volume_amt, offer_mrate_volume, offer_mrate_volume_amt, base_amt, b.pack_code FROM svcunitmst a "
					+ " INNER JOIN packageslv b ON a.svcunit_code = b.svcunit_code "
					+ " WHERE a.svcunit_code IN (select svcunit_code from packageslv)";

				DataSet dsDetail = new DataSet();
				DbUtil.fnGetDataSet(ref sqlConn, sSQL, ref dsDetail);
				XmlCmd xCmd = new XmlCmd();

				StringBuilder sbXml = new StringBuilder();

				sbXml.Append("<PACKAGELIST>");
				// Each package becomes one PACKAGE element. It carries its code as an attribute,
				// the package columns from drawCOLUMNNode, and an svcunit list from drawDTNode
				// built from that package's unit rows in ascending unit-code order.
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					sbXml.Append("<PACKAGE code=\"" + dr["pack_code"].ToString() + "\">");
					sbXml.Append(xCmd.drawCOLUMNNode(dr));
					// The filter places pack_code without quotes, so package 3 reads "pack_code =
					// 3" and the comparison is numeric.
					DataRow[] drSelected = dsDetail.Tables[0].Select("pack_code = " + dr["pack_code"].ToString(), "svcunit_code ASC");
					sbXml.Append(xCmd.drawDTNode("svcunit", drSelected));
					sbXml.Append("</PACKAGE>");
				}
				sbXml.Append("</PACKAGELIST>");

				procRtnInfo.Result = true;
				// ReturnValue receives the StringBuilder itself, not a string. The row-list
				// methods below call ToString instead.
				procRtnInfo.ReturnValue = sbXml;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
			}
			finally
			{
				// Runs on every exit path, including the early returns above, so the connection is
				// released whether or not the XML was built.
				DisposeClass();
			}

			return procRtnInfo;
		}

		//////SINCHLIST

		/// <summary>
		/// 서비스 신청 목록 조회 조건
		/// </summary>
		/// <returns></returns>
        private string SinchListMakeCondition(drabetroHashtable hData)
        {
            // Builds the WHERE body for GetSinchList, without the WHERE keyword. A non-empty
            // mem_no takes precedence and every other filter is ignored. Otherwise the filters
            // apply only when search__keyword is set, and with no keyword the result is empty.
            StringBuilder strMakeWhere = new StringBuilder();
            string sMem_no = hData.GetString("mem_no").Trim();

            if (sMem_no != "")
            {
                // Everything except digits and commas is removed. "12, 34x" becomes "12,34",
                // giving " mem_no IN (12,34) ".
                strMakeWhere.Append(" mem_no IN (" + Regex.Replace(sMem_no, "[^0-9,]", "") + ") ");
                return strMakeWhere.ToString();
            }

            string search__saup_name = hData.GetString("search__saup_name").Trim();
            string search__mng_id = hData.GetString("search__mng_id").Trim();
            string search__saup_no = hData.GetString("search__saup_no").Trim();
            string bill_recv_mode_yn = hData.GetString("bill_recv_mode_yn").Trim();

            string search__keyword = hData.GetString("search__keyword").Trim();

            // The search__saup_name, search__mng_id and search__saup_no keys act as switches: only
            // their non-emptiness matters, and the keyword supplies the value compared.
            // bill_recv_mode_yn is different and compares its own value.
            if (search__keyword != "")
            {
                if (search__saup_name != "")
                {
                    // The subquery is compared with =, so it relies on bizinf holding at most one
                    // row per company name.
                    strMakeWhere.Append(" saup_no = (select saup_no from bizinf where bupin_name = '" + StringLib.AddQuotation(search__keyword) + "')");
                }
                if (search__mng_id != "")
                {
                    strMakeWhere.Append(" mng_id = '" + StringLib.AddQuotation(search__keyword) + "'");
                }
                if (search__saup_no != "")
                {
                    strMakeWhere.Append(" saup_no = '" + StringLib.AddQuotation(search__keyword) + "'");
                }
                if (bill_recv_mode_yn != "")
                {
                    strMakeWhere.Append(" bill_recv_mode_yn = '" + StringLib.AddQuotation(hData.GetString("bill_recv_mode_yn")) + "'");
                }
            }
            return strMakeWhere.ToString();
        }
		
		/// <summary>
		/// 서비스 신청 목록 정렬 조건
		/// </summary>
		/// <returns></returns>
		private string SinchListMakeOrderBy(drabetroHashtable hData)
		{
			// Produces the ORDER BY used inside ROW_NUMBER() OVER(...). The column must match an
			// identifier pattern. The direction must be asc or desc in any letter case, otherwise
			// it is left off. For example, ordname "mng_id" with ordtype "Desc" gives " ORDER BY
			// mng_id  Desc".
			string strMakeOrderBy = "";

			if (Regex.IsMatch(hData.GetString("orderby__ordname").Trim(), "^[A-Za-z_][A-Za-z0-9_]*$"))
			{
				strMakeOrderBy = " ORDER BY " + StringLib.AddQuotation(hData.GetString("orderby__ordname").Trim()) + " "; 
				strMakeOrderBy = strMakeOrderBy + " " + (Regex.IsMatch(hData.GetString("orderby__ordtype").Trim(), "^(?i:asc|desc)$") ? hData.GetString("orderby__ordtype").Trim() : "");
			}

			// Still empty only when the column name failed the pattern, because an accepted name
			// always produces text. The fallback is newest sinch_no first.
			if ( strMakeOrderBy.Trim() == "")
				strMakeOrderBy = " ORDER BY sinch_no DESC ";

			return strMakeOrderBy;
		}

		/// <summary>
		/// 서비스 신청 목록 페이지 조건
		/// </summary>
		/// <returns></returns>
		private string  SinchListMakeLimit(drabetroHashtable hData)
		{
			// Returns an outer WHERE on RowNumber for paging, or an empty string meaning no
			// paging. page__lines must parse as an int. A missing, non-numeric or zero page
			// becomes page 1.
			string strMakeLimit = "";

			if ( hData.GetString("page__lines") == "" )
				return strMakeLimit;

			string sTmpLine = hData.GetString("page__lines").Trim();
			string sTmpPage = hData.GetString("page__pg").Trim();
			int iTmpLine, iTmpPage;

			if (!int.TryParse(sTmpLine, out iTmpLine))
				return strMakeLimit;

			if (!int.TryParse(sTmpPage, out iTmpPage) || iTmpPage == 0)
			{
				sTmpPage = "1";
			}
			
			// The bounds are left as arithmetic for SQL to evaluate. 20 lines on page 3 gives
			// RowNumber > 20 * (3 - 1) and <= 20 * 3, which is rows 41 to 60. Both values are
			// inserted as trimmed text that TryParse has already accepted.
			strMakeLimit = " WHERE m.RowNumber > " + sTmpLine + " * (" + sTmpPage + " - 1)  AND m.RowNumber <= " + sTmpLine + " * " + sTmpPage;

			return strMakeLimit;
		}

		/// <summary>
		/// 서비스 신청 List
		/// </summary>
		/// <param name="hReqData"></param>
		/// <returns></returns>
		public ProcReturnInfo GetSinchList(drabetroHashtable hReqData)
		{
			// Wraps sinchmst in a subquery that numbers the rows with ROW_NUMBER over the chosen
			// order, then pages the outer result with the RowNumber filter. The package and
			// company names come from correlated subqueries. The three clause builders run before
			// the try block.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			ArrayList arrRtnVal = new ArrayList();
			string strMakeCondition;
			string strMakeOrderBy;
			string strMakeLimit;
			string sSQL = string.Empty;
			string strAdd = string.Empty;

			strMakeCondition = SinchListMakeCondition(hReqData);
			strMakeOrderBy = SinchListMakeOrderBy(hReqData);
			strMakeLimit = SinchListMakeLimit(hReqData);

			try
			{
				// curr_state codes '1', '3', '6', '7' and '8' become the code followed by a Korean
				// label. '9' becomes a label without the code. Any other code gives NULL. Rows are
				// numbered after the condition is applied, so page bounds count only matching
				// applications.
				sSQL = "SELECT * FROM ( SELECT sinch_no, pack_code, (select pack_name from packagemst where pack_code = sinchmst.pack_code) as pack_name, " 
					+ " saup_no, mng_id, (select bupin_name from bizinf where sinch_no = sinchmst.sinch_no and saup_no = sinchmst.saup_no) as bupin_name, "
					+ " start_date, end_date, "
					+ " CASE curr_state WHEN '1' THEN '1 사용중' WHEN '3' THEN '3 신청취소' WHEN '6' THEN '6 해지신청' " 
					+ " WHEN '7' THEN '7 해지완료' WHEN '8' THEN '8 무료' WHEN '9' THEN '만료' END as curr_state, "
				+ " ROW_NUMBER() OVER ("+ strMakeOrderBy+ ") AS RowNumber "+
				" FROM sinchmst "+ (strMakeCondition.Trim() != "" ? " WHERE " + strMakeCondition : "")+") AS m "+ strMakeLimit;
				DataSet ds = new DataSet();
		
				DbUtil.fnGetDataSet(ref sqlConn, sSQL , ref ds);
				// An empty page is reported as an error, not as an empty result.
				if (ds.Tables[0].Rows.Count ==0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "서비스 신청정보가 없습니다.";
					return procRtnInfo;
				}
				// RowNumber is needed only for paging, so it is removed before the XML is written.
				ds.Tables[0].Columns.Remove(ds.Tables[0].Columns["RowNumber"]);
				StringBuilder sbXml = new StringBuilder();
				
				// Each row becomes one ROWS element with one COLUMN per column, holding the
				// trimmed value in CDATA, with a newline after each COLUMN. No root element
				// encloses the rows.
				foreach (DataRow row in ds.Tables[0].Rows) 
				{
					sbXml.Append(" <ROWS>");
					for ( int i =0; i < row.Table.Columns.Count; i++)
					{
						sbXml.Append("<COLUMN NAME=\"" + row.Table.Columns[i].ColumnName.Trim() + "\"><![CDATA[" + row[i].ToString().Trim() + "]]></COLUMN>\n");
					}
					sbXml.Append(" </ROWS>");
				}
				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = sbXml.ToString();

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL;
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}


		/// <summary>
		/// 서비스 신청 상세 정보
		/// </summary>
		/// <param name="hReqData"></param>
		/// <returns></returns>
		public ProcReturnInfo GetSinchInfo(drabetroHashtable hReqData)
		{
			// Returns an ArrayList of three items in a fixed order. First is the first master row,
			// as a DataRow. Second is the application's units joined to the catalog, as a
			// DataTable named "svcunit". Third is the raw sinchslv usage rows, as a DataTable
			// named "remain". Callers index into the list, so this order must be kept.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			ArrayList arrRtnVal = new ArrayList();
			string sSQL = "";
			string sRtnDB = "";

			try
			{
				sSQL =
					"SELECT " +
					" A.sinch_no, A.pay_state, A.first_date, A.start_date, A.end_date, A.pclose_time, A.pclose_ip, A.close_date, " +
					" A.mng_id, A.mng_pwd, A.mng_name, A.mng_tel, A.mng_htel, A.mng_fax, A.mng_email, A.mng_dept, A.rct_name, A.rct_tel, A.rct_email, " +
					" A.saup_no, B.bupin_name, B.owner_name, B.upte, B.jongmok, B.zip_no, B.zip_addr, A.pack_code, C.pack_name, " +
					" A.sms_svc_no, A.sms_key " +
					" FROM sinchmst A " +
					" LEFT OUTER JOIN bizinf B ON A.sinch_no = B.sinch_no " +
					" LEFT OUTER JOIN packagemst C ON A.pack_code = C.pack_code ";
				string sSinch_no = hReqData.GetString("sinch_no").Trim();
				
				// With no sinch_no the master query has no filter and the first row returned is
				// used. The two later queries then look for sinch_no ''.
				if( hReqData.GetString("sinch_no").Trim() != "")
				{
					sSQL = sSQL + " WHERE a.sinch_no = '" + StringLib.AddQuotation(sSinch_no) + "'";
				}

				DataSet ds = new DataSet();
				sRtnDB = DbUtil.fnGetDataSet(ref sqlConn, sSQL , ref ds);
				if (sRtnDB.Trim() != "1")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "신청정보 조회 도중 오류가 발생하였습니다.(001)";
					procRtnInfo.SqlQuery = sSQL;
					procRtnInfo.SqlMessage = sRtnDB;
					return procRtnInfo;
				}

				if (ds.Tables[0].Rows.Count <= 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "신청정보가 존재하지 않습니다.(001)";
					procRtnInfo.SqlQuery = sSQL;
					procRtnInfo.SqlMessage = sRtnDB;
					return procRtnInfo;
				}

				// Only row 0 is kept, even if several rows came back.
				arrRtnVal.Add(ds.Tables[0].Rows[0]);

				// The LEFT OUTER JOIN keeps units whose code has no catalog row; their catalog
				// columns come back null.
				sSQL =
					"SELECT " +
					" A.svcunit_code, B.svcunit_name, B.tariff_method, B.offer_months, B.offer_months_amt, B.offer_volume, B.offer_volume_amt " +
					" FROM sinchslv A " +
					" LEFT OUTER JOIN svcunitmst B ON A.svcunit_code = B.svcunit_code " +
					" WHERE A.sinch_no = '" + StringLib.AddQuotation(sSinch_no) + "' ";

				DataSet dsSv = new DataSet();
				sRtnDB = DbUtil.fnGetDataSet(ref sqlConn, sSQL , ref dsSv);
				if (sRtnDB.Trim() != "1")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "신청정보 조회 도중 오류가 발생하였습니다.(002)";
					procRtnInfo.SqlQuery = sSQL;
					procRtnInfo.SqlMessage = sRtnDB;
					return procRtnInfo;
				}
				// The tables are named so that consumers can tell them apart once both are in the
				// list.
				DataTable dtSv = dsSv.Tables[0];
				dtSv.TableName = "svcunit";
				arrRtnVal.Add(dtSv);

				sSQL =
					"SELECT " +
					" svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, " +
					" sinch_volume, sinch_volume_amt, used_volume, sinch_date, svctype_code, rmk " +
					" FROM sinchslv " +
					" WHERE sinch_no = '" + StringLib.AddQuotation(sSinch_no) + "'";

				DataSet dsR = new DataSet();
				sRtnDB = DbUtil.fnGetDataSet(ref sqlConn, sSQL , ref dsR);
				if (sRtnDB.Trim() != "1")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "신청정보 조회 도중 오류가 발생하였습니다.(003)";
					procRtnInfo.SqlQuery = sSQL;
					procRtnInfo.SqlMessage = sRtnDB;
					return procRtnInfo;
				}
				DataTable dtR = dsR.Tables[0];
				dtR.TableName = "remain";
				arrRtnVal.Add(dtR);

				procRtnInfo.IsError = false;
				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = arrRtnVal;

			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 서비스 신청
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo RegService(drabetroHashtable hData)
		{   
			// Registers an application in two phases. Outside any transaction it rejects a
			// caller-supplied sinch_no that already exists and looks up mem_no from mem_id. Inside
			// a new ReadUncommitted TransactionScope it picks the number, reads svr_code, and
			// inserts sinchmst, sinchslv, sinchsetinfo, bizinf and accountinfo in that order. The
			// new sinch_no is returned in ReturnValue.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = "";
			int iTrnCnt = 0;

			string sNewSinchNo = "";
			string sSvrCode = "";
			string sMemNo = "";

			try
			{
				//self 신청일 경우 코드가 중복되었는지 확인
				string sCnt = "";

				// Only a number supplied by the caller is checked here. A generated number comes
				// from MAX later.
				if(hData.GetString("sinch_no").Trim() != "")
				{
					sSQL = "SELECT COUNT(*) FROM sinchmst "+
						"WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no").Trim()) + "' ";
					sCnt = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
					if (sCnt != "0")
					{
						procRtnInfo.IsError = true;
						procRtnInfo.ReturnMessage = "이미 등록된 신청번호입니다.";
						procRtnInfo.SqlQuery = sSQL;
						return procRtnInfo;
					}
				}

				sSQL = "SELECT mem_no FROM meminfo "+
					"WHERE mem_id = '" + StringLib.AddQuotation(hData.GetString("mem_id")).Trim() + "' ";
				sMemNo = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
				// An empty result, or a member number of zero or less, is rejected. A non-numeric
				// value makes int.Parse throw, and the catch turns that into an error.
				if (sMemNo == "" || int.Parse(sMemNo) <= 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "회원아이디에 해당하는 회원번호가 없습니다.";
					procRtnInfo.SqlQuery = sSQL;
					return procRtnInfo;
				}

			}
			catch(Exception e)
			{
				// This path releases the connection itself, because the transaction block and its
				// finally below are never reached.
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				DisposeClass();
				return procRtnInfo;
			}

			// RequiresNew gives these inserts their own transaction even if the caller has an
			// ambient one. Reads inside it use ReadUncommitted.
			TransactionOptions ops = new TransactionOptions();
			ops.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
			using (TransactionScope transactionScope =
					   new TransactionScope(TransactionScopeOption.RequiresNew, ops))
			{
				try
				{
					// 키 생성
					if (hData.GetString("sinch_no").Trim() == "")
					{
						// The next number is MAX(sinch_no)+1, left-padded with zeros to six
						// characters. A maximum of 000123 gives 124, which has LEN 3, so three
						// zeros are added: '000124'. On an empty table MAX is NULL and ISNULL
						// supplies '000001'.
						sSQL = "SELECT ISNULL(REPLICATE('0', 6 - LEN(CONVERT(VARCHAR, MAX(sinch_no) + 1 ))) + CONVERT(VARCHAR, MAX(sinch_no) + 1 ), '000001') "+"FROM sinchmst";
						sNewSinchNo = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
					}
					else
					{
						sNewSinchNo = hData.GetString("sinch_no").Trim();
					}

					// 드비서버 IP 구하기.
					sSQL = "SELECT svr_code FROM envset";
					// svr_code from envset is stored on the application. An empty value aborts the
					// whole registration.
					sSvrCode = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
					if (sSvrCode.Trim() == "")
					{
						throw new Exception("사용자 DB서버 정보를 가져오는 도중 오류가 발생하였습니다.");
					}

					// Insert SINCHMST
					sSQL =

					" INSERT INTO sinchmst (sinch_no, mem_no, sinch_time, start_date, "+
					" pack_code, saup_no, mng_name, mng_id, mng_pwd, mng_dept, "+
					" mng_tel, mng_htel, mng_fax, mng_email, "+
					" rct_name, rct_email, rct_tel, first_date, "+
					" end_date, pay_state, curr_state, "+
					" host_ip, auth_id, svr_code, close_date, svc_key, sms_svc_no, sms_key) "+

					" VALUES "+

					"('" + sNewSinchNo + "'," + 
					sMemNo + ", "+
					" getdate(), '" + StringLib.AddQuotation(hData.GetString("start_date")) + "',"+
					StringLib.AddQuotation(hData.GetString("pack_code")) + ",'" +
					StringLib.AddQuotation(hData.GetString("saup_no")) + "','" +
					StringLib.AddQuotation(hData.GetString("mng_name")) + "','" +
					StringLib.AddQuotation(hData.GetString("mng_id")) + "','" +
					StringLib.AddQuotation(hData.GetString("mng_pwd")) + "','" +

					StringLib.AddQuotation(hData.GetString("mng_dept")) + "','" +
					StringLib.AddQuotation(hData.GetString("mng_tel")) + "','" +
					StringLib.AddQuotation(hData.GetString("mng_htel")) + "','" +
					StringLib.AddQuotation(hData.GetString("mng_fax")) + "','" +
					StringLib.AddQuotation(hData.GetString("mng_email")) + "','" +

					StringLib.AddQuotation(hData.GetString("rct_name")) + "','" +
					StringLib.AddQuotation(hData.GetString("rct_email")) + "','" +
					StringLib.AddQuotation(hData.GetString("rct_tel")) + "','" +
					StringLib.AddQuotation(hData.GetString("first_date")) + "','" +

					StringLib.AddQuotation(hData.GetString("end_date")) + "','" +
					StringLib.AddQuotation(hData.GetString("pay_state")) + "','" +
					StringLib.AddQuotation(hData.GetString("curr_state")) + "','" +
					StringLib.AddQuotation(hData.GetString("host_ip")) + "','" +
					StringLib.AddQuotation(hData.GetString("auth_id")) + "','" +
					sSvrCode + "','', " +
					"'" + StringLib.AddQuotation(hData.GetString("svc_key")) + "','" +
							StringLib.AddQuotation(hData.GetString("sms_svc_no")) + "','" +
							StringLib.AddQuotation(hData.GetString("sms_key")) + "')";
					// mem_no and pack_code were inserted without quotes, so both must be numeric
					// text; close_date is written as ''. Each insert must report at least one
					// affected row. Zero or less throws a numbered message and skips Complete.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(001:신청정보 MASTER 등록실패)");
					}

					// Insert SINCHSLV
					sSQL =

					" INSERT INTO sinchslv (sinch_no, svcunit_code, svcunit_name, svctype_code, "+
					" tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, used_volume, sinch_date, sinch_time, pay_state, rmk) "+
	
					" SELECT '" + StringLib.AddQuotation(sNewSinchNo) + "', svcunit_code, svcunit_name, svctype_code, "+
					" tariff_method, offer_months, offer_months_amt, "+
					" offer_volume, offer_volume_amt, 0, CONVERT(VARCHAR(10), GETDATE(), 102), GETDATE(), '2', '신규신청 서비스유닛' "+
					" FROM svcunitmst " +
					" WHERE svcunit_code IN (select svcunit_code from packageslv where pack_code = "+StringLib.AddQuotation(hData.GetString("pack_code")) +")";
					// Copies every unit of the chosen package from svcunitmst. sinch_volume is
					// taken from offer_volume, used_volume is 0, sinch_date is in yyyy.mm.dd form
					// (style 102), and pay_state is '2'. A package with no units inserts zero rows
					// and fails the registration.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(002:신청정보 SLAVE 등록실패)");
					}
						
					// Insert SINCHSETINFO
					sSQL = "INSERT INTO sinchsetinfo (sinch_no, tm_sender_email, tm_sender_name) "+
						"VALUES ('" + sNewSinchNo + "', 'noreply@billing.example', '다이렉트빌')";
					// The sender values here are fixed literals. SinchService and ConvertService
					// copy them from setcustom instead.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(003:신청설정정보 등록실패)");
					}

					// Insert BIZINF
					sSQL =

					" INSERT INTO bizinf (sinch_no, saup_no, "+
					" owner_name, bupin_name, "+
					" bupin_no, "+
					" zip_no, zip_addr, upte, jongmok, saup_gubn) "+
	
					" VALUES ('" + sNewSinchNo + "', '" + StringLib.AddQuotation(hData.GetString("saup_no")) + "', "+
					" '" + StringLib.AddQuotation(hData.GetString("owner_name")) + "', "+
					" '" + StringLib.AddQuotation(hData.GetString("bupin_name")) + "', "+
					" '" + StringLib.AddQuotation(hData.GetString("bupin_no")) + "', "+
					" '" + StringLib.AddQuotation(hData.GetString("zip_no")) + "', "+
					" '" + StringLib.AddQuotation(hData.GetString("zip_addr")) + "', "+
					" '" + StringLib.AddQuotation(hData.GetString("upte")) + "', '"+
					StringLib.AddQuotation(hData.GetString("jongmok")) + "', '" +
					StringLib.AddQuotation(hData.GetString("saup_gubn")) + "')";
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(004:사업자정보 등록실패)");
					}

					// Insert ACCOUNTINFO
					sSQL =

					"INSERT INTO accountinfo (sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_tel, mng_email)" +
					" VALUES ('" + StringLib.AddQuotation(sNewSinchNo) + "', '" +
					StringLib.AddQuotation(hData.GetString("mng_id")) + "', "+
					" '" + StringLib.AddQuotation(hData.GetString("mng_name")) + "', "+
					"'" + StringLib.AddQuotation(hData.GetString("mng_pwd")) + "', '0', "+
					"'" + StringLib.AddQuotation(hData.GetString("mng_dept")) + "', "+
					"'" + StringLib.AddQuotation(hData.GetString("mng_tel")) + "', "+
					 "'" + StringLib.AddQuotation(hData.GetString("mng_email")) + "')";

					// This account row gets mng_gubn '0'. ModifySinchInfo later updates only
					// accountinfo rows with mng_gubn '0'.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(005:사용자계정 등록실패)");
					}
					// Reached only after all five inserts have succeeded. The result fields are
					// set after this call.
					transactionScope.Complete();
					procRtnInfo.Result = true;
					procRtnInfo.ReturnValue = sNewSinchNo;
				}
				catch(Exception e)
				{
					// The scope is disposed without Complete, so the transaction is not committed.
					// The SQL of the failing step is returned in SqlQuery.
					transactionScope.Dispose();
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = e.Message;
					procRtnInfo.SqlQuery = sSQL;
				}
				finally
				{
					// Runs after both success and failure.
					DisposeClass();
				}
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 사용자 로그인 인증, 일단 회원정보 확인만.
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo LoginCheck(drabetroHashtable hData)
		{
			// Counts meminfo rows whose mem_id equals the "mem_no" request value and whose
			// password matches.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = "";

			try
			{
				// Both outcomes set Result true, and the answer is ReturnValue "SUCCESS" or
				// "FAIL". IsError is set only when the query or int.Parse throws.
				sSQL = "SELECT COUNT(*) FROM meminfo WHERE mem_id = '" + StringLib.AddQuotation(hData.GetString("mem_no")) + "' AND mem_pwd = '" + StringLib.AddQuotation(hData.GetString("mem_pwd")) + "'";
				string sCnt = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
				if (int.Parse(sCnt) > 0)
				{
					procRtnInfo.Result = true;
					procRtnInfo.ReturnValue = "SUCCESS";
				}
				else
				{
					procRtnInfo.Result = true;
					procRtnInfo.ReturnValue = "FAIL";
				}
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL;
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// DIRECTSMS 추가 신청
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo SMSSinchService(drabetroHashtable hData)
		{   
			// Creates a separate SMS application linked to an existing tax application. The
			// prechecks run without a transaction. The inserts and the sms_key update run in a
			// RequiresNew ReadUncommitted scope. Setup on the SMS side through clsDirectSMS runs
			// after the scope; its failures are mailed and logged but never change the returned
			// result.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();

			// This check comes before any try, so a pay_method other than "1" reaches the caller
			// as an exception, not as a ProcReturnInfo.
			if (!hData.GetString("pay_method").Equals("1"))
			{
				throw new Exception("SMS 신청 시 결제수단은 신용카드만 가능합니다.");
			}

            string sSQL = string.Empty;
			int iTrnCnt = 0;

			string sNewSinchNo = string.Empty;
			string sSvrCode = string.Empty;
			string sSmsSvcNo = string.Empty;
			string sDirectSmsSystemCode = string.Empty;

			string sTaxSinchNo = string.Empty;

			string[] sSmsInfos;
			string sSmsSystemCode, sSmsLinkSystemCodeYn;

            string sSvcCnt = string.Empty;

			try
			{
				//SMS를 이용할 고객이 존재하는지... SINCHMST와 SINCHSLV에 대해 JOIN해서 구한다
				sTaxSinchNo = StringLib.AddQuotation(hData.GetString("tax_sinch_no"));

				// The linked application must be active ('1' or '8') and must hold a unit with
				// svctype '1'. Its quoted number is kept in sTaxSinchNo for the final UPDATE,
				// which writes the SMS key to both applications.
				sSQL = " SELECT COUNT(*) FROM sinchmst A INNER JOIN sinchslv B ON A.sinch_no = B.sinch_no" +
                    " WHERE A.sinch_no = '" + sTaxSinchNo + "' AND A.curr_state IN ('1','8') AND B.svctype_code = '1'";
				string retCnt = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
				if (int.Parse(retCnt) <= 0)
				{
					throw new Exception("SMS를 사용할 서비스가 존재하지 않습니다.");
				}

				sSQL = "SELECT system_code, system_code_smsyn FROM envset";
				sSmsInfos = new string[2];
				// Reads two envset settings. system_code is required and must not be blank.
				// system_code_smsyn later decides whether the code is prefixed to the SMS
				// identifiers.
				if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sSmsInfos, m_DbCommandTimeout) == "0")
				{
					throw new Exception("시스템코드, 시스템코드 SMS 사용여부에 대한 설정이 없어 신청을 진행할 수 없습니다.");
				}
				sSmsSystemCode = sSmsInfos[0];
				sSmsLinkSystemCodeYn = sSmsInfos[1];

				if (sSmsSystemCode.Trim() == "")
				{
					throw new Exception("SMS 서비스키에 필요한 환경설정에 시스템 코드(system_code)가 지정되지 않아 신청을 진행할 수 없습니다.");
				}

                // offer_volume must parse as a positive integer. It is also the count passed to
                // AddSmsService later.
                sSQL = "SELECT offer_volume FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
                sSvcCnt = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
                if (int.Parse(sSvcCnt) <= 0)
                {
                    throw new Exception("신청한 SMS 서비스유닛에 제공건수가 지정되어 있지 않아 신청을 진행할 수 없습니다.");
                }
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				// A failed precheck closes the connection and returns before any write.
				DisposeClass();
				return procRtnInfo;
			}

			// Seven slots for the seven columns read below: tariff_method, offer_months,
			// offer_months_amt, offer_volume, offer_volume_amt, offer_mrate_volume_amt and
			// base_amt.
			string[] sUseLimit = new string[7];
			bool bIsFree = false;

			TransactionOptions ops = new TransactionOptions();
			ops.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
			using (TransactionScope transactionScope =
					   new TransactionScope(TransactionScopeOption.RequiresNew, ops))
			{
				try
				{
					// 키 생성
					sSQL = "SELECT ISNULL(REPLICATE('0', 6 - LEN(CONVERT(VARCHAR, MAX(sinch_no) + 1 ))) + CONVERT(VARCHAR, MAX(sinch_no) + 1 ), '000001') "+"FROM sinchmst";
					// Same six-character number rule as in RegService, but always generated here.
					sNewSinchNo = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);

					// SMS 서비스유닛 조회
					sSQL = "SELECT tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, offer_mrate_volume_amt, base_amt "
						+ " FROM svcunitmst WHERE svctype_code = '2' AND svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
					// The unit must exist with svctype_code '2'. The earlier offer_volume check
					// did not filter by type.
					if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sUseLimit, m_DbCommandTimeout).Equals("0"))
					{
						throw new Exception("신청한 서비스 유닛조회 중 에러가 발생하였습니다.");
					}

					// 제공비용이 없으면 무료
					if (sUseLimit[4].Equals("0"))
					{
						// Index 4 is offer_volume_amt. Only the exact text "0" marks the unit as
						// free; "0.00" would not match.
						bIsFree = true;
					}

					string sPayYymmDd = string.Empty;
					// These defaults stand unless the condition below finds a completed payment or
					// a free unit.
					string sProcState = "01";     // 입금 대기중
					string sSinchFirstDate = string.Empty;
					string sSinchStartDate = string.Empty;
					string sSinchEndDate = string.Empty;
					string sPayState = "1";
					string sPackCode = hData.GetString("pack_code");

					// && binds tighter than ||. The paid state applies when the method is "1" or
					// "2" and pay_amt is positive, or when the unit is free. Today's yyyy.MM.dd
					// date then fills the pay, first and start dates, proc_state becomes "21" and
					// pay_state "2". The end date stays empty in every case.
					if ((hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2")) && hData.GetNumeric("pay_amt", 0) > 0 || bIsFree)
					{
						sPayYymmDd = System.DateTime.Now.ToString("yyyy.MM.dd");
						sProcState = "21";     // 입금완료
						sSinchFirstDate = System.DateTime.Now.ToString("yyyy.MM.dd");
						sSinchStartDate = System.DateTime.Now.ToString("yyyy.MM.dd");
						sPayState = "2";
					}

					// Insert SINCHMST
					sSQL = " INSERT INTO sinchmst (sinch_no, mem_no, sinch_time, pack_code, saup_no, mng_name, mng_id, mng_pwd, mng_dept, "+
							" mng_tel, mng_htel, mng_fax, mng_email, rct_name, rct_email, rct_tel, first_date, start_date, end_date,"+
							" pay_state, curr_state, host_ip, auth_id, svr_code, close_date) "+
							" VALUES ('" + sNewSinchNo + "'," + 
							StringLib.AddQuotation(hData.GetString("mem_no")) + ", getdate()," + sPackCode + ",'" +
							StringLib.AddQuotation(hData.GetString("tax_saup_no")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_name")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_id")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_pwd")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_dept")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_tel")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_htel")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_fax")) + "','" +
							StringLib.AddQuotation(hData.GetString("mng_email")) + "','" +
							StringLib.AddQuotation(hData.GetString("rct_name")) + "','" +
							StringLib.AddQuotation(hData.GetString("rct_email")) + "','" +
							StringLib.AddQuotation(hData.GetString("rct_tel")) + "','" +
							sSinchFirstDate + "','" +
							sSinchStartDate + "','" +
							sSinchEndDate + "','" +
							sPayState + "','1','" +
							StringLib.AddQuotation(hData.GetString("host_ip")) + "','" +
							StringLib.AddQuotation(hData.GetString("auth_id")) + "','" +
							sSvrCode + "', '"+"')";
					// curr_state is written as '1' and close_date as ''. pack_code and mem_no go
					// in without quotes.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(001:신청정보 MASTER 등록실패)");
					}

					// Insert SINCHSLV
					sSQL =
					" INSERT INTO sinchslv (sinch_no, svcunit_code, svcunit_name, svctype_code, "+
					" tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, used_volume, sinch_date, sinch_time, rmk) "+
					" SELECT '" + StringLib.AddQuotation(sNewSinchNo) + "', svcunit_code, svcunit_name, svctype_code, "+
					" tariff_method, offer_months, offer_months_amt, "+
					" offer_volume, offer_volume_amt, 0, CONVERT(VARCHAR(10), GETDATE(), 102), GETDATE(), '신규신청 서비스유닛' "+
                    " FROM svcunitmst " +
					" WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
					// Copies only the requested unit. Unlike RegService, no pay_state column is
					// set on this row.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(002:신청정보 SLAVE 등록실패)");
					}

					// Insert ACCOUNTINFO
					sSQL =
						"INSERT INTO accountinfo (sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_tel, mng_email)" +
						" VALUES ('" + StringLib.AddQuotation(sNewSinchNo) + "', '" +
						StringLib.AddQuotation(hData.GetString("mng_id")) + "', "+
						" '" + StringLib.AddQuotation(hData.GetString("mng_name")) + "', "+
						"'" + StringLib.AddQuotation(hData.GetString("mng_pwd")) + "', '1', "+
						"'" + StringLib.AddQuotation(hData.GetString("mng_dept")) + "', "+
						"'" + StringLib.AddQuotation(hData.GetString("mng_tel")) + "', "+
						"'" + StringLib.AddQuotation(hData.GetString("mng_email")) + "')";

					// This account row gets mng_gubn '1', so ModifySinchInfo's accountinfo update,
					// which targets '0', leaves it alone.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(004:사용자계정 등록실패)");
					}

					// Free units skip both payment inserts.
					if (!bIsFree)
					{
						// SinchPayMst 등록
						sSQL = "INSERT INTO sinchpaymst (mem_no, order_name, pay_yymm, order_tel, pay_method, "
							+ " paysinch_gubn, order_email, proc_state, order_htel, card_no, card_quota_term, card_ok_no, "
							+ " pay_date, pgorder_no, pgtran_no, order_time,sinch_no, use_amt, inst_amt, pay_amt) VALUES ("
							+ StringLib.AddQuotation(hData.GetString("mem_no")) + ",'"
							+ StringLib.AddQuotation(hData.GetString("order_name")) + "','"
							+ System.DateTime.Now.ToString("yyyy.MM") + "','"
							+ StringLib.AddQuotation(hData.GetString("order_tel")) + "','"
							+ StringLib.AddQuotation(hData.GetString("pay_method")) + "','"
							+ "01','"   // 01:신규서비스신청
							+ StringLib.AddQuotation(hData.GetString("order_email")) + "','"
							+ sProcState + "','"
							+ StringLib.AddQuotation(hData.GetString("order_htel")) + "','"
							+ StringLib.AddQuotation(hData.GetString("card_no")) + "','"
							+ StringLib.AddQuotation(hData.GetString("card_quota_term")) + "','"
							+ StringLib.AddQuotation(hData.GetString("card_ok_no")) + "','"
							+ sPayYymmDd + "','"
							+ StringLib.AddQuotation(hData.GetString("pgorder_no")) + "','"
							+ StringLib.AddQuotation(hData.GetString("pgtran_no")) + "', getdate(), '"
							+ StringLib.AddQuotation(sNewSinchNo) + "',"
							+ StringLib.AddQuotation(hData.GetString("use_amt")) + ","
							+ hData.GetNumeric("inst_amt", 0) + "," + hData.GetNumeric("pay_amt", 0) + ")";
						iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
						if (iTrnCnt <= 0)
						{
							throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(005:신청 결제정보M 등록실패");
						}

						// @@IDENTITY returns the last identity value generated on this connection,
						// which ties the sinchpayslv row to the sinchpaymst row just inserted.
						// ISNULL maps "no value" to -1, which aborts.
						sSQL = "SELECT ISNULL(@@IDENTITY,-1) AS paysid";
						string sPaySId = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
						if (sPaySId == "-1")
						{
							throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(006:신청 결제정보M 등록키 가져오기 실패");
						}

						// SinchPaySlv 등록
						sSQL = "INSERT INTO sinchpayslv (paysid, svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt) SELECT "
							+ sPaySId + " , svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
						iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
						if (iTrnCnt <= 0)
						{
							throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(006:신청 결제정보S 등록실패");
						}
					}

                    // With the flag "Y", the identifiers include the system code.
                    // sDirectSmsSystemCode is system_code followed by the new number, and sms_key
                    // is the MD5 of that text. Otherwise only the new number is used.
                    if (sSmsLinkSystemCodeYn == "Y") 
                    {
                        sSmsSvcNo = CryptLib.MD5Encrypt( sSmsSystemCode + sNewSinchNo);
                        sDirectSmsSystemCode = sSmsSystemCode + sNewSinchNo;
                    }
                    else 
                    {
                        sSmsSvcNo = CryptLib.MD5Encrypt(sNewSinchNo);
                        sDirectSmsSystemCode = sNewSinchNo;
                    }

					// The linked tax application and the new SMS application get the same sms_key,
					// with sms_svc_no set to the new number. Matching fewer than both still passes
					// the row check.
					sSQL = " UPDATE sinchmst SET sms_key = '" + sSmsSvcNo + "', sms_svc_no = '" + sNewSinchNo + "' WHERE sinch_no IN ('" + sTaxSinchNo + "','" + sNewSinchNo + "')";
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(007:SMS 서비스키 등록실패");
					}
					
					transactionScope.Complete();
					procRtnInfo.IsError = false;
					procRtnInfo.Result = true;
					procRtnInfo.ReturnValue = sNewSinchNo;
				}
				catch(Exception e)
				{
					// Disposing without Complete leaves the transaction uncommitted. The error is
					// returned after the block below, whose first test then skips SMS setup.
					transactionScope.Dispose();
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = e.Message;
					procRtnInfo.SqlQuery = sSQL;
				}
			}

            try
            {
                // Runs only when the transaction block ended without error. It uses the same
                // payment-or-free rule as the date logic, except that pay_amt is compared as text
                // with "0".
                if (!procRtnInfo.IsError && ((hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2")) && !hData.GetString("pay_amt").Equals("0") || bIsFree))
                {
                    clsDirectSMS SMS = new clsDirectSMS();
                    // AddSmsService gets the system-code form of the number, the MD5 key and the
                    // offered volume read during the prechecks.
                    ProcReturnInfo procRtnInfoSms = SMS.AddSmsService(sDirectSmsSystemCode, sSmsSvcNo, sSvcCnt);
                    if (procRtnInfoSms.IsError)
                    {
                        // The failure notice's sender is "name<mail>" from setcustom when both
                        // values are set, otherwise sysrecv_mail. The mail goes to sysrecv_mail,
                        // and the event log receives the same text.
                        sSQL = "SELECT TOP 1 sender_mail, sender_name, ISNULL(sysrecv_mail,'') FROM setcustom ";
                        string[] sTmpMsg = new string[3];
                        if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sTmpMsg, m_DbCommandTimeout).Equals("0") || sTmpMsg[2] != null)
                        {
                            string sSender = string.Empty;
                            if (!sTmpMsg[0].Equals(string.Empty) && !sTmpMsg[1].Equals(string.Empty))
                            {
                                sSender = sTmpMsg[1] + "<" + sTmpMsg[0] + ">";
                            }
                            else
                            {
                                sSender = sTmpMsg[2];
                            }
                            clsMail mail = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                            mail.doMailSend(sSender, sTmpMsg[2].ToString(), string.Empty, string.Empty, "[다이렉트빌 시스템] SMS서비스 생성에 실패하였습니다.", "SMS 서비스 생성에 실패하였습니다." + "<br>" + "다음과 같은 메시지를 확인 후 처리하십시요." + "<br>" + procRtnInfoSms.ReturnMessage, true);
                        }

                        clsLogUtil.WriteToEventLog
                        (
                        "[다이렉트빌 시스템] SMS서비스 생성에 실패하였습니다."+ Environment.NewLine +
                        "SMS 서비스 생성에 실패하였습니다."+ Environment.NewLine +
                        "다음과 같은 메시지를 확인 후 처리하십시요."+ Environment.NewLine +
                        procRtnInfoSms.ReturnMessage
                        );
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions here are only logged. procRtnInfo keeps the outcome of the
                // transaction.
                clsLogUtil.WriteToEventLog
                    (
                    "[다이렉트빌 시스템] SMS서비스 생성에 실패하였습니다."+ Environment.NewLine +
                    "SMS 서비스 생성에 실패하였습니다."+ Environment.NewLine +
                    "다음과 같은 메시지를 확인 후 처리하십시요."+ Environment.NewLine +
                    e.Message
                    );
            }

			return procRtnInfo;
		}

        /// <summary>
        /// SMS 추가/연장 신청하기
        /// </summary>
        /// <param name="hData"></param>
        /// <returns></returns>
        public ProcReturnInfo SMSExtendService(drabetroHashtable hData)
        {
            // Adds an SMS unit to an existing application and then charges the SMS count remotely.
            // The history row, the sinchslv row and the payment rows are written in one
            // RequiresNew scope. The remote charge runs after Complete, inside the using block. A
            // failed charge is caught there and only mailed and logged.
            ProcReturnInfo procRtnInfo = new ProcReturnInfo();

            // This check comes before the try, so a pay_method other than "1" reaches the caller
            // as an exception.
            if (!hData.GetString("pay_method").Equals("1"))
            {
                throw new Exception("SMS 신청 시 결제수단은 신용카드만 가능합니다.");
            }

            string sSQL = string.Empty;
            int iTrnCnt = 0;

            TransactionOptions ops = new TransactionOptions();
            ops.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
            using (TransactionScope transactionScope =
                       new TransactionScope(TransactionScopeOption.RequiresNew, ops))
            {
                try
                {
                    // 서비스 신청이력 백업
                    sSQL = "INSERT INTO sinchlog (sinch_time, sinch_no, sinch_gubn, start_date, end_date, before_pack_code, after_pack_code) SELECT getdate(), '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "', '1', start_date, end_date, pack_code, pack_code FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
                    iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                    if ( iTrnCnt <  0)
                    {
                        throw new Exception("SMS 서비스 추가/충전처리 중 오류가 발생하였습니다.(001:신청기록 내역 기록실패)");
                    }
                    if (iTrnCnt == 0)
                    {
                        throw new Exception("SMS 서비스를 신청한 내역이 없어서 추가 신청할 수 없습니다.(001:신청기록 내역 기록실패)");
                    }

                    string sEndDate = string.Empty;
                    string sProcState = "01";     // 입금 대기중
                    string sPayState = "1";       // 지급 완료됨.

                    // Method "1" or "2" with pay_amt not exactly "0" marks the payment as done:
                    // today's date, proc_state "21", pay_state "2". Any other combination keeps
                    // "01", "1" and an empty date.
                    if (hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2"))
                    {
                        if (!hData.GetString("pay_amt").Equals("0"))
                        {
                            sEndDate = System.DateTime.Now.ToString("yyyy.MM.dd");
                            sProcState = "21";     // 입금완료
                            sPayState = "2";       // 지급 전
                        }
                    }

                    // 서비스 TIC항목 추가하기.
                    sSQL = "INSERT INTO sinchslv (sinch_no, svcunit_code, svcunit_name, tariff_method, " +
                            " offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, used_volume, sinch_date, sinch_time, rmk, svctype_code, pay_state) " +
                            " SELECT '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "', svcunit_code, svcunit_name, tariff_method, " +
                            " offer_months, offer_months_amt, " +
                            " offer_volume, offer_volume_amt, 0, CONVERT(VARCHAR(10), GETDATE(), 102), GETDATE(), 'SMS 추가신청 서비스유닛', svctype_code, '" + sPayState + "'" +
                            " FROM svcunitmst " +
                            " WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
                    iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                    if ( iTrnCnt <= 0)
                    {
                        throw new Exception("SMS 서비스 추가/충전처리 중 오류가 발생하였습니다.(002:신청정보 S 등록실패");
                    }


                    // svcUnitInfo[1] (offer_volume) is the count charged after the commit. A blank
                    // value skips the charge.
                    sSQL = "SELECT tariff_method, offer_volume, offer_months FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
                    string[] svcUnitInfo = new string[3];  // 이용조건(1:기간,2:충전,3:종량), 서비스가격(수량), 이용개월
                    if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref svcUnitInfo, m_DbCommandTimeout).Equals("0"))
                    {
                        throw new Exception("SMS 서비스 추가/충전처리 중 오류가 발생하였습니다.(002: 서비스유닛 정보 조회 실패");
                    }

                    // mem_no is taken from the existing application and inserted without quotes.
                    sSQL = "SELECT mem_no FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
                    string sMemNo = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
                    // SinchPayMst 등록
                    sSQL = "INSERT INTO sinchpaymst (mem_no, order_name, pay_yymm, order_tel, pay_method, "
                        + " paysinch_gubn, order_email, proc_state, order_htel, card_no, card_quota_term, card_ok_no, "
                        + " pay_date, pgorder_no, pgtran_no, order_time,sinch_no, use_amt, inst_amt, pay_amt) VALUES (" + sMemNo + ",'"
                        + StringLib.AddQuotation(hData.GetString("order_name")) + "','"
                        + System.DateTime.Now.ToString("yyyy.MM") + "','"
                        + StringLib.AddQuotation(hData.GetString("order_tel")) + "','"
                        + StringLib.AddQuotation(hData.GetString("pay_method")) + "','"
                        + "02','"   // 02:SMS서비스추가
                        + StringLib.AddQuotation(hData.GetString("order_email")) + "','"
                        + sProcState + "','"
                        + StringLib.AddQuotation(hData.GetString("order_htel")) + "','"
                        + StringLib.AddQuotation(hData.GetString("card_no")) + "','"
                        + StringLib.AddQuotation(hData.GetString("card_quota_term")) + "','"
                        + StringLib.AddQuotation(hData.GetString("card_ok_no")) + "','"
                        + sEndDate + "','"
                        + StringLib.AddQuotation(hData.GetString("pgorder_no")) + "','"
                        + StringLib.AddQuotation(hData.GetString("pgtran_no")) + "', getdate(), '"
                        + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'," + StringLib.AddQuotation(hData.GetString("use_amt")) + ",0, "
                        + StringLib.AddQuotation(hData.GetString("use_amt")) + ")";

                    // The payment row has paysinch_gubn "02", inst_amt 0, and pay_amt equal to
                    // use_amt.
                    iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                    if ( iTrnCnt <= 0)
                    {
                        throw new Exception("SMS 서비스 추가/충전처리 중 오류가 발생하였습니다.(003:신청 결제정보M 등록실패");
                    }

                    sSQL = "SELECT ISNULL(@@IDENTITY,-1) AS paysid";
                    string sPaySId = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (sPaySId == "")
                    {
                        throw new Exception("SMS 서비스 추가/충전처리 중 오류가 발생하였습니다.(004:신청 결제정보M 등록키 가져오기 실패");
                    }

                    // SinchPaySlv 등록
                    sSQL = "INSERT INTO sinchpayslv (paysid, svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, rmk) SELECT "
                        + sPaySId + ", svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, '서비스유닛 추가/연장 신청결제' FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
                    iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                    if ( iTrnCnt <= 0)
                    {
                        throw new Exception("SMS 서비스 추가/충전처리 중 오류가 발생하였습니다.(004:신청 결제정보S 등록실패");
                    }

                    // Complete is called before the remote charge, and a failure in the charge is
                    // caught below, so it does not block the commit of the records.
                    transactionScope.Complete();
                    procRtnInfo.IsError = false;
                    procRtnInfo.ReturnMessage = "SMS 서비스 추가/충전처리가 완료되었습니다.";

                    try
                    {
                        if (hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2"))
                        {
                            if (!hData.GetString("pay_amt").Equals("0"))
                            {
                                // One row holds system_code and system_code_smsyn from envset plus
                                // the application's sms_svc_no. With the flag "Y" the remote id is
                                // system_code followed by sms_svc_no; otherwise it is sms_svc_no
                                // alone.
                                sSQL = "SELECT " +
                                    "(select top 1 system_code from envset) as system_code, " +
                                    "(select top 1 system_code_smsyn from envset) as system_code_smsyn, " +
                                    "sms_svc_no, sms_key FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";

                                ProcReturnInfo procRtnInfoChg = new ProcReturnInfo();
                                // System_code, SMS_KEY, SVC_KEY를 가져오기
                                string[] sSmsInfos = new string[3];
                                // A missing row only marks procRtnInfoChg as failed. The count
                                // check below still runs.
                                if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sSmsInfos, m_DbCommandTimeout) == "0")
                                {
                                    procRtnInfoChg.IsError = true;
                                    procRtnInfoChg.ReturnMessage = "SMS 시스템코드가 지정되지 않아 진행할 수 없습니다.(시스템코드 지정필요)";
                                }

                                string sSmsCnt = svcUnitInfo[1];

                                // An empty offer_volume means the unit grants no SMS count, so
                                // there is no charge and no notice.
                                if (sSmsCnt.Trim() != "")  // 신청건수가 지정안되어 있으면, 제공하지 않음 ex)세금계산서 매입전용
                                {
                                    if (int.Parse(sSmsCnt) <= 0)
                                    {
                                        procRtnInfoChg.IsError = true;
                                        procRtnInfoChg.ReturnMessage = "신청한 SMS 서비스유닛에 신청건수가 지정되어 있지 않습니다.";
                                    }
                                    else
                                    {
                                        string sSmsSvcNo = string.Empty;
                                        if (sSmsInfos[1].Trim() == "Y")
                                            sSmsSvcNo = sSmsInfos[0] + sSmsInfos[2];
                                        else
                                            sSmsSvcNo = sSmsInfos[2];

                                        clsDirectSMS SMS = new clsDirectSMS();
                                        // The charge result replaces procRtnInfoChg, so its
                                        // IsError decides whether a failure notice is sent.
                                        procRtnInfoChg = SMS.ChargeSMSCount(sSmsSvcNo, sSmsCnt, hData.GetString("host_ip"));
                                    }
                                }

                                // Same notice path as SMSSinchService: setcustom sender, mail to
                                // sysrecv_mail, then an event-log entry.
                                if (procRtnInfoChg.IsError)
                                {
                                    sSQL = "SELECT TOP 1 sender_mail, sender_name, ISNULL(sysrecv_mail,'') FROM setcustom ";
                                    string[] sTmpMsg = new string[3];
                                    if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sTmpMsg, m_DbCommandTimeout).Equals("0") || sTmpMsg[2] != null)
                                    {
                                        string sSender = string.Empty;
                                        if (!sTmpMsg[0].Equals(string.Empty) && !sTmpMsg[1].Equals(string.Empty))
                                        {
                                            sSender = sTmpMsg[1] + "<" + sTmpMsg[0] + ">";
                                        }
                                        else
                                        {
                                            sSender = sTmpMsg[2];
                                        }
                                        clsMail mail = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                                        mail.doMailSend(sSender, sTmpMsg[2].ToString(), string.Empty, string.Empty, "[다이렉트빌 시스템] SMS서비스 충전에 실패하였습니다.", "SMS 서비스 충전에 실패하였습니다." + "<br>" + "다음과 같은 메시지를 확인 후 처리하십시요." + "<br>" + procRtnInfoChg.ReturnMessage, true);
                                    }

                                    clsLogUtil.WriteToEventLog
                                        (
                                        "[다이렉트빌 시스템] SMS서비스 충전에 실패하였습니다." + Environment.NewLine +
                                        "SMS 서비스 충전에 실패하였습니다." + Environment.NewLine +
                                        "다음과 같은 메시지를 확인 후 처리하십시요." + Environment.NewLine +
                                        procRtnInfoChg.ReturnMessage
                                        );
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        clsLogUtil.WriteToEventLog
                            (
                            "[다이렉트빌 시스템] SMS서비스 충전에 실패하였습니다." + Environment.NewLine +
                            "SMS 서비스 충전에 실패하였습니다." + Environment.NewLine +
                            "다음과 같은 메시지를 확인 후 처리하십시요." + Environment.NewLine +
                            e.Message
                            );
                    }

                }
                catch(Exception e)
                {
                    // Errors raised before Complete land here, and the scope then ends without
                    // being completed.
                    procRtnInfo.IsError = true;
                    procRtnInfo.ReturnMessage = e.Message;
                    procRtnInfo.SqlQuery = sSQL;
                }
                finally
                {
                    DisposeClass();
                }
            }

            return procRtnInfo;
        }

		/// <summary>
		/// DIRECT TAX 서비스 패키지 변경 신청하기
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo SinchService(drabetroHashtable hData)
		{   
			// Creates a new application in one of two forms, chosen by bill_recv_mode_yn. "Y"
			// makes a purchase-only record with pay_state '3' and pack code 0, writing only
			// bizinf, accountinfo and sinchmst. Otherwise the service unit decides free or paid
			// status, the end date, the sinchslv and sender rows, and, for non-metered units, the
			// payment rows. After the scope, CreateUserDb may run; if it fails, a mail is sent but
			// the result stays successful.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();

            string sSQL = string.Empty;
			int iTrnCnt = 0;

			string sNewSinchNo = string.Empty;
			string sSvrCode = string.Empty;

			//인수생성
            string sSinchRegDate, sPayYymmDd, sProcState, sSinchFirstDate, sSinchStartDate, sSinchEndDate, sPayState, sPackCode;
            System.DateTime dt = System.DateTime.Now;
            // One timestamp, with milliseconds, is used for sinchmst and sinchslv sinch_time and
            // for sinchpaymst order_time. GetPaymstList joins sinchslv to sinchpaymst on these
            // times to the second, so the three must agree.
            sSinchRegDate = dt.ToString("yyyy-MM-dd HH:mm:ss.fff");

			//사업자 번호 중복체크
			string sSaupNo = StringLib.AddQuotation(hData.GetString("saup_no"));
			// A business number already used by an active ('1' or '8') application holding a
			// svctype '1' unit is refused. This check is outside any try, so a query or parse
			// failure reaches the caller as an exception.
			sSQL = "SELECT COUNT(*) FROM sinchmst A INNER JOIN sinchslv B ON A.sinch_no = B.sinch_no" +
                " WHERE A.saup_no = '" + sSaupNo + "' AND A.curr_state IN ('1','8') AND B.svctype_code = '1'";
			string retCnt = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
			if(int.Parse(retCnt) > 0)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = "다른 서비스에서 사용중인 사업자번호 입니다.";
				return procRtnInfo;
			}

			// On the purchase-only path this array stays all null. Later tests such as
			// sUseLimit[0] == "1" then evaluate to false instead of throwing.
			string[] sUseLimit = new string[7];
			bool bIsFree = false;

			TransactionOptions ops = new TransactionOptions();
			ops.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
			using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew, ops))
			{
				try
				{
					// 키 생성
					if (hData.GetString("sinch_no").Trim() == "")
					{
						sSQL = "SELECT ISNULL(REPLICATE('0', 6 - LEN(CONVERT(VARCHAR, MAX(sinch_no) + 1 ))) + CONVERT(VARCHAR, MAX(sinch_no) + 1 ), '000001') "+"FROM sinchmst";
						sNewSinchNo = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
					}
					else
					{
						sNewSinchNo = hData.GetString("sinch_no").Trim();
					}
					// Stops on an empty number, whether from the MAX query or from the request.
					if(sNewSinchNo.Equals(string.Empty))
					{
						throw new Exception("서비스 신청번호를 생성하는 중 오류가 발생하였습니다.");
					}
					
					// 드비서버 IP 구하기.
					sSQL = "SELECT svr_code FROM envset";
					sSvrCode = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
					if (sSvrCode.Trim() == "")
					{
						throw new Exception("사용자 DB서버 정보를 가져오는 도중 오류가 발생하였습니다.");
					}
					
					// 빌링정보 지정
					sPayYymmDd = string.Empty;
					sProcState = "01";
					sSinchFirstDate = string.Empty;
					sSinchStartDate = string.Empty;
					sSinchEndDate = string.Empty;
					sPayState = "1";
					sPackCode = hData.GetString("pack_code");

                    // Purchase-only path: today's first and start dates, pay_state "3", package
                    // "0", an empty end date, and no unit, sender or payment rows.
                    if (hData.GetString("bill_recv_mode_yn").Equals("Y"))
                    {
                        sSinchFirstDate = System.DateTime.Now.ToString("yyyy.MM.dd");
                        sSinchStartDate = System.DateTime.Now.ToString("yyyy.MM.dd");
                        sPayState = "3";
                        sPackCode = "0";


                        ////////////////////////////////////////////////////////////
                        // TBL_BIZINF TABLE
                        ////////////////////////////////////////////////////////////
                        sSQL =
                            " INSERT INTO bizinf (sinch_no, saup_no, " +
                            " owner_name, bupin_name, " +
                            " bupin_no, " +
                            " zip_no, zip_addr, upte, jongmok, jong_mng_no, saup_gubn) " +

                            " VALUES ('" + sNewSinchNo + "', '" + StringLib.AddQuotation(hData.GetString("saup_no")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("owner_name")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("bupin_name")) + "', " +

                            " '" + StringLib.AddQuotation(hData.GetString("bupin_no")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("zip_no")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("zip_addr")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("upte")) + "', '" +
                            StringLib.AddQuotation(hData.GetString("jongmok")) + "', '" +
                            StringLib.AddQuotation(hData.GetString("jong_mng_no")) + "', '" +
                            StringLib.AddQuotation(hData.GetString("saup_gubn")) + "')";
                        iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                        if (iTrnCnt <= 0)
                        {
                            throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(003:사업자정보 등록실패)");
                        }


                        ////////////////////////////////////////////////////////////
                        // TBL_ACCOUNTINFO TABLE
                        ////////////////////////////////////////////////////////////
                        sSQL =
                            "INSERT INTO accountinfo (sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_tel, mng_email)" +
                            " VALUES ('" + StringLib.AddQuotation(sNewSinchNo) + "', '" +
                            StringLib.AddQuotation(hData.GetString("mng_id")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("mng_name")) + "', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_pwd")) + "', '0', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_dept")) + "', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_tel")) + "', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_email")) + "')";

                        iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                        if (iTrnCnt <= 0)
                        {
                            throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(004:사용자계정 등록실패)");
                        }

                        /////////////////////////////////////////////////////////////
                        // TBL_SINCHMST TABLE
                        ////////////////////////////////////////////////////////////
                        sSQL = " INSERT INTO sinchmst (sinch_no, mem_no, "
                            + " sinch_time, pack_code, saup_no, mng_name, mng_id, mng_pwd, mng_dept, "
                            + " mng_tel, mng_htel, mng_fax, mng_email, rct_name, rct_email, rct_tel, "
                            + " first_date, start_date, end_date, "
                            + " pay_state, curr_state, "
                            + " host_ip, auth_id, svr_code, close_date, sms_key, bill_recv_mode_yn) "

                            + " VALUES "

                            + "('" + sNewSinchNo + "'," +
                            StringLib.AddQuotation(hData.GetString("mem_no")) + ", "
                            + "'" + sSinchRegDate + "',"
                            + sPackCode + ",'"
                            + StringLib.AddQuotation(hData.GetString("saup_no")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_name")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_id")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_pwd")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_dept")) + "','"

                            + StringLib.AddQuotation(hData.GetString("mng_tel")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_htel")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_fax")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_email")) + "','"
                            + StringLib.AddQuotation(hData.GetString("rct_name")) + "','"
                            + StringLib.AddQuotation(hData.GetString("rct_email")) + "','"
                            + StringLib.AddQuotation(hData.GetString("rct_tel")) + "','"
                            + sSinchFirstDate + "','"
                            + sSinchStartDate + "','"
                            + sSinchEndDate + "','"
                            + sPayState + "','1','"
                            + StringLib.AddQuotation(hData.GetString("host_ip")) + "','"
                            + StringLib.AddQuotation(hData.GetString("auth_id")) + "','"
                            + sSvrCode + "', "
                            + "'', '','" + StringLib.AddQuotation(hData.GetString("bill_recv_mode_yn")) + "')";
                        iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                        if (iTrnCnt <= 0)
                        {
                            throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(005:신청정보 MASTER 등록실패)");
                        }
                    }
                    else
                    {
                        // Reads the same seven columns as SMSSinchService, with no svctype filter.
                        // The free rules below go by tariff. Period ('1') is free when
                        // offer_months_amt is "0". Prepaid ('2') is free when offer_volume_amt is
                        // "0". Metered ('3') is free when offer_mrate_volume_amt and base_amt are
                        // both "0".
                        sSQL = "SELECT tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, offer_mrate_volume_amt, base_amt "
                            + " FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
                        if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sUseLimit, m_DbCommandTimeout).Equals("0"))
                        {
                            throw new Exception("신청한 서비스 유닛조회 중 에러가 발생하였습니다.");
                        }

                        // 무료인지, 기간제 - (0원 - 수익창출비용이 없을 경우 ) 충전제 - (기본정보수익창출비용과 전자(세금)-계산서 제공비용이 모두 없을 때) , 종량제
                        if (sUseLimit[0].Equals("1") && sUseLimit[2].Equals("0")) // 기간제
                        {
                            bIsFree = true;
                        }
                        else if (sUseLimit[0].Equals("2") && sUseLimit[4].Equals("0")) // 충전제
                        {
                            bIsFree = true;
                        }
                        else if (sUseLimit[0].Equals("3") && sUseLimit[5].Equals("0") && sUseLimit[6].Equals("0")) // 종량제의 경우 기본정보수익창출비용이 없고 전자(세금)-계산서 부가세포함 제공비용이 0원일 경우
                        {
                            bIsFree = true;
                        }

                        //현재 서비스 유닛이 기간제인 경우
                        if (sUseLimit[0].Equals("1"))
                        {
                            // Period units need a positive month count. The end date is today plus
                            // that many months minus one day, so 12 months starting on the 15th
                            // ends on the 14th, twelve months later. A non-numeric month count
                            // makes int.Parse throw.
                            if (int.Parse(sUseLimit[1]) > 0)
                            {
                                sSinchEndDate = System.DateTime.Now.AddMonths(Convert.ToInt32(sUseLimit[1])).AddDays(-1).ToString("yyyy.MM.dd");
                            }
                            else
                            {
                                throw new Exception("서비스유닛의 제공기간이 정의되어 있지 않습니다.");
                            }
                        }


                        // [1]지급일자, 입금상태
                        if ((hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2")) && !hData.GetString("pay_amt").Equals("0") || (bIsFree || sUseLimit[0].Equals("3")))
                        {
                            // The paid state applies with method 1 or 2 and pay_amt not "0", or
                            // for any free unit, or for any metered unit whatever the payment.
                            System.DateTime ddate = System.DateTime.Now;
                            sPayYymmDd = ddate.ToString("yyyy.MM.dd");
                            sProcState = "21";     // 입금완료
                            System.DateTime mdate = System.DateTime.Now;
                            sSinchFirstDate = mdate.ToString("yyyy.MM.dd");
                            System.DateTime adate = System.DateTime.Now;
                            sSinchStartDate = adate.ToString("yyyy.MM.dd");   // 후불제가 가능해짐에 따라 오늘날짜로 기입시작일을 기입
                            sPayState = "2";       // 지급 전
                        }

                        ////////////////////////////////////////////////////////////
                        // TBL_BIZINF TABLE
                        ////////////////////////////////////////////////////////////
                        sSQL =
                            " INSERT INTO bizinf (sinch_no, saup_no, " +
                            " owner_name, bupin_name, " +
                            " bupin_no, " +
                            " zip_no, zip_addr, upte, jongmok, jong_mng_no, saup_gubn) " +

                            " VALUES ('" + sNewSinchNo + "', '" + StringLib.AddQuotation(hData.GetString("saup_no")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("owner_name")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("bupin_name")) + "', " +

                            " '" + StringLib.AddQuotation(hData.GetString("bupin_no")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("zip_no")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("zip_addr")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("upte")) + "', '" +
                            StringLib.AddQuotation(hData.GetString("jongmok")) + "', '" +
                            StringLib.AddQuotation(hData.GetString("jong_mng_no")) + "', '" +
                            StringLib.AddQuotation(hData.GetString("saup_gubn")) + "')";
                        iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                        if (iTrnCnt <= 0)
                        {
                            throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(003:사업자정보 등록실패)");
                        }

                        ////////////////////////////////////////////////////////////
                        // TBL_ACCOUNTINFO TABLE
                        ////////////////////////////////////////////////////////////
                        sSQL =
                            "INSERT INTO accountinfo (sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_tel, mng_email)" +
                            " VALUES ('" + StringLib.AddQuotation(sNewSinchNo) + "', '" +
                            StringLib.AddQuotation(hData.GetString("mng_id")) + "', " +
                            " '" + StringLib.AddQuotation(hData.GetString("mng_name")) + "', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_pwd")) + "', '0', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_dept")) + "', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_tel")) + "', " +
                            "'" + StringLib.AddQuotation(hData.GetString("mng_email")) + "')";

                        iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                        if (iTrnCnt <= 0)
                        {
                            throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(004:사용자계정 등록실패)");
                        }

                        /////////////////////////////////////////////////////////////
                        // TBL_SINCHMST TABLE
                        ////////////////////////////////////////////////////////////
                        sSQL = " INSERT INTO sinchmst (sinch_no, mem_no, "
                            + " sinch_time, pack_code, saup_no, mng_name, mng_id, mng_pwd, mng_dept, "
                            + " mng_tel, mng_htel, mng_fax, mng_email, rct_name, rct_email, rct_tel, "
                            + " first_date, start_date, end_date, "
                            + " pay_state, curr_state, "
                            + " host_ip, auth_id, svr_code, close_date, sms_key, bill_recv_mode_yn) "

                            + " VALUES "

                            + "('" + sNewSinchNo + "'," +
                            StringLib.AddQuotation(hData.GetString("mem_no")) + ", "
                            + "'" + sSinchRegDate + "',"
                            + sPackCode + ",'"
                            + StringLib.AddQuotation(hData.GetString("saup_no")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_name")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_id")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_pwd")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_dept")) + "','"

                            + StringLib.AddQuotation(hData.GetString("mng_tel")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_htel")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_fax")) + "','"
                            + StringLib.AddQuotation(hData.GetString("mng_email")) + "','"
                            + StringLib.AddQuotation(hData.GetString("rct_name")) + "','"
                            + StringLib.AddQuotation(hData.GetString("rct_email")) + "','"
                            + StringLib.AddQuotation(hData.GetString("rct_tel")) + "','"
                            + sSinchFirstDate + "','"
                            + sSinchStartDate + "','"
                            + sSinchEndDate + "','"
                            + sPayState + "','1','"
                            + StringLib.AddQuotation(hData.GetString("host_ip")) + "','"
                            + StringLib.AddQuotation(hData.GetString("auth_id")) + "','"
                            + sSvrCode + "', "
                            + "'', '','" + StringLib.AddQuotation(hData.GetString("bill_recv_mode_yn")) + "')";
                        iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                        if (iTrnCnt <= 0)
                        {
                            throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(001:신청정보 MASTER 등록실패)");
                        }

                        // 서비스 TIC항목 추가하기.
                        sSQL = "INSERT INTO sinchslv (sinch_no, svcunit_code, svcunit_name, svctype_code, "
                                + " tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, used_volume, sinch_date, sinch_time, rmk, pay_state) "
                                + " SELECT '" + StringLib.AddQuotation(sNewSinchNo) + "', svcunit_code, svcunit_name, svctype_code, "
                                + " tariff_method, offer_months, offer_months_amt, "
                                + " offer_volume, offer_volume_amt, 0, CONVERT(VARCHAR(10), GETDATE(), 102), '"+sSinchRegDate+"', '신규신청 서비스유닛', '2' "
                                + " FROM svcunitmst "
                                + " WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
                        // The unit row reuses sSinchRegDate as sinch_time and gets pay_state '2'.
                        iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                        if (iTrnCnt <= 0)
                        {
                            throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(002:신청정보 SLAVE 등록실패)");
                        }
						
                        // Insert SINCHSETINFO : 2014-12-18 시스템 환경설정된 부분 반영
                        string[] sSetTmSenderInfo = new string[2];
                        // Sender settings are copied from setcustom only when both values are
                        // non-blank. Otherwise no sinchsetinfo row is written.
                        string sSendTmSenderEmail, sSendTmSenderName;

                        sSQL = "SELECT tm_sender_email, tm_sender_name FROM setcustom";
                        DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sSetTmSenderInfo, m_DbCommandTimeout);

                        if (!sSetTmSenderInfo[0].Trim().Equals(string.Empty) && !sSetTmSenderInfo[1].Trim().Equals(string.Empty))
                        {
                            sSendTmSenderEmail = sSetTmSenderInfo[0].Trim();
                            sSendTmSenderName = sSetTmSenderInfo[1].Trim();

                            sSQL = "INSERT INTO sinchsetinfo (sinch_no, tm_sender_email, tm_sender_name) VALUES "
                                    +"('" + sNewSinchNo + "', '" + sSendTmSenderEmail + "', '" + sSendTmSenderName + "')";
                            iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                            if (iTrnCnt <= 0)
                            {
                                throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(006:신청설정정보 등록실패)");
                            }
                        }

                        // 서비스유닛 : 3(종량제)일 경우는 결제 내역을 기록하지 않는다.
                        if (!sUseLimit[0].Equals("3"))
                        {
                            // SinchPayMst 등록
                            sSQL = "INSERT INTO sinchpaymst (mem_no, order_name, pay_yymm, order_tel, pay_method, "
                                + " paysinch_gubn, order_email, proc_state, order_htel, card_no, card_quota_term, card_ok_no, "
                                + " pay_date, pgorder_no, pgtran_no, order_time,sinch_no, use_amt, inst_amt, pay_amt) VALUES ("
                                + StringLib.AddQuotation(hData.GetString("mem_no")) + ",'"
                                + StringLib.AddQuotation(hData.GetString("order_name")) + "','"
                                + System.DateTime.Now.ToString("yyyy.MM") + "','"
                                + StringLib.AddQuotation(hData.GetString("order_tel")) + "','"
                                + StringLib.AddQuotation(hData.GetString("pay_method")) + "','"
                                + "01','"   // 01:신규서비스신청
                                + StringLib.AddQuotation(hData.GetString("order_email")) + "','"
                                + sProcState + "','"
                                + StringLib.AddQuotation(hData.GetString("order_htel")) + "','"
                                + StringLib.AddQuotation(hData.GetString("card_no")) + "','"
                                + StringLib.AddQuotation(hData.GetString("card_quota_term")) + "','"
                                + StringLib.AddQuotation(hData.GetString("card_ok_no")) + "','"
                                + sPayYymmDd + "','"
                                + StringLib.AddQuotation(hData.GetString("pgorder_no")) + "','"
                                + StringLib.AddQuotation(hData.GetString("pgtran_no")) + "', '"
                                + sSinchRegDate + "', '" // 서비스 신청일자로 통일
                                + StringLib.AddQuotation(sNewSinchNo) + "',"
                                + StringLib.AddQuotation(hData.GetString("use_amt")) + ","
                                + hData.GetNumeric("inst_amt", 0) + "," + hData.GetNumeric("pay_amt", 0) + ")";
                            // Metered units skip this block. Other tariffs insert sinchpaymst with
                            // paysinch_gubn "01" and order_time equal to sSinchRegDate, then a
                            // sinchpayslv row keyed by @@IDENTITY.
                            iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                            if (iTrnCnt <= 0)
                            {
                                throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(005:신청 결제정보M 등록실패");
                            }

                            sSQL = "SELECT ISNULL(@@IDENTITY,-1) AS paysid";
                            string sPaySId = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (sPaySId == "-1")
                            {
                                throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(006:신청 결제정보M 등록키 가져오기 실패");
                            }

                            // SinchPaySlv 등록
                            sSQL = "INSERT INTO sinchpayslv (paysid, svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt) SELECT "
                                + sPaySId + " , svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
                            iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
                            if (iTrnCnt <= 0)
                            {
                                throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(006:신청 결제정보S 등록실패");
                            }
                        }
                    }

					transactionScope.Complete();
					procRtnInfo.Result = true;
					procRtnInfo.ReturnValue = sNewSinchNo;
				}
				catch(Exception e)
				{
					// Failure inside the scope returns at once, with the stack trace in
					// ReturnValue and a log-file entry. No user database is attempted.
					transactionScope.Dispose();
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = e.Message;
					procRtnInfo.ReturnValue = "##SinchService API##"+ Environment.NewLine + e.StackTrace.ToString();
					procRtnInfo.SqlQuery = sSQL;
                    clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
					return procRtnInfo;
				}
			}

            // 2015-10-20 사용자 DB생성부분 사용연관(고객포털)부분으로 인하여 ConvertService와 SinchService 부분에서 호출하도록 변경
            bool bCreateUserDb = false;

            // Any one rule is enough to create a user database: period or prepaid with inst_amt +
            // use_amt equal to 0, metered with inst_amt 0, purchase-only mode, or method 1 or 2
            // with pay_amt not "0". A metered unit with inst_amt 0 and use_amt 5000 still gets
            // one.
            if (sUseLimit[0] == "1" && hData.GetNumeric("inst_amt") + hData.GetNumeric("use_amt") == 0) bCreateUserDb =  true;  // 기간제 - 수익창출비용과 기본정보수익창출비용이 없을 경우

            if (sUseLimit[0] == "2" && hData.GetNumeric("inst_amt") + hData.GetNumeric("use_amt") == 0) bCreateUserDb = true;  // 충전제 - 개설비와 수익창출비용이 없을 경우

            if (sUseLimit[0] == "3" && hData.GetNumeric("inst_amt") == 0) bCreateUserDb = true;  // 종량제 개설비가 없을 경우

            // On the purchase-only path sUseLimit[0] is null, so only this rule or the payment
            // rule can enable creation.
            if(hData.GetString("bill_recv_mode_yn").Equals("Y"))  // 매입세금계산서 전용의 경우
				bCreateUserDb = true;

            if (hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2"))
            {
                if (!hData.GetString("pay_amt").Equals("0"))
                {
                    bCreateUserDb = true;  // 신용카드, 계좌이체인 경우
                }
            }

            try
            {
                if (bCreateUserDb)
                {
                    // CreateUserDb opens its own master connection. sqlConn is used here only to
                    // read the notice settings.
                    ProcReturnInfo procRtnInfoDb = CreateUserDb(sNewSinchNo);
                    if(procRtnInfoDb.IsError)
                    {
                        // A failed creation is mailed to sysrecv_mail, asking for it to be redone
                        // from service management, and the method still returns success.
                        sSQL = "SELECT TOP 1 sender_mail, sender_name, ISNULL(sysrecv_mail,'') FROM setcustom ";
                        string[] sTmpMsg = new string[3];
                        if (DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sTmpMsg, m_DbCommandTimeout).Equals("0") || sTmpMsg[2] != null)
                        {
                            string sSender = string.Empty;
                            if (!sTmpMsg[0].Equals(string.Empty) && !sTmpMsg[1].Equals(string.Empty))
                            {
                                sSender = sTmpMsg[1] + "<" + sTmpMsg[0] + ">";
                            }
                            else
                            {
                                sSender = sTmpMsg[2];
                            }
                            clsMail mail = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                            mail.doMailSend(sSender, sTmpMsg[2].ToString(), string.Empty, string.Empty, "[다이렉트빌 시스템] 사용자 DB 생성에 실패하였습니다.", "사용자 DB 생성에 실패하였습니다." + "<br>" + "다음과 같은 메시지를 확인 후 CRM 서비스관리에서 재 생성해주시기 바랍니다." + "<br>" + procRtnInfoDb.ReturnMessage, true);
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                // An exception here turns the result into an error even though the application
                // rows were already committed.
                procRtnInfo.IsError = true;
                procRtnInfo.ReturnMessage = e.Message;
                procRtnInfo.ReturnValue = "##SinchService API -- 사용자DB 생성##"+ Environment.NewLine + e.StackTrace.ToString();
                procRtnInfo.SqlQuery = sSQL;
                clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
                return procRtnInfo;
            }
            finally
            {
                DisposeClass();
            }

			return procRtnInfo;
		}

		/// <summary>
		/// DIRECT TAX 서비스 패키지 추가 신청하기
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo ExtendService(drabetroHashtable hData)
		{   
			// Adds a unit to an existing application in one RequiresNew scope: a history row, an
			// end-date extension for paid period units, a sinchslv row and the payment rows.
			// Metered units are refused.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();

			string sSQL = string.Empty;

			int iTrnCnt = 0;
            string sSinchRegDate;
            System.DateTime dtend = System.DateTime.Now;
            // Shared by the history row, the unit row and the payment order_time, so
            // GetPaymstList's time join finds a match.
            sSinchRegDate = dtend.ToString("yyyy-MM-dd HH:mm:ss.fff");

			TransactionOptions ops = new TransactionOptions();
			ops.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
			using (TransactionScope transactionScope =
					   new TransactionScope(TransactionScopeOption.RequiresNew, ops))
			{
				try
				{
					// 서비스 신청이력 백업
					sSQL = "INSERT INTO sinchlog (sinch_time, sinch_no, sinch_gubn, start_date, end_date, before_pack_code, after_pack_code) SELECT '" + sSinchRegDate + "', '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "', '1', start_date, end_date, pack_code, pack_code FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
					// The history row uses sinch_gubn '1' with unchanged pack codes. A missing
					// application inserts zero rows and aborts.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 추가/연장처리 중 오류가 발생하였습니다.(001:신청기록 내역 기록실패");
					}

					// 사용기간 연장하기 : 종량제 서비스가 아닐 경우만...
					// 서비스 연장하기  - END_DATE 갱신..
					sSQL = "SELECT tariff_method, offer_months FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
					// Index 0 is tariff_method; index 1 is offer_months.
					string[] sSvcUnitInfo = new string[2];			// 이용조건(1:기간,2:충전,3:종량), 기간제일 경우 이용개월
					if(DbUtil.fnGetSingleRow(ref sqlConn,sSQL,ref sSvcUnitInfo, m_DbCommandTimeout).Equals("0"))
					{
						throw new Exception("서비스유닛 추가/연장처리 중 오류가 발생하였습니다.(002: 서비스유닛 정보 조회 실패");
					}
					// Metered units cannot be added this way. Throwing here skips Complete.
					if (sSvcUnitInfo[0].Equals("3"))
					{
						throw new Exception("종량제 서비스유닛은 추가 신청할 수 없습니다.");
					}
					// Period units extend end_date only when paid by method 1 or 2. Other methods
					// leave the date as it is but still record the unit and payment.
					if (sSvcUnitInfo[0].Equals("1"))
					{
						// 유료(기간제)서비스를 선택하고 결제수단 선택이 안된 상태로는 서비스 연장 불가
						if (hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2"))
						{
							// DATEADD adds the months, subtracting 1 steps back one day, and style
							// 102 stores the result as yyyy.mm.dd. An end date on the 10th plus 3
							// months becomes the 9th, three months later.
							sSQL = "UPDATE sinchmst SET end_date = CONVERT(VARCHAR, DATEADD(MONTH, " + sSvcUnitInfo[1].Trim() + ", end_date) -1, 102) WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
							iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
							if ( iTrnCnt <= 0)
							{
								throw new Exception("서비스유닛 추가/연장처리 중 오류가 발생하였습니다.(002:신청정보 사용일자 연장실패");
							}
						}
					}
				
					// [1]지급일자, 입금상태
					string sPayYymmDd = string.Empty;
					string sProcState = "01";     // 입금 대기중
					string sPayState = "1";       // 지급 완료됨.
					if (hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2"))
					{
						if (!hData.GetString("pay_amt").Equals("0"))
						{
							System.DateTime ddate = System.DateTime.Now;
                            sPayYymmDd = ddate.ToString("yyyy.MM.dd");
							sProcState = "21";     // 입금완료
							sPayState = "2";       // 지급 전
						}
					}

					// TIC항목 추가하기.
					sSQL = "INSERT INTO sinchslv (sinch_no, svcunit_code, svcunit_name, tariff_method, "
						+ " offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, used_volume, sinch_date, sinch_time, rmk, svctype_code, pay_state) " 
						+ " SELECT '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "', svcunit_code, svcunit_name, tariff_method, "
						+ " offer_months, offer_months_amt, "
						+ " offer_volume, offer_volume_amt, 0, CONVERT(VARCHAR(10), GETDATE(), 102), '"+sSinchRegDate+"', '추가신청 서비스유닛', svctype_code, '" + sPayState + "'"
						+ " FROM svcunitmst " 
						+ " WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스유닛 추가/연장처리 중 오류가 발생하였습니다.(003:신청 결제정보S 등록실패");
					}

					// 서비스유닛 : 3(종량제)일 경우는 결제 내역을 기록하지 않는다.
					sSQL = "SELECT mem_no FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
					string sMemNo = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
					// Metered units already threw above, so this block always runs here.
					if (!sSvcUnitInfo[0].Equals("3"))
					{
						// SinchPayMst 등록
						sSQL = "INSERT INTO sinchpaymst (mem_no, order_name, pay_yymm, order_tel, pay_method, " 
							+ " paysinch_gubn, order_email, proc_state, order_htel, card_no, card_quota_term, card_ok_no, "
							+ " pay_date, pgorder_no, pgtran_no, order_time,sinch_no, use_amt, inst_amt, pay_amt) VALUES ("
							+ sMemNo + ",'"
							+ StringLib.AddQuotation(hData.GetString("order_name")) + "','" 
							+ System.DateTime.Now.ToString("yyyy.MM") + "','"
							+ StringLib.AddQuotation(hData.GetString("order_tel")) + "','" 
							+ StringLib.AddQuotation(hData.GetString("pay_method")) + "','" 
							+ "02','"   // 02:서비스추가
							+ StringLib.AddQuotation(hData.GetString("order_email")) + "','"
							+ sProcState + "','" 
							+ StringLib.AddQuotation(hData.GetString("order_htel")) + "','" 
							+ StringLib.AddQuotation(hData.GetString("card_no")) + "','"
							+ StringLib.AddQuotation(hData.GetString("card_quota_term")) + "','" 
							+ StringLib.AddQuotation(hData.GetString("card_ok_no")) + "','"
							+ sPayYymmDd + "','"
							+ StringLib.AddQuotation(hData.GetString("pgorder_no")) + "','"
							+ StringLib.AddQuotation(hData.GetString("pgtran_no")) + "', '"
							+ sSinchRegDate + "','"  // 서비스 신청일자로 통일
							+ StringLib.AddQuotation(hData.GetString("sinch_no")) + "'," 
							+ StringLib.AddQuotation(hData.GetString("use_amt")) + ",0, " 
							+ StringLib.AddQuotation(hData.GetString("use_amt")) + ")";
						// As in SMSExtendService, paysinch_gubn is "02", inst_amt is 0 and pay_amt
						// equals use_amt.
						iTrnCnt= DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
						if ( iTrnCnt <= 0)
						{
							throw new Exception("서비스유닛 추가/연장처리 중 오류가 발생하였습니다.(004:신청 결제정보M 등록실패");
						}
                        sSQL = "SELECT ISNULL(@@IDENTITY,-1) AS paysid";
                        string sPaySId = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
						if (sPaySId == "")
						{
							throw new Exception("서비스유닛 추가/연장처리 중 오류가 발생하였습니다.(005:신청 결제정보M 등록키 가져오기 실패");
						}

						// SinchPaySlv 등록
						sSQL = "INSERT INTO sinchpayslv (paysid, svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, rmk) SELECT " 
							+ sPaySId + ", svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, '서비스유닛 추가/연장 신청결제' FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
						iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
						if ( iTrnCnt <= 0)
						{
							throw new Exception("서비스유닛 추가/연장처리 중 오류가 발생하였습니다.(006:신청 결제정보S 등록실패");
						}
					}
					transactionScope.Complete();
					procRtnInfo.IsError = false;
					procRtnInfo.ReturnMessage = "서비스유닛 추가/연장 처리가 완료되었습니다.";
				}
				catch(Exception e)
				{
					// No explicit Dispose here. Leaving the using block without Complete ends the
					// scope uncommitted.
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = e.Message;
					procRtnInfo.ReturnValue = "##ExtendService API##"+ Environment.NewLine + e.StackTrace.ToString();
					procRtnInfo.SqlQuery = sSQL;
                    clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
				}
				finally
				{
					DisposeClass();
				}
			}

			return procRtnInfo;
		}

		/// <summary>
		/// DIRECT TAX 서비스 전환하기 (매입세금계산서 전용 -> 유료서비스로 변경)
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo ConvertService(drabetroHashtable hData)
		{   
			// Turns a purchase-only application (bill_recv_mode_yn "Y") into a paid one. The mode
			// check runs inside the try but before the scope. The history row (sinch_gubn '3'),
			// the master update, the unit row, the optional sender row and the payment rows run in
			// one RequiresNew scope.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;
			int iTrnCnt = 0;

			try
			{
				// An empty result, or any value other than "Y", stops the conversion with an
				// error.
				sSQL = "SELECT bill_recv_mode_yn FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
				string sBill_Recv_Mode_Yn = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
				if (!sBill_Recv_Mode_Yn.Equals("Y"))
				{
					throw new Exception("전환하려는 서비스가 매입세금계산서 전용 서비스가 아닙니다.");
				}

				TransactionOptions ops = new TransactionOptions();
				ops.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
				using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew, ops))
				{
					// 서비스 신청이력 백업
					sSQL = "INSERT INTO sinchlog (sinch_time, sinch_no, sinch_gubn, start_date, end_date, before_pack_code, after_pack_code) SELECT getdate(), '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "', '3', start_date, end_date, pack_code, pack_code FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 전환처리중 오류가 발생하였습니다.(001:신청기록 내역 기록실패");
					}

					// 서비스유닛 정보 조회
					sSQL = "SELECT tariff_method, offer_months FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
					string[] sSvcUnitInfo = new string[2];			// 이용조건(1:기간,2:충전,3:종량), 기간제일 경우 이용개월
					if(DbUtil.fnGetSingleRow(ref sqlConn,sSQL,ref sSvcUnitInfo, m_DbCommandTimeout).Equals("0"))
					{
						throw new Exception("서비스 전환처리중 오류가 발생하였습니다.(002: 서비스유닛 정보 조회 실패");
					}

					// [1]지급일자
					if (hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2"))
					{
						// The master is updated only for methods 1 and 2. Period units get
						// end_date one month later minus a day. All units get pay_state '2' and
						// bill_recv_mode_yn 'N'. With any other method the mode flag stays "Y".
						if (sSvcUnitInfo[0].Equals("1"))
						{
							sSQL = "UPDATE sinchmst SET end_date = CONVERT(VARCHAR, DATEADD(MONTH, 1, end_date) -1, 102), pay_state = '2', bill_recv_mode_yn = 'N' WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
						}
						else
						{
							sSQL = "UPDATE sinchmst SET pay_state = '2', bill_recv_mode_yn = 'N' WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
						}

						iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
						if ( iTrnCnt <= 0)
						{
							throw new Exception("서비스 전환처리중 오류가 발생하였습니다.(002:신청정보 사용일자 연장실패");
						}
					}

					// SinchSLV 항목 추가하기.
					sSQL = "INSERT INTO sinchslv (sinch_no, svcunit_code, svcunit_name, tariff_method, "
						+ " offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, used_volume, sinch_date, sinch_time, rmk, svctype_code, pay_state) " 
						+ " SELECT '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "', svcunit_code, svcunit_name, tariff_method, "
						+ " offer_months, offer_months_amt, "
						+ " offer_volume, offer_volume_amt, 0, CONVERT(VARCHAR(10), GETDATE(), 102), GETDATE(), '추가신청 서비스유닛', svctype_code, '2'"
						+ " FROM svcunitmst " 
						+ " WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
					// The unit row is recorded with pay_state '2' whatever the payment method.
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 전환처리중 오류가 발생하였습니다.(003:서비스유닛 등록 실패");
					}

					// Insert SINCHSETINFO : 2014-12-18 시스템 환경설정된 부분 반영
					string[] sSetTmSenderInfo = new string[2];
					string sSendTmSenderEmail;
					string sSendTmSenderName;

					sSQL = "SELECT tm_sender_email, tm_sender_name FROM setcustom";
					DbUtil.fnGetSingleRow(ref sqlConn, sSQL, ref sSetTmSenderInfo, m_DbCommandTimeout);

					if (!sSetTmSenderInfo[0].Trim().Equals(string.Empty) && !sSetTmSenderInfo[1].Trim().Equals(string.Empty))
					{
						sSendTmSenderEmail = sSetTmSenderInfo[0].Trim();
						sSendTmSenderName = sSetTmSenderInfo[1].Trim();

						sSQL = "INSERT INTO sinchsetinfo (sinch_no, tm_sender_email, tm_sender_name) VALUES "
							+"('" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "', '" + sSendTmSenderEmail + "', '" + sSendTmSenderName + "')";
						iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
						if (iTrnCnt <= 0)
						{
							throw new Exception("서비스 신청 도중 오류가 발생하였습니다.(006:신청설정정보 등록실패)");
						}
					}


					// [1]지급일자, 입금상태
					string sPayYymmDd = string.Empty;
					string sProcState = "01";     // 입금 대기중
					// Method 1 or 2 marks the payment complete ("21") with today's date, whatever
					// the amount. Otherwise it stays "01" with no date.
					if (hData.GetString("pay_method").Equals("1") || hData.GetString("pay_method").Equals("2"))
					{
						System.DateTime ddate = System.DateTime.Now;
                        sPayYymmDd = ddate.ToString("yyyy.MM.dd");
						sProcState = "21";     // 입금완료
					}

					// mem_no is copied from the application and inserted without quotes in the
					// payment row.
					sSQL = "SELECT mem_no FROM sinchmst WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
					string sMemNo = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
					// SinchPayMst 등록
					sSQL = "INSERT INTO sinchpaymst (mem_no, order_name, pay_yymm, order_tel, pay_method, "
						+ " paysinch_gubn, order_email, proc_state, order_htel, card_no, card_quota_term, card_ok_no, "
						+ " pay_date, pgorder_no, pgtran_no, order_time,sinch_no, use_amt, inst_amt, pay_amt) VALUES ("
						+ sMemNo + ",'"
						+ StringLib.AddQuotation(hData.GetString("order_name")) + "','" 
						+ System.DateTime.Now.ToString("yyyy.MM") + "','"
						+ StringLib.AddQuotation(hData.GetString("order_tel")) + "','" 
						+ StringLib.AddQuotation(hData.GetString("pay_method")) + "','" 
						+ "02','"   // 02:서비스추가
						+ StringLib.AddQuotation(hData.GetString("order_email")) + "','"
						+ sProcState + "','" 
						+ StringLib.AddQuotation(hData.GetString("order_htel")) + "','" 
						+ StringLib.AddQuotation(hData.GetString("card_no")) + "','"
						+ StringLib.AddQuotation(hData.GetString("card_quota_term")) + "','" 
						+ StringLib.AddQuotation(hData.GetString("card_ok_no")) + "','"
						+ sPayYymmDd + "','"
						+ StringLib.AddQuotation(hData.GetString("pgorder_no")) + "','"
						+ StringLib.AddQuotation(hData.GetString("pgtran_no")) + "',getdate(),'"
						+ StringLib.AddQuotation(hData.GetString("sinch_no")) + "'," 
						+ StringLib.AddQuotation(hData.GetString("use_amt")) + ",0, " 
						+ StringLib.AddQuotation(hData.GetString("use_amt")) + ")";
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 전환처리중 오류가 발생하였습니다.(004:신청 결제정보M 등록실패");
					}
					sSQL = "SELECT ISNULL(@@IDENTITY,-1) AS paysid";
                    string sPaySId = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, false, m_IsWriteEventLog, m_DbCommandTimeout);
					if (sPaySId == "")
					{
						throw new Exception("서비스 전환처리중 오류가 발생하였습니다.(005:신청 결제정보M 등록키 가져오기 실패");
					}

					// SinchPaySlv 등록
					sSQL = "INSERT INTO sinchpayslv (paysid, svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, sinch_volume, sinch_volume_amt, rmk) SELECT " 
						+ sPaySId + ", svcunit_code, svcunit_name, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, '매입세금계산서 전용 서비스 --> 결제서비스로 변경' FROM svcunitmst WHERE svcunit_code = '" + StringLib.AddQuotation(hData.GetString("svcunit_code")) + "'";
					iTrnCnt = DbUtil.fnExecuteNonTranCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if ( iTrnCnt <= 0)
					{
						throw new Exception("서비스 전환처리중 오류가 발생하였습니다.(006:신청 결제정보S 등록실패");
					}
					transactionScope.Complete();
					procRtnInfo.IsError = false;
					procRtnInfo.ReturnMessage = "서비스 전환처리가 완료되었습니다.";
				}
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.ReturnValue = "##ConvertService API##"+ Environment.NewLine + e.StackTrace.ToString();
				procRtnInfo.SqlQuery = sSQL;
                clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 결제 이력 리스트
		/// </summary>
		/// <param name="mem_no"></param>
		/// <returns></returns>
		public ProcReturnInfo GetPaymstList(string mem_no)
		{
			// Lists one member's payments as ROWS/COLUMN XML, with method and state codes turned
			// into Korean labels. mem_no is placed in the SQL without quotes, so it must be
			// numeric text. No rows is reported as an error.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			ArrayList arrList = new ArrayList();
			string sSQL = "";
			DataSet dsRtn = new DataSet();
		
			try
			{
				// sinchslv is matched to the payment by time. Both sides are converted with style
				// 120 and cut to 20 characters, which covers 'yyyy-mm-dd hh:mi:ss', so they must
				// agree to the second.
				sSQL = "SELECT " + 
					" b.sinch_no, a.svcunit_name, b.pay_date, b.pay_amt, " + 
					" CASE b.pay_method WHEN '1' THEN '신용카드' WHEN '2' THEN '계좌이체' " +
					" WHEN '3' THEN '무통장입금' END as pay_method, " +
					" CONVERT(VARCHAR(16), c.sinch_time, 120) as sinch_time, " +
					" CASE b.proc_state WHEN '01' THEN '입금확인중' WHEN '02' THEN '입금취소' WHEN '21' THEN '결제완료' WHEN '95' THEN '카드승인취소' WHEN '99' THEN '결제환불' END as pay_state_detail " +
					"  FROM sinchpayslv a INNER JOIN sinchpaymst b ON a.paysid = b.paysid " + 
					" INNER JOIN sinchslv c on CONVERT(VARCHAR(20), c.sinch_time, 120) = CONVERT(VARCHAR(20), b.order_time, 120) " +
					" WHERE b.mem_no = " + mem_no;

				DataSet ds = new DataSet();
				DbUtil.fnGetDataSet(ref sqlConn, sSQL , ref ds);
				if (ds.Tables[0].Rows.Count ==0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "결제정보가 없습니다.";
					return procRtnInfo;
				}
				StringBuilder sbXml = new StringBuilder();
				foreach (DataRow row in ds.Tables[0].Rows) 
				{
					sbXml.Append(" <ROWS>");
					for ( int i =0; i < row.Table.Columns.Count; i++)
					{
						sbXml.Append("<COLUMN NAME=\"" + row.Table.Columns[i].ColumnName.Trim() + "\"><![CDATA[" + row[i].ToString().Trim() + "]]></COLUMN>\n");
					}
					sbXml.Append(" </ROWS>");
				}
				
				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = sbXml.ToString();

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL;
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 자동결제 신청
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo ReqAutoPay(drabetroHashtable hData)
		{
			// Sets auto_extend_yn on one application.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;
			int iTrnCnt = 0;

			try
			{
				// cardpay_authkey is written only when the flag is "Y", so switching the flag off
				// keeps the stored key. Zero updated rows is an error.
				sSQL = " UPDATE sinchmst SET auto_extend_yn = '" + StringLib.AddQuotation(hData.GetString("auto_extend_yn")) + "'";
				if (hData.GetString("auto_extend_yn").Equals("Y"))
					sSQL = sSQL + " , cardpay_authkey = '" + StringLib.AddQuotation(hData.GetString("cardpay_authkey")) + "'";
				sSQL = sSQL +  " WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";

				iTrnCnt = DbUtil.fnExecuteCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
				if ( iTrnCnt <= 0)
				{
					throw new Exception("자동결제 신청 중 오류가 발생하였습니다.");
				}
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.ReturnValue = "##ReqAutoPay API##"+ Environment.NewLine + e.StackTrace.ToString();
				procRtnInfo.SqlQuery = sSQL;
                clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 서비스 해지 신청
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
        public ProcReturnInfo EndService(drabetroHashtable hData)
		{
			// Records a cancellation request: curr_state '6', the request time from the server
			// clock, and the caller's IP. CloseService later sets the final state '9'.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;
			int iTrnCnt = 0;
			
			try
			{
                sSQL = "UPDATE sinchmst SET curr_state = '6', pclose_time = GETDATE(), pclose_ip = '" + StringLib.AddQuotation(hData.GetString("pclose_ip")) + "' WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";

				iTrnCnt = DbUtil.fnExecuteCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
				if ( iTrnCnt <= 0)
				{
					throw new Exception("서비스 해지처리 중 오류가 발생하였습니다.");
				}
				procRtnInfo.IsError = false;
				procRtnInfo.ReturnMessage = "서비스 해지 신청이 완료되었습니다.";
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.ReturnValue = "##EndService API##"+ Environment.NewLine + e.StackTrace.ToString();
				procRtnInfo.SqlQuery = sSQL;
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 사업자정보 수정
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo ModifySaupInfo(drabetroHashtable hData)
		{
			// Updates the bizinf columns named by request keys of the form mod__<type>__<column>.
			// When mod__s__saup_no is among them, sinchmst also moves to the new business number.
			// The current saup_no and sinch_no must first match a joined sinchmst/bizinf row. Both
			// updates go to DbUtil.fnExecuteTransaction as one list.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			StringBuilder strMakeQuery = new StringBuilder();
			string strMoreQuery = string.Empty;
			string sRtnMsg = string.Empty;

			// 잘못된 사업자번호 수정인지 판단
			strMoreQuery = "SELECT COUNT(*) FROM sinchmst A INNER JOIN bizinf B ON A.sinch_no = B.sinch_no AND A.saup_no = B.saup_no"
				+ " WHERE A.saup_no = '" + StringLib.AddQuotation(hData.GetString("saup_no")) + "' AND A.sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
			string sTmp = DbUtil.fnGetScalarValue(ref sqlConn, strMoreQuery, m_IsWriteEventLog, m_DbCommandTimeout);
			// An empty count and "0" both mean no matching pair. This check is outside the try, so
			// its exceptions reach the caller.
			if (sTmp.Trim() == "" || ( sTmp.Trim() != "" && sTmp.Trim() == "0" ))
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = "해당 사업자번호는 사용하지 않으므로 수정할 수 없습니다.";
				DisposeClass();
				return procRtnInfo;
			}

			bool bModSaupNo = false;
			try
			{
				foreach (string key in hData.Keys)
				{
					if (key.StartsWith("mod__"))
					{
						// "mod__s__saup_no" splits on "__" into mod, s and saup_no. Keys that give
						// a different number of parts are skipped. Type "d" wraps the value in
						// CONVERT(DATETIME, ...); "s" and any other type quote it as text.
						string[] strArr = Regex.Split(key.Trim(), "__");
						if (strArr.Length == 3)
						{
							string sCol = strArr[2].Trim();
							string sType = strArr[1].Trim();
							string sNewVal = hData.GetString(key).Trim();

							if (sType == "s")
							{
								sNewVal = "'" + StringLib.AddQuotation(sNewVal) + "'";
							}
							else if (sType == "d")
							{
								sNewVal = "CONVERT(DATETIME,'" + StringLib.AddQuotation(sNewVal) + "')";
							}
							else
							{
								sNewVal = "'" + StringLib.AddQuotation(sNewVal) + "'";
							}
							// The column name goes into SET without quotes, so it must look like
							// an identifier. One bad name throws and cancels all changes.
							if (!Regex.IsMatch(sCol, "^[A-Za-z_][A-Za-z0-9_]*$"))
							{
								throw new Exception("수정할 항목명이 올바르지 않습니다.");
							}

							if (strMakeQuery.Length > 0)
							{
								strMakeQuery.Append(", ");
							}
							strMakeQuery.Append(" " + sCol + " = " + sNewVal + " ");

							// 사업자 번호 수정여부 판단후 다른테이블 업데이트 하기..
							if (sCol == "saup_no" && sCol.Trim() != "")
								bModSaupNo = true;
						}
					}
				}

				List<string> strTran = new List<string>();
				// sinchmst is listed first and matched on the old number, and bizinf is then
				// filtered by the old saup_no too, so both rows move to the new value together.
				if (bModSaupNo)
					strTran.Add("UPDATE sinchmst SET saup_no = '" + StringLib.AddQuotation(hData.GetString("mod__s__saup_no")) + "' WHERE saup_no = '" + StringLib.AddQuotation(hData.GetString("saup_no")) + "' AND sinch_no ='" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'");

				strMoreQuery = "UPDATE bizinf SET " + strMakeQuery.ToString() + " WHERE saup_no = '" + StringLib.AddQuotation(hData.GetString("saup_no"))
					+ "' AND sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'";
			    strTran.Add(strMoreQuery);

				// The return counts as success only when it equals "1".
				sRtnMsg = DbUtil.fnExecuteTransaction(ref sqlConn, strTran, false, m_DbCommandTimeout);
				if (sRtnMsg.CompareTo("1") != 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "사업자정보 수정 도중 오류가 발생했습니다.";
					procRtnInfo.SqlQuery = strTran.ToString();
					procRtnInfo.SqlMessage = sRtnMsg;
					return procRtnInfo;
				}

				procRtnInfo.Result = true;
				// Returns whichever business number now identifies the record.
				if (bModSaupNo) 
					procRtnInfo.ReturnValue = hData.GetString("mod__s__saup_no");
				else
					procRtnInfo.ReturnValue = hData.GetString("saup_no");
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.ReturnValue = "##ModifySaupInfo API##"+ Environment.NewLine + e.StackTrace.ToString();
				procRtnInfo.SqlMessage = strMoreQuery;
				clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 서비스 정보 수정정보 업데이트 처리
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo ModifyService(drabetroHashtable hData)
		{
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();

			return procRtnInfo;
		}

		/// <summary>
		/// 서비스 해지완료 처리
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo CloseService(drabetroHashtable hData)
		{
			// Final cancellation: curr_state '9' with the close time and IP.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();

			try
			{
				string sQuery = " UPDATE sinchmst SET "
					+ "  pclose_time = GETDATE(), "
					+ "  pclose_ip = '" + StringLib.AddQuotation(hData.GetString("pclose_ip")) + "', "
					+" curr_state = '9' "     // 종료
					+ " WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "' ";

				// Sent as a one-statement list through fnExecuteTransaction. Success is a "1"
				// return, after which the sinch_no is echoed in ReturnValue.
				List<string> strTran = new List<string>(1);
				strTran.Add(sQuery);
				string sRtnMsg = DbUtil.fnExecuteTransaction(ref sqlConn, strTran, false, m_DbCommandTimeout);

				if (sRtnMsg.CompareTo("1") != 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "서비스를 해지처리 하는 중 오류가 발생하였습니다.";
					procRtnInfo.SqlQuery = strTran.ToString();
					procRtnInfo.SqlMessage = sRtnMsg;
					return procRtnInfo;
				}

				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = hData.GetString("sinch_no");
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 서비스 신청 정보 수정하기.
		/// </summary>
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo ModifySinchInfo(drabetroHashtable hData)
		{
			// Uses the same mod__<type>__<column> keys as ModifySaupInfo. Every column goes to
			// sinchmst. Columns containing "mng_", except mng_htel and mng_fax, also go to the
			// account row with mng_gubn '0'. Both updates run as one fnExecuteTransaction call.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			StringBuilder strMakeQueryOne = new StringBuilder();
			StringBuilder strMakeQueryTwo = new StringBuilder();

			try
			{
				foreach (string key in hData.Keys)
				{
					if (key.StartsWith("mod__"))
					{
						string[] strArr = Regex.Split(key.Trim(), "__");
						if (strArr.Length == 3)
						{
							string sCol = strArr[2].Trim();
							string sType = strArr[1].Trim();
							string sNewVal = hData.GetString(key).Trim();

							if (sType == "s")
							{
								sNewVal = "'" + StringLib.AddQuotation(sNewVal) + "'";
							}
							else if (sType == "d")
							{
								sNewVal = "CONVERT(DATETIME,'" + StringLib.AddQuotation(sNewVal) + "')";
							}
							else
							{
								sNewVal = "'" + StringLib.AddQuotation(sNewVal) + "'";
							}
							if (!Regex.IsMatch(sCol, "^[A-Za-z_][A-Za-z0-9_]*$"))
							{
								throw new Exception("수정할 항목명이 올바르지 않습니다.");
							}

							// SINCHMST LIST
							if (strMakeQueryOne.Length > 0)
							{
								strMakeQueryOne.Append(", ");
							}
							strMakeQueryOne.Append(" " + sCol + " = " + sNewVal + " ");

							// ACCOUNTINFO LIST
							if (sCol.IndexOf("mng_") != -1 && !sCol.Equals("mng_htel") && !sCol.Equals("mng_fax"))
							{
								// IndexOf finds "mng_" anywhere in the column name, so which
								// columns reach accountinfo depends on how the columns are named.
								if (strMakeQueryTwo.Length > 0)
								{
									strMakeQueryTwo.Append(", ");
								}
								strMakeQueryTwo.Append(" " + sCol + " = " + sNewVal + " ");
							}
						}
					}
				}

				List<string> strTran = new List<string>(2);
				// The accountinfo statement is added only when at least one manager column was
				// given.
				strTran.Add("UPDATE sinchmst SET " + strMakeQueryOne.ToString() + " WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "'");
				if (strMakeQueryTwo.Length > 0)
				{
					strTran.Add("UPDATE accountinfo SET " + strMakeQueryTwo.ToString() + " WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no")) + "' AND mng_gubn = '0'");
				}

				// As in the other list updates, only a "1" return counts as success.
				string sRtnMsg = DbUtil.fnExecuteTransaction(ref sqlConn, strTran, false, m_DbCommandTimeout);
				if (sRtnMsg.CompareTo("1") != 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "신청정보 수정 도중 오류가 발생했습니다.";
					procRtnInfo.SqlQuery = strTran.ToString();
					return procRtnInfo;
				}

				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = hData.GetString("sinch_no");
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.ReturnValue = "##ModifySinchInfo API##"+ Environment.NewLine + e.StackTrace.ToString();
				clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 계정 정보 수정
		/// </summary>		
		/// <param name="hData"></param>
		/// <returns></returns>
		public ProcReturnInfo ModifyMngInfo(drabetroHashtable hData)
		{   
			// Updates manager fields in accountinfo (name, pwd, dept, tel, email) and in sinchmst
			// (those same fields plus fax and htel), matching rows by sinch_no and mng_id, inside
			// a default TransactionScope. Only keys present in the request are changed, and a
			// present but empty value is written as empty.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			// A missing mng_id throws before the scope, so the caller gets an exception.
			if (!hData.ContainsKey("mng_id"))
			{
				throw new Exception("수정할 관리자 ID를 입력하세요.");
			}

			using (TransactionScope transactionScope =
					   new TransactionScope())
			{
				try
				{
					StringBuilder strMakeQueryOne = new StringBuilder();
					StringBuilder strMakeQueryTwo = new StringBuilder();

					// The first five fields go into both lists with the same comma handling. Fax
					// and htel go only into the sinchmst list.
					if (hData.ContainsKey("mng_name") )
					{
						strMakeQueryOne.Append(" mng_name = '" + StringLib.AddQuotation(hData.GetString("mng_name").Trim()) + "' ");
						strMakeQueryTwo.Append(" mng_name = '" + StringLib.AddQuotation(hData.GetString("mng_name").Trim()) + "' ");
					}

					if (hData.ContainsKey("mng_pwd"))
					{
						if (strMakeQueryOne.Length > 0)
						{
							strMakeQueryOne.Append(",");
							strMakeQueryTwo.Append(",");
						}

						strMakeQueryOne.Append(" mng_pwd = '" +StringLib.AddQuotation(hData.GetString("mng_pwd").Trim())+ "' ");
						strMakeQueryTwo.Append(" mng_pwd = '" +StringLib.AddQuotation(hData.GetString("mng_pwd").Trim())+ "' ");
					}

					if (hData.ContainsKey("mng_dept"))  
					{
						if (strMakeQueryOne.Length > 0)
						{
							strMakeQueryOne.Append(",");
							strMakeQueryTwo.Append(",");
						}
						strMakeQueryOne.Append(" mng_dept = '"+ StringLib.AddQuotation(hData.GetString("mng_dept").Trim()) + "' ");
						strMakeQueryTwo.Append(" mng_dept = '"+ StringLib.AddQuotation(hData.GetString("mng_dept").Trim()) + "' ");
					}

					if (hData.ContainsKey("mng_tel"))  
					{
						if (strMakeQueryOne.Length > 0)
						{
							strMakeQueryOne.Append(",");
							strMakeQueryTwo.Append(",");
						}
						strMakeQueryOne.Append(" mng_tel = '"+ StringLib.AddQuotation(hData.GetString("mng_tel").Trim()) + "' ");
						strMakeQueryTwo.Append(" mng_tel = '"+ StringLib.AddQuotation(hData.GetString("mng_tel").Trim()) + "' ");
					}

					if (hData.ContainsKey("mng_email"))  
					{
						if (strMakeQueryOne.Length > 0)
						{
							strMakeQueryOne.Append(",");
							strMakeQueryTwo.Append(",");
						}
						strMakeQueryOne.Append(" mng_email = '"+ StringLib.AddQuotation(hData.GetString("mng_email").Trim()) +"' ");
						strMakeQueryTwo.Append(" mng_email = '"+ StringLib.AddQuotation(hData.GetString("mng_email").Trim()) +"' ");
					}  

					if (hData.ContainsKey("mng_fax"))  
					{
						if (strMakeQueryTwo.Length > 0)
						{
							strMakeQueryTwo.Append(",");
						}
						strMakeQueryTwo.Append(" mng_fax = '"+ StringLib.AddQuotation(hData.GetString("mng_fax").Trim()) 	+"' ");
					}  

					if (hData.ContainsKey("mng_htel"))  
					{
						if (strMakeQueryTwo.Length > 0)
						{
							strMakeQueryTwo.Append(",");
						}
						strMakeQueryTwo.Append(" mng_htel = '"+StringLib.AddQuotation(hData.GetString("mng_htel").Trim()) +"' ");
					}  

					// Every accountinfo item is also in the sinchmst list, so this test fails only
					// when none of the seven keys is present.
					if (strMakeQueryOne.Length == 0 && strMakeQueryTwo.Length == 0)
					{
						throw new Exception("수정할 항목이 없습니다.");
					}

					string sSQL = "";
					int iResult = -1;
					// accountinfo is updated only when it has items. sinchmst is always updated.
					// Each update must affect a row, or the scope ends without Complete.
					if (strMakeQueryOne.Length > 0)
					{
						sSQL = "UPDATE accountinfo SET " + strMakeQueryOne.ToString() 
							+ " WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no").Trim()) +"'" 
							+ "    AND mng_id = '"+ StringLib.AddQuotation(hData.GetString("mng_id").Trim()) +"' ";
						iResult = DbUtil.fnExecuteCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
						if (iResult <= 0)
						{
							throw new Exception("관리자 정보 수정도중 오류가 발생하였습니다.(001:관리계정정보 수정실패)");
						}
					}
				
					sSQL = "UPDATE sinchmst SET " + strMakeQueryTwo.ToString()
						+ " WHERE sinch_no = '" + StringLib.AddQuotation(hData.GetString("sinch_no").Trim()) +"'" 
						+ "    AND mng_id = '"+ StringLib.AddQuotation(hData.GetString("mng_id").Trim()) +"' ";
					// A missing mng_id/sinch_no pair in sinchmst fails here, even after
					// accountinfo was updated, and nothing is committed.
					iResult = DbUtil.fnExecuteCommand(ref sqlConn, sSQL, m_DbCommandTimeout);
					if (iResult <= 0)
					{
						throw new Exception("관리자 정보 수정도중 오류가 발생하였습니다.(002:관리자정보 수정실패)");
					}

					transactionScope.Complete();

					procRtnInfo.Result = true;
				}
				catch(Exception e)
				{
					transactionScope.Dispose();
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = e.Message;
				}
				finally
				{
					DisposeClass();
				}
			}
			return procRtnInfo;
		}

		/// <summary>
		/// 신청번호를 전달받아서 사용자 DB생성 (테이블, 프로시져 포함)
		/// </summary>
		/// <param name="sSinchNo">신청번호</param>
		/// <returns>처리결과</returns>
		public ProcReturnInfo CreateUserDb( string sSinchNo)
		{
			// Creates database "tax"+sinch_no on the master server, then runs the table script and
			// four procedure scripts in it. It uses its own connection from
			// clsCommon.InitMasterDbConn, closed in finally, and does not touch sqlConn. The steps
			// are not in a transaction. A failure after CREATE DATABASE leaves the database in
			// place, and a rerun then stops at the existence check.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSql = "";
			string sExecDB = "";
			SqlConnection sMasterDbConn = null;

			try
			{
				// Server file paths come from svrinfo joined on envset's svr_code. Only the first
				// row is used.
				sSql = " SELECT A.svr_code, B.svr_ip, B.login_id, B.login_pwd, B.db_datafile_path, B.db_logfile_path " +
					" FROM envset A WITH (NOLOCK) " +
					" LEFT OUTER JOIN svrinfo B WITH (NOLOCK) ON A.svr_code = B.svr_code ";

				clsCommon clsMC = new clsCommon();
				sMasterDbConn = clsMC.InitMasterDbConn(m_MasterDbHost, m_MasterDbPort, m_MasterDbUser, m_MasterDbPwd, m_MasterDbName);

				DataSet ds = new DataSet();
				sExecDB = DbUtil.fnGetDataSet(ref sMasterDbConn, sSql, ref ds);
				if ( ds.Tables[0].Rows.Count == 0)
				{
					throw new Exception("환경설정(envset) 정보가 설정되어 있지 않습니다.");
				}

				// Checks the master catalog for the name. A count of "1" stops with an error.
				sSql = "SELECT COUNT(*) FROM sys.sysdatabases WHERE name = 'tax" + StringLib.AddQuotation(sSinchNo.Trim()) + "'";
				string sDBCnt = DbUtil.fnGetScalarValue(ref sMasterDbConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
				if (sDBCnt == "1")
				{
					throw new Exception("사용자 데이터베이스가 생성되어 있습니다.");
				}

				// The paths get a trailing backslash if missing. "D:\Data" becomes "D:\Data\", so
				// sinch_no 000124 gives "D:\Data\tax000124.mdf", and the log path likewise gives
				// "tax000124_log.ldf".
				string sMdfPath = ds.Tables[0].Rows[0]["db_datafile_path"].ToString().Trim();
				if(!sMdfPath.EndsWith("\\"))
				{
					sMdfPath = sMdfPath + "\\";
				}
				string sLdfPath = ds.Tables[0].Rows[0]["db_logfile_path"].ToString().Trim();
				if(!sLdfPath.EndsWith("\\"))
				{
					sLdfPath = sLdfPath + "\\";
				}

				// 1 Create DB.
				sSql = 
				" CREATE DATABASE $$$DB_NAME$$$ " + "\n" +
				" ON " + "\n" +
				" ( NAME = $$$DB_NAME$$$, " + "\n" +
				"     FILENAME = '$$$MDF_FILE_PATH$$$', " + "\n" +
				"     SIZE = 10, " + "\n" +
				"     FILEGROWTH = 1 ) " + "\n" +
				" LOG ON " + "\n" +
				" ( NAME = $$$DB_NAME$$$_log, " + "\n" +
				"     FILENAME = '$$$LDF_FILE_PATH$$$', " + "\n" +
				"     SIZE = 5MB, " + "\n" +
				"     MAXSIZE = 2097152MB, " + "\n" +
				"     FILEGROWTH = 10% ) ; " + "\n";
				// The placeholders are filled in here. The data file starts at 10 MB and grows by
				// 1 MB; the log starts at 5 MB and grows by 10%.
				sSql = sSql.Replace("$$$DB_NAME$$$", "tax" + StringLib.AddQuotation(sSinchNo.Trim()));
				sSql = sSql.Replace("$$$MDF_FILE_PATH$$$", sMdfPath + "tax" + StringLib.AddQuotation(sSinchNo.Trim()) + ".mdf");
				sSql = sSql.Replace("$$$LDF_FILE_PATH$$$", sLdfPath + "tax" + StringLib.AddQuotation(sSinchNo.Trim()) + "_log.ldf");
				// Runs on the master connection, outside any TransactionScope.
				DbUtil.fnExecuteDBA(ref sMasterDbConn, sSql, m_DbCommandTimeout);

				// 2 테이블 생성
				string sScriptFile = m_CreateTableScriptFile;
				// The table script must exist and must not be blank. It runs in the new database
				// through the overload that takes a database name.
				if (!System.IO.File.Exists(sScriptFile))
				{
					throw new Exception("CreateUserTable.sql 파일 경로가 존재하지 않습니다.");
				}
				string sSQLCreateREMAIN = FileLib.ReadTextFile(m_CreateTableScriptFile.Replace("\r\n", " "), Encoding.Default);
				if (sSQLCreateREMAIN.Trim() != "")
				{
					DbUtil.fnExecuteDBA(ref sMasterDbConn, sSQLCreateREMAIN, ("tax" + sSinchNo), m_DbCommandTimeout);
				}
				else 
				{
					throw new Exception("사용자DB에 테이블을 생성하는 도중 오류가 발생하였습니다.(001)");
				}

				// 3 프로시져 생성
				string[] sProcFiles = new string[4];
				// Four procedure scripts, each required in m_SpScriptFilePath and run in this
				// order against the new database. A missing or blank file stops the loop with the
				// steps so far left in place.
				sProcFiles[0] = "spTaxBillMainSummary.sql";
				sProcFiles[1] = "spTaxBillNtsSummary.sql";
				sProcFiles[2] = "spTaxBillSalesSummary.sql";
				sProcFiles[3] = "spTaxBillBuySummary.sql";
				string sSpPath = m_SpScriptFilePath;
				if (!sSpPath.Trim().EndsWith("\\")) 
				{
					sSpPath = sSpPath + "\\";
				}
				for (int i =0; i < sProcFiles.Length; i++)
				{
					if (!System.IO.File.Exists(sSpPath + sProcFiles[i]))
					{
						throw new Exception(sProcFiles[i] + " 파일을 찾을 수 없습니다.");
					}
					string sSQLCreateSP = FileLib.ReadTextFile(sSpPath + sProcFiles[i], Encoding.Default);
					if (sSQLCreateSP.Trim() != "")
					{
						DbUtil.fnExecuteDBA(ref sMasterDbConn, sSQLCreateSP, ("tax" + sSinchNo), m_DbCommandTimeout);
					}
					else 
					{
						throw new Exception("사용자DB에 프로시져를 생성하는 도중 오류가 발생하였습니다.(001)");
					}
				}

				procRtnInfo.Result = true;
				procRtnInfo.ReturnMessage = "OK";

				return procRtnInfo;

			}
			catch(Exception e)
			{
				// The error carries the last SQL text and is also written to the log file.
				procRtnInfo.IsError = true;
 				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSql;
				procRtnInfo.SqlMessage = sExecDB;
                procRtnInfo.ReturnValue = "##CreateUserDB API##"+ Environment.NewLine + e.StackTrace.ToString();
                clsLogUtil.WriteLog(procRtnInfo, m_LogFilePath);
				return procRtnInfo;
			}
			finally
			{
				// The master connection is closed on every path. sqlConn is left as it was.
				if( sMasterDbConn != null )
				{
					sMasterDbConn.Close();
					sMasterDbConn = null;
				}
			}
		}

		/// <summary>
		/// 사업자번호로 서비스의 고유번호 구하기
		/// </summary>
		/// <param name="sSaupNo">사업사번호</param>
		/// <returns>결과 - Conn</returns>
		public ProcReturnInfo GetDbInfoBySaupNo(string sSaupNo)
		{
			// Finds the active application for a business number. It returns an unopened
			// SqlConnection to that application's "tax" database in ReturnValue and the sinch_no
			// in ReturnMessage; the caller owns the connection. sqlConn is not disposed here.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			DataSet retDS = new DataSet();
			string sSql;

            sSql = "SELECT bill_recv_mode_yn FROM sinchmst WHERE saup_no = '" + StringLib.AddQuotation(sSaupNo) + "'";
            // This runs before the try, so an exception here reaches the caller. A blank or "Y"
            // mode allows any active application; any other value also requires a svctype '1'
            // unit.
            string sbill_recv_mode_yn = DbUtil.fnGetScalarValue(ref sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);

            if (sbill_recv_mode_yn.Trim() == "" || sbill_recv_mode_yn.Trim() == "Y")
            {
                sSql = " SELECT A.sinch_no, B.svr_ip, B.login_id, B.login_pwd, B.svr_port " +
                    " FROM sinchmst A WITH (NOLOCK) " +
                    " LEFT OUTER JOIN svrinfo B WITH (NOLOCK) " +
                    " ON A.svr_code = B.svr_code " +
                    " WHERE REPLACE(A.saup_no,'-','') = '" + StringLib.AddQuotation(sSaupNo.Trim().Replace("-", "")) + "' AND A.curr_state IN ('1','8') ";
            }
            else
            {
                sSql = " SELECT A.sinch_no, B.svr_ip, B.login_id, B.login_pwd, B.svr_port " +
                    " FROM sinchmst A WITH (NOLOCK) " +
                    " LEFT OUTER JOIN svrinfo B WITH (NOLOCK) " +
                    " ON A.svr_code = B.svr_code " +
                    " LEFT OUTER JOIN sinchslv C WITH (NOLOCK) " +
                    " ON A.sinch_no = C.sinch_no " +
                    " WHERE REPLACE(A.saup_no,'-','') = '" + StringLib.AddQuotation(sSaupNo.Trim().Replace("-", "")) + "' AND A.curr_state IN ('1','8') AND C.svctype_code = '1'";
            }

            retDS = new DataSet();
			try
			{
				string sRtnDB = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref retDS);
				if (sRtnDB != "1")
				{
					throw new Exception(sRtnDB);
				}
				if (retDS.Tables[0].Rows.Count == 0)
				{
					throw new Exception("사업자정보가 없습니다.");
				}
				
				string dbip = retDS.Tables[0].Rows[0]["svr_ip"].ToString().Trim();
				// The port is added as ",port" only when it is set and is neither 1433 nor 0. Port
				// 1500 gives "<ip>,1500". Port 1433, the SQL Server default, leaves the bare
				// address.
				if(retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim() != "" && retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim() != "1433" && retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim() != "0")
				{
					dbip = dbip + "," + retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim();
				}
				// The catalog is "tax" plus the stored sinch_no, for example tax000124. Only row 0
				// is used, even when several active applications share the number.
				string connectionStr = "user id=" + retDS.Tables[0].Rows[0]["login_id"].ToString().Trim() +
					";password=" + retDS.Tables[0].Rows[0]["login_pwd"].ToString().Trim() + 
					";initial catalog=tax" + retDS.Tables[0].Rows[0]["sinch_no"].ToString().Trim() + 
					";data source=" + dbip + 
					";connect timeout=30";
				SqlConnection dbConn;
				dbConn = new SqlConnection(connectionStr);

				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = dbConn;
				procRtnInfo.ReturnMessage = retDS.Tables[0].Rows[0]["sinch_no"].ToString().Trim();
				return procRtnInfo;
			}
			catch(Exception e)
			{	
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message.Trim();
				return procRtnInfo;
			}
		}

		/// <summary>
		/// 신청번호로 서비스의 고유번호 구하기
		/// </summary>
		/// <param name="sSinchNo">신청번호</param>
		/// <returns>결과 - Conn</returns>
		public ProcReturnInfo GetDbInfoBySinchNo(string sSinchNo)
		{
			// Same lookup keyed by sinch_no. It returns an unopened connection and puts the
			// saup_no in ReturnMessage. Only states '1' and '8' qualify.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSql = " SELECT A.saup_no, B.svr_ip, B.login_id, B.login_pwd, B.svr_port " +
				" FROM sinchmst A WITH (NOLOCK) " +
				" LEFT OUTER JOIN svrinfo B WITH (NOLOCK) " +
				" ON A.svr_code = B.svr_code " +
				" WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo) + "' AND A.curr_state IN ('1','8')";
			DataSet retDS = new DataSet();
			try
			{
				string sRtnDB = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref retDS);
				if (sRtnDB != "1")
				{
					throw new Exception(sRtnDB);
				}
				if (retDS.Tables[0].Rows.Count == 0)
				{
					throw new Exception("신청정보가 없습니다.");
				}
				
                string dbip = retDS.Tables[0].Rows[0]["svr_ip"].ToString().Trim();
                if (retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim() != "" && retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim() != "1433" && retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim() != "0")
                {
                    dbip = dbip + "," + retDS.Tables[0].Rows[0]["svr_port"].ToString().Trim();
                }
				// The catalog name uses the sinch_no argument exactly as passed, without trimming.
				string connectionStr = "user id=" + retDS.Tables[0].Rows[0]["login_id"].ToString().Trim() +
					";password=" + retDS.Tables[0].Rows[0]["login_pwd"].ToString().Trim() + 
					";initial catalog=tax" + sSinchNo + 
					";data source=" + dbip + 
					";connect timeout=30";
				SqlConnection dbConn;
				dbConn = new SqlConnection(connectionStr);

				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = dbConn;
				procRtnInfo.ReturnMessage = retDS.Tables[0].Rows[0]["saup_no"].ToString().Trim();
				return procRtnInfo;
			}
			catch(Exception e)
			{	
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message.Trim();
				return procRtnInfo;
			}
		}

		/// <summary>
		/// 사용중인 서비스의 사업자번호 목록
		/// </summary>
		/// <returns></returns>
		public ProcReturnInfo GetSaupNoList()
		{
			// Lists sinch_no, saup_no and the first account of each active application as
			// ROWS/COLUMN XML. An empty result gives an empty string with Result true.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSql = string.Empty;

			try
			{
				// The subquery picks the account with the smallest sid for each application.
				// Applications with no account drop out, because the WHERE clause tests a.sid.
				sSql = " SELECT m.sinch_no, m.saup_no, a.mng_id " +
					" FROM sinchmst m WITH (NOLOCK) " +
					"      LEFT OUTER JOIN accountinfo a WITH (NOLOCK)" +
					" ON m.sinch_no = a.sinch_no" +
					" WHERE curr_state IN ('1','8') " +
					"    AND a.sid IN (SELECT TOP 1 sid FROM accountinfo WHERE sinch_no = a.sinch_no ORDER BY sid)";
				DataSet ds = new DataSet();
				string sRtn = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref ds);
				// A return other than "1" is rethrown as the error text.
				if (sRtn != "1")
				{
					throw new Exception(sRtn);
				}
				StringBuilder sbXML = new StringBuilder();
				
				foreach (DataRow row in ds.Tables[0].Rows) 
				{
					sbXML.Append(" <ROWS>");
					for ( int i =0; i < row.Table.Columns.Count; i++)
					{
						sbXML.Append("<COLUMN NAME=\"" + row.Table.Columns[i].ColumnName.Trim() + "\"><![CDATA[" + row[i].ToString().Trim() + "]]></COLUMN>\n");
					}
					sbXML.Append(" </ROWS>");
				}
				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = sbXML.ToString();

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSql; 
			}
			finally
			{
				DisposeClass();
			}
			return procRtnInfo;
		}

		#region 사용자DB - SELECT 계정 기능 설정

		/// <summary>
		/// 계정 사용여부 체크
		/// </summary>
		/// <returns>리스트 - 사용여부 / 사용자ID  // 사용여부(OK : 사용 / FAIL : 미사용)</returns>
		public List<string> checkSelectDbYn()
		{
			// Returns a two-item list. It is ["FAIL", reason] when the SELECT account is disabled
			// or has no id, and ["OK", "OK"] otherwise. Callers test item 0 and throw item 1.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			List<string> retStrList = new List<string>();

			try
			{
				// 사용여부
				if (m_DbSelectYn != "Y")
				{
					retStrList.Add("FAIL");
					retStrList.Add("SELECT계정 사용설정을 지정하지 않으셨습니다.");
					return retStrList;
				}

				// 사용여부 확인 (SELECT계정)
				if (m_DbSelectId == "")
				{
					retStrList.Add("FAIL");
					retStrList.Add("SELECT계정 ID가 정상적이지 않습니다.");
					return retStrList;
				}

				retStrList.Add("OK");
				retStrList.Add("OK");
				return retStrList;
			}
			catch (Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
			}

			return retStrList;
		}

		/// <summary>
		/// SELECT 계정 비밀번호 변경
		/// </summary>
		/// <param name="password"></param>
		/// <returns></returns>
		public ProcReturnInfo UpdateSelUserPwd(string password)
		{
			// Changes the SELECT login's password with ALTER LOGIN on sqlConn. The id goes in
			// without quotes; the password goes through AddQuotation inside quotes.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;

			try
			{
				// 설정 체크
				List<string> checkList = checkSelectDbYn();
				if (!checkList[0].ToString().Equals("OK"))
				{
					throw new Exception(checkList[1].ToString());
				}

				// SELECT 계정 비밀번호 변경 SQL
				sSQL = "ALTER LOGIN " + m_DbSelectId + " WITH PASSWORD = '" + StringLib.AddQuotation(password) + "';";

				// An empty scalar result is read as success. Any returned text is treated as the
				// error message.
				string sRtn = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
				if (sRtn.Trim() != "")
				{
					procRtnInfo.IsError = true;
                    procRtnInfo.ReturnMessage = "비밀번호 변경 중 에러가 발생했습니다.";
					procRtnInfo.SqlQuery = sSQL.Trim();
					procRtnInfo.SqlMessage = sRtn;
				}
				else 
				{
					procRtnInfo.IsError = false;
					procRtnInfo.ReturnMessage = "비밀번호 변경이 완료되었습니다.";
				}

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL; 
			}
			finally
			{
				DisposeClass();
			}
			return procRtnInfo;
		}

		/// <summary>
		/// 지정 고객DB의 SELECT계정 사용여부 확인
		/// </summary>
		/// <param name="sinch_no"></param>
		/// <returns></returns>
		public ProcReturnInfo GetSelUserList(string sinch_no)
		{
			// Switches to tax+sinch_no in the same batch and counts the SELECT user's role
			// memberships there. The result is one ROWS element with sinch_no and select_db_yn,
			// which is "Y" for a count of "1" and "N" for "0".
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSql = string.Empty;
			string useChk = string.Empty;

			try
			{
                sSql = "use tax" + sinch_no + ";SELECT COUNT(*) FROM sys.database_role_members WHERE member_principal_id = (SELECT principal_id FROM sys.database_principals WHERE name = '" + m_DbSelectId + "');";

				useChk = DbUtil.fnGetScalarValue(ref sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);

				StringBuilder sbXML = new StringBuilder();
				sbXML.Append(" <ROWS>");
				sbXML.Append("<COLUMN NAME=\"sinch_no\"><![CDATA[" + sinch_no + "]]></COLUMN>\n");
				// Any count other than 0 or 1 leaves the select_db_yn column out.
				switch (useChk)
				{
					case "0": // 미사용
						sbXML.Append("<COLUMN NAME=\"select_db_yn\"><![CDATA[N]]></COLUMN>\n");
						break;
					case "1":
						sbXML.Append("<COLUMN NAME=\"select_db_yn\"><![CDATA[Y]]></COLUMN>\n");
						break;
				}
				sbXML.Append(" </ROWS>");
				

				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = sbXML.ToString();

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSql; 
			}
			finally
			{
				DisposeClass();
			}
			return procRtnInfo;
		}

		/// <summary>
		/// 전체 고객DB의 SELECT 계정 사용여부 확인
		/// </summary>
		/// <returns></returns>
		public ProcReturnInfo GetSelUserList()
		{
			// One batch walks every database named tax% with a cursor. For each, it stores the
			// name and the count of principals named like the SELECT id in a temp table, then
			// returns that table and drops it. This counts principals, whereas the single-database
			// version counts role memberships.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			ArrayList arrList = new ArrayList();
			string sSQL = "BEGIN TRAN " + 
				"CREATE TABLE #selUserList(row_no int not null identity (1, 1), sinch_no varchar(20) not null,select_db_yn int)" + 
				"DECLARE @dbName varchar(20) " + 
				"DECLARE crsDbName CURSOR FOR " +
				"SELECT name FROM sys.databases WHERE name LIKE 'tax%' " + 
				"OPEN crsDbName " +
				"FETCH NEXT FROM crsDbName INTO @dbName " +
				"SET NOCOUNT ON " + 
				"WHILE @@FETCH_STATUS=0 " +
				"BEGIN " + 
				"EXEC ('INSERT INTO #selUserList SELECT ''' + @dbName + ''', COUNT(*) FROM ' + @dbName + '.sys.database_principals" + 
				"\tWHERE name = ''" + m_DbSelectId + "''')" +
				"FETCH NEXT FROM crsDbName INTO @dbName " +
				"END " +
				"CLOSE crsDbName " +
				"DEALLOCATE crsDbName " +
				"SELECT * FROM #selUserList " + 
				"DROP TABLE #selUserList " + 
				"COMMIT TRAN";

			try
			{
				DataSet ds = new DataSet();
				string sRtn = DbUtil.fnGetDataSet(ref sqlConn, sSQL, ref ds);
				if (ds.Tables[0].Rows.Count ==0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "서비스 신청정보가 없습니다.";
					return procRtnInfo;
				}
				// row_no is only the temp table's identity column, so it is removed before the XML
				// is written.
				ds.Tables[0].Columns.Remove(ds.Tables[0].Columns["row_no"]);
				StringBuilder sbXml = new StringBuilder();
				
				foreach (DataRow row in ds.Tables[0].Rows) 
				{
					sbXml.Append(" <ROWS>");
					for ( int i =0; i < row.Table.Columns.Count; i++)
					{
						if (row.Table.Columns[i].ColumnName.Trim().Equals("select_db_yn") == false)
						{
							// "tax" is removed from the database name so the column shows the bare
							// number: tax000124 becomes 000124.
							sbXml.Append("<COLUMN NAME=\"" + row.Table.Columns[i].ColumnName.Trim() + "\"><![CDATA[" + row[i].ToString().Replace("tax","").Trim() + "]]></COLUMN>\n");
						}
						else
						{
							// Counts 0 and 1 map to N and Y. Any other value produces no column.
							switch (row[i].ToString())
							{
								case "0": // 미사용
									sbXml.Append("<COLUMN NAME=\"" + row.Table.Columns[i].ColumnName.Trim() + "\"><![CDATA[N]]></COLUMN>\n");
									break;
								case "1":
									sbXml.Append("<COLUMN NAME=\"" + row.Table.Columns[i].ColumnName.Trim() + "\"><![CDATA[Y]]></COLUMN>\n");
									break;
							}
						}
					}
					sbXml.Append(" </ROWS>");
				}
				
				procRtnInfo.Result = true;
				procRtnInfo.ReturnValue = sbXml.ToString();

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL; 
			}
			finally
			{
				DisposeClass();
			}

			return procRtnInfo;
		}

		/// <summary>
		/// 지정 고객DB의 SELECT계정 사용 추가
		/// </summary>
		/// <param name="sinch_no"></param>
		/// <returns></returns>
        public ProcReturnInfo AddSelUser(string sinch_no)
		{
			// Creates a database user for the SELECT login in tax+sinch_no and adds it to
			// db_datareader. The id is placed without quotes in every statement.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;

			try
			{
				// 설정 체크
				List<string> checkList = checkSelectDbYn();
				if (!checkList[0].ToString().Equals("OK"))
				{
					throw new Exception(checkList[1].ToString());
				}

				// 사2 계정 추가 SQL
				sSQL = "USE tax" + sinch_no + ";CREATE USER " + m_DbSelectId + " FOR LOGIN " + m_DbSelectId + ";EXEC sp_addrolemember " +
					"'db_datareader', '" + m_DbSelectId + "';";

				// An empty scalar result is read as success; any returned text is reported as
				// SqlMessage.
				string sRtn = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
				if (sRtn.Trim() != "")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "SELECT 설정중 오류가 발생하였습니다.";
					procRtnInfo.SqlQuery = sSQL.Trim();
					procRtnInfo.SqlMessage = sRtn;
				}
				else 
				{
					procRtnInfo.IsError = false;
					procRtnInfo.ReturnMessage = "성공적으로 처리완료되었습니다.";
				}

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL; 
			}
			finally
			{
				DisposeClass();
			}
			return procRtnInfo;
		}

		/// <summary>
		/// 지정 고객DB의 SELECT계정 사용 삭제
		/// </summary>
		/// <param name="sinch_no"></param>
		/// <returns></returns>
		public ProcReturnInfo DelSelUser(string sinch_no)
		{
			// Drops the SELECT user from tax+sinch_no, using the same settings check and the same
			// success test as AddSelUser.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;

			try
			{
				// 설정 체크
				List<string> checkList = checkSelectDbYn();
				if (!checkList[0].ToString().Equals("OK"))
				{
					throw new Exception(checkList[1].ToString());
				}

				// 사2 계정 제거 SQL
				sSQL = "USE tax" + sinch_no + ";DROP USER " + m_DbSelectId + ";";

				string sRtn = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
				if (sRtn.Trim() != "")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "SELECT 설정중 오류가 발생하였습니다.";
					procRtnInfo.SqlQuery = sSQL.Trim();
					procRtnInfo.SqlMessage = sRtn;
				}
				else 
				{
					procRtnInfo.IsError = false;
					procRtnInfo.ReturnMessage = "성공적으로 처리완료되었습니다.";
				}

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL; 
			}
			finally
			{
				DisposeClass();
			}
			return procRtnInfo;
		}

		/// <summary>
		/// 전체 고객DB의 SELECT계정 사용 추가
		/// </summary>
		/// <returns></returns>
		public ProcReturnInfo AddSelUserAll()
		{
			// Repeats the AddSelUser statements for every database named tax%, as listed by
			// fnGetSingleCol. A return other than "0" or "1" from that call is an error, and so is
			// an empty list.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;

			try
			{
				// 설정 체크
				List<string> checkList = checkSelectDbYn();
				if (!checkList[0].ToString().Equals("OK"))
				{
					throw new Exception(checkList[1].ToString());
				}

				// 쿼리스트링 만들기
				sSQL = "SELECT name FROM sys.databases WHERE name LIKE 'tax%'";
				string[] servInfo = new string[] {};
				// fnGetSingleCol fills servInfo through ref with the database names from the
				// query's single column.
				string sCnt = DbUtil.fnGetSingleCol(ref sqlConn, sSQL, ref servInfo, m_DbCommandTimeout);
				if (sCnt.Trim() != "0" && sCnt.Trim() != "1")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "해당 품목의 존재 유무 확인 도중 오류가 발생하였습니다.";
					procRtnInfo.SqlQuery = sSQL.Trim();
				}
				else if (servInfo.Length == 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "고객 데이터베이스가 존재하지 않습니다.";
				}
				else
				{
					// 사2 계정 추가 SQL
					string sRtn = "";
					for (int i = 0; i < servInfo.Length; i++)
					{
						// Each statement switches database with USE on the shared connection, so
						// the batches run one database at a time.
						sSQL = "USE " + servInfo[i] + ";CREATE USER " + m_DbSelectId + " FOR LOGIN " + m_DbSelectId + ";EXEC sp_addrolemember " +
							"'db_datareader', '" + m_DbSelectId + "';";

						sRtn = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
					}
					if (sRtn.Trim() != "")
					{
						procRtnInfo.IsError = true;
						procRtnInfo.ReturnMessage = "SELECT 설정중 오류가 발생하였습니다.";
						procRtnInfo.SqlQuery = sSQL.Trim();
						procRtnInfo.SqlMessage = sRtn;
					}
					else 
					{
						procRtnInfo.IsError = false;
						procRtnInfo.ReturnMessage = "성공적으로 처리완료되었습니다.";
					}
				}

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL; 
			}
			finally
			{
				DisposeClass();
			}
			return procRtnInfo;
		}

		/// <summary>
		/// 전체 고객DB의 SELECT계정 사용 삭제
		/// </summary>
		/// <returns></returns>
		public ProcReturnInfo DelSelUserAll()
		{
			// Same loop as AddSelUserAll, but with DROP USER for each tax% database.
			ProcReturnInfo procRtnInfo = new ProcReturnInfo();
			string sSQL = string.Empty;

			try
			{
				// 설정 체크
				List<string> checkList = checkSelectDbYn();
				if (!checkList[0].ToString().Equals("OK"))
				{
					throw new Exception(checkList[1].ToString());
				}

				// 쿼리스트링 만들기
				sSQL = "SELECT name FROM sys.databases WHERE name LIKE 'tax%'";
				string[] servInfo = new string[] {};
				string sCnt = DbUtil.fnGetSingleCol(ref sqlConn, sSQL, ref servInfo, m_DbCommandTimeout);
				if (sCnt.Trim() != "0" && sCnt.Trim() != "1")
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "해당 품목의 존재 유무 확인 도중 오류가 발생하였습니다.";
					procRtnInfo.SqlQuery = sSQL.Trim();
				}
				else if (servInfo.Length == 0)
				{
					procRtnInfo.IsError = true;
					procRtnInfo.ReturnMessage = "고객 데이터베이스가 존재하지 않습니다.";
				}
				else
				{
					// 사2 계정 제거 SQL
					string sRtn = "";
					for (int i = 0; i < servInfo.Length; i++)
					{
						// The USE inside each statement selects the target database for the DROP
						// that follows.
						sSQL = "USE " + servInfo[i] + ";DROP USER " + m_DbSelectId + ";";
						
						sRtn = DbUtil.fnGetScalarValue(ref sqlConn, sSQL, m_IsWriteEventLog, m_DbCommandTimeout);
					}
					if (sRtn.Trim() != "")
					{
						procRtnInfo.IsError = true;
						procRtnInfo.ReturnMessage = "SELECT 설정중 오류가 발생하였습니다.";
						procRtnInfo.SqlQuery = sSQL.Trim();
						procRtnInfo.SqlMessage = sRtn;
					}
					else 
					{
						procRtnInfo.IsError = false;
						procRtnInfo.ReturnMessage = "성공적으로 처리완료되었습니다.";
					}
				}

				return procRtnInfo;
			}
			catch(Exception e)
			{
				procRtnInfo.IsError = true;
				procRtnInfo.ReturnMessage = e.Message;
				procRtnInfo.SqlQuery = sSQL; 
			}
			finally
			{
				DisposeClass();
			}
			return procRtnInfo;
		}
		#endregion
	}
}
