/*
 * Sends the signed XML of one document as a file download. Page_Load reads acckey and opens
 * clsDocument with the master database and site settings. It then looks up issue_id through
 * GetDocInfoByAccKey, fetches the signed XML for that issue_id and writes it as issue_id.xml.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class XmlDocDownload : basePage
    {
        private string accKey;
        private clsDocument document;

        protected void Page_Load(object sender, EventArgs e)
        {
            accKey = GetReqData("acckey").Trim();

            document = new clsDocument(Settings.MasterDbHost, Settings.MasterDbPort,
                Settings.MasterDbUser, Settings.MasterDbPwd, Settings.MasterDbName,
                Settings.SiteUrl, Settings.NtsId, Settings.NtsAgentUrl, Settings.TaxTmpImgPath,
                Settings.IsWritingEventLog, Settings.MailTemplatePath, Settings.UserDbTimeout,
                Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd, Settings.LogFilePath,
                Settings.CreateTableScriptFile, Settings.SpScriptFilePath, Settings.DbSelectYn,
                Settings.DbSelectId, Settings.MailAgentUrl, Settings.DbCommandTimeout);

            ProcReturnInfo returnInfo = document.GetDocInfoByAccKey(accKey);

            // If either lookup fails, the method just returns, leaving the page's normal output as
            // the response.
            if (returnInfo.IsError) return;

            Dictionary<string, string> dicDocInfo = returnInfo.dicReturnValue;

            // A reply without issue_id throws KeyNotFoundException.
            string issue_id = dicDocInfo["issue_id"].Trim();

            returnInfo = document.GetSignedXmlDocument(issue_id);

            if (returnInfo.IsError) return;

            string xmlString = returnInfo.ReturnValue as string;

            // Clear drops any buffered output so that only the XML is sent, and Response.End keeps
            // the page from appending its markup.
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + issue_id + ".xml");
            Response.ContentType = "application/download";

            Response.Write(xmlString);
            Response.End();
        }        
    }
}
