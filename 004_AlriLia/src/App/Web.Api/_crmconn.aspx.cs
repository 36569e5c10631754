/*
 * Answers a master-level connection-info request. Page_Load logs the request, loads the master
 * defaults, runs doCheckMasterAuth on auth and then dispatches on m_sMODE. Only GETCONNINFO writes
 * a reply; any other mode leaves the response empty.
 */
#region "2.6 MAIL, CRM, 세금계산서 연동시 접속정보 확인"
using System;
using System.Text;

using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class _crmconn : basePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //로그작성
            this.WriteRequestLog("_crmconn.aspx");
            SetMasterDefaultData();
            doCheckMasterAuth(ref auth);
            doExecuteCommand();
        }
        #region Method
        /// <summary>
        /// 실행하고자 하는 커맨드를 실행시킨다.
        /// </summary>
        private void doExecuteCommand()
        {
            // The mode is trimmed and upper-cased first, so " getconninfo" selects the same
            // branch.
            switch (m_sMODE.Trim().ToUpper())
            {
                case "GETCONNINFO":
                    this.procGetConnInfo();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Builds the XML reply by hand: RET is always OK, followed by four elements filled from
        /// Settings. The finished string is sent through xmlCmd.sendXmlData.
        /// </summary>
        private void procGetConnInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            sb.Append("<ALRILIA>\n");
            sb.Append(" <RET>OK</RET>\n");

            sb.Append(string.Format(" <Dhost>{0}</Dhost>", Settings.MasterDbHost));
            sb.Append(string.Format(" <Duser>{0}</Duser>", Settings.MasterDbUser));
            sb.Append(string.Format(" <Dpwd>{0}</Dpwd>", Settings.MasterDbPwd));
            sb.Append(string.Format(" <Dname>{0}</Dname>", Settings.MasterDbName));

            sb.Append("</ALRILIA>");

            xmlCmd.sendXmlData(sb.ToString());
        }
        #endregion
    }
}
#endregion
