/*
 * Manages rows of the item table by building SQL text and running it through DbUtil on the
 * connection given to the constructor. Each data method starts from InitProcReturnInfo. On failure
 * it fills IsError, ReturnMessage and usually SqlQuery; on success it sets Result and ReturnValue.
 * GetList and GetTotalCount both use MakeCondition, so the paged rows and the count share one
 * filter, while MakeOrderBy and MakeLimit supply the row numbering order and the page window. The
 * parse methods turn posted form fields into rows, and BulkInsert turns a tab-separated upload
 * into UPDATE or INSERT statements run in one transaction.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
	/// <summary>
	/// clsItem에 대한 요약 설명입니다.
	/// </summary>
	public class clsItem : clsBaseClass
	{
		/// <summary>
		/// Only Insert and GetTotalCount read this, passing it unchanged to
		/// DbUtil.fnGetScalarValue.
		/// </summary>
		private string m_IsWriteEventLog;		// 프로시저 실행 중 SQL Exception 발생 시 이벤트로그 작성 여부
		/// <summary>
		/// Kept as the string it was given and passed to the execute, scalar, single-column and
		/// transaction calls; the fnGetDataSet calls in GetList and GetDetail do not receive it.
		/// </summary>
		private string m_DbCommandTimeout;
		
		/// <summary>
		/// Stores the connection in the inherited sqlConn, which every query method passes by ref
		/// to DbUtil; nothing here opens or checks it.
		/// </summary>
		public clsItem( SqlConnection DbConn, string isWriteEventLog, string dbCommandTimeout )
		{
			sqlConn = DbConn;
			m_IsWriteEventLog = isWriteEventLog;
			m_DbCommandTimeout = dbCommandTimeout;
		}

		/// <summary>
		/// 소멸자
		/// </summary>
		~clsItem()
		{
			// Runs the base class DisposeClass when the object is finalized.
			DisposeClass();
		}

		/// <summary>
		/// 품목 정보를 삽입
		/// </summary>
		/// <param name="hItemData">drabetroHashtable 객체</param>
		/// <returns>ProcReturnInfo 구조체 (삽입된 행의 품목코드 값이 ReturnValue에 담긴다.)</returns>
		public ProcReturnInfo Insert( drabetroHashtable hItemData )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();
			
			// A blank price is written as an unquoted SQL NULL rather than an empty string; any
			// other value is quoted, so "1500" becomes '1500'.
			string priceValue = "NULL";
			if( hItemData["price"].ToString().Trim() != "" )
			{
				priceValue = "'" + StringLib.AddQuotation(hItemData["price"].ToString()) + "'";
			}
			
			string sqlNext;
			sqlNext = "INSERT INTO item (item, detail, price, rmk, ctime) VALUES ('" 
					+ StringLib.AddQuotation(hItemData[ITEM_TABLE].ToString()) + "','" 
					+ StringLib.AddQuotation(hItemData["detail"].ToString()) + "',"
					+ priceValue + " ,'" 
					+ StringLib.AddQuotation(hItemData["rmk"].ToString()) + "',GETDATE())";
			
			int result;
			result = DbUtil.fnExecuteCommand( ref sqlConn, sqlNext, false, m_DbCommandTimeout ); 
			
			// Zero or fewer affected rows ends here, before the identity lookup is attempted.
			if( result <= 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "신규 품목 등록 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext;

				return procReturn;
			}

			// Runs on the same connection right after the insert so it reads the identity value
			// that insert produced; ISNULL turns a missing value into -1.
			sqlNext = "SELECT ISNULL(@@IDENTITY,-1) AS tid";
			
			string newTID;
			newTID = DbUtil.fnGetScalarValue( ref sqlConn, sqlNext, false, m_IsWriteEventLog, m_DbCommandTimeout );

			// "-1" can only come from the ISNULL fallback above, so it means no new key was
			// available.
			if( newTID == "-1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "품목이 정상적으로 등록되지 않았습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
			}
			else
			{
				procReturn.Result = true;
				procReturn.ReturnValue = newTID;
			}
			
			return procReturn;
		}

		/// <summary>
		/// 품목 정보를 업데이트한다.
		/// </summary>
		/// <param name="hItemData">drabetroHashtable 객체</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo Update( string sTid, drabetroHashtable hItemData )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			// Same NULL-or-quoted price rule as Insert.
			string priceValue = "NULL";
			if( hItemData["price"].ToString().Trim() != "" )
			{
				priceValue = "'" + StringLib.AddQuotation(hItemData["price"].ToString()) + "'";
			}

			string sqlNext;
			sqlNext

				= "UPDATE item SET " 
				+ " item\t    = '" + StringLib.AddQuotation(hItemData[ITEM_TABLE].ToString()) + "',"
				+ " detail\t    = '" + StringLib.AddQuotation(hItemData["detail"].ToString()) + "',"
				+ " price\t    = " + priceValue + ","
				+ " rmk\t    = '" + StringLib.AddQuotation(hItemData["rmk"].ToString()) + "',"
				+ " utime      = GETDATE() "

				+ " WHERE tid  = '" + StringLib.AddQuotation(sTid) + "' ";
			
			int result;
			// Zero affected rows, for example when no row has this tid, is reported as an error
			// just like a failed command.
			result = DbUtil.fnExecuteCommand( ref sqlConn, sqlNext, m_DbCommandTimeout ); 
			
			if( result <= 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "품목 정보 수정 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext;
			}
			else
			{
				procReturn.Result = true;
				// Echoes the caller's tid, since an update produces no new key.
				procReturn.ReturnValue = sTid;
			}
			
			return procReturn;
		}

		/// <summary>
		/// 선택된 아이디의 품목 정보를 삭제한다.
		/// </summary>
		/// <param name="sTids">쉼표로 구분된 품목코드 목록</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo Delete( string sTids )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();
			
			string sqlNext;
			// Only integer entries of the comma list reach the IN clause; for example "3, 'x',
			// '5'" becomes "3,5".
			sqlNext = "DELETE FROM item WHERE tid IN (" + MakeSafeTidList(sTids) + ") ";
			
			int result;
			result = DbUtil.fnExecuteCommand( ref sqlConn, sqlNext, m_DbCommandTimeout ); 

			// Removing no rows is reported as an error, not as an empty success.
			if( result <= 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "품목 정보 삭제 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
			}
			else
			{
				procReturn.Result = true;
			}

			return procReturn;
		}
		
		/// <summary>
		/// 품목 목록을 페이징된 상태로 조회한다.
		/// </summary>
		/// <param name="hItemData">drabetroHashtable 객체</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo GetList( drabetroHashtable hItemData )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlCondition;
			string sqlOrderBy;	// 정렬 조건
			string sqlLimit;	// 페이지 조건

			sqlCondition = MakeCondition( hItemData );
			sqlOrderBy = MakeOrderBy( hItemData );
			sqlLimit = MakeLimit( hItemData );
			
			// MakeOrderBy already falls back to tid DESC, so this branch only matters if that
			// method's result is blank.
			if( sqlOrderBy.Trim() == "" )
			{
				sqlOrderBy = " ORDER BY tid DESC ";
			}

			string sqlNext;
			// The inner query numbers every filtered row by the chosen order, and the outer WHERE
			// from MakeLimit keeps one page of those numbers, so filtering happens before
			// numbering and RowNumber restarts at 1 for each search. Style 102 of CONVERT formats
			// ctime as yyyy.mm.dd.
			sqlNext

				= "SELECT RowNumber, * FROM ("
			
				+ " SELECT"
				+ "      tid, "
				+ "      item, "
				+ "      detail, "
				+ "      price, "
				+ "      rmk, "
				+ "      CONVERT(VARCHAR(10), ctime, 102) AS cdate, "
				
				+ "      ROW_NUMBER() OVER (" + sqlOrderBy + ") AS RowNumber "
				+ " FROM item AS m "
			
				+ ((sqlCondition.Trim() != "")?" WHERE " + sqlCondition:"")
				+ ") A "
				+ sqlLimit;

			DataSet resultDs = new DataSet();
			string sqlErrMsg;
			sqlErrMsg = DbUtil.fnGetDataSet( ref sqlConn, sqlNext, ref resultDs );

			// fnGetDataSet's returned string is treated as a status: anything other than "1"
			// counts as failure and is kept as SqlMessage.
			if( sqlErrMsg.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "품목 목록을 검색하는 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext;
				procReturn.SqlMessage = sqlErrMsg;
				
				return procReturn;
			}
			
			procReturn.Result = true;
			// The caller receives the whole first table, one row per item on the requested page.
			procReturn.ReturnValue = resultDs.Tables[0];

			return procReturn;
		}

		/// <summary>
		/// 품목 정보를 조회한다.
		/// </summary>
		/// <param name="sTid">품목코드</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo GetDetail( string sTid )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();
			
			string sqlNext;
			// Selects every column, and the caller gets the first DataRow rather than a table.
			sqlNext = "SELECT * FROM item WHERE tid = '" + StringLib.AddQuotation(sTid.Trim()) + "' ";
			
			DataSet resultDs = new DataSet();
			string sqlErrMsg;
			sqlErrMsg = DbUtil.fnGetDataSet( ref sqlConn, sqlNext, ref resultDs );
			
			if( sqlErrMsg.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "품목의 상세 정보 검색 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
				procReturn.SqlMessage = sqlErrMsg;
			}
			else if( resultDs.Tables[0].Rows.Count == 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "이미 삭제되었거나 없는 품목 정보입니다.";
				procReturn.SqlQuery = sqlNext.Trim();
			}
			else
			{
				procReturn.Result = true;
				procReturn.ReturnValue = resultDs.Tables[0].Rows[0];
			}
			
			return procReturn;
		}
		
		/// <summary>
		/// 조회 조건에 해당하는 총 건수를 구한다.
		/// </summary>
		/// <param name="hItemData">drabetroHashtable 객체</param>
		/// <returns>조회된 총 건수</returns>
		public ProcReturnInfo GetTotalCount( drabetroHashtable hItemData )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlCondition;
			sqlCondition = MakeCondition( hItemData );
			
			string sqlNext;
			sqlNext

				= "SELECT COUNT(*) AS total "
				+ "FROM item "
				+ ((sqlCondition.Trim() != "")?" WHERE " + sqlCondition:"");

			string result;
			// The count uses the same MakeCondition filter as GetList but no paging, so it covers
			// all matching rows.
			result = DbUtil.fnGetScalarValue( ref sqlConn, sqlNext, m_IsWriteEventLog, m_DbCommandTimeout );
			
			int totalcnt = 0;
			try
			{
				// If the scalar call returns anything that is not an integer, the parse failure
				// becomes the error below and that raw text is kept as SqlMessage.
				totalcnt = int.Parse( result );
			}
			catch
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "총 검색 건 수 조회 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext;
				procReturn.SqlMessage = result;
				
				return procReturn;
			}
			
			procReturn.Result = true;
			procReturn.ReturnValue = totalcnt;

			return procReturn;
		}
		
		/// <summary>
		/// 해당 품목의 존재 유무를 확인한다.
		/// </summary>
		public ProcReturnInfo CheckExists( string sItem )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			// Matches on the trimmed item name only, so several rows with different details can
			// match; only the first tid returned is used.
			sqlNext = "SELECT tid FROM item WHERE Item = '" + StringLib.AddQuotation(sItem.Trim()) + "' ";
			
			string[] tidArr = new string[0];
			string result;
			
			result = DbUtil.fnGetSingleCol( ref sqlConn, sqlNext, ref tidArr, m_DbCommandTimeout );

			// Only a status other than "0" or "1" is an error; a clean query with no rows falls
			// through to the not-found branch.
			if( result.Trim() != "0" && result.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "해당 품목의 존재 유무 확인 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
			}
			else if( tidArr.Length == 0 )
			{
				// Not found is Result false with IsError false and an empty ReturnValue, which
				// BulkInsert reads as "insert a new row".
				procReturn.Result = false;
				procReturn.ReturnValue = "";
			}
			else
			{
				procReturn.Result = true;
				procReturn.ReturnValue = tidArr[0].Trim();
			}
			
			return procReturn;
		}

		/// <summary>
		/// 해당 품목의 존재 유무를 확인한다.
		/// </summary>
		public ProcReturnInfo CheckExists( string sItem, string sDetail )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			// Same as the single-argument overload, but both the trimmed item name and the trimmed
			// detail must match.
			sqlNext = "SELECT tid FROM item WHERE Item = '" + StringLib.AddQuotation( sItem.Trim() ) + "' "
				+ "AND detail = '" + StringLib.AddQuotation( sDetail.Trim() ) + "' ";
			
			string[] tidArr = new string[0];
			string result;
			
			result = DbUtil.fnGetSingleCol( ref sqlConn, sqlNext, ref tidArr, m_DbCommandTimeout );

			if( result.Trim() != "0" && result.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "해당 품목의 존재 유무 확인 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
			}
			else if( tidArr.Length == 0 )
			{
				procReturn.Result = false;
				procReturn.ReturnValue = "";
			}
			else
			{
				procReturn.Result = true;
				procReturn.ReturnValue = tidArr[0].Trim();
			}
			
			return procReturn;
		}
		
		/// <summary>
		/// 조회 조건 문자열을 만들어서 반환
		/// </summary>
		/// <param name="hItemData">품목 조회 데이터가 들어있는 drabetroHashtable 객체</param>
		/// <returns>조회 조건 문자열</returns>
		public string MakeCondition( drabetroHashtable hItemData )
		{
			StringBuilder sbResult = new StringBuilder();
			// A non-empty tid key takes priority: the filter is only the cleaned tid list, and
			// every keyword setting is ignored.
			string arg = hItemData.GetString("tid").Trim();
			
			if( arg != "" )
			{
				sbResult.Append( " tid IN ("+MakeSafeTidList(arg)+") " );
				return sbResult.ToString();
			}
			
			string isSearchItem = hItemData.GetString("search__item").Trim();
			string isSearchDetail = hItemData.GetString("search__detail").Trim();
			string isSearchRmk = hItemData.GetString("search__rmk").Trim();
			string keyword = hItemData.GetString("search__keyword").Trim();
			string sqlKeyword = StringLib.AddQuotation(keyword);
			
			// An empty keyword, or a keyword with no search flag set to "Y", yields an empty
			// string, which callers treat as no WHERE clause.
			if( keyword != "" )
			{
				// Selected columns are joined with OR; with item and rmk flagged and keyword abc
				// the result is " item LIKE '%abc%'  OR  rmk LIKE '%abc%' ".
				if( isSearchItem == "Y" ) 
				{
					sbResult.Append( " item LIKE '%" + sqlKeyword + "%' " );
				}
				
				if( isSearchDetail == "Y" )
				{
					if( isSearchItem == "Y" )
					{
						sbResult.Append( " OR " );
					}
					sbResult.Append( " detail LIKE '%" + sqlKeyword + "%' " );
				}
				
				if( isSearchRmk == "Y" )
				{
					if( isSearchItem == "Y" || isSearchDetail == "Y" )
					{
						sbResult.Append( " OR " );
					}
					sbResult.Append( " rmk LIKE '%" + sqlKeyword + "%' " );
				}
			}
			
			return sbResult.ToString();
		}		

		/// <summary>
		/// 정렬 조건 문자열을 만들어서 반환
		/// </summary>
		/// <param name="hItemData">품목 조회 데이터가 들어있는 drabetroHashtable 객체</param>
		/// <returns>정렬 조건 문자열</returns>
		public string MakeOrderBy( drabetroHashtable hItemData )
		{
			string result="";
			
			// The sort column is used only if it consists of letters, digits, underscores and
			// dots, so a value such as "price desc" is rejected and the default order applies.
			if( hItemData.GetString("orderby__ordname").Trim() != ""
				&& Regex.IsMatch( hItemData.GetString("orderby__ordname").Trim(), @"^[A-Za-z0-9_\.]+$" ) )
			{
				result = " ORDER BY " + StringLib.AddQuotation(hItemData.GetString("orderby__ordname").Trim()) + " ";
				string ordType = hItemData.GetString("orderby__ordtype").Trim();
				// Any direction other than ASC or DESC, in any letter case, becomes blank, leaving
				// the database's default ascending order.
				if( ordType.ToUpper() != "ASC" && ordType.ToUpper() != "DESC" ) ordType = "";
				result += " " + ordType;
			}
			
			// Reached when no valid column was given; newest tid first is the default.
			if( result.Trim() == "" )
			{
				result = " ORDER BY tid DESC ";
			}
			
			return result;
		}

		/// <summary>
		/// 페이지 정보 조건 문자열을 만들어서 반환
		/// </summary>
		/// <param name="hItemData">품목 조회 데이터가 들어있는 drabetroHashtable 객체</param>
		/// <returns>페이지 정보 조건 문자열</returns>
		public string MakeLimit( drabetroHashtable hItemData )
		{
			string result="";
			
			// Without a page size, or with one that is not an integer, the result is empty and the
			// query returns every matching row.
			if( hItemData.GetString("page__lines").Trim() == "" ) return result;
			
			string ls_lines = hItemData.GetString("page__lines").Trim();
			string ls_pg = hItemData.GetString("page__pg").Trim();
			
			// A blank or "0" page, like a non-numeric one below, is treated as the first page.
			if( ls_pg == "" || ls_pg == "0" ) ls_pg = "1";

			int nLines, nPg;
			if( !int.TryParse( ls_lines, out nLines ) ) return result;
			if( !int.TryParse( ls_pg, out nPg ) ) nPg = 1;
			ls_lines = nLines.ToString();
			ls_pg = nPg.ToString();
			
			// Both numbers are rebuilt from the parsed integers before use. With 20 lines and page
			// 3 this keeps RowNumber 41 through 60, that is, greater than 20 * (3 - 1) and at most
			// 20 * 3.
			result = " WHERE A.RowNumber > " + ls_lines + " * (" 
					+ ls_pg + " - 1)  AND A.RowNumber <= " + ls_lines + " * " + ls_pg;

			return result;
		}

		/// <summary>
		/// 쉼표로 구분된 품목코드 목록에서 숫자로 된 코드만 남겨서 반환
		/// </summary>
		/// <param name="sTids">쉼표로 구분된 품목코드 목록</param>
		/// <returns>쿼리에 사용할 품목코드 목록</returns>
		private static string MakeSafeTidList( string sTids )
		{
			StringBuilder sbResult = new StringBuilder();
			// Null input gives an empty list instead of throwing.
			if( sTids == null ) return sbResult.ToString();

			foreach( string tid in sTids.Split(',') )
			{
				// Each entry is trimmed, stripped of surrounding single quotes, and kept only if
				// it is an optional minus sign followed by digits; "'12', 7a, -3" becomes "12,-3".
				string value = tid.Trim().Trim('\'').Trim();
				if( !Regex.IsMatch( value, @"^-?\d+$" ) ) continue;

				if( sbResult.Length > 0 ) sbResult.Append(",");
				sbResult.Append( value );
			}

			return sbResult.ToString();
		}
		
		/// <summary>
		/// http 요청으로 온 값을 DataTable 형식으로 변환하여 반환
		/// </summary>
		/// <param name="hReqData">http 요청 시 넘어온 값들</param>
		/// <returns>품목 목록 정보</returns>
		public static DataTable parseItemList( drabetroHashtable hReqData )
		{
			// Every column is typed as string, so the posted values are copied without conversion.
			DataTable dtResult = new DataTable();
			DataColumnCollection dtcol = dtResult.Columns;
			
			dtcol.Add("month",			typeof(string));
			dtcol.Add("day",			typeof(string));
			dtcol.Add(ITEM_TABLE,		typeof(string));
			dtcol.Add("detail",			typeof(string));
			dtcol.Add("quantity",		typeof(string));
			dtcol.Add("price",			typeof(string));
			dtcol.Add("svc_amt",		typeof(string));
			dtcol.Add("tax_amt",		typeof(string));
			dtcol.Add("rmk",			typeof(string));
			
			// The item__item key decides the shape: absent gives an empty table, a string array
			// means several posted rows, and anything else is read as a single row.
			object objArr = hReqData["item__item"];
			if( objArr == null )
			{
				return dtResult;
			}

			if( objArr.GetType() == typeof(string[]) )
			{
				for( int i = 0; i < ((string[])objArr).Length; i++ )
				{
					// Array positions with a blank item are skipped, but the other arrays are
					// still read by the same index, so each must be at least as long as
					// item__item.
					if( ((string[])hReqData["item__item"])[i].Trim() == "" )
					{
						continue;
					}

					DataRow drResult = dtResult.NewRow();

					drResult["month"]		= ((string[])hReqData["item__month"])[i];
					drResult["day"]			= ((string[])hReqData["item__day"])[i];
					drResult[ITEM_TABLE]	= ((string[])hReqData["item__item"])[i];
					drResult["detail"]		= ((string[])hReqData["item__detail"])[i];
					drResult["quantity"]	= ((string[])hReqData["item__quantity"])[i];
					drResult["price"]		= ((string[])hReqData["item__price"])[i];
					drResult["svc_amt"]		= ((string[])hReqData["item__svc_amt"])[i];
					// The tax amount is optional; if its key is missing every row gets an empty
					// string.
					drResult["tax_amt"]		= (hReqData.ContainsKey("item__tax_amt")?((string[])hReqData["item__tax_amt"])[i]:"");
					drResult["rmk"]			= ((string[])hReqData["item__rmk"])[i];

					dtResult.Rows.Add( drResult );
				}
			}
			else
			{
				// In the single-value case no blank-item check is made, so one row is always
				// added.
				DataRow drResult = dtResult.NewRow();

				drResult["month"]		= hReqData.GetString("item__month");
				drResult["day"]			= hReqData.GetString("item__day");
				drResult[ITEM_TABLE]	= hReqData.GetString("item__item");
				drResult["detail"]		= hReqData.GetString("item__detail");
				drResult["quantity"]	= hReqData.GetString("item__quantity");
				drResult["price"]		= hReqData.GetString("item__price");
				drResult["svc_amt"]		= hReqData.GetString("item__svc_amt");
				drResult["tax_amt"]		= (hReqData.ContainsKey("item__tax_amt")?hReqData.GetString("item__tax_amt"):"");
				drResult["rmk"]			= hReqData.GetString("item__rmk");

				dtResult.Rows.Add( drResult );
			}

			return dtResult;
		}
		
		/// <summary>
		/// http 요청으로 온 값을 List&lt;Dictionary&lt;string,string&gt;&gt; 형식으로 변환하여 반환
		/// </summary>
		/// <param name="hReqData">http 요청 시 넘어온 값들</param>
		/// <returns>품목 목록 정보</returns>
		public static List<Dictionary<string, string>> parseItemListDic( drabetroHashtable hReqData )
		{
			List<Dictionary<string, string>> alResult = new List<Dictionary<string, string>>();

			// Same field mapping as parseItemList, but each row becomes a dictionary keyed by
			// column name.
			object objArr = hReqData["item__item"];
			if( objArr == null )
			{
				return alResult;
			}

			if( objArr.GetType() == typeof(string[]) )
			{
				for( int i = 0; i < ((string[])objArr).Length; i++ )
				{
					if( ((string[])hReqData["item__item"])[i].Trim() == "" )
					{
						continue;
					}

					Dictionary<string, string> htRow = new Dictionary<string, string>();

					htRow.Add("month", ((string[])hReqData["item__month"])[i]);
					htRow.Add("day", ((string[])hReqData["item__day"])[i]);
					htRow.Add(ITEM_TABLE, ((string[])hReqData["item__item"])[i]);
					htRow.Add("detail", ((string[])hReqData["item__detail"])[i]);
					htRow.Add("quantity", ((string[])hReqData["item__quantity"])[i]);
					htRow.Add("price", ((string[])hReqData["item__price"])[i]);
					htRow.Add("svc_amt", ((string[])hReqData["item__svc_amt"])[i]);
					htRow.Add("tax_amt", (hReqData.ContainsKey("item__tax_amt")?((string[])hReqData["item__tax_amt"])[i]:""));
					htRow.Add("rmk", ((string[])hReqData["item__rmk"])[i]);
					
					alResult.Add( htRow );
				}
			}
			else
			{
					Dictionary<string, string> htRow = new Dictionary<string, string>();

					htRow.Add("month", hReqData.GetString("item__month"));
					htRow.Add("day", hReqData.GetString("item__day"));
					htRow.Add(ITEM_TABLE, hReqData.GetString("item__item"));
					htRow.Add("detail", hReqData.GetString("item__detail"));
					htRow.Add("quantity", hReqData.GetString("item__quantity"));
					htRow.Add("price", hReqData.GetString("item__price"));
					htRow.Add("svc_amt", hReqData.GetString("item__svc_amt"));
					htRow.Add("tax_amt", (hReqData.ContainsKey("item__tax_amt")?hReqData.GetString("item__tax_amt"):""));
					htRow.Add("rmk", hReqData.GetString("item__rmk"));
				
				alResult.Add( htRow );
			}

			return alResult;
		}
		
		/// <summary>
		/// ('상세'안에 있는) http 요청으로 온 값을 List&lt;Dictionary&lt;string,string&gt;&gt; 형식으로 변환하여 반환
		/// </summary>
		/// <param name="hReqData">http 요청 시 넘어온 값들</param>
		/// <returns>품목 목록 정보</returns>
		public static List<Dictionary<string, string>> parseDetailsItemListDic( drabetroHashtable hReqData )
		{
			List<Dictionary<string, string>> alResult = new List<Dictionary<string, string>>();
			
			// Reads the details__item__ prefixed fields and adds a cost entry that the other two
			// parse methods do not have.
			object objArr = hReqData["details__item__item"];
			if( objArr == null )
			{
				return alResult;
			}

			if( objArr.GetType() == typeof(string[]) )
			{
				for( int i = 0; i < ((string[])objArr).Length; i++ )
				{
					if( ((string[])hReqData["details__item__item"])[i].Trim() == "" )
					{
						continue;
					}

					Dictionary<string, string> htRow = new Dictionary<string, string>();

					htRow.Add("cost", ((string[])hReqData["details__item__cost"])[i]);
					htRow.Add("day", ((string[])hReqData["details__item__day"])[i]);
					htRow.Add("detail", ((string[])hReqData["details__item__detail"])[i]);
					htRow.Add(ITEM_TABLE, ((string[])hReqData["details__item__item"])[i]);
					htRow.Add("month", ((string[])hReqData["details__item__month"])[i]);
					htRow.Add("price", ((string[])hReqData["details__item__price"])[i]);
					htRow.Add("quantity", ((string[])hReqData["details__item__quantity"])[i]);
					htRow.Add("svc_amt", ((string[])hReqData["details__item__svc_amt"])[i]);
					htRow.Add("tax_amt", (hReqData.ContainsKey("details__item__tax_amt")?((string[])hReqData["details__item__tax_amt"])[i]:""));
					htRow.Add("rmk", ((string[])hReqData["details__item__rmk"])[i]);

					alResult.Add( htRow );
				}
			}
			else
			{
				Dictionary<string, string> htRow = new Dictionary<string, string>();
					
					htRow.Add("cost", hReqData.GetString("details__item__cost"));
					htRow.Add("day", hReqData.GetString("details__item__day"));
					htRow.Add("detail", hReqData.GetString("details__item__detail"));
					htRow.Add(ITEM_TABLE, hReqData.GetString("details__item__item"));
					htRow.Add("month", hReqData.GetString("details__item__month"));
					htRow.Add("price", hReqData.GetString("details__item__price"));
					htRow.Add("quantity", hReqData.GetString("details__item__quantity"));
					htRow.Add("svc_amt", hReqData.GetString("details__item__svc_amt"));
					htRow.Add("tax_amt", (hReqData.ContainsKey("details__item__tax_amt")?hReqData.GetString("details__item__tax_amt"):""));
					htRow.Add("rmk", hReqData.GetString("details__item__rmk"));

				alResult.Add( htRow );
			}

			return alResult;
		}

		public ProcReturnInfo BulkInsert( HttpPostedFile fleExcelFile )
		{
			ProcReturnInfo procReturn;
			// Starts from default(ProcReturnInfo) rather than InitProcReturnInfo, so fields not
			// set below keep their type defaults.
			procReturn = default(ProcReturnInfo);
			
			int intFileLength = fleExcelFile.ContentLength;
			if( intFileLength <= 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "유효하지 않은 파일입니다.";
				return procReturn;
			}

			Stream openStream = null;
			try
			{
				byte[] FileByteArr = new byte[intFileLength];

				openStream = fleExcelFile.InputStream;
				// The whole upload is read into a buffer sized by ContentLength and decoded with
				// StringLib using the "SYSTEMDEFAULT" setting.
				openStream.Read(FileByteArr, 0, intFileLength);

				string content = StringLib.ConvertByteArrayToString(FileByteArr, "SYSTEMDEFAULT");
				string[] lines = content.Split('\n');
				string[] colNames = lines[0].Replace("\r","").Split('\t');

				if( colNames.Length != 4 )
				{
					procReturn.IsError = true;
					procReturn.ReturnMessage = "서식의 열 개수가 올바르지 않습니다.";
					return procReturn;
				}
				
				// Header cells, trimmed, must equal these four names in this exact order; they map
				// to item, detail, price and remark.
				string[] shouldColNames = new string[] {"품목","규격","단가","비고"};
				for( int col=0; col<colNames.Length; col++ )
				{
					if( colNames[col].Trim() != shouldColNames[col].Trim() )
					{
						procReturn.IsError = true;
						procReturn.ReturnMessage = "서식의 열 순서가 올바르지 않습니다.";
						return procReturn;
					}
				}
				
				List<string> alSqlNext = new List<string>();
				List<string> itemNameArr = new List<string>();
				
				for( int i=1; i<lines.Length; i++ )
				{
					// Blank lines, including a trailing empty line, are skipped without affecting
					// the reported row numbers.
					if( lines[i].Trim().Replace("\r","") == "" ) continue;

					string[] itemData = lines[i].Replace("\r","").Split('\t');
					
					// A row with only three cells gets a blank fourth cell appended, so an empty
					// remark is stored as "" after trimming.
					if( itemData.Length == 3 )	// 비고가 비어있는 것
					{
						string sfillBlank = lines[i].Replace("\r","")+"\t ";
						itemData = sfillBlank.Split('\t');
					}

					if( itemData.Length != 4 )
					{
						procReturn.IsError = true;
						procReturn.ReturnMessage = (i+1).ToString() + "번째 행의 열 개수가 올바르지 않습니다.";
						return procReturn;
					}
					
					string item = itemData[0].Trim();
					string detail = itemData[1].Trim();
					
					// 품목명 중복 체크
					if( itemNameArr.Contains(item+detail) == true )
					{
						// A repeated item-plus-detail pair within the same file is thrown and
						// caught by the handler below, which returns its message, so no statement
						// is run.
						throw new Exception( (i+1).ToString()+"번째 행의 품목이 이미 이전 행에 존재하는 품목 입니다.('품목+규격' 중복)" );
					}
					itemNameArr.Add( item + detail );

					// 구현부 순서
					// 1. 품목 유무 체크
					// 2. 존재하면 업데이트, 없으면 새로운 품목 등록
					
					// 품목 유무 체크
					ProcReturnInfo procExists = CheckExists( item, detail );
					
					// Each existence check queries the database right away, but nothing is written
					// until every row has been validated.
					if( procExists.IsError == true )
					{
						procReturn.IsError = true;
						procReturn.ReturnMessage = procExists.ReturnMessage;
						return procReturn;
					}
					string tid = procExists.ReturnValue.ToString();
					string sqlNext ="";

					// An existing item and detail pair is updated in place; otherwise a new row is
					// inserted.
					if( procExists.Result == true )
					{
						sqlNext = MakeUpdateQuery(tid, itemData);
					}
					else
					{
						sqlNext = MakeInsertQuery( itemData );
					}
					
					alSqlNext.Add( sqlNext );
				}

				if( alSqlNext.Count > 0 )
				{
					string result;
					// All statements run in one transaction, so a "1" result means every row was
					// written; any other result is reported as a single failure.
					result = DbUtil.fnExecuteTransaction( ref sqlConn, alSqlNext, true, m_DbCommandTimeout );

					if( result == "1" )
					{
						procReturn.Result = true;
						// The count is the number of statements, which equals the number of
						// non-blank data rows.
						procReturn.ReturnMessage = "총 " + alSqlNext.Count.ToString() + "건의 품목 등록이 완료되었습니다.";
					}
					else
					{
						procReturn.IsError = true;
						procReturn.ReturnMessage = "품목 등록 도중 오류가 발생하였습니다.";
					}
				}
				else
				{
					procReturn.IsError = true;
					procReturn.ReturnMessage = "등록할 품목이 없습니다.";
				}

				return procReturn;
			}
			catch( Exception e )
			{
				// Any exception, including the duplicate-row one and index errors from short
				// input, becomes the returned message.
				procReturn.IsError = true;
				procReturn.ReturnMessage = e.Message;
				
				return procReturn;
			}
			finally
			{
				// Closes the upload stream on every path that reached the try block.
				openStream.Close();
				openStream = null;
			}
		}

		/// <summary>
		/// 대량 품목 업로드 시 사용하는 업데이트 쿼리를 만들어서 반환
		/// </summary>
		/// <param name="sTid">품목코드</param>
		/// <param name="arrItemData">엑셀파일에서 읽어들인 품목 목록이 담긴 배열</param>
		/// <returns>실행할 쿼리어</returns>
		private string MakeUpdateQuery( string sTid, string[] arrItemData )
		{
			// Commas and double quotes are removed from the price and a blank price becomes 0; for
			// example "1,200" with its quotes becomes 1200. Cells 0 to 3 map to item, detail,
			// price and remark.
			string defPrice = arrItemData[2].Trim().Replace(",","").Replace("\"","");
			if( defPrice.Trim() == "" ) defPrice = "0";

			string sqlNext;
			sqlNext

				= "UPDATE item SET " 
				+ " item\t     = '" + StringLib.AddQuotation(arrItemData[0].Trim()) + "',"
				+ " detail\t     = '" + StringLib.AddQuotation(arrItemData[1].Trim()) + "',"
				+ " price\t     = '" + StringLib.AddQuotation(defPrice) + "',"
				+ " rmk          = '" + StringLib.AddQuotation(arrItemData[3].Trim()) + "',"
				+ " utime        = GETDATE() "

				+ " WHERE tid    = '" + StringLib.AddQuotation(sTid) + "' ";
			
			return sqlNext;
		}

		/// <summary>
		/// 대량 품목 업로드 시 사용하는 새로운 품목 등록용 쿼리를 만들어서 반환한다.
		/// </summary>
		/// <param name="arrItemData">엑셀파일에서 읽어들인 품목 목록이 담긴 배열</param>
		/// <returns>실행할 쿼리어</returns>
		private string MakeInsertQuery( string[] arrItemData )
		{
			// Same price cleanup and column mapping as MakeUpdateQuery; ctime is stamped by the
			// server with GETDATE().
			string defPrice = arrItemData[2].Trim().Replace(",","").Replace("\"","");
			if( defPrice.Trim() == "" ) defPrice = "0";
			
			string sqlNext;
			sqlNext

				= "INSERT INTO item ("
				
				+ "item"
				+ ", detail"
				+ ", price"
				+ ", rmk"
				+ ", ctime"
					
				+ ") VALUES ('" 
				
				+ StringLib.AddQuotation(arrItemData[0].Trim()) + "','" 
				+ StringLib.AddQuotation(arrItemData[1].Trim()) + "','" 
				+ StringLib.AddQuotation(defPrice) + "','" + StringLib.AddQuotation(arrItemData[3].Trim()) + "',"
				+ "GETDATE())";

			return sqlNext;
		}

	}
}
