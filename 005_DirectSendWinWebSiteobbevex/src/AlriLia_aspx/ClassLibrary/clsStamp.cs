/*
 * Stores a GIF image of an electronic seal as Base64 text in a database table and reads it back,
 * using the connection given to the constructor and held in the base class's sqlConn. Upload
 * inserts a row and returns the new identity value. GetStampId, and GetStamp when given no id,
 * pick the row with the highest stamp_id. Delete empties the table. Each method reports its
 * outcome through a ProcReturnInfo: on failure it sets IsError and a message, and on success it
 * sets Result and ReturnValue.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using System.IO;
using System.Web;
using System.Web.UI;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;


namespace DRABETRO.AlriLia.ClassLibrary
{
	public class clsStamp : clsBaseClass
	{
		/// <summary>
		/// Both settings are kept as strings and passed unchanged to the DbUtil calls.
		/// </summary>
		private string m_IsWriteEventLog;
		private string m_DbCommandTimeout;
		
		public clsStamp(SqlConnection DbConn, string isWriteEventLog, string dbCommandTimeout)
		{
			sqlConn = DbConn;
			this.m_IsWriteEventLog = isWriteEventLog;
			this.m_DbCommandTimeout = dbCommandTimeout;
		}


		/// <summary>
		/// The finalizer runs when the garbage collector reclaims the object and hands cleanup to
		/// the base class's DisposeClass.
		/// </summary>
		~clsStamp()
		{
			DisposeClass();
		}


/// <summary>
/// 전자 인감 이미지 파일을 데이터베이스에 저장한다.
/// </summary>
/// <param name="fleStampFile">업로드 전자 인감 이미지 파일</param>
		public ProcReturnInfo Upload(HttpPostedFile fleStampFile)
		{
			ProcReturnInfo procRetInfo = new ProcReturnInfo();
			

			// The check uses the content type the client declared, trimmed and upper-cased, so
			// "image/gif " passes; the file bytes themselves are not inspected.
			if(fleStampFile.ContentType.Trim().ToUpper() != "IMAGE/GIF")
			{
				procRetInfo.IsError = true;
				procRetInfo.ReturnMessage = "GIF 포맷 이미지만 등록 가능합니다.";
				return procRetInfo;
			}
			int nFileLen = fleStampFile.ContentLength;

			if(nFileLen <= 0)
			{
				procRetInfo.IsError = true;
				procRetInfo.ReturnMessage = "유효하지 않은 파일입니다.";
				return procRetInfo;
			}

			try
			{
				//인감 이미지 파일을 Base64 인코딩하여 데이터베이스에 저장
				byte[] pic_in_byte = new byte[nFileLen];
				Stream stampStream = fleStampFile.InputStream;
				// The buffer is sized from ContentLength and filled by one Read call. The Base64
				// text is about four thirds that size, so 3,000 bytes become 4,000 characters.
				stampStream.Read(pic_in_byte, 0, nFileLen);
				string sStampBase64 = StringLib.Base64Encode(pic_in_byte);			
				
				string sQuery = "INSERT INTO " + STAMP_TABLE + " (stamp, fsize, ctime) "
							+ " VALUES ('" + sStampBase64 + "'," + nFileLen + ", GETDATE())";

				DbUtil.fnExecuteCommand(ref sqlConn, sQuery, false, m_DbCommandTimeout);

				
				// @@IDENTITY gives the last identity value generated on this connection, so this
				// query must run on the same sqlConn right after the INSERT. ISNULL turns a NULL
				// into -1, which is the failure case tested below.
				sQuery = "SELECT ISNULL(@@IDENTITY,-1) AS stamp_id";
				string sStampId = DbUtil.fnGetScalarValue(ref sqlConn, sQuery, false, m_IsWriteEventLog, m_DbCommandTimeout);

				if(sStampId == "-1")
				{
					procRetInfo.IsError = true;
					procRetInfo.ReturnMessage = "전자 인감이 정상 등록되지 않았습니다.";
					procRetInfo.SqlQuery = sQuery.Trim();
				}
				else
				{
					procRetInfo.Result = true;
					procRetInfo.ReturnValue = sStampId;
				}

				return procRetInfo;

			}
			catch(Exception e)
			{
				procRetInfo.IsError = true;
				procRetInfo.ReturnMessage = "전자 인감 저장 도중 오류가 발생하였습니다.";
				procRetInfo.SqlMessage = e.Message;
				return procRetInfo;
			}
        }

/// <summary>
/// 지정 전자 인감 정보를 가져온다.
/// </summary>
/// <param name="sStampId">전자 인감 ID (문자열형)</param>
		public ProcReturnInfo GetStamp(string sStampId)
		{
			ProcReturnInfo procRetInfo = InitProcReturnInfo();

			string sQuery = "SELECT TOP 1 stamp FROM " + STAMP_TABLE + " ";
			// An empty id or "0" selects the newest seal by descending stamp_id; any other value
			// selects that exact id.
			if(sStampId.Trim() == "" || sStampId.Trim() == "0")
			{				
				sQuery += " ORDER BY stamp_id DESC ";
			}
			else
			{
				sQuery += " WHERE stamp_id = '" + StringLib.AddQuotation(sStampId.Trim()) + "' ";
			}

			DataSet dstStamp = new DataSet();
			string sRet = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref dstStamp);
			
			
			// fnGetDataSet signals success by returning "1"; any other string is passed back as
			// the error message.
			if(sRet.Trim() != "1")
			{
				procRetInfo.IsError = true;
				procRetInfo.ReturnMessage = sRet;
				procRetInfo.SqlQuery = sQuery.Trim();
			}
			else if(dstStamp.Tables[0].Rows.Count > 0)
			{
				procRetInfo.Result = true;
				procRetInfo.ReturnValue = dstStamp.Tables[0].Rows[0][STAMP_TABLE].ToString();
			}
			else
			{
				// Finding no row is not treated as an error: Result is false and ReturnValue is
				// empty.
				procRetInfo.Result = false;
				procRetInfo.ReturnValue = "";
			}

			return procRetInfo;
		}

/// <summary>
/// 현재 등록되어 있는 전자인감의 ID를 조회한다.
/// </summary>
/// <returns>전자인감ID</returns>
		public ProcReturnInfo GetStampId()
		{
			ProcReturnInfo procRetInfo = InitProcReturnInfo();

			// This uses the same "newest row" rule as GetStamp with an empty id, so both agree on
			// which seal is current.
			string sQuery = "SELECT TOP 1 stamp_id FROM " + STAMP_TABLE + " ORDER BY stamp_id DESC ";

			DataSet dstStamp = new DataSet();
			string sRet = DbUtil.fnGetDataSet(ref sqlConn, sQuery, ref dstStamp);
			
			
			if(sRet.Trim() != "1")
			{
				procRetInfo.IsError = true;
				procRetInfo.ReturnMessage = "현재 등록된 전자인감 정보를 조회하는 도중 오류가 발생하였습니다.";
				procRetInfo.SqlQuery = sQuery.Trim();
			}
			else if(dstStamp.Tables[0].Rows.Count > 0)
			{
				procRetInfo.Result = true;
				procRetInfo.ReturnValue = dstStamp.Tables[0].Rows[0]["stamp_id"].ToString();
			}
			else
			{
				procRetInfo.Result = false;
				procRetInfo.ReturnValue = "";
			}

			return procRetInfo;
		}


        /// <summary>
        /// 전자인감 삭제
        /// </summary>
        public ProcReturnInfo Delete()
        {
            ProcReturnInfo procRetInfo = InitProcReturnInfo();

            string sQuery;
            // There is no WHERE clause, so every stored seal is removed.
            sQuery = "DELETE FROM " + STAMP_TABLE;

            int nRows = DbUtil.fnExecuteCommand(ref sqlConn, sQuery, m_DbCommandTimeout);

            // Deleting zero rows counts as success; only a negative count from fnExecuteCommand is
            // reported as an error.
            if (nRows >= 0)
            {
                procRetInfo.Result = true;
            }
            else
            {
                procRetInfo.IsError = true;
                procRetInfo.ReturnMessage = "전자인감 삭제 도중 오류가 발생하였습니다.";
                procRetInfo.SqlQuery = sQuery.Trim();
            }

            return procRetInfo;
        }
    }
}
