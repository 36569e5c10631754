using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
	/// <summary>
	/// 서비스(신청번호)별 사용자측 관리자(마스터 DB accountinfo) 관리 클래스입니다.
	/// </summary>
	public class clsUserAdmin : clsBaseClass
	{
		private string m_IsWriteEventLog;		// 프로시저 실행 중 SQL Exception 발생 시 이벤트로그 작성 여부
		private string m_DbCommandTimeout;

		/// <summary>
		/// 생성자 입니다.
		/// </summary>
		/// <param name="DbConn">마스터 DB 커넥션 객체</param>
		public clsUserAdmin( SqlConnection DbConn, string isWriteEventLog, string dbCommandTimeout )
		{
			sqlConn = DbConn;
			m_IsWriteEventLog = isWriteEventLog;
			m_DbCommandTimeout = dbCommandTimeout;
		}

		/// <summary>
		/// 소멸자
		/// </summary>
		~clsUserAdmin()
		{
			DisposeClass();
		}

		/// <summary>
		/// 사용자(관리자) 정보를 삽입
		/// </summary>
		/// <param name="hUserData">drabetroHashtable 객체 (sinch_no, user_mng_id, user_mng_name, user_mng_pwd, user_mng_gubn, user_mng_dept, user_mng_tel, user_mng_email)</param>
		/// <returns>ProcReturnInfo 구조체 (삽입된 행의 일련번호(sid) 값이 ReturnValue에 담긴다.)</returns>
		public ProcReturnInfo Insert( drabetroHashtable hUserData )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			sqlNext = "INSERT INTO " + ACCOUNT_TABLE + " (sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_tel, mng_email) VALUES ('"
					+ StringLib.AddQuotation(hUserData.GetString("sinch_no").Trim()) + "','"
					+ StringLib.AddQuotation(hUserData.GetString("user_mng_id").Trim()) + "','"
					+ StringLib.AddQuotation(hUserData.GetString("user_mng_name")) + "','"
					+ StringLib.AddQuotation(hUserData.GetString("user_mng_pwd").Trim()) + "','"
					+ StringLib.AddQuotation(hUserData.GetString("user_mng_gubn").Trim()) + "','"
					+ StringLib.AddQuotation(hUserData.GetString("user_mng_dept")) + "','"
					+ StringLib.AddQuotation(hUserData.GetString("user_mng_tel")) + "','"
					+ StringLib.AddQuotation(hUserData.GetString("user_mng_email")) + "')";

			int result;
			result = DbUtil.fnExecuteCommand( ref sqlConn, sqlNext, false, m_DbCommandTimeout );

			if( result <= 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "신규 사용자 등록 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext;

				return procReturn;
			}

			sqlNext = "SELECT ISNULL(@@IDENTITY,-1) AS sid";

			string newSid;
			newSid = DbUtil.fnGetScalarValue( ref sqlConn, sqlNext, false, m_IsWriteEventLog, m_DbCommandTimeout );

			if( newSid == "-1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "사용자가 정상적으로 등록되지 않았습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
			}
			else
			{
				procReturn.Result = true;
				procReturn.ReturnValue = newSid;
			}

			return procReturn;
		}

		/// <summary>
		/// 사용자(관리자) 정보를 업데이트한다. 비밀번호, 권한은 값이 있을 때만 바꾼다.
		/// </summary>
		/// <param name="sSid">사용자 일련번호</param>
		/// <param name="hUserData">drabetroHashtable 객체</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo Update( string sSid, drabetroHashtable hUserData )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			sqlNext

				= "UPDATE " + ACCOUNT_TABLE + " SET "
				+ " mng_name   = '" + StringLib.AddQuotation(hUserData.GetString("user_mng_name")) + "',"
				+ " mng_dept   = '" + StringLib.AddQuotation(hUserData.GetString("user_mng_dept")) + "',"
				+ " mng_tel    = '" + StringLib.AddQuotation(hUserData.GetString("user_mng_tel")) + "',"
				+ " mng_email  = '" + StringLib.AddQuotation(hUserData.GetString("user_mng_email")) + "' "
				+ ((hUserData.GetString("user_mng_pwd").Trim() != "")?", mng_pwd = '" + StringLib.AddQuotation(hUserData.GetString("user_mng_pwd").Trim()) + "' ":"")
				+ ((hUserData.GetString("user_mng_gubn").Trim() != "")?", mng_gubn = '" + StringLib.AddQuotation(hUserData.GetString("user_mng_gubn").Trim()) + "' ":"")

				+ " WHERE sid  = '" + StringLib.AddQuotation(sSid) + "' ";

			int result;
			result = DbUtil.fnExecuteCommand( ref sqlConn, sqlNext, m_DbCommandTimeout );

			if( result <= 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "사용자 정보 수정 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext;
			}
			else
			{
				procReturn.Result = true;
				procReturn.ReturnValue = sSid;
			}

			return procReturn;
		}

		/// <summary>
		/// 선택된 일련번호의 사용자(관리자) 정보를 삭제한다.
		/// </summary>
		/// <param name="sSid">사용자 일련번호</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo Delete( string sSid )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			sqlNext = "DELETE FROM " + ACCOUNT_TABLE + " WHERE sid = '" + StringLib.AddQuotation(sSid.Trim()) + "' ";

			int result;
			result = DbUtil.fnExecuteCommand( ref sqlConn, sqlNext, m_DbCommandTimeout );

			if( result <= 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "사용자 정보 삭제 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
			}
			else
			{
				procReturn.Result = true;
			}

			return procReturn;
		}

		/// <summary>
		/// 사용자(관리자) 목록을 페이징된 상태로 조회한다.
		/// </summary>
		/// <param name="hUserData">drabetroHashtable 객체</param>
		/// <param name="IsGetEtcInfo">기타정보(mng_tel, mng_email) 반환 여부</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo Select( drabetroHashtable hUserData, bool IsGetEtcInfo )
		{
			string sqlCondition;
			string sqlOrderBy;	// 정렬 조건
			string sqlLimit;	// 페이지 조건

			sqlCondition = MakeCondition( hUserData );
			sqlOrderBy = MakeOrderBy( hUserData );
			sqlLimit = MakeLimit( hUserData );

			string sqlNext;
			sqlNext

				= "SELECT RowNumber, * FROM ("

				+ " SELECT"
				+ "      sid, "
				+ "      sinch_no, "
				+ "      mng_id, "
				+ "      mng_name, "
				+ "      mng_gubn, "
				+ "      mng_dept, "
				+ (IsGetEtcInfo?"      mng_tel, mng_email, ":"")

				+ "      ROW_NUMBER() OVER (" + sqlOrderBy + ") AS RowNumber "
				+ " FROM " + ACCOUNT_TABLE + " AS m "

				+ ((sqlCondition.Trim() != "")?" WHERE " + sqlCondition:"")
				+ ") A "
				+ sqlLimit;

			return GetTable( sqlNext, "사용자 목록을 검색하는 도중 오류가 발생하였습니다." );
		}

		/// <summary>
		/// 사용자(관리자) 정보를 조회한다.
		/// </summary>
		/// <param name="sSid">사용자 일련번호</param>
		/// <returns>ProcReturnInfo 구조체</returns>
		public ProcReturnInfo SelectDetail( string sSid )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			sqlNext = "SELECT sid, sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_tel, mng_email FROM " + ACCOUNT_TABLE
					+ " WHERE sid = '" + StringLib.AddQuotation(sSid.Trim()) + "' ";

			DataSet resultDs = new DataSet();
			string sqlErrMsg;
			sqlErrMsg = DbUtil.fnGetDataSet( ref sqlConn, sqlNext, ref resultDs );

			if( sqlErrMsg.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "사용자의 상세 정보 검색 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
				procReturn.SqlMessage = sqlErrMsg;
			}
			else if( resultDs.Tables[0].Rows.Count == 0 )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "이미 삭제되었거나 없는 사용자 정보입니다.";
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
		/// <param name="hUserData">drabetroHashtable 객체</param>
		/// <returns>조회된 총 건수</returns>
		public ProcReturnInfo GetTotalCount( drabetroHashtable hUserData )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlCondition;
			sqlCondition = MakeCondition( hUserData );

			string sqlNext;
			sqlNext

				= "SELECT COUNT(*) AS total "
				+ "FROM " + ACCOUNT_TABLE + " "
				+ ((sqlCondition.Trim() != "")?" WHERE " + sqlCondition:"");

			return GetCount( sqlNext, "총 검색 건 수 조회 도중 오류가 발생하였습니다." );
		}

		/// <summary>
		/// 해당 서비스에 같은 ID의 사용자가 있는지 확인한다.
		/// </summary>
		/// <param name="sSinchNo">신청번호</param>
		/// <param name="sMngId">사용자 ID</param>
		/// <returns>ProcReturnInfo 구조체 (Result : 존재 여부, ReturnValue : string[] {sid, mng_gubn}, 없으면 {null, null})</returns>
		public ProcReturnInfo CheckExists( string sSinchNo, string sMngId )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			sqlNext = "SELECT sid, mng_gubn FROM " + ACCOUNT_TABLE
					+ " WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "' "
					+ "AND mng_id = '" + StringLib.AddQuotation(sMngId.Trim()) + "' ";

			string[] rowArr = new string[0];
			string result;

			result = DbUtil.fnGetSingleRow( ref sqlConn, sqlNext, ref rowArr, m_DbCommandTimeout );

			if( result.Trim() != "0" && result.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "해당 사용자의 존재 유무 확인 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
				procReturn.SqlMessage = result;
			}
			else if( rowArr.Length == 0 )
			{
				procReturn.Result = false;
				procReturn.ReturnValue = new string[2];
			}
			else
			{
				procReturn.Result = true;
				procReturn.ReturnValue = new string[] { rowArr[0].Trim(), rowArr[1].Trim() };
			}

			return procReturn;
		}

		/// <summary>
		/// 해당 사용자가 속한 서비스의 관리자(권한 0, 1) 수를 구한다.
		/// </summary>
		/// <param name="sSid">사용자 일련번호</param>
		/// <returns>ProcReturnInfo 구조체 (ReturnValue : 관리자 수)</returns>
		public ProcReturnInfo CheckMngCount( string sSid )
		{
			string sqlNext;
			sqlNext = "SELECT COUNT(*) FROM " + ACCOUNT_TABLE
					+ " WHERE sinch_no = (SELECT sinch_no FROM " + ACCOUNT_TABLE + " WHERE sid = '" + StringLib.AddQuotation(sSid.Trim()) + "') "
					+ "AND mng_gubn IN ('0','1') ";

			return GetCount( sqlNext, "관리자 수 확인 도중 오류가 발생하였습니다." );
		}

		/// <summary>
		/// 해당 서비스 사용자의 현재 권한(mng_gubn)을 조회한다.
		/// </summary>
		/// <param name="sSinchNo">신청번호</param>
		/// <param name="sMngId">사용자 ID</param>
		/// <returns>ProcReturnInfo 구조체 (ReturnValue : mng_gubn, 없으면 "")</returns>
		public ProcReturnInfo CheckMnggubn( string sSinchNo, string sMngId )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string sqlNext;
			sqlNext = "SELECT mng_gubn FROM " + ACCOUNT_TABLE
					+ " WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "' "
					+ "AND mng_id = '" + StringLib.AddQuotation(sMngId.Trim()) + "' ";

			string[] gubnArr = new string[0];
			string result;

			result = DbUtil.fnGetSingleCol( ref sqlConn, sqlNext, ref gubnArr, m_DbCommandTimeout );

			if( result.Trim() != "0" && result.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = "사용자 권한 확인 도중 오류가 발생하였습니다.";
				procReturn.SqlQuery = sqlNext.Trim();
				procReturn.SqlMessage = result;
			}
			else
			{
				procReturn.Result = ( gubnArr.Length > 0 );
				procReturn.ReturnValue = ( gubnArr.Length > 0 ) ? gubnArr[0].Trim() : "";
			}

			return procReturn;
		}

		/// <summary>
		/// 해당 사용자가 최초 등록 관리자(권한 0)인지 확인한다.
		/// </summary>
		/// <param name="sSid">사용자 일련번호</param>
		/// <returns>ProcReturnInfo 구조체 (ReturnValue : 1 이상이면 최초 등록 관리자)</returns>
		public ProcReturnInfo CheckUserAuthority( string sSid )
		{
			string sqlNext;
			sqlNext = "SELECT COUNT(*) FROM " + ACCOUNT_TABLE
					+ " WHERE sid = '" + StringLib.AddQuotation(sSid.Trim()) + "' AND mng_gubn = '0' ";

			return GetCount( sqlNext, "사용자 권한 확인 도중 오류가 발생하였습니다." );
		}

		/// <summary>
		/// 해당 서비스 사용자들의 부서 목록을 조회한다.
		/// </summary>
		/// <param name="sSinchNo">신청번호</param>
		/// <returns>ProcReturnInfo 구조체 (ReturnValue : mng_dept 열의 DataTable)</returns>
		public ProcReturnInfo GetDept( string sSinchNo )
		{
			string sqlNext;
			sqlNext = "SELECT DISTINCT mng_dept FROM " + ACCOUNT_TABLE
					+ " WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "' "
					+ "AND ISNULL(mng_dept,'') <> '' ORDER BY mng_dept ";

			return GetTable( sqlNext, "부서 목록을 검색하는 도중 오류가 발생하였습니다." );
		}

		/// <summary>
		/// 해당 서비스에서 부서별 사용자 목록을 조회한다. 부서가 없으면 전체 사용자.
		/// </summary>
		/// <param name="sSinchNo">신청번호</param>
		/// <param name="sMngDept">부서명</param>
		/// <returns>ProcReturnInfo 구조체 (ReturnValue : DataTable)</returns>
		public ProcReturnInfo GetUser( string sSinchNo, string sMngDept )
		{
			string sqlNext;
			sqlNext = "SELECT sid, mng_id, mng_name, mng_gubn, mng_dept, mng_tel, mng_email FROM " + ACCOUNT_TABLE
					+ " WHERE sinch_no = '" + StringLib.AddQuotation(sSinchNo.Trim()) + "' "
					+ ((sMngDept.Trim() != "")?"AND mng_dept = '" + StringLib.AddQuotation(sMngDept.Trim()) + "' ":"")
					+ "ORDER BY mng_name, sid ";

			return GetTable( sqlNext, "사용자 목록을 검색하는 도중 오류가 발생하였습니다." );
		}

		/// <summary>
		/// 조회 조건 문자열을 만들어서 반환
		/// </summary>
		/// <param name="hUserData">사용자 조회 데이터가 들어있는 drabetroHashtable 객체</param>
		/// <returns>조회 조건 문자열</returns>
		public string MakeCondition( drabetroHashtable hUserData )
		{
			StringBuilder sbResult = new StringBuilder();

			string sinchNo = hUserData.GetString("sinch_no").Trim();
			if( sinchNo != "" )
			{
				sbResult.Append( " sinch_no = '" + StringLib.AddQuotation(sinchNo) + "' " );
			}

			string arg = hUserData.GetString("sid").Trim();
			if( arg != "" )
			{
				string safeSids = Regex.Replace( Regex.Replace(arg, "[^0-9,]", ""), ",+", "," ).Trim(',');
				if( sbResult.Length > 0 ) sbResult.Append( " AND " );
				sbResult.Append( " sid IN (" + ((safeSids != "")?safeSids:"-1") + ") " );
				return sbResult.ToString();
			}

			string isSearchId = hUserData.GetString("search__mng_id").Trim();
			string isSearchName = hUserData.GetString("search__mng_name").Trim();
			string isSearchDept = hUserData.GetString("search__mng_dept").Trim();
			string keyword = hUserData.GetString("search__keyword").Trim();
			string sqlKeyword = StringLib.AddQuotation(keyword);

			if( keyword != "" && ( isSearchId == "Y" || isSearchName == "Y" || isSearchDept == "Y" ) )
			{
				StringBuilder sbKeyword = new StringBuilder();

				if( isSearchId == "Y" ) sbKeyword.Append( " mng_id LIKE '%" + sqlKeyword + "%' " );
				if( isSearchName == "Y" ) sbKeyword.Append( ((sbKeyword.Length > 0)?" OR ":"") + " mng_name LIKE '%" + sqlKeyword + "%' " );
				if( isSearchDept == "Y" ) sbKeyword.Append( ((sbKeyword.Length > 0)?" OR ":"") + " mng_dept LIKE '%" + sqlKeyword + "%' " );

				if( sbResult.Length > 0 ) sbResult.Append( " AND " );
				sbResult.Append( " (" + sbKeyword.ToString() + ") " );
			}

			return sbResult.ToString();
		}

		/// <summary>
		/// 정렬 조건 문자열을 만들어서 반환
		/// </summary>
		/// <param name="hUserData">사용자 조회 데이터가 들어있는 drabetroHashtable 객체</param>
		/// <returns>정렬 조건 문자열</returns>
		public string MakeOrderBy( drabetroHashtable hUserData )
		{
			string result="";

			if( hUserData.GetString("orderby__ordname").Trim() != ""
				&& Regex.IsMatch( hUserData.GetString("orderby__ordname").Trim(), @"^[A-Za-z0-9_\.]+$" ) )
			{
				result = " ORDER BY " + StringLib.AddQuotation(hUserData.GetString("orderby__ordname").Trim()) + " ";
				string ordType = hUserData.GetString("orderby__ordtype").Trim();
				if( ordType.ToUpper() != "ASC" && ordType.ToUpper() != "DESC" ) ordType = "";
				result += " " + ordType;
			}

			if( result.Trim() == "" )
			{
				result = " ORDER BY sid ASC ";
			}

			return result;
		}

		/// <summary>
		/// 페이지 정보 조건 문자열을 만들어서 반환
		/// </summary>
		/// <param name="hUserData">사용자 조회 데이터가 들어있는 drabetroHashtable 객체</param>
		/// <returns>페이지 정보 조건 문자열</returns>
		public string MakeLimit( drabetroHashtable hUserData )
		{
			string result="";

			if( hUserData.GetString("page__lines").Trim() == "" ) return result;

			string ls_lines = hUserData.GetString("page__lines").Trim();
			string ls_pg = hUserData.GetString("page__pg").Trim();

			if( ls_pg == "" || ls_pg == "0" ) ls_pg = "1";

			int nLines, nPg;
			if( !int.TryParse( ls_lines, out nLines ) ) return result;
			if( !int.TryParse( ls_pg, out nPg ) ) nPg = 1;
			ls_lines = nLines.ToString();
			ls_pg = nPg.ToString();

			result = " WHERE A.RowNumber > " + ls_lines + " * ("
					+ ls_pg + " - 1)  AND A.RowNumber <= " + ls_lines + " * " + ls_pg;

			return result;
		}

		/// <summary>
		/// COUNT(*) 쿼리를 실행해서 건수를 ReturnValue에 담아 반환
		/// </summary>
		private ProcReturnInfo GetCount( string sqlNext, string sErrMsg )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			string result;
			result = DbUtil.fnGetScalarValue( ref sqlConn, sqlNext, m_IsWriteEventLog, m_DbCommandTimeout );

			int totalcnt = 0;
			if( !int.TryParse( result, out totalcnt ) )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = sErrMsg;
				procReturn.SqlQuery = sqlNext;
				procReturn.SqlMessage = result;

				return procReturn;
			}

			procReturn.Result = true;
			procReturn.ReturnValue = totalcnt;

			return procReturn;
		}

		/// <summary>
		/// 조회 쿼리를 실행해서 DataTable을 ReturnValue에 담아 반환
		/// </summary>
		private ProcReturnInfo GetTable( string sqlNext, string sErrMsg )
		{
			ProcReturnInfo procReturn;
			procReturn = InitProcReturnInfo();

			DataSet resultDs = new DataSet();
			string sqlErrMsg;
			sqlErrMsg = DbUtil.fnGetDataSet( ref sqlConn, sqlNext, ref resultDs );

			if( sqlErrMsg.Trim() != "1" )
			{
				procReturn.IsError = true;
				procReturn.ReturnMessage = sErrMsg;
				procReturn.SqlQuery = sqlNext;
				procReturn.SqlMessage = sqlErrMsg;

				return procReturn;
			}

			procReturn.Result = true;
			procReturn.ReturnValue = resultDs.Tables[0];

			return procReturn;
		}
	}
}
