/*
 * Stores and reads option settings in the option_config table, keyed by cmd, sinch_no and mngid.
 * Page_Load logs the request, loads request data and dispatches on the mode. Queries are built as
 * text, with each value passed through MySqlHelper.EscapeString, and run through DbUtil on the
 * page's sqlConn. OPTION_INSERT replaces a setting by deleting any row with the same key and
 * inserting a new one. OPTION_CMD reads back msg, used and mngid for a cmd and sinch_no. Both
 * reply OK with a list, which stays empty when the required keys are blank.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    /// <summary>
    /// 옵션정보
    /// </summary>
    public partial class _option : basePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                WriteRequestLog("_option.aspx");
                SetDefaultData();
                doExecuteCommand();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // The FAIL reply still carries an empty list, matching the list-typed replies of
                // the handlers.
                ArrayList arrlist = new ArrayList();
                xmlCmd.sendResponse("FAIL", ex.Message, arrlist, "");
            }
        }

        private void doExecuteCommand()
        {
            // The mode is trimmed and upper-cased. An unknown mode gets no reply from here.
            switch (m_sMODE.Trim().ToUpper())
            {
                case "OPTION_INSERT":
                    procOPTION_INSERT();
                    break;
                case "OPTION_CMD":
                    procOPTION_CMD();
                    break;
            }
        }
        private void procOPTION_INSERT()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            ArrayList arrlist = new ArrayList();
            // cmd, sinch_no and mng_id must all be non-blank after trimming. Otherwise nothing is
            // written, and an OK reply with an empty list is sent.
            if (m_hParamData.GetString("cmd").Trim() != "" && m_hParamData.GetString("sinch_no").Trim() != "" && m_hParamData.GetString("mng_id").Trim() != "") {
                string sinch_no = MySqlHelper.EscapeString(m_hParamData.GetString("sinch_no").Trim());
                string mng_id = MySqlHelper.EscapeString(m_hParamData.GetString("mng_id").Trim());
                string cmd = MySqlHelper.EscapeString(m_hParamData.GetString("cmd").Trim());
                // msg is URL-decoded before trimming and escaping, so an encoded value such as
                // a%20b is stored as "a b".
                string msg = MySqlHelper.EscapeString(HttpUtility.UrlDecode(m_hParamData.GetString("msg")).Trim());
                // Unlike the three key values, used is not checked for being blank.
                string used = MySqlHelper.EscapeString(m_hParamData.GetString("used").Trim());

                #region 환경설정 조회
                StringBuilder SBQuery = new StringBuilder();
                SBQuery.AppendFormat(@" select msg, used, mngid from option_config where cmd='{0}' and sinch_no='{1}' and mngid='{2}'", cmd, sinch_no, mng_id);
                DataSet ds = new DataSet();
                DbUtil.fnGetDataSet(ref sqlConn, SBQuery.ToString(), ref ds);
                // Any existing row for the same cmd, sinch_no and mngid is deleted first. After
                // the insert, that key holds one row with the new msg and used values.
                if (ds.Tables != null && ds.Tables[0].Rows.Count > 0)
                {
                    //삭제 처리
                    SBQuery = new StringBuilder();
                    SBQuery.AppendFormat(@"delete from option_config ");
                    SBQuery.Append(String.Format(@"where cmd='{0}' and sinch_no='{1}' and mngid='{2}' ", cmd, sinch_no, mng_id));
                    DbUtil.fnExecuteCommand(ref sqlConn, SBQuery.ToString());
                }
                #endregion

                #region 환경설정 등록
                SBQuery = new StringBuilder();
                SBQuery.AppendFormat(@"insert into option_config (sinch_no, mngid, cmd, msg, used) ");
                SBQuery.Append(String.Format(@"values ('{0}', '{1}', '{2}', ", sinch_no, mng_id, cmd));
                SBQuery.Append(String.Format(@"'{0}', '{1}' ) ", msg, used));
                // intRet is the affected row count. Zero or less marks the result as an error and
                // keeps the query in SqlQuery before doCheckError is called.
                int intRet = DbUtil.fnExecuteCommand(ref sqlConn, SBQuery.ToString());
                if (intRet <= 0)
                {
                    PRInfo.IsError = true;
                    PRInfo.ReturnMessage = "다이렉트빌 환경설정 등록 도중 오류가 발생했습니다.";
                    PRInfo.SqlQuery = SBQuery.ToString();
                }
                #endregion
                // An empty hashtable is added, so the OK reply has one entry whenever the insert
                // path ran.
                DRABETRO.CommonLibrary.drabetroHashtable htReturn = new DRABETRO.CommonLibrary.drabetroHashtable();
                arrlist.Add(htReturn);
                doCheckError(ref PRInfo);
            }
            xmlCmd.sendResponse("OK", "", arrlist, "");
        }
        private void procOPTION_CMD()
        {
            ProcReturnInfo PRInfo = new ProcReturnInfo();
            ArrayList arrlist = new ArrayList();
            // The lookup filters by cmd and sinch_no only; mngid comes back as a column rather
            // than serving as a filter.
            if (m_hParamData.GetString("cmd").Trim() != "" && m_hParamData.GetString("sinch_no").Trim() != "")
            {
                string cmd = MySqlHelper.EscapeString(m_hParamData.GetString("cmd"));
                string sinch_no = MySqlHelper.EscapeString(m_hParamData.GetString("sinch_no"));

                #region 환경설정 CMD(On/Off) 조회
                StringBuilder SBQuery = new StringBuilder();
                SBQuery.AppendFormat(@" select msg, used, mngid from option_config where cmd='{0}' and sinch_no='{1}'", cmd, sinch_no);
                DataSet ds = new DataSet();
                string dbgStatus = DbUtil.fnGetDataSet(ref sqlConn, SBQuery.ToString(), ref ds);
                // Success needs DbUtil to return status "1" and exactly one row. Zero rows or
                // several rows mark PRInfo as an error.
                if (dbgStatus.Trim() != "1" || ds.Tables[0].Rows.Count != 1)
                {
                    PRInfo.IsError = true;
                    PRInfo.ReturnMessage = "다이렉트 환경설정 CMD 조회중 오류가 발생했습니다.";
                    PRInfo.SqlQuery = SBQuery.ToString();
                }

                PRInfo.Result = true;
                PRInfo.ReturnValue = ds.Tables[0].Rows;
                DataRow dr = ds.Tables[0].Rows[0];
                #endregion
                drabetroHashtable htReturn = new drabetroHashtable();
                // The row's msg, mngid and used values are copied into the reply hashtable under
                // the same names.
                htReturn.Add("msg", ds.Tables[0].Rows[0]["msg"]);
                htReturn.Add("mngid", ds.Tables[0].Rows[0]["mngid"]);
                htReturn.Add("used", ds.Tables[0].Rows[0]["used"]);
                arrlist.Add(htReturn);
                doCheckError(ref PRInfo);
            }
            xmlCmd.sendResponse("OK", "", arrlist, "");
        }
    }
}
