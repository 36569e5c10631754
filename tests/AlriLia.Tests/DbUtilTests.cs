/*
 * Runs DbUtil's static helpers directly against the SQL Server database of one contract and checks
 * both their return strings and what ends up in the item table. Each test takes a fresh connection
 * from UserDb and passes it by ref, so a helper may open, keep or replace it. The static contract
 * is shared by all five tests, so rows inserted by one test stay in the same database for the
 * others. The tests that count rows therefore use item names that no other test inserts.
 */
using System.Data;
using System.Data.SqlClient;
using DRABETRO.AlriLia.ClassLibrary;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// 프로그램의 데이터 계층(DbUtil)을 띄워 둔 SQL Server(대리 서버)의 계약 DB 에 대고 돌린다.
    /// </summary>
    public class DbUtilTests
    {
        /// <summary>
        /// This is built once, when the class is first used. Every test in this class then works in
        /// the same contract database.
        /// </summary>
        private static readonly Contract contract = Site.NewContract();

        private static SqlConnection UserDb()
        {
            // The catalog name is tax followed by the contract's SinchNo, so each connection
            // reaches only this contract's database.
            return new SqlConnection("user id=sa;password=alrilia;initial catalog=tax" + contract.SinchNo + ";data source=127.0.0.1;connect timeout=30");
        }

        [Fact]
        public void ExecuteCommand_ThenIdentityOnSameConnection_GivesNewKey()
        {
            SqlConnection conn = UserDb();
            // @@IDENTITY is scoped to the session. If fnExecuteCommand had closed or swapped the
            // connection, the next query would see NULL. ISNULL would then turn that into -1,
            // which the assertion below rejects.
            DbUtil.fnExecuteCommand(ref conn, "INSERT INTO item (item, detail, price) VALUES ('볼펜', '검정', 1000)", false, null);
            string tid = DbUtil.fnGetScalarValue(ref conn, "SELECT ISNULL(@@IDENTITY,-1)", false, "0", null);

            Assert.NotEqual("-1", tid);
            // Reading the row back by that key proves the value is the tid of the row just
            // inserted.
            Assert.Equal("볼펜", DbUtil.fnGetScalarValue(ref conn, "SELECT item FROM item WHERE tid = " + tid, "0", null));
        }

        [Fact]
        public void GetDataSet_TwoSelectsInOneBatch_FillsTwoTables()
        {
            SqlConnection conn = UserDb();
            DataSet ds = new DataSet();

            // fnGetDataSet answers "1" on success. The batch holds two SELECTs with no separator,
            // and each result set becomes its own table, so the second one sits at index 1.
            Assert.Equal("1", DbUtil.fnGetDataSet(ref conn, "SELECT 1 AS a SELECT 'x' AS b, 2 AS c", ref ds));
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("x", ds.Tables[1].Rows[0]["b"].ToString());
        }

        [Fact]
        public void GetSingleRow_AnswersZeroForNoRowAndTheMessageForABadStatement()
        {
            SqlConnection conn = UserDb();
            string[] row = new string[0];

            // A valid query that matches no row gives "0". A failing statement returns the
            // server's error text instead, and that text names the unknown column.
            Assert.Equal("0", DbUtil.fnGetSingleRow(ref conn, "SELECT tid FROM item WHERE tid = -5", ref row, null));
            string bad = DbUtil.fnGetSingleRow(ref conn, "SELECT nocolumn FROM item", ref row, null);
            Assert.Contains("nocolumn", bad);
        }

        [Fact]
        public void ExecuteTransaction_OnAnOpenConnection_RunsTheQueries()
        {
            SqlConnection conn = UserDb();
            DataSet ds = new DataSet();
            DbUtil.fnGetDataSet(ref conn, "SELECT 1 AS a", ref ds);  // 연결을 열어 둔 채 돌아온다.

            // The connection is already open here. A count of exactly one afterwards shows that
            // the transaction's insert was committed.
            Assert.Equal("1", DbUtil.fnExecuteTransaction(ref conn, new System.Collections.Generic.List<string> { "INSERT INTO item (item) VALUES ('열린연결품목')" }, true, null));
            Assert.Equal("1", DbUtil.fnGetScalarValue(ref conn, "SELECT COUNT(*) FROM item WHERE item = '열린연결품목'", "0", null));
        }

        [Fact]
        public void TranExecuteCommand_RolledBack_LeavesNoRow()
        {
            SqlConnection conn = UserDb();
            conn.Open();
            SqlTransaction tran = conn.BeginTransaction();
            // The insert runs inside the transaction begun on the open connection, and
            // fnTranRollback then undoes it.
            DbUtil.fnTranExecuteCommand(ref conn, ref tran, "INSERT INTO item (item) VALUES ('롤백품목')", "0", null);
            DbUtil.fnTranRollback(ref conn, ref tran);

            // A second connection checks only what was committed, whatever state the rollback
            // leaves conn in.
            SqlConnection check = UserDb();
            Assert.Equal("0", DbUtil.fnGetScalarValue(ref check, "SELECT COUNT(*) FROM item WHERE item = '롤백품목'", "0", null));
        }
    }
}
