/*
 * Reads and writes member records in the meminfo table through one SqlConnection supplied by the
 * caller. It covers registration, editing, detail lookup, login matching, paged listing with a
 * total count, id and business-number existence checks, and account closing. Each public operation
 * builds a SQL string from the caller's values, passing them through StringLib.AddQuotation, and
 * runs it through a DbUtil helper. It reports the outcome in a ProcReturnInfo from
 * InitProcReturnInfo, setting IsError, ReturnMessage and SqlQuery on failure, and Result and
 * ReturnValue on success. GetList and GetTotalCount both call MakeCondition, so a page and its
 * count use the same filter, and GetList adds MakeOrderBy and MakeLimit.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRABETRO.CommonLibrary;
using System.Transactions;
using System.Timers;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// Every method passes sqlConn by ref into DbUtil, so anything a helper assigns to that field
    /// is seen by all later calls on the same instance.
    /// </summary>
    public class clsMember : clsCommon
    {
        /// <summary> drabetroHashtable [번호]회원 번호, [문자]ID, [문자]PWD, [문자]사업자번호, [문자]대표자, [문자]사업장, [숫자]법인번호, [문자]업태, [문자]종목, [숫자]우편번호, [문자]주소, [문자]전화, [문자]휴대폰, [문자]가입시간, [문자]팩스, [문자]이메일, [문자]계산서받기 </summary>

        #region Constructor, Destructor
        public SqlConnection sqlConn;

        /// <summary>
        /// Passed unchanged to DbUtil.fnGetScalarValue; this class never interprets it.
        /// </summary>
        private string m_IsWriteEventLog;
        private string m_LogFilePath;
        /// <summary>
        /// Kept as a string and handed as-is to every DbUtil call that takes a timeout.
        /// </summary>
        private string m_DbCommandTimeout;

        /// <summary>
        /// Stores the arguments without checking them, so a null connection or bad timeout only
        /// surfaces when the first DbUtil call runs.
        /// </summary>
        public clsMember(SqlConnection DbConn, string isWriteEventLog, string logFilePath, string dbCommandTimeout)
        {
            sqlConn = DbConn;
            m_IsWriteEventLog = isWriteEventLog;
            m_LogFilePath = logFilePath;
            m_DbCommandTimeout = dbCommandTimeout;
        }

        /// <summary>
        /// Runs on the garbage collector's schedule, so DisposeClass from clsCommon is called at an
        /// unpredictable time after the last use.
        /// </summary>
        ~clsMember()
        {
            DisposeClass();
        }
        #endregion
        /// <summary>
        /// 회원 정보 입력
        /// </summary>
        /// <param name="hMemberData"></param>
        /// <returns></returns>
        public ProcReturnInfo Insert(drabetroHashtable hMemberData)
        {
            // Each exit path below fills only the ProcReturnInfo fields it needs and leaves the
            // rest at the values InitProcReturnInfo gives.
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();

            string sSql = "";

            try
            {
                #region 0. Exception Occur
                // Used only for the emptiness test; any exception raised while reading or trimming
                // the key is caught below and its message is returned.
                var proc_id = StringLib.AddQuotation(hMemberData["mem_id"].ToString().Trim());
                if (proc_id == "")
                {
                    throw new Exception("회원 아이디가 올바르지 않습니다.");
                }

                // Any scalar other than the exact string "0" is treated as a duplicate, so the
                // insert goes ahead only when the count comes back as 0.
                sSql = "SELECT COUNT(*) FROM meminfo WHERE mem_id = '" + StringLib.AddQuotation(hMemberData["mem_id"].ToString().Trim()) + "'";
                string result = DbUtil.fnGetScalarValue(ref sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
                if (result != "0")
                {
                    throw new Exception("이미 등록된 아이디입니다.");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // SqlQuery holds the count query if it was reached, or the empty starting string
                // if the failure came earlier.
                procReturnInfo.IsError = true;
                procReturnInfo.SqlQuery = sSql;
                procReturnInfo.ReturnMessage = ex.Message;
                return procReturnInfo;
            }

            #region 1. 쿼리 생성
            // mem_no is not in the column list. It is read back afterward through @@IDENTITY, and
            // join_time comes from the server clock through GETDATE().
            sSql = "INSERT INTO meminfo " +
                    " (mem_id, mem_pwd, mem_saup_no, mem_owner_name,  " +
                      "mem_bupin_name, mem_bupin_no, mem_upte, mem_jongmok, mem_zip_no,  " +
                      "mem_zip_addr, mem_tel, mem_htel, mem_fax, mem_email, bill_prt_yn, join_time) VALUES ('" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_id")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_pwd")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_saup_no")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_owner_name")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_bupin_name")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_bupin_no")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_upte")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_jongmok")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_zip_no")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_zip_addr")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_tel")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_htel")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_fax")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("mem_email")) + "','" +
                      StringLib.AddQuotation(hMemberData.GetString("bill_prt_yn")) + "'," +
                      "GETDATE())";
            #endregion

            #region 2. 쿼리 실행
            int iRet = 0;
            try
            {
                iRet = DbUtil.fnExecuteCommand(ref sqlConn, sSql, false, m_DbCommandTimeout);
            }
            catch (Exception e)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "회원정보 등록 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = sSql;
                procReturnInfo.SqlMessage = e.Message;
                // The marker text and stack trace let this entry be picked out in the file that
                // clsLogUtil writes next.
                procReturnInfo.ReturnValue = "##Member Insert API##" + Environment.NewLine + e.StackTrace.ToString();

                // Only an exception is logged; an insert that affects zero rows returns an error
                // below without writing a log entry.
                clsLogUtil.WriteLog(procReturnInfo, m_LogFilePath);

                return procReturnInfo;
            }
            #endregion

            #region 3. 성공/실패 여부 처리
            // Zero affected rows counts as a failed registration even though no exception was
            // raised.
            if (iRet <= 0)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "회원정보 등록 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = sSql;

                return procReturnInfo;
            }
            #endregion

            #region 마지막 번호(mem_no) 조회
            // @@IDENTITY is the last identity value generated on this connection's session,
            // including any from triggers. That is why this must run on the same sqlConn right
            // after the insert. ISNULL turns "no value" into -1.
            sSql = "SELECT ISNULL(@@IDENTITY,-1) AS mem_no";

            string mem_no = DbUtil.fnGetScalarValue(ref sqlConn, sSql, false, m_IsWriteEventLog, m_DbCommandTimeout);

            // Result is set true whatever the scalar is, so a caller can receive -1 or helper
            // error text as the new member number.
            procReturnInfo.Result = true;
            procReturnInfo.ReturnValue = mem_no;
            #endregion

            return procReturnInfo;
        }


        // <summary>
        /// 회원 정보 수정
        /// </summary>
        /// <param name="hMemberData"></param>
        /// <returns></returns>
        public ProcReturnInfo Update(drabetroHashtable hMemberData)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            #region 1. 쿼리 생성

            // Every listed column is overwritten with whatever GetString returns, so callers must
            // send all fields rather than only the changed ones. mem_id itself is never changed.
            string sSql = "UPDATE meminfo SET " +
                        " mem_pwd\t        = '" + StringLib.AddQuotation(hMemberData.GetString("mem_pwd")) + "'," +
                        " mem_saup_no\t    = '" + StringLib.AddQuotation(hMemberData.GetString("mem_saup_no")) + "'," +
                        " mem_owner_name\t= '" + StringLib.AddQuotation(hMemberData.GetString("mem_owner_name")) + "'," +
                        " mem_bupin_name\t= '" + StringLib.AddQuotation(hMemberData.GetString("mem_bupin_name")) + "'," +
                        " mem_bupin_no\t= '" + StringLib.AddQuotation(hMemberData.GetString("mem_bupin_no")) + "'," +
                        " mem_upte\t\t= '" + StringLib.AddQuotation(hMemberData.GetString("mem_upte")) + "'," +
                        " mem_jongmok\t\t= '" + StringLib.AddQuotation(hMemberData.GetString("mem_jongmok")) + "'," +
                        " mem_zip_no      = '" + StringLib.AddQuotation(hMemberData.GetString("mem_zip_no")) + "'," +
                        " mem_zip_addr\t= '" + StringLib.AddQuotation(hMemberData.GetString("mem_zip_addr")) + "'," +
                        " mem_tel\t        = '" + StringLib.AddQuotation(hMemberData.GetString("mem_tel")) + "'," +
                        " mem_htel\t    = '" + StringLib.AddQuotation(hMemberData.GetString("mem_htel")) + "'," +
                        " mem_fax\t        = '" + StringLib.AddQuotation(hMemberData.GetString("mem_fax")) + "'," +
                        " mem_email\t\t= '" + StringLib.AddQuotation(hMemberData.GetString("mem_email")) + "'," +
                        " bill_prt_yn     = '" + StringLib.AddQuotation(hMemberData.GetString("bill_prt_yn")) + "' " +
                        " WHERE mem_no    = '" + StringLib.AddQuotation(hMemberData.GetString("mem_no")) + "' " +
                        " AND mem_id      = '" + StringLib.AddQuotation(hMemberData.GetString("mem_id")) + "'";
            #endregion

            #region 2. 쿼리 실행
            int iRet = 0;
            try
            {
                iRet = DbUtil.fnExecuteCommand(ref sqlConn, sSql, m_DbCommandTimeout);
            }
            catch (Exception e)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "회원 정보 수정 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = sSql;
                procReturnInfo.SqlMessage = e.Message;
                procReturnInfo.ReturnValue = "##Member Update API##" + Environment.NewLine + e.StackTrace.ToString();

                clsLogUtil.WriteLog(procReturnInfo, m_LogFilePath);

                return procReturnInfo;
            }
            #endregion

            #region 3. 성공/실패 여부 처리
            // Zero affected rows covers both a missing member and a mismatched id pair; neither is
            // logged.
            if (iRet <= 0)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "회원 정보 수정 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = sSql;
            }
            else
            {
                procReturnInfo.Result = true;
                // Echoes the caller's own mem_no rather than anything read back from the database.
                procReturnInfo.ReturnValue = hMemberData.GetString("mem_no");
            }
            #endregion

            return procReturnInfo;
        }

        // <summary>
        /// 회원 상세 정보를 조회한다.
        /// </summary>
        /// <param name="sMemNo"></param>
        /// <returns></returns>
        public ProcReturnInfo GetDetail(string sMemNo)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            #region 1. 쿼리 생성
            // sMemNo must not be null, because Trim is called on it and this method has no
            // try/catch.
            string sSql = "SELECT * " +
                        "FROM meminfo " +
                            "WHERE mem_no = '" + StringLib.AddQuotation(sMemNo.Trim()) + "' ";
            #endregion

            #region 2. 쿼리 실행
            DataSet ds = new DataSet();
            // The helper fills ds by ref and returns "1" on success; any other text is kept as
            // SqlMessage.
            string returnMessage = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref ds);
            if (returnMessage.Trim() != "1")
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "회원 상세 정보 조회 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = sSql.Trim();
                procReturnInfo.SqlMessage = returnMessage;
            }
            else
            {
                // A successful query that finds no row is still reported through IsError, with the
                // not-found message.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "이미 삭제되었거나 없는 회원 정보입니다.";
                    procReturnInfo.SqlQuery = sSql.Trim();
                }
                else
                {
                    procReturnInfo.Result = true;
                    // The whole DataRow is returned because the query is SELECT *, so callers read
                    // columns by name and see whatever columns the table has.
                    procReturnInfo.ReturnValue = ds.Tables[0].Rows[0];
                }                
            }
            #endregion

            return procReturnInfo;
        }

        public ProcReturnInfo ProcLogin(string memid, string mempwd)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();

            var sSql = string.Empty;

            try
            {
                #region 1. 쿼리 생성
                // Id and password are both matched inside the query. The query does not filter on
                // end_yn, so a closed account still returns a row, and end_yn is returned for the
                // caller to check.
                sSql = "SELECT " +
                            "mem_no ," +
                            "mem_id ," +
                            "mem_pwd ," +
                            "mem_saup_no ," +
                            "mem_owner_name ," +
                            "mem_bupin_name ," +
                            "mem_bupin_no ," +
                            "mem_upte ," +
                            "mem_jongmok ," +
                            "mem_zip_no ," +
                            "mem_zip_addr ," +
                            "mem_tel ," +
                            "mem_htel ," +
                            "join_time ," +
                            "mem_fax ," +
                            "mem_email ," +
                            "bill_prt_yn ," +
                            "pend_date ," +
                            "end_date ," +
                            "end_yn " +
                        "FROM meminfo " +
                            "WHERE mem_id = '" + StringLib.AddQuotation(memid) + "' AND mem_pwd = '" + StringLib.AddQuotation(mempwd) + "'";
                #endregion

                #region 2. 쿼리 실행
                DataSet ds = new DataSet();
                string returnMessage = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref ds);
                if (returnMessage.Trim() != "1")
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "로그인 인증 처리 중 에러가 발생하였습니다.";
                    procReturnInfo.SqlQuery = sSql.Trim();
                    procReturnInfo.SqlMessage = returnMessage;
                }
                else
                {
                    // An unknown id and a wrong password both end here with the same message, so
                    // the caller cannot tell them apart.
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        procReturnInfo.IsError = true;
                        procReturnInfo.ReturnMessage = "이미 삭제되었거나 없는 회원 정보입니다.";
                        procReturnInfo.SqlQuery = sSql.Trim();
                    }
                    else
                    {
                        procReturnInfo.Result = true;
                        // If several rows match, only the first one is returned.
                        procReturnInfo.ReturnValue = ds.Tables[0].Rows[0];
                    }
                }
                #endregion
            }
            catch(Exception ex)
            {
                // Any exception in the two steps above, including a null argument, is turned into
                // an error result instead of propagating.
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = ex.Message;
                procReturnInfo.SqlQuery = sSql;
            }

            return procReturnInfo;
        }

        // <summary>
        /// 회원 목록을 조회한다.
        /// </summary>
        /// <param name="hMemData"></param>
        /// <returns></returns>
        public ProcReturnInfo GetList(drabetroHashtable hMemData)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            #region 1. 조회 조건 생성
            // The same condition string feeds GetTotalCount, which keeps the page contents and the
            // total count consistent for one search.
            string sCondition = MakeCondition(hMemData);
            string sOrderBy = MakeOrderBy(hMemData);
            string sLimit = MakeLimit(hMemData);
            #endregion

            #region 2. 쿼리 생성
            // The inner query numbers the matching rows in sOrderBy order, and sLimit filters the
            // outer query on those numbers. With page__lines 10 and page__pg 3, rows 21 through 30
            // are returned.
            string sSql = "SELECT RowNumber, * FROM ( " +
                            "SELECT" +
                                "      mem_no, " +
                                "      mem_id, " +
                                "      mem_pwd, " +
                                "      mem_saup_no, " +
                                "      mem_owner_name, " +
                                "      mem_bupin_name, " +
                                "      mem_bupin_no, " +
                                "      mem_upte, " +
                                "      mem_jongmok, " +
                                "      mem_zip_no, " +
                                "      mem_zip_addr, " +
                                "      mem_tel, " +
                                "      mem_htel, " +
                                "      join_time, " +
                                "      mem_fax, " +
                                "      mem_email, " +
                                "      bill_prt_yn, " +
                                "      pend_date, " +
                                "      end_date, " +
                                "      end_yn,  " +
                                "     ROW_NUMBER() OVER (" + sOrderBy + ") AS RowNumber " +
                            " FROM meminfo AS m " +
                            (sCondition.Trim() != "" ? " WHERE " + sCondition : "") +
                            ") A " + sLimit;

            DataSet ds = new DataSet();
            // "1" means success; any other return text is reported as the SQL error.
            string returnMessage = DbUtil.fnGetDataSet(ref sqlConn, sSql, ref ds);

            if (returnMessage.Trim() != "1")
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "회원 목록을 검색하는 도중 오류가 발생하였습니다.";
                procReturnInfo.SqlQuery = sSql;
                procReturnInfo.SqlMessage = returnMessage;
                return procReturnInfo;
            }
            #endregion

            #region 3. 결과 반환
            procReturnInfo.Result = true;
            // An empty DataTable is still a success, so callers must check the row count
            // themselves.
            procReturnInfo.ReturnValue = ds.Tables[0];
            #endregion

            return procReturnInfo;
        }

        /// <summary>
        /// 회원Id의 존재 여부를 조회한다.
        /// </summary>
        /// <param name="sMemId"></param>
        /// <returns></returns>
        public ProcReturnInfo CheckExists(string sMemId)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            #region 1. 쿼리 생성
            string sSql = "SELECT mem_no FROM meminfo WHERE mem_id = '" + StringLib.AddQuotation(sMemId.Trim()) + "'";
            #endregion

            #region 2. 쿼리 실행
            string[] retArray = new string[] { };
            // The helper fills retArray by ref; both "0" and "1" are accepted as non-error
            // results, and any other text is treated as a failure.
            string result = DbUtil.fnGetSingleCol(ref sqlConn, sSql, ref retArray, m_DbCommandTimeout);
            if (result.Trim() != "0" && result.Trim() != "1")
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "해당 회원ID의 존재 유무 확인 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = sSql.Trim();
                procReturnInfo.SqlMessage = result;
            }
            else
            {
                // Result false with IsError left unset means the id is free, so callers need
                // IsError to tell "not found" from a failed query.
                if (retArray.Length == 0)
                {
                    procReturnInfo.Result = false; //No Exist
                    procReturnInfo.ReturnValue = "";
                }
                else
                {
                    procReturnInfo.Result = true; //Exist
                    // Only the first mem_no is returned when more than one row matches.
                    procReturnInfo.ReturnValue = retArray[0].Trim();
                }
            }
            #endregion

            return procReturnInfo;
        }

        /// <summary>
        /// 사업자번호 존재여부를 조회한다
        /// </summary>
        /// <param name="sSaupNo"></param>
        /// <returns></returns>
        public ProcReturnInfo CheckActiveSaupNo(string sSaupNo)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            #region 1. 쿼리 생성
            // Only rows whose end_yn is 'N' count. An account closed by CloseMember has end_yn
            // '1', so its business number is no longer reported as in use.
            string sSql = "SELECT mem_no FROM meminfo WHERE mem_saup_no = '" + StringLib.AddQuotation(sSaupNo.Trim()) + "' and end_yn = 'N'";
            #endregion

            #region 2. 쿼리 실행
            string[] retArray = new string[] { };
            string result = DbUtil.fnGetSingleCol(ref sqlConn, sSql, ref retArray, m_DbCommandTimeout);
            if (result.Trim() != "0" && result.Trim() != "1")
            {
                procReturnInfo.IsError = true;
                // Reuses the same error text as CheckExists.
                procReturnInfo.ReturnMessage = "해당 회원ID의 존재 유무 확인 도중 오류가 발생했습니다.";
                procReturnInfo.SqlQuery = sSql.Trim();
                procReturnInfo.SqlMessage = result;
            }
            else
            {
                if (retArray.Length == 0)
                {
                    procReturnInfo.Result = false; //No Exist
                    procReturnInfo.ReturnValue = "";
                }
                else
                {
                    procReturnInfo.Result = true; //Exist
                    procReturnInfo.ReturnValue = retArray[0].Trim();
                }
            }
            #endregion

            return procReturnInfo;
        }


        /// <summary>
        /// 회원 탈퇴 처리
        /// </summary>
        /// <param name="hMemData"></param>
        /// <returns></returns>
        public ProcReturnInfo CloseMember(drabetroHashtable hMemData)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            #region 1. 회원번호 가져오기

            // The member number is found only when both id and password match. An empty scalar
            // stops the process before anything is changed.
            string sSql = "SELECT mem_no FROM meminfo WHERE mem_id = '" + StringLib.AddQuotation(hMemData.GetString("mem_id")) + "' AND mem_pwd = '" + StringLib.AddQuotation(hMemData.GetString("mem_pwd")) + "'";
            string result = DbUtil.fnGetScalarValue(ref sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);

            if (result.Trim() == string.Empty)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "대상 회원을 찾을 수 없습니다.";
                procReturnInfo.SqlQuery = sSql;
                return procReturnInfo;
            }
            #endregion

            #region 2. 쿼리 생성
            // result is placed into both WHERE clauses as a bare number, and every sinchmst row
            // for that member gets curr_state '7' plus the close time and ip.
            sSql = "UPDATE sinchmst SET " +
                        " curr_state = '7', " +
                        " pclose_time = getdate(), " +
                        " pclose_ip = '" + StringLib.AddQuotation(hMemData.GetString("pclose_ip")) + "'" +
                        " WHERE mem_no = " + result;

            // SQL Server CONVERT style 102 formats the date as yyyy.mm.dd, and the same value goes
            // into both date columns.
            string sSql2 = "UPDATE meminfo SET " +
                        " pend_date = CONVERT(VARCHAR, getdate(), 102), " +
                        " end_date = CONVERT(VARCHAR, getdate(), 102), " +
                        " end_yn = '1' " +
                        " WHERE mem_no = " + result;
            #endregion
            // The sinchmst update is listed first and the meminfo update second, and both are
            // handed to fnExecuteTransaction together.
            List<string> sqlList = new List<string>(2);
            sqlList.Add(sSql);
            sqlList.Add(sSql2);

            #region 3. 트랜잭션 쿼리 실행
            try
            {
                // Any return other than "1" is an error. The success path sets neither Result nor
                // ReturnValue, so callers have to judge by IsError.
                string sRet = DbUtil.fnExecuteTransaction(ref sqlConn, sqlList, false, m_DbCommandTimeout);
                if (sRet.CompareTo("1") != 0)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "회원탈퇴를 처리하는 중 예외가 발생하였습니다.";
                    procReturnInfo.SqlQuery = sqlList.ToString();
                    procReturnInfo.SqlMessage = sRet;
                }
            }
            catch (Exception e)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = e.Message;
                procReturnInfo.SqlQuery = sqlList.ToString();
                procReturnInfo.ReturnValue = "##CloseMember API##" + Environment.NewLine + e.StackTrace.ToString();

                // Only the exception path writes a log entry; a non-"1" return from the helper
                // does not.
                clsLogUtil.WriteLog(procReturnInfo, m_LogFilePath);
            }
            #endregion

            return procReturnInfo;
        }


        /// <summary>
        /// 회원 정보 총 건수를 조회한다
        /// </summary>
        /// <param name="hMemData"></param>
        /// <returns></returns>
        public ProcReturnInfo GetTotalCount(drabetroHashtable hMemData)
        {
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();
            #region 1. 조회 조건 생성
            string sCondition = MakeCondition(hMemData);
            #endregion

            #region 2. 쿼리 생성
            // Uses the same condition as GetList but with no ordering or paging, so the result is
            // the count of all matches.
            string sSql = "SELECT COUNT(*) AS total FROM meminfo " + (sCondition.Trim() != "" ? " WHERE " + sCondition : "");
            #endregion

            #region 3. 쿼리 실행
            string returnValue = DbUtil.fnGetScalarValue(ref sqlConn, sSql, m_IsWriteEventLog, m_DbCommandTimeout);

            int returnTotal = 0;
            try
            {
                // Helper error text or an empty string fails to parse here, and that is reported
                // as a count error.
                returnTotal = int.Parse(returnValue);
            }
            catch
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "총 검색 건 수 조회 도중 오류가 발생하였습니다.";
                procReturnInfo.SqlQuery = sSql;
                procReturnInfo.SqlMessage = returnValue;
                return procReturnInfo;
            }
            #endregion

            #region 4. Return
            procReturnInfo.Result = true;
            // The count is returned as an int in ReturnValue.
            procReturnInfo.ReturnValue = returnTotal;

            return procReturnInfo;
            #endregion
        }

        #region Make Condition We'll Use in Query
        /// <summary>
        /// 조회 조건을 담을 Condition String을 만들어 반환
        /// </summary>
        /// <param name="hMemData"></param>
        /// <returns></returns>
        public string MakeCondition(drabetroHashtable hMemData)
        {
            StringBuilder sbCondition = new StringBuilder();
            #region 회원번호 지정이 있을 경우는 이것만 확인하여 조회한다.
            // When mem_no is given, every search field is ignored and only the number list filters
            // the rows.
            string sMemNo = hMemData.GetString("mem_no").Trim();
            if (sMemNo != "")
            {
                // Only digits, commas and whitespace pass. For example, "3, 7,12" becomes mem_no
                // IN (3, 7,12), and anything else is replaced by -1 so the IN list stays numeric.
                if (!Regex.IsMatch(sMemNo, @"^[0-9,\s]+$"))
                    sMemNo = "-1";

                sbCondition.Append(" mem_no IN (" + StringLib.AddQuotation(sMemNo) + ") ");

                return sbCondition.ToString();
            }
            #endregion

            #region 그 외의 경우는 검색조건을 조회한다.
            //	회원명, 회원ID, 사업자번호 중 체크여부가 Y인 항목만
            //	OR 조건으로 묶어 조회하며, 키워드 앞뒤로 %를 붙여 LIKE 검색한다.

            string sMemName = hMemData.GetString("search__mem_name").Trim();
            string sMemID = hMemData.GetString("search__mem_id").Trim();
            string sSaupNo = hMemData.GetString("search__saup_no").Trim();
            string sKeyword = hMemData.GetString("search__keyword").Trim();
            // Quoted once and reused in every LIKE below. Because % and _ are LIKE wildcards, a
            // keyword that contains them matches more broadly.
            string sKeyword_f = StringLib.AddQuotation(sKeyword);

            // With an empty keyword, or a keyword but no flag set to "Y", the condition stays
            // empty and the caller adds no WHERE, so every row matches.
            if (sKeyword != "")
            {
                if (sMemName == "Y")
                {
                    sbCondition.Append(" (mem_owner_name LIKE '%" + sKeyword_f + "%' OR mem_bupin_name LIKE '%" + sKeyword_f + "%') ");
                }
                if (sMemID == "Y")
                {
                    // Separators depend on which earlier flags were "Y". For example, name "Y", id
                    // "N" and business number "Y" give the name clause OR the mem_saup_no clause,
                    // with no outer parentheses.
                    if (sMemName == "Y") sbCondition.Append(" OR ");
                    sbCondition.Append(" mem_id LIKE '%" + sKeyword_f + "%' ");
                }
                if (sSaupNo == "Y")
                {
                    if (sMemName == "Y" || sMemID == "Y") sbCondition.Append(" OR ");
                    sbCondition.Append(" mem_saup_no LIKE '%" + sKeyword_f + "%' ");
                }
            }
            #endregion

            return sbCondition.ToString();
        }
        #endregion

        #region Make OrderBy We'll Use in Query
        /// <summary>
        /// 정렬 조건을 담을 String을 만들어 반환
        /// </summary>
        /// <param name="hMemData"></param>
        /// <returns></returns>
        public string MakeOrderBy(drabetroHashtable hMemData)
        {
            #region 1. 정렬 조건 만들기

            string sOrderBy = "";

            string sOrdName = hMemData.GetString("orderby__ordname").Trim();
            // Only letters, digits, underscore, dot, comma and whitespace are accepted, so
            // "mem_owner_name, mem_no" works. A value with other characters is dropped, and the
            // default order applies.
            if (sOrdName != "" && Regex.IsMatch(sOrdName, @"^[A-Za-z0-9_.,\s]+$"))
            {
                sOrderBy = " ORDER BY " + StringLib.AddQuotation(sOrdName) + " ";
                string sOrdType = hMemData.GetString("orderby__ordtype").Trim();
                // The direction is appended only when it is blank, ASC or DESC in any case. Any
                // other value is silently dropped, leaving the column in SQL's default ascending
                // order.
                if (sOrdType == "" || sOrdType.Equals("ASC", StringComparison.OrdinalIgnoreCase) || sOrdType.Equals("DESC", StringComparison.OrdinalIgnoreCase))
                    sOrderBy += " " + sOrdType;
            }

            if (sOrderBy.Trim() == "")
            {
                // The fallback puts the newest member numbers first. Since the result is placed
                // inside ROW_NUMBER() OVER (...), it must always start with ORDER BY.
                sOrderBy = " ORDER BY mem_no DESC ";
            }

            #endregion

            return sOrderBy;
        }
        #endregion

        #region Make Limit We'll Use in Query
        /// <summary>
        /// Paging을 담을 String을 만들어 반환
        /// </summary>
        /// <param name="hMemData"></param>
        /// <returns></returns>
        public string MakeLimit(drabetroHashtable hMemData)
        {
            string siteConn = "";
            // A blank page size disables paging entirely, so GetList returns every matching row.
            if (hMemData.GetString("page__lines") == "")
                return siteConn;

            string iLines = hMemData.GetString("page__lines").Trim();
            string iPg = hMemData.GetString("page__pg").Trim();
            int nLines, nPg;
            // A page size that is not an integer also disables paging, rather than raising an
            // error.
            if (!int.TryParse(iLines, out nLines))
                return siteConn;
            // A blank page, "0", or a non-numeric page becomes page 1. A negative number still
            // parses and passes through unchanged.
            if (iPg == "" || iPg == "0" || !int.TryParse(iPg, out nPg))
                iPg = "1";

            siteConn = " WHERE A.RowNumber > " + iLines + " * (" + iPg + " - 1) "
                    + " AND A.RowNumber <= " + iLines + " * " + iPg;

            return siteConn;
        }
        #endregion
    }
}
