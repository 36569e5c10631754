/*
 * Takes a bulk tax-bill spreadsheet upload. Page_Load logs the request, loads the request
 * defaults, marks the request as an API request, builds a clsDocument from the site settings and
 * then calls TaxBillBulkInsert. That method passes the uploaded part named "file_bulk", together
 * with the sinch_no and buy_gubn parameters, to clsDocument.TaxBillBulkInsert. The clsDocument is
 * disposed in a finally block, whether or not the insert throws.
 */
#region "3.7.1 TaxBill BulkInsert"
using System;
using System.Data;
using System.Text;

using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class _bulk_taxbill : basePage
    {
        /// <summary>
        /// Created for each request in Page_Load and disposed there; it stays null until
        /// SetDefaultData has run.
        /// </summary>
        clsDocument document = null;
        protected void Page_Load(object sender, EventArgs e)
        {
            //로그작성
            this.WriteRequestLog("_bulk_taxbill.aspx");
            SetDefaultData();
            //Api에서 사용된 요청건임으로 
            this.m_sApiReqGubn = "3";
            //class생성
            document = new clsDocument(sqlConn,
                Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName,
                Settings.SiteUrl, Settings.NtsId, Settings.NtsAgentUrl, Settings.TaxTmpImgPath,
                Settings.IsWritingEventLog, Settings.MailTemplatePath, Settings.UserDbTimeout,
                Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd,
                Settings.LogFilePath, Settings.CreateTableScriptFile, Settings.SpScriptFilePath,
                Settings.DbSelectYn, Settings.DbSelectId, Settings.MailAgentUrl, Settings.DbCommandTimeout);
            //세금계산서 대량엑셀 업로드
            try { this.TaxBillBulkInsert(); }
            finally { document.DisposeClass(); }
        }

        /// <summary>
        /// 세금계산서 엑셀 대량업로드
        /// </summary>
        private void TaxBillBulkInsert()
        {
            if (Request.Files.Count > 0) // 파일건수
            {
                foreach (string file in Request.Files.AllKeys)
                {
                    // Keys are compared after trimming and lower-casing, so " File_Bulk" also
                    // matches; a request without this key sends no response body from this page.
                    if (file.Trim().ToLower() != "file_bulk") continue;
                    ProcReturnInfo retTran = document.TaxBillBulkInsert(m_hParamData.GetString("sinch_no"), m_hParamData.GetString("buy_gubn"), Request.Files[file]);

                    if (retTran.IsError == true)
                    {
                        // On error, the message goes to function.GoBack with -1, and Response.End
                        // stops the page so no further keys are processed.
                        function.GoBack(retTran.ReturnMessage, -1);
                        Response.End();
                        return;
                    }
                    else
                    {
                        // With a blank gourl nothing is written here, and the loop moves on to any
                        // remaining keys.
                        if (m_hParamData.GetString("gourl").Trim() != "")
                        {
                            // The redirect is issued with endResponse false, and the response is
                            // then ended explicitly.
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
#endregion
