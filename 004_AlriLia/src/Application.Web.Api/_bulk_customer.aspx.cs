/*
 * Imports customers from an uploaded file field named file_bulk. Page_Load logs the call, runs
 * SetDefaultData, creates clsCustomer on the shared sqlConn and calls CustomerBulkInsert, which
 * passes the upload to BulkInsert. A failure goes back through GoBack with its message. A success
 * redirects to gourl when one is given, and otherwise the page renders normally.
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
    public partial class _bulk_customer : basePage
    {
        private clsCustomer customer;

        protected void Page_Load(object sender, EventArgs e)
        {
            WriteRequestLog("_bulk_customer.aspx");
            SetDefaultData();

            customer = new clsCustomer(sqlConn, Settings.IsWritingEventLog, Settings.DbCommandTimeout);

            CustomerBulkInsert();
        }

        private void CustomerBulkInsert()
        {
            if (Request.Files.Count > 0)
            {
                foreach (string file_key in Request.Files.AllKeys)
                {
                    // The field name match ignores case and surrounding spaces.
                    if (file_key.Trim().ToLower() == "file_bulk")
                    {
                        ProcReturnInfo returnInfo = customer.BulkInsert(Request.Files[file_key]);

                        if (returnInfo.IsError)
                        {
                            function.GoBack(returnInfo.ReturnMessage);
                            Response.End();
                            return;
                        }

                        if (m_hParamData.GetString("gourl").Trim() != "")
                        {
                            // Redirect with false leaves ending the request to the Response.End
                            // that follows it.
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
