/*
 * Stores, searches and imports customer records in a SQL Server customer table, and sends account
 * commands to an SMS service over TCP. clsCustomer builds SQL text from hashtable or array values
 * and runs it through DbUtil on the sqlConn connection inherited from clsBaseClass, reporting each
 * outcome in a ProcReturnInfo (IsError, Result, ReturnValue and messages). GetList and
 * GetTotalCount share MakeCondition so a page and its total count use the same filter, while
 * MakeOrderBy and MakeLimit supply the ROW_NUMBER ordering and the page window. BulkInsert parses
 * an uploaded tab-separated file, uses CheckExists to choose an update or an insert for each row,
 * and runs all statements in one transaction call. clsDirectSMS opens a new TCP connection for
 * each one-line text command and treats a reply containing "ok." as success.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRABETRO.CommonLibrary;
using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 클래스
    /// </summary>
    public class clsBaseClass : clsCommon
    {
        /// <summary>
        /// 데이터베이스 커넥션 객체
        /// </summary>
        public SqlConnection sqlConn;

        /// <summary>
        /// 기본 생성자 입니다.
        /// </summary>
        public clsBaseClass()
        {
        }
    }

    /// <summary>
    /// 거래처
    /// </summary>
    public class clsCustomer : clsBaseClass
    {
        /// <summary>
        /// 이벤트로그 기록 여부 값
        /// </summary>
        private string m_IsWriteEventLog;

        /// <summary>
        /// 데이터베이스 명령 타임아웃
        /// </summary>
        private string m_DbCommandTimeout;

        /// <summary>
        /// 생성자 입니다.
        /// </summary>
        /// <param name="DbConn">데이터베이스 커넥션 객체</param>
        public clsCustomer(SqlConnection DbConn, string isWriteEventLog, string dbCommandTimeout)
        {
            // The connection goes into the inherited public sqlConn field, and every DbUtil call
            // below receives it by ref, so all methods of one instance share it. Both settings
            // stay strings and are passed to DbUtil unchanged; nothing here parses or checks them.
            this.sqlConn = DbConn;
            m_IsWriteEventLog = isWriteEventLog;
            m_DbCommandTimeout = dbCommandTimeout;
        }

        ///<summary>
        ///소멸자 입니다.
        ///</summary>
        ~clsCustomer()
        {
            // Runs as a finalizer when the garbage collector reclaims the object, so DisposeClass
            // is called at an unpredictable time, not when a caller finishes with the instance.
            DisposeClass();
        }

        #region 기능 메서드

        #region 거래처 등록

        /// <summary>
        /// 거래처를 신규 등록합니다.
        /// </summary>
        /// <param name="hCstmData">거래처 정보</param>
        public ProcReturnInfo Insert(drabetroHashtable hCstmData)
        {
            // Two statements run on the same connection: the INSERT, then a SELECT that reads back
            // the generated key. On success Result is true and ReturnValue holds the new key as
            // text; if either step fails, IsError is set and SqlQuery records the statement that
            // failed.
            ProcReturnInfo SpInfo = InitProcReturnInfo();
            
            // Values are read by hashtable keys named like the columns, which is the shape the
            // parse methods below produce. Name, number, address and remark fields lose their
            // double quotes; the phone, email and taxasp_email fields only go through
            // StringLib.AddQuotation. ctime is set by the server clock.
            string strQuery = "INSERT INTO customer (firm_name, regist_no, owner_name, bupin_no, zip_no, addr, upte, jongmok, mng_name, mng_tel, mng_htel, mng_email, mng_name2, mng_tel2, mng_htel2, mng_email2, taxasp_email, rmk, ctime) " +
                              "VALUES ('"+ StringLib.AddQuotation(hCstmData.GetString("firm_name")).Replace("\"","") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("regist_no")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("owner_name")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("bupin_no")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("zip_no")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("addr")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("upte")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("jongmok")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_name")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_tel")) + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_htel")) + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_email")) + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_name2")).Replace("\"", "") + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_tel2")) + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_htel2")) + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("mng_email2")) + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("taxasp_email")) + "','" +
                              StringLib.AddQuotation(hCstmData.GetString("rmk")).Replace("\"", "") + "',GETDATE())";

            // A return of zero or less counts as failure, and the method stops before reading the
            // identity, so no key is returned.
            int nRtnVal = DbUtil.fnExecuteCommand(ref sqlConn, strQuery, false, m_DbCommandTimeout);
            if (nRtnVal <= 0)
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "신규 거래처 등록 도중 오류가 발생했습니다.";
                SpInfo.SqlQuery = strQuery;
                return SpInfo;
            }

            //※ 신규 등록된 거래처의 PK 값을 반환한다.
            strQuery = "SELECT ISNULL(@@IDENTITY,-1) AS cid";

            // @@IDENTITY gives the last identity value created in the session, which is why this
            // must run right after the INSERT on the same connection. ISNULL turns a missing value
            // into -1, which the next check treats as failure.
            string strCstmCid = DbUtil.fnGetScalarValue(ref sqlConn, strQuery, false, m_IsWriteEventLog, m_DbCommandTimeout);
            
            // This is an exact string comparison, and the key is handed back as text without
            // conversion.
            if (strCstmCid == "-1")
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "거래처가 정상 등록되지 않았습니다.";
                SpInfo.SqlQuery = strQuery.Trim();
            }
            else
            {
                SpInfo.Result       = true;
                SpInfo.ReturnValue = strCstmCid;
            }

            return SpInfo;
        }

        #endregion

        #region 거래처 수정

        /// <summary>
        /// 거래처 정보를 수정합니다.
        /// </summary>
        /// <param name="sCid">거래처 pk</param>
        /// <param name="hCstmData">거래처 정보</param>
        public ProcReturnInfo Update(string sCid, drabetroHashtable hCstmData)
        {
            // Overwrites one customer row (or, in the "APIEX" case, every row with a given
            // registration number) and sets utime. Success means at least one row changed;
            // ReturnValue then echoes sCid.
            ProcReturnInfo SpInfo = InitProcReturnInfo();

            // An empty or whitespace-only id stops the method before any SQL is built.
            if (sCid.Trim() == "")
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "수정할 대상 거래처가 없습니다.";
                return SpInfo;
            }

            // These seventeen columns are written on every call; rmk is the only column set only
            // when its key is present.
            string strQuery = "UPDATE customer SET  " +
                              " firm_name	    = '" + StringLib.AddQuotation(hCstmData.GetString("firm_name")).Replace("\"","") + "', " +
                              " regist_no	    = '" + StringLib.AddQuotation(hCstmData.GetString("regist_no")).Replace("\"","") + "', " +
                              " owner_name	= '" + StringLib.AddQuotation(hCstmData.GetString("owner_name")).Replace("\"", "") + "', " +
                              " bupin_no	    = '" + StringLib.AddQuotation(hCstmData.GetString("bupin_no")).Replace("\"", "") + "', " +
                              " zip_no		= '" + StringLib.AddQuotation(hCstmData.GetString("zip_no")).Replace("\"", "") + "', " +
                              " addr		    = '" + StringLib.AddQuotation(hCstmData.GetString("addr")).Replace("\"", "") + "', " +
                              " upte		    = '" + StringLib.AddQuotation(hCstmData.GetString("upte")).Replace("\"", "") + "', " +
                              " jongmok      = '" + StringLib.AddQuotation(hCstmData.GetString("jongmok")).Replace("\"", "") + "', " +
                              " mng_name	    = '" + StringLib.AddQuotation(hCstmData.GetString("mng_name")).Replace("\"", "") + "', " +
                              " mng_tel      = '" + StringLib.AddQuotation(hCstmData.GetString("mng_tel")) + "', " +
                              " mng_htel	    = '" + StringLib.AddQuotation(hCstmData.GetString("mng_htel")) + "', " +
                              " mng_email	= '" + StringLib.AddQuotation(hCstmData.GetString("mng_email")) + "', " +
                              " mng_name2	= '" + StringLib.AddQuotation(hCstmData.GetString("mng_name2")).Replace("\"", "") + "', " +
                              " mng_tel2     = '" + StringLib.AddQuotation(hCstmData.GetString("mng_tel2")) + "', " +
                              " mng_htel2	= '" + StringLib.AddQuotation(hCstmData.GetString("mng_htel2")) + "', " +
                              " mng_email2	= '" + StringLib.AddQuotation(hCstmData.GetString("mng_email2")) + "', " +
                              " taxasp_email = '" + StringLib.AddQuotation(hCstmData.GetString("taxasp_email")) + "',";

            // Without an rmk key the stored remark is left alone. Unlike the name fields, the
            // remark here keeps its double quotes.
            if (hCstmData.ContainsKey("rmk"))
            {
                strQuery += " rmk		    = '" + StringLib.AddQuotation(hCstmData.GetString("rmk")) + "',";
            }

            // utime comes last because every earlier piece ends with a comma; the server clock
            // supplies the time.
            strQuery += " utime        = GETDATE() ";

            // The literal id "APIEX" switches the match to the registration number given under
            // pre_regist_no, so every row with that number is updated. Since ReturnValue echoes
            // sCid, this path returns "APIEX" rather than a cid.
            if (sCid.Equals("APIEX"))
            {
                strQuery += " WHERE regist_no    = '" + StringLib.AddQuotation(hCstmData.GetString("pre_regist_no")) + "' ";
            }
            else
            {
                strQuery += " WHERE cid    = '" + StringLib.AddQuotation(sCid) + "' ";
            }

            // Zero affected rows counts as failure, so an id that matches no row is reported as an
            // error.
            int nRtnVal = DbUtil.fnExecuteCommand(ref sqlConn, strQuery, m_DbCommandTimeout);
            if (nRtnVal <= 0)
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "거래처 정보 수정 도중 오류가 발생했습니다.";
                SpInfo.SqlQuery = strQuery;
            }
            else
            {
                SpInfo.Result = true;
                SpInfo.ReturnValue = sCid;
            }

            return SpInfo;
        }
        #endregion

        #region 거래처 삭제

        /// <summary>
        /// 거래처 정보를 삭제합니다.
        /// </summary>
        /// <param name="sCids">삭제할 거래처 코드</param>
        public ProcReturnInfo Delete(string sCids)
        {
            // sCids is a comma-separated list such as "3,7,12" that becomes IN (3,7,12).
            // MakeSafeIdList keeps only digits and commas, so "3, 7;x" becomes "3,7".
            ProcReturnInfo SpInfo = InitProcReturnInfo();
            
            string strQuery = "DELETE FROM customer WHERE cid IN (" + StringLib.AddQuotation(MakeSafeIdList(sCids)) + ") ";
            
            // Deleting ids that are already gone affects zero rows and is reported as an error.
            int nRtnVal = DbUtil.fnExecuteCommand(ref sqlConn, strQuery, m_DbCommandTimeout);
            
            if (nRtnVal <= 0)
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "거래처 정보 삭제 도중 오류가 발생했습니다.";
                SpInfo.SqlQuery = strQuery.Trim();
            }
            else
            {
                SpInfo.Result = true;
            }

            return SpInfo;
        }

        #endregion

        #region 거래처 목록 조회

        /// <summary>
        /// 거래처 목록을 조회합니다.
        /// </summary>
        /// <param name="hCstmData">검색 조건</param>
        public ProcReturnInfo GetList(drabetroHashtable hCstmData)
        {
            // This overload leaves out addr, upte and jongmok.
            return GetList(hCstmData, false);
        }

        /// <summary>
        /// 거래처 목록을 조회합니다.
        /// </summary>
        /// <param name="hCstmData">검색 조건</param>
        /// <param name="IsGetEtcInfo">기타정보(addr, upte, jongmok) 반환 여부</param>
        public ProcReturnInfo GetList(drabetroHashtable hCstmData, bool IsGetEtcInfo)
        {
            // An inner SELECT numbers the filtered rows with ROW_NUMBER, and an outer filter from
            // MakeLimit keeps one page of them. On success ReturnValue is the DataTable; an empty
            // page is still a success.
            ProcReturnInfo SpInfo = InitProcReturnInfo();

            string strlWhere    = this.MakeCondition(hCstmData);
            string strlOrderby  = this.MakeOrderBy(hCstmData);
            string strLimit     = this.MakeLimit(hCstmData);

            string strQuery = string.Empty;

            // Without a prefix, the result columns keep their table names.
            if (hCstmData.GetString("prefix") == null || hCstmData.GetString("prefix") == string.Empty)
            {
                strQuery = "SELECT RowNumber, * " +
                        "FROM ( SELECT " +
                        "     cid, " +
                        "     firm_name, " +
                        "     owner_name,  " +
                        "     regist_no, " +
                        "     mng_name, " +
                        "     mng_email, " +
                        "     mng_tel,  " +
                        "     mng_htel,  " +
                        "     mng_name2,  " +
                        "     mng_email2,  " +
                        "     mng_tel2,  " +
                        "     mng_htel2,  " +
                        "     taxasp_email, ";

                // The optional columns go before the ROW_NUMBER expression, so each listed column
                // stays followed by a comma.
                if (IsGetEtcInfo)
                {
                    strQuery += "     addr, " +
                                "     upte, " +
                                "     jongmok,  ";
                }
            }
            else
            {
                // A prefix such as "cs_" renames the columns to cs_cid, cs_firm_name and so on.
                // MakeSafeIdentifier keeps only letters, digits, underscore and dot, so "cs-1_"
                // becomes "cs1_".
                string Prefix = MakeSafeIdentifier(hCstmData.GetString("prefix"));

                strQuery = "SELECT RowNumber, * " +
                        "FROM ( SELECT " +
                        "     cid as " + Prefix + "cid , " +
                        "     firm_name as " + Prefix + "firm_name, " +
                        "     owner_name as " + Prefix + "owner_name,  " +
                        "     regist_no as " + Prefix + "regist_no, " +
                        "     mng_name as " + Prefix + "mng_name, " +
                        "     mng_email as " + Prefix + "mng_email, " +
                        "     mng_tel as " + Prefix + "mng_tel,  " +
                        "     mng_htel as " + Prefix + "mng_htel,  " +
                        "     mng_name2 as " + Prefix + "mng_name2,  " +
                        "     mng_email2 as " + Prefix + "mng_email2,  " +
                        "     mng_tel2 as " + Prefix + "mng_tel2,  " +
                        "     mng_htel2 as " + Prefix + "mng_htel2,  " +
                        "     taxasp_email as " + Prefix + "taxasp_email, ";

                if (IsGetEtcInfo)
                {
                    strQuery += "     addr as " + Prefix + "addr, " +
                                "     upte as " + Prefix + "upte, " +
                                "     jongmok as " + Prefix + "jongmok,  ";
                }
            }

                       // ROW_NUMBER is computed after the WHERE filter, so the numbers run 1..n
                       // over the matching rows only. The ORDER BY inside OVER uses the table's
                       // column names, not the prefixed aliases. When MakeLimit returns an empty
                       // string, the whole filtered set is returned.
                       strQuery += "     ROW_NUMBER() OVER (" + strlOrderby + ") AS RowNumber " +
                                "  FROM customer AS m " +
                                (strlWhere.Trim() != "" ? " WHERE " + strlWhere : "") +
                                ") A " +
                                strLimit;

            DataSet DsData = new DataSet();
            // fnGetDataSet signals success with "1"; any other text is kept as SqlMessage for the
            // caller.
            string strSqlRtnVal = DbUtil.fnGetDataSet(ref sqlConn, strQuery, ref DsData);

            if (strSqlRtnVal.Trim() != "1")
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "거래처 목록을 검색하는 도중 오류가 발생하였습니다.";
                SpInfo.SqlQuery = strQuery;
                SpInfo.SqlMessage = strSqlRtnVal;
                return SpInfo;
            }

            SpInfo.Result = true;
            // Only the first table of the DataSet is returned.
            SpInfo.ReturnValue = DsData.Tables[0];

            return SpInfo;
        }
        #endregion

        #region 거래처 상세정보 조회

        /// <summary>
        /// 거래처의 상세정보를 조회합니다.
        /// </summary>
        /// <param name="sCid">거래처 PK</param>
        public ProcReturnInfo GetDetail(string sCid, string sPrefix)
        {
            // Fetches one customer by cid. On success ReturnValue is the DataRow; no matching row
            // is reported as an error, not as an empty result.
            ProcReturnInfo SpInfo = InitProcReturnInfo();

            string strQuery = string.Empty;

            // The prefix is reduced to letters, digits, underscore and dot; null becomes "".
            sPrefix = MakeSafeIdentifier(sPrefix);

            if (sPrefix != null || sPrefix != string.Empty)
            {
                // Each column is aliased with the prefix: "c_" gives c_firm_name, and an empty
                // prefix gives "firm_name AS firm_name". Unlike GetList, this also returns
                // bupin_no, zip_no and rmk.
                strQuery = "SELECT cid AS " + sPrefix + "cid , " +
               "  firm_name AS " + sPrefix + "firm_name, " +
               "  regist_no AS " + sPrefix + "regist_no, " +
               "  owner_name AS " + sPrefix + "owner_name, " +
               "  bupin_no AS " + sPrefix + "bupin_no, " +
               "  zip_no AS " + sPrefix + "zip_no, " +
               "  addr AS " + sPrefix + "addr, " +
               "  upte AS " + sPrefix + "upte, " +
               "  jongmok AS " + sPrefix + "jongmok, " +
               "  mng_name AS " + sPrefix + "mng_name, " +
               "  mng_tel AS " + sPrefix + "mng_tel, " +
               "  mng_htel AS " + sPrefix + "mng_htel, " +
               "  mng_email AS " + sPrefix + "mng_email, " +
               "  mng_name2 AS " + sPrefix + "mng_name2, " +
               "  mng_tel2 AS " + sPrefix + "mng_tel2, " +
               "  mng_htel2 AS " + sPrefix + "mng_htel2, " +
               "  mng_email2 AS " + sPrefix + "mng_email2, " +
               "  rmk AS " + sPrefix + "rmk, " +
               "  taxasp_email AS " + sPrefix + "taxasp_email " +
               " FROM customer WHERE cid = '" + StringLib.AddQuotation(sCid.Trim()) + "' ";
            }
            else
            {
                strQuery = "SELECT * FROM customer WHERE cid = '" + StringLib.AddQuotation(sCid.Trim()) + "' ";
            }

            DataSet DsData = new DataSet();
            string strSqlRtnVal = DbUtil.fnGetDataSet(ref sqlConn, strQuery, ref DsData);

            if (strSqlRtnVal.Trim() != "1")
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "거래처의 상세 정보 조회 도중 오류가 발생했습니다.";
                SpInfo.SqlQuery = strQuery.Trim();
                SpInfo.SqlMessage = strSqlRtnVal;
            }
            else if (DsData.Tables[0].Rows.Count == 0)
            {
                // The query succeeded but found nothing, so SqlMessage is left unset here.
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "이미 삭제되었거나 없는 거래처 정보입니다.";
                SpInfo.SqlQuery = strQuery.Trim();
            }
            else
            {
                SpInfo.Result = true;
                // Only the first row is returned.
                SpInfo.ReturnValue = DsData.Tables[0].Rows[0];
            }

            return SpInfo;
        }
        #endregion

        #region 유사 거래처명 조회

        /// <summary>
        /// 거래처명이 비슷한 데이터를 조회합니다.
        /// </summary>
        /// <param name="sFirmName">거래처명</param>
        public ProcReturnInfo GetSimilarNames(string sFirmName)
        {
            // Matches the name anywhere inside firm_name. A blank name after Trim produces LIKE
            // '%%', which matches every row whose firm_name is not null. ReturnValue is a
            // DataTable of cid and firm_name.
            ProcReturnInfo SpInfo = InitProcReturnInfo();

            string strQuery = "SELECT cid, firm_name FROM customer WHERE firm_name LIKE '%" + StringLib.AddQuotation(sFirmName.Trim()) + "%' ";

            DataSet DsData = new DataSet();
            string strSqlRtnVal = DbUtil.fnGetDataSet(ref sqlConn, strQuery, ref DsData);

            if (strSqlRtnVal.Trim() != "1")
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "유사 거래처명 검색 도중 오류가 발생하였습니다.";
                SpInfo.SqlQuery = strQuery.Trim();
                SpInfo.SqlMessage = strSqlRtnVal;
            }
            else
            {
                SpInfo.Result = true;
                SpInfo.ReturnValue = DsData.Tables[0];
            }

            return SpInfo;
        }
        #endregion

        #region 총 검색 건 수 조회

        /// <summary>
        /// 거래처 목록 총 검색 건 수를 반환합니다.
        /// </summary>
        /// <param name="hCstmData">조건</param>
        public ProcReturnInfo GetTotalCount(drabetroHashtable hCstmData)
        {
            // Uses the same MakeCondition as GetList but no ordering or paging, so the count
            // covers all pages of the same search.
            ProcReturnInfo SpInfo = InitProcReturnInfo();

            string strlWhere = this.MakeCondition(hCstmData);

            string strQuery = "SELECT COUNT(*) AS total FROM customer " + (strlWhere.Trim() != "" ? " WHERE " + strlWhere : "");

            // The count comes back as text and is converted below.
            string strCnt = DbUtil.fnGetScalarValue(ref sqlConn, strQuery, m_IsWriteEventLog, m_DbCommandTimeout);

            int nTotalCnt = 0;
            try
            {
                // Any non-numeric text, such as an error string from DbUtil, lands in the catch
                // block and is kept as SqlMessage.
                nTotalCnt = Int32.Parse(strCnt);
            }
            catch
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "총 검색 건 수 조회 도중 오류가 발생하였습니다.";
                SpInfo.SqlQuery = strQuery;
                SpInfo.SqlMessage = strCnt;
                return SpInfo;
            }

            SpInfo.Result = true;
            // ReturnValue holds the count as a boxed int.
            SpInfo.ReturnValue = nTotalCnt;

            return SpInfo;
        }
        #endregion

        #region 사업자 등록번호 마스터 존재 유무 확인

        /// <summary>
        /// 거래처 마스터에 해당 사업자등록번호가 등록되어있는지 확인합니다.
        /// </summary>
        /// <param name="sRegistNo">사업자 등록번호</param>
        public ProcReturnInfo CheckExists(string sRegistNo)
        {
            // There are three outcomes: IsError when the lookup fails, Result false with
            // ReturnValue "" when no row has the number, and Result true with the first matching
            // cid. BulkInsert uses this to choose an update or an insert.
            ProcReturnInfo SpInfo = InitProcReturnInfo();

            string strQuery = "SELECT cid FROM customer WHERE regist_no = '" + StringLib.AddQuotation(sRegistNo.Trim()) + "' ";
            string[] strArr = new string[0];
            // fnGetSingleCol fills strArr with the values of the selected column. Only the status
            // texts "0" and "1" are treated as non-errors; the row count is then judged from
            // strArr.
            string strRes = DbUtil.fnGetSingleCol(ref sqlConn, strQuery, ref strArr, m_DbCommandTimeout);

            if (strRes.Trim() != "0" && strRes.Trim() != "1")
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "해당 거래처의 존재 유무 확인 도중 오류가 발생했습니다.";
                SpInfo.SqlQuery = strQuery.Trim();
                SpInfo.SqlMessage = strRes;
            }
            else if (strArr.Length == 0)
            {
                // IsError stays false here, so "not found" is an ordinary answer, not a failure.
                SpInfo.Result = false;
                SpInfo.ReturnValue = "";
            }
            else
            {
                SpInfo.Result = true;
                // If several rows share the number, only the first cid is used.
                SpInfo.ReturnValue = strArr[0].Trim();
            }

            return SpInfo;
        }
        #endregion
        
        #region 검색절 만들기
        /// <summary>
        /// 검색절을 만듭니다.
        /// </summary>
        /// <param name="hCstmData">조건</param>
        public string MakeCondition(drabetroHashtable hCstmData)
        {
            // Returns the body of a WHERE clause without the keyword itself; an empty string means
            // no filter, and GetList and GetTotalCount add WHERE only when the text is non-empty.
            System.Text.StringBuilder sbWhere = new System.Text.StringBuilder();

            #region 목록번호 조건
            string strCstmCids = hCstmData.GetString("cid").Trim();

            if (strCstmCids != "")
            {
                // A cid filter takes precedence: the method returns right away, so keyword
                // conditions are ignored whenever cid is given.
                sbWhere.Append(" cid IN (" + StringLib.AddQuotation(MakeSafeIdList(strCstmCids)) + ") ");
                return sbWhere.ToString();
            }

            #endregion

            #region 키워드 검색조건
            string strSearchCmpnyName   = hCstmData.GetString("search__firm_name").Trim();
            string strSearchOwnerName   = hCstmData.GetString("search__owner_name").Trim();
            string strSearchRegistNo    = hCstmData.GetString("search__regist_no").Trim();
            string strSearchKeyword     = hCstmData.GetString("search__keyword").Trim();
            // The keyword is quoted once and reused in every LIKE below.
            string strKeyword           = StringLib.AddQuotation(strSearchKeyword);

            // Each column flag must be exactly "Y". A keyword with no flag set produces an empty
            // condition, so the search is unfiltered.
            if (strSearchKeyword != "")
            {
                if (strSearchCmpnyName == "Y")
                {
                    sbWhere.Append(" firm_name LIKE '%" + strKeyword + "%' ");
                }
                if (strSearchOwnerName == "Y")
                {
                    if (strSearchCmpnyName == "Y")
                    {
                        sbWhere.Append(" OR ");
                    }
                    sbWhere.Append(" owner_name LIKE '%" + strKeyword + "%' ");
                }
                if (strSearchRegistNo == "Y")
                {
                    // OR is added only after an earlier pattern. For example, with firm_name off
                    // and owner_name and regist_no on, the result is "owner_name LIKE '%k%' OR
                    // regist_no LIKE '%k%'".
                    if (strSearchCmpnyName == "Y" || strSearchOwnerName == "Y")
                    {
                        sbWhere.Append(" OR ");
                    }
                    sbWhere.Append(" regist_no LIKE '%" + strKeyword + "%' ");
                }
            }

            #endregion

            return sbWhere.ToString();
        }
        #endregion

        #region 정렬절 만들기
        /// <summary>
        /// 정렬절을 만듭니다.
        /// </summary>
        /// <param name="hCstmData">조건</param>
        public string MakeOrderBy(drabetroHashtable hCstmData)
        {
            // Produces the ORDER BY used inside ROW_NUMBER() OVER in GetList, which needs one;
            // that is why an empty result is replaced by a default.
            string strOrderby = "";

            //※ 정렬컬럼과 정렬방식이 있는 경우
            if (hCstmData.GetString("orderby__ordname").Trim() != "")
            {
                string strOrdType = hCstmData.GetString("orderby__ordtype").Trim().ToUpper();

                // Any other value, such as "down", is dropped, and SQL's default ascending order
                // applies.
                if (strOrdType != "ASC" && strOrdType != "DESC")
                {
                    strOrdType = "";
                }

                // For ordname "firm_name" and ordtype "desc" the result is " ORDER BY firm_name
                // DESC". The name is stripped to letters, digits, underscore and dot first, so
                // "firm name" becomes "firmname".
                strOrderby = " ORDER BY " + StringLib.AddQuotation(MakeSafeIdentifier(hCstmData.GetString("orderby__ordname").Trim())) + " ";
                strOrderby = strOrderby + " " + strOrdType;
            }

            if (strOrderby.Trim() == "")
            {
                // Without a sort column the rows are ordered by highest cid first.
                strOrderby = " ORDER BY cid DESC ";
            }

            return strOrderby;
        }
        #endregion

        #region 페이징절 만들기
        /// <summary>
        /// 페이징절을 만듭니다.
        /// </summary>
        /// <param name="hCstmData">조건</param>
        public string MakeLimit(drabetroHashtable hCstmData)
        {
            // Returns a filter on the RowNumber column for the outer query of GetList, or an empty
            // string for no paging.
            string strLimit = "";

            // This compares the untrimmed value, so "  " gets past here, is trimmed to "" below,
            // fails TryParse, and also ends up unpaged.
            if (hCstmData.GetString("page__lines") == "")
            {
                return strLimit;
            }

            string strPgSize = hCstmData.GetString("page__lines").Trim();
            string strPgCurr = hCstmData.GetString("page__pg").Trim();

            // A blank page or page 0 means the first page.
            if (strPgCurr == "" || strPgCurr == "0")
            {
                strPgCurr = "1";
            }

            //※ 페이지 값은 숫자만 허용
            int nPgSize;
            int nPgCurr;
            // A non-integer size or page turns paging off rather than raising an error.
            if (!Int32.TryParse(strPgSize, out nPgSize) || !Int32.TryParse(strPgCurr, out nPgCurr))
            {
                return strLimit;
            }

            // Only the text of the parsed integers goes into the SQL, so " 010" becomes "10".
            strPgSize = nPgSize.ToString();
            strPgCurr = nPgCurr.ToString();

            // It starts with WHERE because GetList appends it after the derived table. With 10
            // lines and page 3, RowNumber > 10 * (3 - 1) = 20 and <= 10 * 3 = 30, which selects
            // rows 21 to 30.
            strLimit = " WHERE A.RowNumber > " + strPgSize + " * (" + strPgCurr + " - 1) " +
                       " AND A.RowNumber <= " + strPgSize + " * " + strPgCurr;

            return strLimit;
        }
        #endregion

        #region 쿼리 값 정리
        /// <summary>
        /// 쿼리에 직접 들어가는 이름에서 영문, 숫자, 밑줄, 점 이외의 문자를 제거합니다.
        /// </summary>
        /// <param name="sValue">값</param>
        private static string MakeSafeIdentifier(string sValue)
        {
            // Null becomes "" rather than raising an error.
            if (sValue == null)
            {
                return "";
            }

            // Spaces are removed too, so "firm_name desc" becomes "firm_namedesc".
            return System.Text.RegularExpressions.Regex.Replace(sValue, "[^A-Za-z0-9_.]", "");
        }

        /// <summary>
        /// 쿼리에 직접 들어가는 번호 목록에서 숫자와 쉼표 이외의 문자를 제거합니다.
        /// </summary>
        /// <param name="sValue">값</param>
        private static string MakeSafeIdList(string sValue)
        {
            if (sValue == null)
            {
                return "";
            }

            // For example "3, 7;x" becomes "3,7".
            return System.Text.RegularExpressions.Regex.Replace(sValue, "[^0-9,]", "");
        }
        #endregion

        #endregion

        #region 변환 메서드

        /// <summary>
        /// 공급받는자 항목 파라미터를 Hashtable 형식으로 변환합니다.
        /// </summary>
        /// <param name="hReqData">파라미터</param>
        public static drabetroHashtable parseCustomerInfo(drabetroHashtable hReqData)
        {
            // Only keys of exactly "doc__" plus one of the listed column names match; rmk is not
            // in the list, so the result never has a remark.
            System.Text.RegularExpressions.Regex RegEx =
                new System.Text.RegularExpressions.Regex("^doc__(firm_name|regist_no|owner_name|bupin_no|zip_no|addr|upte|jongmok|mng_name|mng_tel|mng_htel|mng_email|mng_name2|mng_tel2|mng_htel2|mng_email2|taxasp_email)$");

            drabetroHashtable hCstmData = new drabetroHashtable();

            foreach (string sKey in hReqData.Keys)
            {
                System.Text.RegularExpressions.Match m = RegEx.Match(sKey);

                if (m.Success)
                {
                    // Substring(5) removes the five-character "doc__", so "doc__mng_tel" is stored
                    // as "mng_tel" with the original value.
                    hCstmData.Add(sKey.Substring(5), hReqData[sKey]);
                }
            }

            return hCstmData;
        }

        /// <summary>
        /// 공급자 항목 파라미터를 Hashtable 형식으로 변환합니다.
        /// </summary>
        /// <param name="hReqData">파라미터</param>
        public static drabetroHashtable parseProviderInfo(drabetroHashtable hReqData)
        {
            // Each key is tested against both patterns. Company fields come from "doc__provider_"
            // keys and contact fields from plain "doc__" keys, so the provider gets the same
            // contact values as parseCustomerInfo reads. Keys matching neither pattern are
            // dropped.
            System.Text.RegularExpressions.Regex RegEx1 =
                new System.Text.RegularExpressions.Regex("^doc__provider_(firm_name|regist_no|owner_name|bupin_no|zip_no|addr|upte|jongmok)$");

            System.Text.RegularExpressions.Regex RegEx2 =
                new System.Text.RegularExpressions.Regex("^doc__(mng_name|mng_tel|mng_htel|mng_email|mng_name2|mng_tel2|mng_htel2|mng_email2|taxasp_email)");

            drabetroHashtable hCstmData = new drabetroHashtable();

            foreach (string sKey in hReqData.Keys)
            {
                //※ doc__provider_로 시작하는 키
                System.Text.RegularExpressions.Match m1 = RegEx1.Match(sKey);
                if (m1.Success)
                {
                    // "doc__provider_" is 14 characters, so "doc__provider_addr" becomes "addr".
                    hCstmData.Add(sKey.Substring(14), hReqData[sKey]);
                }
                
                //※ doc__로 시작하는 키
                System.Text.RegularExpressions.Match m2 = RegEx2.Match(sKey);
                if (m2.Success)
                {
                    // Removes the five-character "doc__", so "doc__mng_email" becomes "mng_email".
                    // The two patterns produce disjoint names, so Add does not meet the same key
                    // twice.
                    hCstmData.Add(sKey.Substring(5), hReqData[sKey]);
                }
            }

            return hCstmData;
        }
        
        /// <summary>
        /// 위수탁자 항목 파라미터를 Hashtable 형식으로 변환합니다.
        /// </summary>
        /// <param name="hReqData">파라미터</param>
        public static drabetroHashtable parseConsignInfo(drabetroHashtable hReqData)
        {
            // Same mapping as parseCustomerInfo, but for keys that start with "doc__consignor_".
            System.Text.RegularExpressions.Regex RegEx =
                new System.Text.RegularExpressions.Regex("^doc__consignor_(firm_name|regist_no|owner_name|bupin_no|zip_no|addr|upte|jongmok|mng_name|mng_tel|mng_htel|mng_email|mng_name2|mng_tel2|mng_htel2|mng_email2|taxasp_email)$");

            drabetroHashtable hCstmData = new drabetroHashtable();

            foreach (string sKey in hReqData.Keys)
            {
                System.Text.RegularExpressions.Match m = RegEx.Match(sKey);

                if (m.Success)
                {
                    // "doc__consignor_" is 15 characters, so "doc__consignor_firm_name" becomes
                    // "firm_name".
                    hCstmData.Add(sKey.Substring(15), hReqData[sKey]);
                }
            }

            return hCstmData;
        }

        #endregion

        #region BulkInsert
        /// <summary>
        /// 데이터베이스에 엑셀 데이터를 일괄 삽입합니다.
        /// </summary>
        public ProcReturnInfo BulkInsert(HttpPostedFile fleExcelFile)
        {
            // The reply is built with new rather than InitProcReturnInfo. Nothing is written until
            // every row has been validated and turned into SQL, so any rejected row stops the
            // import before any write.
            ProcReturnInfo SpInfo = new ProcReturnInfo();

            // An empty upload is rejected before any reading.
            int nFileLen = fleExcelFile.ContentLength;

            //※ 파일 사이즈가 0 이하일 때
            if (nFileLen <= 0)
            {
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = "유효하지 않은 파일입니다.";
                return SpInfo;
            }

            System.IO.Stream strm = null;

            try
            {
                // The buffer is sized from ContentLength, so the whole file is held in memory.
                byte[] fileData = new byte[nFileLen];

                strm = fleExcelFile.InputStream;
                strm.Read(fileData, 0, nFileLen);

                //※ 파일의 데이터를 문자열 형식으로 변환
                string strFileData = StringLib.ConvertByteArrayToString(fileData, "SYSTEMDEFAULT");

                //※ 줄 단위로 문자열을 추출
                string[] strLines = strFileData.Split('\n');

                #region 1행은 Head값이므로 검사
                // The header is split on tabs after removing \r, so files with CRLF and LF line
                // endings are handled the same way.
                string[] strLineColumns = strLines[0].Replace("\r", "").Split('\t');
                
                //※ 1행의 문자열의 컬럼개수가 다를 경우,
                if (strLineColumns.Length != 12)
                {
                    // The header must have exactly 12 columns.
                    SpInfo.IsError = true;
                    SpInfo.ReturnMessage = "서식의 열 개수가 올바르지 않습니다.";
                    return SpInfo;
                }
                
                //※ 1행의 Head값이 서식과 같은지 조사
                string[] strHeaders = new string[] { 
                    "상호(법인명)",
                    "성명(대표자)",
                    "사업자등록번호",
                    "업태",
                    "종목",
                    "우편번호",
                    "사업장소재지",
                    "담당자",
                    "이메일",
                    "전화번호",
                    "휴대폰번호",
                    "비고"
                };

                //※ Head값 검색
                for (int i = 0; i < strLineColumns.Length; i++)
                {
                    // Headers are compared after trimming and in order; this order fixes the
                    // column indexes used by MakeUpdateQuery and MakeInsertQuery.
                    if (strLineColumns[i].Trim() != strHeaders[i].Trim())
                    {
                        SpInfo.IsError = true;
                        SpInfo.ReturnMessage = "서식의 열 순서가 올바르지 않습니다.";
                        return SpInfo;
                    }
                }
                #endregion

                // arrQuery gets one statement per data row; arrRegno keeps the registration
                // numbers already seen in this file.
                System.Collections.Generic.List<string> arrQuery    = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> arrRegno    = new System.Collections.Generic.List<string>();

                //※ 2행부터 루핑
                for (int i = 1; i < strLines.Length; i++)
                {
                    // Blank lines, including the one after a final newline, are skipped and not
                    // counted.
                    if (strLines[i].Replace("\r", "") == "")
                    {
                        continue;
                    }

                    strLineColumns = strLines[i].Replace("\r", "").Split('\t');

                    //※ 비고 열이 없는 경우, 빈 비고 열을 추가
                    if (strLineColumns.Length == 11)
                    {
                        // A row missing only the remark gets "\t " appended, making a 12th column
                        // " " that trims to an empty remark.
                        string strLineData = strLines[i].Replace("\r", "") + "\t ";

                        strLineColumns = strLineData.Split('\t');
                    }

                    if (strLineColumns.Length != 12)
                    {
                        SpInfo.IsError = true;
                        SpInfo.ReturnMessage = (i + 1).ToString() + "번째 행의 열 개수가 올바르지 않습니다.";
                        return SpInfo;
                    }

                    #region 컬럼 값 검사
                    
                    //※ 상호_법인명
                    if (strLineColumns[0].Trim() == "")
                    {
                        // These thrown exceptions are caught by the catch block below, which puts
                        // the message into ReturnMessage, so the caller sees the same result as a
                        // direct return.
                        throw new Exception((i + 1).ToString() + "번째 행의 상호(법인명) 항목이 입력되지 않았습니다.");
                    }

                    //※ 성명_대표자
                    if (strLineColumns[1].Trim() == "")
                    {
                        throw new Exception((i + 1).ToString() + "번째 행의 성명(대표자) 항목이 입력되지 않았습니다.");
                    }

                    //※ 사업자등록번호
                    if (strLineColumns[2].Trim() == "")
                    {
                        throw new Exception((i + 1).ToString() + "번째 행의 사업자등록번호 항목이 입력되지 않았습니다.");
                    }

                    //※ DB에 추가전 현재 Excel파일내에 존재하는지 확인
                    if (arrRegno.Contains(strLineColumns[2].Trim()))
                    {
                        // Numbers are compared as trimmed strings, so "123-45" and "12345" count
                        // as different.
                        throw new Exception((i + 1).ToString() + "번째 행의 사업자등록번호 항목의 값이 이미 이전 행에 존재하는 사업자등록번호 입니다.(사업자등록번호 중복)");
                    }

                    //※ 사업자등록번호 목록에 추가
                    arrRegno.Add(strLineColumns[2].Trim());

                    //※ 사업장소재지
                    if (strLineColumns[6].Trim() == "")
                    {
                        throw new Exception((i + 1).ToString() + "번째 행의 사업장소재지 항목이 입력되지 않았습니다.");
                    }

                    //※ 이메일
                    if (strLineColumns[8].Trim() == "")
                    {
                        throw new Exception((i + 1).ToString() + "번째 행의 이메일 항목이 입력되지 않았습니다.");
                    }
                    #endregion

                    // The lookup sees the table as it was before this import, since none of the
                    // collected statements has run yet.
                    ProcReturnInfo pRtn = this.CheckExists(strLineColumns[2].Trim());

                    if (pRtn.IsError)
                    {
                        SpInfo.IsError          = true;
                        SpInfo.ReturnMessage    = pRtn.ReturnMessage;
                        return SpInfo;
                    }

                    // ReturnValue is "" when not found; strCid is used only when Result is true.
                    string strCid   = pRtn.ReturnValue.ToString();
                    string strQuery = "";

                    if (pRtn.Result)
                    {
                        //※ 거래처 정보 수정 쿼리 생성
                        strQuery = this.MakeUpdateQuery(strCid, strLineColumns);
                    }
                    else
                    {
                        //※ 거래처 신규등록 쿼리 생성
                        strQuery = this.MakeInsertQuery(strLineColumns);
                    }

                    arrQuery.Add(strQuery);
                }

                
                //※ 쿼리가 1개 이상일 때
                if (arrQuery.Count > 0)
                {
                    // All statements go to one fnExecuteTransaction call; "1" is its success code.
                    string strSqlRtnVal = DbUtil.fnExecuteTransaction(ref sqlConn, arrQuery, true, m_DbCommandTimeout);

                    if (strSqlRtnVal == "1")
                    {
                        SpInfo.Result           = true;
                        // The count includes both updated and newly inserted rows.
                        SpInfo.ReturnMessage    = "총 " + arrQuery.Count.ToString() + "건의 거래처 등록이 완료되었습니다.";
                    }
                    else
                    {
                        SpInfo.IsError          = true;
                        SpInfo.ReturnMessage    = "거래처 등록 도중 오류가 발생하였습니다.";
                    }
                }
                else//※ 쿼리가 0개 일 때
                {
                    // This happens when the file has a header but no data rows.
                    SpInfo.IsError          = true;
                    SpInfo.ReturnMessage    = "등록할 거래처가 없습니다.";
                }

                return SpInfo;
            }
            catch (Exception ex)
            {
                // Catches the validation exceptions above as well as any read or database
                // exception.
                SpInfo.IsError          = true;
                SpInfo.ReturnMessage    = ex.Message;
                return SpInfo;
            }
            finally
            {
                // The stream is closed whether the import succeeded or not.
                strm.Close();
                strm = null;
            }
        }
        /// <summary>
        /// 거래처 정보 수정 쿼리를 생성합니다.
        /// </summary>
        private string MakeUpdateQuery(string sCid, string[] arrCustomerData)
        {
            // Columns map by index: 0 firm_name, 1 owner_name, 2 regist_no, 3 upte, 4 jongmok, 5
            // zip_no, 6 addr, 7 mng_name, 8 mng_email, 9 mng_tel, 10 mng_htel, 11 rmk. The remark
            // is always written, so an empty cell clears it; the second contact, bupin_no and
            // taxasp_email are left unchanged.
            string strQuery = "UPDATE customer SET  " +
                              " firm_name	    = '" + StringLib.AddQuotation(arrCustomerData[0].Trim().Replace("\"","")) + "', " +
                              " owner_name	    = '" + StringLib.AddQuotation(arrCustomerData[1].Trim().Replace("\"","")) + "', " +
                              " regist_no	    = '" + StringLib.AddQuotation(arrCustomerData[2].Trim().Replace("\"","")) + "', " +
                              " upte            = '" + StringLib.AddQuotation(arrCustomerData[3].Trim().Replace("\"","")) + "', " +
                              " jongmok		    = '" + StringLib.AddQuotation(arrCustomerData[4].Trim().Replace("\"","")) + "', " +
                              " zip_no		    = '" + StringLib.AddQuotation(arrCustomerData[5].Trim().Replace("\"","")) + "', " +
                              " addr		    = '" + StringLib.AddQuotation(arrCustomerData[6].Trim().Replace("\"","")) + "', " +
                              " mng_name	    = '" + StringLib.AddQuotation(arrCustomerData[7].Trim().Replace("\"","")) + "', " +
                              " mng_email	    = '" + StringLib.AddQuotation(arrCustomerData[8].Trim().Replace("\"","")) + "', " +
                              " mng_tel         = '" + StringLib.AddQuotation(arrCustomerData[9].Trim().Replace("\"","")) + "', " +
                              " mng_htel	    = '" + StringLib.AddQuotation(arrCustomerData[10].Trim().Replace("\"","")) + "', " +
                              " rmk		        = '" + StringLib.AddQuotation(arrCustomerData[11].Trim().Replace("\"","")) + "', " +
                              " utime           = GETDATE() " +
                              " WHERE cid    = '" + StringLib.AddQuotation(sCid) + "' ";

            return strQuery;
        }
        /// <summary>
        /// 거래처 정보 등록 쿼리를 생성합니다.
        /// </summary>
        private string MakeInsertQuery(string[] arrCustomerData)
        {
            // Uses the same index order as MakeUpdateQuery. Columns not in the file, such as
            // bupin_no, the second contact and taxasp_email, are not supplied, and no key is read
            // back, unlike Insert.
            string strQuery = "INSERT INTO customer (firm_name, owner_name, regist_no, upte, jongmok, zip_no, addr, mng_name, mng_email, mng_tel, mng_htel, rmk, ctime) " +
                              "VALUES ('" + StringLib.AddQuotation(arrCustomerData[0].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[1].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[2].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[3].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[4].Trim().Replace("\"","")) + "', " +
                              " '" + StringLib.AddQuotation(arrCustomerData[5].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[6].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[7].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[8].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[9].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[10].Trim().Replace("\"","")) + "'," +
                              " '" + StringLib.AddQuotation(arrCustomerData[11].Trim().Replace("\"","")) + "',GETDATE())";
            
            return strQuery;
        }

        #endregion
    }

    /// <summary>
    /// Sends plain-text commands to the SMS service. Every public command method formats a
    /// newline-terminated line and hands it to SocketCmd.
    /// </summary>
    public class clsDirectSMS
    {
        /// <summary>
        /// These are the endpoint for every SocketCmd call; they are assigned only here.
        /// </summary>
        private string _SmsHostName = "sms.provider.example";
        private int _SmsPort = 1057;

        private ProcReturnInfo SocketCmd(string cmd)
        {
            // Each call opens its own TCP connection, sends the command, reads the reply and
            // closes. Success is reported only through IsError; Result is left as the new
            // ProcReturnInfo has it.
            ProcReturnInfo SpInfo = new ProcReturnInfo();

            System.Net.Sockets.TcpClient client = null;
            System.Net.Sockets.NetworkStream ns = null;
            string responseData = String.Empty;

            try
            {
                client = new System.Net.Sockets.TcpClient();
                client.Connect(_SmsHostName, _SmsPort);

                // Encoding.ASCII turns characters outside ASCII into '?', so arguments should stay
                // ASCII.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(cmd);
                ns = client.GetStream();
                ns.Write(data, 0, data.Length);

                // The reply from this single Read call is decoded as ASCII and judged by
                // CheckCmdSuccess.
                int bytes = ns.Read(data, 0, data.Length);
                responseData = System.Text.Encoding.ASCII.GetString(data, 0, bytes);

                if (CheckCmdSuccess(responseData))
                {
                    SpInfo.IsError = false;
                }
                else
                {
                    SpInfo.IsError = true;
                }

                // The raw reply is returned on both success and failure, so callers can inspect
                // it.
                SpInfo.ReturnValue = responseData;
            }
            catch (Exception ex)
            {
                // Connection or I/O errors put the exception message into ReturnMessage, and
                // ReturnValue stays unset.
                SpInfo.IsError = true;
                SpInfo.ReturnMessage = ex.Message;
            }
            finally
            {
                // Both are closed in finally, so the socket is released on every path.
                if (ns != null)
                {
                    ns.Close();
                }
                if (client != null)
                {
                    client.Close();
                }
            }

            return SpInfo;
        }

        public bool CheckCmdSuccess(string responseData)
        {
            // This is a case-sensitive substring test anywhere in the reply: "ok. added" passes,
            // "OK." does not.
            if (responseData.IndexOf("ok.") != -1)
            {
                return true;
            }

            return false;
        }

        public ProcReturnInfo AddSmsService(string sinchno, string sms_key, string coinsize)
        {
            // With sinchno "100", sms_key "k1" and coinsize "50" this sends "ADD 100 k1 coin 0
            // 50\n". Arguments are separated by single spaces, so they must not contain spaces
            // themselves.
            string cmd = "ADD " + sinchno + " " + sms_key + " coin 0 " + coinsize + "\n";
            return SocketCmd(cmd);
        }

        public ProcReturnInfo RemoveSmsService(string sinchno)
        {
            // Sends "DEL <sinchno>" as one newline-terminated line.
            string cmd = "DEL " + sinchno + "\n";
            return SocketCmd(cmd);
        }

        public ProcReturnInfo StopSmsService(string sinchno)
        {
            // Sends "STOP <sinchno>" as one newline-terminated line.
            string cmd = "STOP " + sinchno + "\n";
            return SocketCmd(cmd);
        }

        public ProcReturnInfo ChargeSMSCount(string sinchno, string coinsize, string clientIP)
        {
            // Sends the id, the amount and the client IP as three space-separated arguments after
            // "CHARGE".
            string cmd = "CHARGE " + sinchno + " " + coinsize + " " + clientIP + "\n";
            return SocketCmd(cmd);
        }

        public ProcReturnInfo RemandSMSCount(string sinchno)
        {
            // Sends "USED <sinchno>"; whatever the service replies comes back in ReturnValue for
            // the caller to read.
            string cmd = "USED " + sinchno + "\n";
            return SocketCmd(cmd);
        }
    }
}
