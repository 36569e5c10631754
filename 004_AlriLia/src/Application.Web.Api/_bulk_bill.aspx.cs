/*
 * Imports bills for the sinch_no in the request from an uploaded file. Page_Load logs the call,
 * runs SetDefaultData, marks the request type in m_sApiReqGubn and opens clsDocument on the shared
 * sqlConn. The finally block calls DisposeClass once BillBulkInsert returns or throws, including
 * the ThreadAbortException raised by Response.End.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class _bulk_bill : basePage
    {
        private clsDocument document;

        protected void Page_Load(object sender, EventArgs e)
        {
            WriteRequestLog("_bulk_bill.aspx");
            SetDefaultData();

            m_sApiReqGubn = "3"; //BulkInsert

            document = new clsDocument(sqlConn, Settings.MasterDbHost, Settings.MasterDbPort,
                Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName, Settings.SiteUrl, Settings.NtsId,
                Settings.NtsAgentUrl, Settings.TaxTmpImgPath, Settings.IsWritingEventLog, Settings.MailTemplatePath,
                Settings.UserDbTimeout, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd, Settings.LogFilePath,
                Settings.CreateTableScriptFile, Settings.SpScriptFilePath, Settings.DbSelectYn, Settings.DbSelectId,
                Settings.MailAgentUrl, Settings.DbCommandTimeout);

            try { BillBulkInsert(); }
            finally { document.DisposeClass(); }
        }

        private void BillBulkInsert()
        {
            if (Request.Files.Count > 0)
            {
                foreach (string file_key in Request.Files.AllKeys)
                {
                    // Only uploads whose field name is file_bulk, ignoring case and surrounding
                    // spaces, are imported.
                    if (file_key.Trim().ToLower() == "file_bulk")
                    {
                        ProcReturnInfo returnInfo = document.BillBulkInsert(m_hParamData.GetString("sinch_no"), Request.Files[file_key]);

                        if (returnInfo.IsError)
                        {
                            // On failure GoBack receives the message and the request ends. A
                            // success with gourl redirects, and a success without gourl falls
                            // through to the normal page output.
                            function.GoBack(returnInfo.ReturnMessage);
                            Response.End();
                            return;
                        }

                        if (m_hParamData.GetString("gourl").Trim() != "")
                        {
                            // Redirect with false does not end the request itself, so Response.End
                            // follows it.
                            Response.Redirect(m_hParamData.GetString("gourl"), false);
                            Response.End();
                            return;
                        }
                    }
                }
            }
        }
    }
}
