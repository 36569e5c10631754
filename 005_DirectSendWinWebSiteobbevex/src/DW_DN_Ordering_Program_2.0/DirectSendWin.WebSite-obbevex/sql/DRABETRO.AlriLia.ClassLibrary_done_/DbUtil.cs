/*
 * Wraps SqlClient calls in static helpers that run a SQL string on a connection the caller passes
 * by ref. Each helper returns an affected-row count, a string status, or data copied out of a
 * reader. Every helper that takes a timeout string turns it into CommandTimeout through
 * GetCommandTimeout. Reader helpers turn each cell into trimmed text through fnGetDataReaderValue.
 * Helpers differ in connection handling: some close and reopen an open connection, some open only
 * a closed one, and several close it when done. The Tran helpers bind a SqlTransaction the caller
 * already holds, and fnTranCommit or fnTranRollback ends and disposes it.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DRABETRO.AlriLia.ClassLibrary {
    /// <summary>
    /// Members are static and keep no state. The only shared object is the SqlConnection each
    /// caller passes in, which these helpers open and close for it. Non-query helpers throw
    /// ApplicationException on failure. Select helpers return "1" on success, "0" when no rows were
    /// found (array helpers only), or otherwise the exception message as the result string.
    /// </summary>
    public class DbUtil {

        #region Private 함수

        /// <summary>
        /// SqlDataReader 에서 Data 를 읽어온다.
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private static string fnGetDataReaderValue(SqlDataReader sr, int i)
        {
            // A NULL cell becomes "" so callers never see DBNull. A non-null value is converted
            // with ToString and trimmed, so a char(10) value 'AB' padded with spaces comes back as
            // "AB".
            if (sr.IsDBNull(i))
            {
                return "";
            }
            else
            {
                return sr.GetValue(i).ToString().Trim();
            }
        }

        /// <summary>
        /// SqlDataReader에서 Column 명을 읽어온다.
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private static string fnGetDataReaderName(SqlDataReader sr, int i)
        {
            // Trimmed names become dictionary keys in the Dictionary-based fnGetSingleRow and in
            // fnGetMultiColRow, where a repeated name stops the read.
            return sr.GetName(i).ToString().Trim();
        }

        #endregion -Private 함수

        #region Insert/Update/Delete용 함수

        /// <summary>
        /// Wraps the command in a transaction and closes the connection afterwards. The timeout is
        /// 30 seconds, because a null timeout string leaves GetCommandTimeout at its default.
        /// </summary>
        public static int fnExecuteCommand(ref SqlConnection sqlConn, string sCommand)
        {
            return fnExecuteCommand(ref sqlConn, sCommand, true, null);
        }

        /// <summary>
        /// Passes the timeout string through; a non-numeric string such as "abc" still falls back
        /// to 30 seconds.
        /// </summary>
        public static int fnExecuteCommand(ref SqlConnection sqlConn, string sCommand, string dbCommandTimeout)
        {
            return fnExecuteCommand(ref sqlConn, sCommand, true, dbCommandTimeout);
        }

        /// <summary>
        /// Insert/Update/Delete용 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sCommand"></param>
        /// <returns></returns>
        public static int fnExecuteCommand(ref SqlConnection sqlConn, string sCommand, bool IsConnClose, string dbCommandTimeout)
        {
            try
            {
                // Statements in sCommand are sent as one batch between begin tran and commit tran.
                // The returned number is whatever ExecuteNonQuery reports for that whole batch.
                string strSql = "begin tran\r\n" + sCommand + "\r\ncommit tran";
                
                SqlCommand myCommand = new SqlCommand(strSql, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                // An open connection is closed and reopened, so the command always starts on a
                // freshly opened connection. Closing it rolls back any local transaction still
                // pending on it.
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                int nRet = myCommand.ExecuteNonQuery();
                return nRet;
            }
            catch (Exception ex)
            {
                // Every failure, including a failed Open, is rethrown as ApplicationException
                // carrying only the original message. The original exception type and inner
                // exception are not kept.
                throw new ApplicationException(ex.Message);
            }
            finally
            {
                // With IsConnClose false the connection stays open after success or failure, so
                // the caller can keep working on it. Both shorter overloads pass true.
                if (IsConnClose)
                    sqlConn.Close();
            }
        }

        /// <summary>
        /// Insert/Update/Delete용 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sCommand"></param>
        /// <returns></returns>
        public static int fnExecuteNonTranCommand(ref SqlConnection sqlConn, string sCommand, string dbCommandTimeout)
        {
            try
            {
                // Unlike fnExecuteCommand, the text runs without a begin/commit wrapper. Each
                // statement commits on its own unless the text opens its own transaction.
                string strSql = sCommand;

                SqlCommand myCommand = new SqlCommand(strSql, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                // Same close-then-reopen step as fnExecuteCommand, so a transaction pending on the
                // connection is discarded before this runs.
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // No finally block closes the connection here, so after success it stays open for
                // the caller to reuse or close.
                int nRet = myCommand.ExecuteNonQuery();
                return nRet;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }
        #endregion -Insert/Update/Delete용 함수

        public static int fnExecuteDBA(ref SqlConnection sqlConn, string sCommand, string dbCommandTimeout)
        {
            // An empty database name keeps the command on the database the connection opens to.
            return fnExecuteDBA(ref sqlConn, sCommand, "", dbCommandTimeout);
        }

        /// <summary>
        /// System 형 primary key를 DBA테이블에서 계번따올때 사용
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sCommand"></param>
        /// <returns></returns>
        public static int fnExecuteDBA(ref SqlConnection sqlConn, string sCommand, string sChangeDbName, string dbCommandTimeout)
        {
            try
            {
                // The command is built before the connection is reset. It stays bound to the same
                // connection object, so the reopen below does not affect it.
                SqlCommand myCommand = new SqlCommand(sCommand, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();

                // A non-blank name switches the session's database before the command runs. "" or
                // "  " skips the switch because of Trim. A null name throws inside the try and is
                // rethrown as ApplicationException.
                if (sChangeDbName.Trim() != "")
                {
                    sqlConn.ChangeDatabase(sChangeDbName);
                }

                int nRet = myCommand.ExecuteNonQuery();
                return nRet;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
            finally
            {
                // Always closes, unlike fnExecuteCommand, whose caller may keep the connection
                // open.
                sqlConn.Close();
            }
        }


        #region Select용 함수


        /// <summary>
        /// SqlDataReader의 첫 번째 값만을 되돌리기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <returns></returns>
        public static string fnGetScalarValue(ref SqlConnection sqlConn, string sSelect, string isWriteEventLog, string dbCommandTimeout)
        {
            // Defaults IsNewOpen to true, so an already-open connection is recycled before the
            // query.
            return fnGetScalarValue(ref sqlConn, sSelect, true, isWriteEventLog,  dbCommandTimeout);
        }

        /// <summary>
        /// SqlDataReader의 첫 번째 값만을 되돌리기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <returns></returns>
        public static string fnGetScalarValue(ref SqlConnection sqlConn, string sSelect, bool IsNewOpen, string isWriteEventLog, string dbCommandTimeout)
        {
            // Defaults IsAfterClose to true, so the connection is closed once the value is read.
            return fnGetScalarValue(ref sqlConn, sSelect, IsNewOpen, true, isWriteEventLog, dbCommandTimeout);
        }

        /// <summary>
        /// SqlDataReader의 첫 번째 값만을 되돌리기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <returns></returns>
        public static string fnGetScalarValue(ref SqlConnection sqlConn, string sSelect, bool IsNewOpen, bool IsAfterClose, string isWriteEventLog, string dbCommandTimeout)
        {
            SqlCommand myCommand;
            SqlDataReader myDataReader;
            string myReturn;
            
            try
            {
                myCommand = new SqlCommand(sSelect, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                // IsNewOpen true closes and reopens an open connection; false reuses it as it is.
                // In both cases a Closed connection is opened, and any other state is left
                // untouched.
                if (IsNewOpen && sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                    sqlConn.Open();
                }
                else if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                

                myDataReader = myCommand.ExecuteReader();

                myReturn = "";
                // Only the first column of the first row is read. An empty result and a NULL value
                // both give "", so this return value cannot tell them apart.
                if (myDataReader.Read())
                {
                    myReturn = fnGetDataReaderValue(myDataReader, 0);
                }

                myDataReader.Close();

                // The reader is already closed at this point. With IsAfterClose false, several
                // scalar reads can therefore share the open connection one after another.
                if (IsAfterClose)
                    sqlConn.Close();

                return myReturn;
            }
            catch (Exception ex)
            {

                // Errors are not thrown: the exception message is returned in place of the
                // selected value. With isWriteEventLog "1", the server, database and query text
                // are first written to the event log under source AlriLiaApi. The connection is
                // not closed on this path.
                if (isWriteEventLog != null && isWriteEventLog == "1")
                {
                    string logMsg = "DbUtil>fnGetScalarValue Exception : \nServer : " + sqlConn.DataSource + "\nDatabase : " + sqlConn.Database + "\nSelect : " + sSelect;
                    EventLog.WriteEntry("AlriLiaApi", logMsg);
                }

                return ex.Message;
            }
        }

        /// <summary>
        /// 단일 Column에 대한 값을 String 배열에 저장하기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <param name="arrstr"></param>
        /// <returns></returns>
        public static string fnGetSingleCol(ref SqlConnection sqlConn, string sSelect, ref string[] arrstr, string dbCommandTimeout)
        {
            try
            {
                // Column 0 of every row is collected in order. On success the list is copied into
                // a new array that replaces arrstr.
                ArrayList arrLst = new ArrayList();
                SqlCommand myCommand = new SqlCommand(sSelect, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                SqlDataReader myDataReader = myCommand.ExecuteReader();
                int FldCnt = myDataReader.FieldCount;

                while (myDataReader.Read())
                {
                    string Value = fnGetDataReaderValue(myDataReader, 0);
                    arrLst.Add(Value);
                }

                myDataReader.Close();
                // Closed on success even when the connection was already open on entry, so a
                // caller's open session does not survive this call.
                sqlConn.Close();


                // With no rows, arrstr keeps whatever the caller passed and "0" is returned.
                // Otherwise it holds one element per row and "1" is returned.
                if (arrLst.Count > 0)
                {
                    arrstr = new string[arrLst.Count];
                    for (int i = 0; i < arrLst.Count; i++)
                    {
                        arrstr[i] = arrLst[i].ToString();
                    }
                    return "1";
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 단일 row에 대한 값을 String 배열에 저장하기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <param name="arrstr"></param>
        /// <returns></returns>
        public static string fnGetSingleRow(ref SqlConnection sqlConn, string sSelect, ref string[] arrstr, string dbCommandTimeout)
        {
            try
            {
                // Only the first row is read, and each of its columns becomes one array element in
                // column order. For example, a row (1, NULL, ' x ') gives {"1", "", "x"}. Any
                // further rows are ignored.
                ArrayList arrLst = new ArrayList();
                SqlCommand myCommand = new SqlCommand(sSelect, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                SqlDataReader myDataReader = myCommand.ExecuteReader();
                int FldCnt = myDataReader.FieldCount;


                if (myDataReader.Read())
                {
                    for (int i = 0; i < myDataReader.FieldCount; i++)
                    {
                        string Value = fnGetDataReaderValue(myDataReader, i);
                        arrLst.Add(Value);
                    }
                }

                myDataReader.Close();
                sqlConn.Close();


                // Zero rows returns "0" and leaves arrstr as the caller passed it.
                if (arrLst.Count > 0)
                {
                    arrstr = new string[arrLst.Count];
                    for (int i = 0; i < arrLst.Count; i++)
                    {
                        arrstr[i] = arrLst[i].ToString();
                    }
                    return "1";
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 단일 row에 대한 값을 String 배열에 저장하기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <param name="arrstr"></param>
        /// <returns></returns>
        public static string fnGetSingleRow2(ref SqlConnection sqlConn, string sSelect, ref string[] arrstr, string dbCommandTimeout)
        {
            // Gives the same result as fnGetSingleRow with a string array. It also writes an entry
            // under source AlriLiaApi_debug at each stage, including the timeout, the connection
            // state and every column value.
            try
            {
                int FldCnt = 0;
                ArrayList arrLst = new ArrayList();
                SqlCommand myCommand = new SqlCommand(sSelect, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);
                System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 myCommand.CommandTimeout > " + myCommand.CommandTimeout.ToString());

                System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 TEST1  " + sqlConn.State);

                // An Open failure is logged and swallowed here. Execution then reaches
                // ExecuteReader on a closed connection, which throws, and the outer catch returns
                // that message.
                try
                {
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.Open();
                    }
                }
                catch (Exception ex2)
                {
                    System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 sqlConn.Open > " + ex2.Message.ToString());
                }

                System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 TEST2");
                SqlDataReader myDataReader = myCommand.ExecuteReader();
                FldCnt = myDataReader.FieldCount;
                System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 TEST2 FieldCount" + FldCnt);

                if (myDataReader.Read())
                {
                    System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 TEST3 myDataReader");
                    for (int i = 0; i < myDataReader.FieldCount; i++)
                    {
                        string Value = fnGetDataReaderValue(myDataReader, i);
                        arrLst.Add(Value);
                    }
                }

                myDataReader.Close();
                sqlConn.Close();

                System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 TEST4 > " + arrLst.Count);
                // Same status rule as fnGetSingleRow: "1" with a filled new array, or "0" with
                // arrstr untouched.
                if (arrLst.Count > 0)
                {
                    arrstr = new string[arrLst.Count];
                    for (int i = 0; i < arrLst.Count; i++)
                    {
                        arrstr[i] = arrLst[i].ToString();
                        // Each value is logged as its index, a closing bracket, then the value.
                        // For example, index 2 holding "x" logs "2]x".
                        System.Diagnostics.EventLog.WriteEntry("AlriLiaApi_debug", "fnGetSingleRow2 TEST5 > " + i.ToString() + "]" + arrLst[i].ToString() );
                    }
                    return "1";
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 단일 Row에 대한 Data를 가져와서 Dictionary<Column명, Column값> 로 리턴
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <param name="dicRow"></param>
        /// <param name="dbCommandTimeout"></param>
        /// <returns></returns>
        public static string fnGetSingleRow(ref SqlConnection sqlConn, string sSelect, out Dictionary<string, string> dicRow, string dbCommandTimeout)
        {
            // dicRow is assigned before the try because an out parameter must be set on every
            // path, including error returns. On failure the caller gets an empty or partly filled
            // dictionary.
            dicRow = new Dictionary<string, string>();
            try
            {
                int FldCnt = 0;
                SqlCommand myCommand = new SqlCommand(sSelect, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                SqlDataReader myDataReader = myCommand.ExecuteReader();
                FldCnt = myDataReader.FieldCount;


                // With no row the dictionary stays empty and "1" is still returned, so callers
                // must check Count to detect missing data.
                if (myDataReader.Read())
                {
                    for (int i = 0; i < FldCnt; i++)
                    {
                        string colValue = fnGetDataReaderValue(myDataReader, i);
                        string colName = fnGetDataReaderName(myDataReader, i);

                        // A repeated name, such as two unaliased columns with the same name from a
                        // join, returns a fixed message with the query text appended. dicRow keeps
                        // the columns added before the duplicate, and the reader and connection
                        // are left open on this path.
                        if (dicRow.ContainsKey(colName))
                        {
                            return "중복되는 컬럼명이 있습니다.(" + sSelect + ")";
                        }
                        else
                        {
                            dicRow.Add(colName, colValue);
                        }
                    }
                }

                myDataReader.Close();
                sqlConn.Close();

                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 다중 Row에 대한 Data를 가져와서
        /// List<Dictionary<Column명,Column값>> 로 리턴
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <param name="lstMultiColRow"></param>
        /// <param name="dbCommandTimeout"></param>
        /// <returns></returns>
        public static string fnGetMultiColRow(ref SqlConnection sqlConn, string sSelect, out List<Dictionary<string, string>> lstMultiColRow, string dbCommandTimeout)
        {
            // Assigned first so the out list exists even when the query fails. Only the first
            // result set of the query is read.
            lstMultiColRow = new List<Dictionary<string, string>>();
            try
            {
                SqlCommand myCommand = new SqlCommand(sSelect, sqlConn);
                myCommand.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                SqlDataReader myDataReader = myCommand.ExecuteReader();
                
                while (myDataReader.Read())
                {
                    // Each row gets its own dictionary, so every list element holds the full
                    // column set for that row, keyed by trimmed column name.
                    int FldCnt = myDataReader.FieldCount;
                    Dictionary<string, string> dicRow = new Dictionary<string, string>();

                    for (int i = 0; i < FldCnt; i++)
                    {
                        string colValue = fnGetDataReaderValue(myDataReader, i);
                        string colName = fnGetDataReaderName(myDataReader, i);

                        // A duplicate name is already present in the first row, so this returns
                        // before any row is added and the list stays empty. Unlike the single-row
                        // version, the message does not include the query.
                        if (dicRow.ContainsKey(colName))
                        {
                            return "중복되는 컬럼명이 있습니다.";
                        }
                        else
                        {
                            dicRow.Add(colName, colValue);
                        }
                    }

                    lstMultiColRow.Add(dicRow);
                }

                myDataReader.Close();
                sqlConn.Close();

                // Zero rows gives an empty list and status "1".
                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// DataSet으로 값을 리턴하기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <param name="dsObj"></param>
        /// <returns></returns>
        public static string fnGetDataSet(ref SqlConnection sqlConn, string sSelect, ref DataSet dsObj)
        {
            try
            {
                // A closed connection is opened and then left open afterwards, because Fill does
                // not close a connection it found open.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                // No timeout parameter exists here, so the adapter's select command keeps its
                // default timeout. Fill adds every result set to dsObj as tables named Table,
                // Table1 and so on. An existing table with the same name receives the new rows.
                SqlDataAdapter myAdapter = new SqlDataAdapter(sSelect, sqlConn);
                myAdapter.Fill(dsObj);

                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion -Select용 함수

        #region Transaction용 함수
        /// <summary>
        /// Transaction용 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="QueryList"></param>
        /// <returns></returns>
        public static string fnExecuteTransaction(ref SqlConnection sqlConn, List<string> QueryList,bool IsConnClose, string dbCommandTimeout)
        {
            string ReturnValue = string.Empty;

            // Command creation, Open and BeginTransaction sit outside the try, so their failures
            // throw to the caller instead of returning a message.
            SqlCommand cmd = sqlConn.CreateCommand();
            cmd.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

            if (sqlConn.State == ConnectionState.Closed)
                sqlConn.Open();
            // ReadUncommitted lets statements in this transaction read rows that other sessions
            // have not committed.
            SqlTransaction tran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);

            cmd.Connection = sqlConn;
            cmd.Transaction = tran;
            cmd.CommandType = System.Data.CommandType.Text;

            try
            {
                // Statements run in list order on one command object. The first failure stops the
                // loop and rolls back everything already run. For example, if the second of three
                // queries fails, the first is undone and the third never runs. An empty list
                // commits nothing and returns "1".
                foreach (string s in QueryList)
                {
                    cmd.CommandText = s;
                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
                ReturnValue = "1";
            }
            catch (Exception ex)
            {
                // If Rollback itself throws, that exception leaves the method after the finally
                // has run.
                tran.Rollback();
                ReturnValue = ex.Message;
            }
            finally
            {
                // With IsConnClose false the connection stays open after commit or rollback, ready
                // for further calls.
                if (sqlConn.State == System.Data.ConnectionState.Open )
                {
                    if (IsConnClose)
                        sqlConn.Close();
                }
            }

            return ReturnValue;
        }


        /// <param name="tran"></param>
        /// <param name="sCommand"></param>
        /// <param name="isWriteEventLog"> 1 or 0</param>
        /// <returns></returns>
        public static int fnTranExecuteCommand(ref SqlConnection sqlConn, ref SqlTransaction tran, string sCommand, string isWriteEventLog, string dbCommandTimeout)
        {
            try
            {
                // The connection must already be open with tran begun on it. A closed connection
                // cannot carry the caller's transaction, so it is reported as an error rather than
                // opened.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    throw new Exception("Connection Closed");
                }
                var command = new SqlCommand(sCommand, sqlConn);
                command.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                // SqlClient requires a command on a connection with a pending local transaction to
                // carry that transaction; without this assignment ExecuteNonQuery throws.
                command.Transaction = tran;
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Logs the server, database and command text only when isWriteEventLog is exactly
                // "1"; null or "0" skips the log.
                if (isWriteEventLog != null && isWriteEventLog == "1")
                {
                    string logMsg = "DbUtil>fnTranExecuteCommand Exception : \nServer : " + sqlConn.DataSource + "\nDatabase : " + sqlConn.Database + "\nCommand : " + sCommand;
                    EventLog.WriteEntry("AlriLiaApi", logMsg);
                }

                // The transaction is neither committed nor rolled back here. It stays pending for
                // the caller to end, for example with fnTranRollback.
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// SqlDataReader의 첫 번째 값만을 되돌리기 위한 함수
        /// </summary>
        /// <param name="sSelect"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static string fnTranGetScalarValue(ref SqlConnection sqlConn, ref SqlTransaction tran, string sSelect, string dbCommandTimeout)
        {
            try
            {
                if (sqlConn.State == ConnectionState.Closed)
                {
                    throw new Exception("Connection Closed");
                }
                var command = new SqlCommand(sSelect, sqlConn);
                command.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                command.Transaction = tran;
                var myDataReader = command.ExecuteReader();
                var strRetval = "";
                // Returns "" for both no row and a NULL first cell. Unlike fnGetScalarValue,
                // errors are thrown rather than returned.
                if (myDataReader.Read())
                {
                    strRetval = fnGetDataReaderValue(myDataReader, 0);
                }

                // The reader must be closed before the next command on this connection, because a
                // connection allows one open reader at a time unless the connection string enables
                // MARS.
                myDataReader.Close();
                return strRetval;
            }
            catch (Exception ex)
            {

                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// DataSet으로 값을 리턴하기 위한 함수
        /// </summary>
        /// <param name="sqlConn"></param>
        /// <param name="sSelect"></param>
        /// <param name="dsObj"></param>
        /// <returns></returns>
        public static string fnTranGetDataSet(ref SqlConnection sqlConn, ref SqlTransaction tran, string sSelect, ref DataSet dsObj, string dbCommandTimeout)
        {
            try
            {
                // Unlike the other Tran helpers, this one opens a closed connection instead of
                // raising an error. Failures come back as the returned message rather than an
                // exception.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                var command = new SqlCommand(sSelect, sqlConn);
                command.CommandTimeout = GetCommandTimeout(dbCommandTimeout);

                command.Transaction = tran;

                // Building the adapter from the prepared command carries its timeout and
                // transaction into Fill. Fill leaves an already-open connection open, so the
                // transaction stays usable.
                SqlDataAdapter myAdapter = new SqlDataAdapter(command);
                myAdapter.Fill(dsObj);

                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 트랜잭션을 Commit 시킨다.
        /// </summary>
        /// <param name="tran">한번 Commit 한 트랜잭션은 재사용할 수 없다.</param>
        public static void fnTranCommit(ref SqlTransaction tran)
        {
            // Dispose after Commit releases the transaction object. The connection stays open for
            // further work.
            tran.Commit();
            tran.Dispose();
        }


        /// <summary>
        /// 트랜잭션을 Commit 시킨다.
        /// </summary>
        /// <param name="tran">한번 Commit 한 트랜잭션은 재사용할 수 없다.</param>
        public static void fnTranCommit(ref SqlConnection sqlConn, ref SqlTransaction tran)
        {
            tran.Commit();
            tran.Dispose();
            // This overload also closes the connection, ending the session that carried the
            // transaction.
            sqlConn.Close();
        }

        /// <summary>
        /// 트랜잭션을 Rollback 시킨다.
        /// </summary>
        /// <param name="tran">한번 Rollback 한 트랜잭션은 재사용할 수 없다.</param>
        public static void fnTranRollback(ref SqlTransaction tran)
        {
            // Undoes every command run under tran and disposes it, leaving the connection open.
            tran.Rollback();
            tran.Dispose();
        }

        /// <summary>
        /// 트랜잭션을 Rollback 시킨다.
        /// </summary>
        /// <param name="tran">한번 Rollback 한 트랜잭션은 재사용할 수 없다.</param>
        public static void fnTranRollback(ref SqlConnection sqlConn, ref SqlTransaction tran)
        {
            tran.Rollback();
            tran.Dispose();
            // Closing here ends the session once the rollback is done.
            sqlConn.Close();
        }

        #endregion -Transaction용 함수

        #region - [timeout 시간 읽어오는 함수] -

        /// <summary>
        /// 문자열에서 timeout 시간 읽어오는 함수
        /// </summary>
        /// <param name="dbCommandTimeout"></param>
        /// <returns></returns>
        private static int GetCommandTimeout(string dbCommandTimeout)
        {
            // 30 is used when the string is null or not an integer. A parsed integer is used as it
            // is: "120" gives 120, " 45 " gives 45, and "1.5" falls back to 30. "0" gives 0, which
            // SqlCommand treats as no limit. A negative value such as "-5" makes the
            // CommandTimeout setter throw, and that error surfaces through each helper's own error
            // path.
            int _dbCommandTimeout = 30;
            if (dbCommandTimeout != null)
            {
                int _out = 0;
                if (int.TryParse(dbCommandTimeout, out _out))
                {
                    _dbCommandTimeout = _out;
                }
            }
            return _dbCommandTimeout;
        }        

        #endregion - [timeout 시간 읽어오는 함수] -
    }
}
