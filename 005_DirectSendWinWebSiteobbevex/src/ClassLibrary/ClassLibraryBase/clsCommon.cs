/*
 * Holds table-name and code constants shared across the library, and builds SqlConnection objects
 * for a master database and a per-user database from separate connection parts. The Init methods
 * only construct connections and leave opening them to the caller. DisposeClass closes and
 * disposes whatever connections sit in the two protected fields. The static helpers map internal
 * document codes to a display name or a mail code, and return an empty string for any code they do
 * not match.
 */
using System;
using System.Data.SqlClient;
using System.Security.Permissions;

namespace DRABETRO.AlriLia.ClassLibrary
{
	public class clsCommon
	{
		public const string ACCOUNT_TABLE = "accountinfo";
		public const string CUSTOMER_TABLE = "customer";

		public const string DOC_MASTER_TABLE = "doclstmst";
		public const string DOC_SLAVE_TABLE = "doclstslv";

		public const string BUYDOC_MASTER_TABLE = "buydoclstmst";
		public const string BUYDOC_SLAVE_TABLE = "buydoclstslv";

		public const string DOC_NTSTAXINVOICE_TABLE = "ntstaxinvoice";
		public const string BUYDOC_NTSTAXINVOICE_TABLE = "buyntstaxinvoice";

		public const string ITEM_TABLE = "item";
		public const string STAMP_TABLE = "stamp";
		public const string CONSIGN_TABLE = "consignorinfo";
		public const string BUYCONSIGN_TABLE = "buyconsignorinfo";

		public const string MAIL_ATTACHMENT_TEMPLATE = "001";
		public const string MAIL_ATTACHMENT_TEMPLATE_0 = "001";
		public const string MAIL_ATTACHMENT_TEMPLATE_1 = "101";

		public const string MEMBER_INFO = "meminfo";

	    public const string SINCH_MASTER_TABLE = "sinchmst";

		public static readonly string API_KEY_PREFIX = "AlriLia";

        /// <summary>
        /// Nothing in this class assigns these fields, so DisposeClass releases them only if a
        /// derived class sets them.
        /// </summary>
        protected SqlConnection sqlMstConn;
        protected SqlConnection sqlMstDbConn;

		/// <summary>
		/// A null field is skipped, so this can be called with neither field set; the fields are
		/// not reset to null afterwards.
		/// </summary>
		public  void DisposeClass()
		{
			// 사용한 DB 연결을 종료
			if (sqlMstConn != null)
			{
				sqlMstConn.Close();
				sqlMstConn.Dispose();
			}
			if (sqlMstDbConn != null)
			{
				sqlMstDbConn.Close();
				sqlMstDbConn.Dispose();
			}
		}

        public SqlConnection InitMasterDbConn(string masterDbServer, string masterDbPort, string masterDbUser, string masterDbPwd, string masterDbName)
        {
            // 마스터 DB 연결정보 설정
            string loginDbServer = masterDbServer;
            // The port is appended only when it is not empty, 1433 or 0. For example, server db1
            // with port 1444 gives data source db1,1444, while port 1433 leaves plain db1. The
            // port is not trimmed here, unlike in InitUserDbConn.
            if (masterDbPort != "" && masterDbPort != "1433" && masterDbPort != "0")
            {
                loginDbServer = loginDbServer + "," + masterDbPort;
            }
            string sqlMstrConnIp = "user id=" + masterDbUser + ";password=" + masterDbPwd + ";initial catalog=" + masterDbName + ";data source=" + loginDbServer + ";connect timeout=30;";
            SqlConnection sqlMstrConn = new SqlConnection(sqlMstrConnIp);

            return sqlMstrConn;
        }

        public SqlConnection InitUserDbConn(UserDbInfo userDbInfo, string userDbTimeout)
        {
            string sDBPort = userDbInfo.UserDbServer;
            // Same port rule as InitMasterDbConn, but applied to the trimmed port, so " 1433 "
            // also leaves the server name unchanged.
            if (userDbInfo.UserDbPort.Trim() != "" && userDbInfo.UserDbPort.Trim() != "1433" && userDbInfo.UserDbPort.Trim() != "0")
            {
                sDBPort = sDBPort + "," + userDbInfo.UserDbPort.Trim();
            }
            string strDBTimeout = "30";
            // A null timeout falls back to 30 seconds, while an empty string is passed through as
            // given.
            if (userDbTimeout != null)
            {
                strDBTimeout = userDbTimeout;
            }
            string conn = "user id=" + userDbInfo.UserDbUser + ";password=" + userDbInfo.UserDbPwd + ";initial catalog=" + userDbInfo.UserDbName + ";data source=" + sDBPort + ";connect timeout=" + strDBTimeout;
            SqlConnection sqlUserConn = new SqlConnection(conn);

            return sqlUserConn;
        }

        public ProcReturnInfo InitProcReturnInfo()
        {
            ProcReturnInfo procResult = new ProcReturnInfo(false, false, "");
            return procResult;
        }

        public BillMailParam InitBillMailParam()
        {
            BillMailParam billMailParam = new BillMailParam();
            return billMailParam;
        }

        public UserInfo InitUserInfo()
        {
            UserInfo userInfo = new UserInfo();
            return userInfo;
        }


		// 전자세금계산서 발행시 문서구분 내부코드(숫자)에 대한 문서구분 명칭(글)을 리턴
		public static string GetDocGubnName(string sDocGubn)
		{
			string sDocGubnName = "";
			// Only the exact strings 1 to 4 match, so " 1" or null yields an empty string.
			switch (sDocGubn)
			{
				case "1": sDocGubnName = "세금계산서"; break;
				case "2": sDocGubnName = "계산서"; break;
				case "3": sDocGubnName = "입금표"; break;
				case "4": sDocGubnName = "거래명세서"; break;
			}
			return sDocGubnName;
		}

		// 문서활동 메일발송을 위한 공급자, 공급받는자 관점 문서코드를 리턴
		public static string GetDocMailCode(string sBuyGubn, string sDocState)
		{
			string sDocMailCode = "";
			// The state is trimmed and upper-cased before matching, and sBuyGubn is prefixed
			// unchanged. For example, sBuyGubn "1" with state " u " gives "103". Any other state
			// gives an empty string, and a null state throws from Trim.
			switch (sDocState.Trim().ToUpper())
			{
				case "N": sDocMailCode = sBuyGubn + "02"; break;  // 신규전송
				case "U": sDocMailCode = sBuyGubn + "03"; break;  // 수정전송
				case "D": sDocMailCode = sBuyGubn + "04"; break;  // 삭제전송
			}
			return sDocMailCode;
		}

	}

}
