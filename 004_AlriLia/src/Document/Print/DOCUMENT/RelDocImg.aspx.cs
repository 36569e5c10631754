/*
 * Builds the HTML image list for all documents related to an access key and writes it to the
 * response, which PrintDocument1 fetches over HTTP into its viewer. The flow matches PrintDocimg,
 * with four differences: it uses the related-document query, reduces color to red or blue, passes
 * the print flag through, and adds limitrow=5 to single-page documents. Exceptions are swallowed,
 * and the clsDocument instance is released in finally.
 */
using System;
using System.Linq;
using System.Web;
using DRABETRO.AlriLia.ClassLibrary;
using DRABETRO.CommonLibrary;
using System.Collections.Generic;
using System.Text;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class RelDocImg : basePage
    {
        private string m_sAccKey;
        private string m_sColor;
        private string m_sPage;
        private string m_sPrint;
        private string m_sDetailDisplay;
        private string m_limitrow;
        private clsDocument document;

        protected System.Web.UI.HtmlControls.HtmlGenericControl viewer;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                m_sAccKey = GetReqData("acckey").Trim();
                m_sColor = GetReqData("color").Trim();
                m_sPage = GetReqData("page").Trim();
                m_sPrint = GetReqData("print").Trim();
                m_sDetailDisplay = GetReqData("dp").Trim();
                m_limitrow = GetReqData("limitrow").Trim();

                // print defaults to "0" and dp to "1", so a request without them asks for print=0
                // and leaves detail pages visible.
                if (m_sPrint.Trim() == "")
                {
                    m_sPrint = "0";
                }
                if (m_sDetailDisplay.Trim() == "")
                {
                    m_sDetailDisplay = "1";
                }
                // Without an access key nothing is written.
                if (m_sAccKey == "")
                {
                    return;
                }

                string str명세서 = string.Empty;
                if (m_sDetailDisplay == "0")
                {
                    str명세서 = "style=\"display:none\"";
                }
                #region Document 얻기
                document = new clsDocument(Settings.MasterDbHost, Settings.MasterDbPort, Settings.MasterDbUser, Settings.MasterDbPwd,
                       Settings.MasterDbName, Settings.SiteUrl, Settings.NtsId, Settings.NtsAgentUrl, Settings.TaxTmpImgPath, Settings.IsWritingEventLog,
                       Settings.MailTemplatePath, Settings.UserDbTimeout, Settings.SmtpHost, Settings.SmtpUserName, Settings.SmtpUserPwd, Settings.LogFilePath, Settings.CreateTableScriptFile,
                       Settings.SpScriptFilePath, Settings.DbSelectYn, Settings.DbSelectId, Settings.MailAgentUrl, Settings.DbCommandTimeout);

                // Related documents come from GetRelDocListByAccKey, and an error result ends the
                // request with an empty body.
                ProcReturnInfo result = document.GetRelDocListByAccKey(m_sAccKey);
                if (result.IsError)
                {
                    return;
                }

                List<Dictionary<string, string>> listDoc = result.lstReturnValue;

                #region 이미지 URL 설정
                // Any color other than red, including an empty one, becomes blue, so DocImg.aspx
                // always receives one of these two values.
                if (m_sColor != "red")
                {
                    m_sColor = "blue";
                }
                string imgUrl = Settings.SiteUrl;

                if (imgUrl.Trim().EndsWith("/") == false)
                {
                    imgUrl += "/";
                }

                // print is URL-encoded because it comes straight from the request; color needs no
                // encoding after the normalization above.
                imgUrl += "DocImg.aspx?color=" + m_sColor + "&print=" + HttpUtility.UrlEncode(m_sPrint);
                #endregion

                StringBuilder div = new StringBuilder();
                for (int inx = 0; inx < listDoc.Count; inx++)
                {
                    Dictionary<string, string> docList = listDoc[inx];
                    if (docList["doc_gubn"].Trim() != "4")
                    {
                        #region 1page 무조껀 출력
                        div.Append("<div id=\"doc_" + docList["doc_gubn"].Trim() + "_" + docList["dockey"].Trim() + "_1\">");

                        string img = "<img src=\"" + imgUrl + "&acckey=" + docList["acckey"].Trim();
                        string page = "&page=1";
                        // Single-page documents always request page 1 with limitrow=5, whatever
                        // page or limitrow the caller sent.
                        string limitrow = "&limitrow=5";

                        string end = "\" /><br><br>";

                        div.Append(img + page + limitrow + end);

                        div.Append("</div>");
                        #endregion
                    }
                    else
                    {
                        #region 세금계산서 상세 page 계산
                        int item_cnt = int.Parse(docList["item_cnt"].Trim());
                        int reportPageCnt = 1;

                        // The first page holds 25 items and each later page 31; for example,
                        // item_cnt 87 gives 62/31 = 2 full pages with remainder 0, so 3 pages.
                        if (item_cnt > 25)
                        {
                            int reportInitCnt = (item_cnt - 25) / 31;
                            int reportRemainCnt = (item_cnt - 25) % 31;

                            reportPageCnt += reportInitCnt;
                            if (reportRemainCnt > 0)
                            {
                                reportPageCnt = reportPageCnt + 1;
                            }
                        }
                        #endregion

                        for (int jnx = 1; jnx <= reportPageCnt; jnx++)
                        {
                            // Each tax invoice page gets its own div whose id ends in the page
                            // number, and the div carries the hidden style when dp is 0.
                            div.Append("<div id=\"doc_" + docList["doc_gubn"].Trim() + "_" + docList["dockey"].Trim() + "_" + jnx.ToString() + "\" " + str명세서 + ">");
                            div.Append("<img src=\"" + imgUrl + "&acckey=" + docList["acckey"].Trim() + "&page=" + jnx.ToString() + "\" /><br><br>");
                            div.Append("</div>");
                        }
                    }
                }
                Response.Write(div.ToString());
                #endregion
            }
            catch { }
            finally
            {
                // This release runs whether or not an exception occurred; document is null when
                // the key was empty or construction failed.
                if (document != null)
                {
                    document.DisposeClass();
                }
            }
        }
    }
}
