/*
 * Opens a tax invoice by its access key and renders it for viewing, with a second path that
 * exports it as a PDF. On the first request, Page_Load reads the key and runs a fixed chain of
 * steps. Each step POSTs form parameters through GetRequest to pages under Settings.SiteUrl and
 * reads the XML or HTML reply. GetDocState stores the results in hidden inputs and checkboxes,
 * which later steps read, so the order matters. The hidden inputs round-trip with the form, so
 * btnPlaceHolder_Click can rebuild the document from acckey, print_issue_id and print_msg1 without
 * fetching it again.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Net;
using System.IO;
using System.Text;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    /// <summary>
    /// ViewDocument1에 대한 요약 설명입니다.
    /// 문서보기 처리페이지 입니다.
    /// IE용 입니다.
    /// </summary>
    public partial class ViewDocument1 : basePage
    {
        protected HtmlImage imgTitle;
        protected HtmlInputCheckBox chkViewMain;
        protected HtmlInputCheckBox chkViewDetail;

        protected HtmlGenericControl viewer;        //문서뷰어
        protected HtmlGenericControl ntsMsg;        //국세청 전송 결과 메세지
        protected HtmlGenericControl fileList;      //첨부파일
        protected HtmlGenericControl taxaspemail;
        protected System.Web.UI.WebControls.Label lblSystemEmail;
        protected HtmlImage btnAgreement;       //승인버튼
        protected HtmlImage btnReject;          //거부버튼
        protected HtmlImage btnPrint;           //출력
        protected HtmlImage btnPdfDownload;     //PDF다운로드

        protected HtmlForm fmprint;
        /// <summary>
        /// These hidden inputs carry the document state through the postback. GetDocState and
        /// BindNtsList fill them on the first load, and btnPlaceHolder_Click reads them back later.
        /// </summary>
        protected HtmlInputHidden acckey;
        protected HtmlInputHidden read_state;
        protected HtmlInputHidden proc_state;
        protected HtmlInputHidden NTS_return_state;
        protected HtmlInputHidden NTS_process_statuscode;
        protected HtmlInputHidden NTS_create_time;
        protected HtmlInputHidden NTS_procresult_time;
        protected System.Web.UI.WebControls.Button btnPlaceHolder;
        protected HtmlInputHidden print_msg1;
        protected HtmlInputHidden print_issue_id;
        

        /// <summary>
        /// Runs the load chain only on the first request. On a postback the hidden fields already
        /// hold their values, so only the button handler runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Form values take priority over the query string, and a missing key gives an
                // empty string rather than null.
                acckey.Value = GetReqData("acckey");

                try
                {
                    // GetDocState must run before the bind steps, because BindDocImgList reads
                    // chkViewDetail, BindNtsList reads the NTS_* fields, and DisplayButtons reads
                    // read_state and proc_state.
                    AcceptDocument();                   //serial 받음
                    GetDocState();                      //serial로 세금계산서 정보 가져옴
                    BindDocImgList();                   //문서목록 출력
                    BindNtsList();                      //국세청 결과 메세지
                    BindAttachFileList();               //첨부파일
                    DisplayButtons();                   //버튼 출력
                }
                catch (Exception ex)
                {
                    // Any failure in the chain ends here, including a missing XML node, an empty
                    // reply from GetRequest that makes LoadXml throw, or an access key shorter
                    // than seven characters. The message is shown to the user and the window is
                    // closed.
                    JavaScriptLib.ViewMsgAndClose(this, ex.Message);
                }
            }
        }

        protected string GetWebPageHtml(string url)
        {
            WebClient wc = new WebClient();
            Stream udtStream = wc.OpenRead(url);
            StreamReader sr = new StreamReader(udtStream, Encoding.Default);
            string js = sr.ReadToEnd();
            return js;
        }
        #region PDF 생성 관련 소스
        /// <summary>
        /// Streams a landscape A4 PDF with 5-point margins holding only the given table, served as
        /// a file download. Response.End stops the page, so no page HTML follows the PDF bytes.
        /// </summary>
        public void CreatePDF(string docname, PdfPTable table)
        {

            try
            {
                Response.ContentType = "application/pdf";
                // docname becomes the download file name, for example "X" gives "X.pdf".
                Response.AddHeader("content-disposition", string.Format("attachment;filename={0}.pdf", docname));
                Response.Cache.SetCacheability(HttpCacheability.NoCache);

                Document pdfDoc = new Document(PageSize.A4.Rotate(), 5f, 5f, 5f, 5f);

                HtmlWorker htmlWorker = new HtmlWorker(pdfDoc);
                // The writer must be bound to the output stream before Open, or the document has
                // nowhere to write.
                PdfWriter.GetInstance(pdfDoc, Response.OutputStream);

                pdfDoc.Open();

                pdfDoc.Add(table);

                pdfDoc.Close();
                Response.Write(pdfDoc);
                Response.End();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// 세금계산서 serial key를 받음
        /// </summary>
        private void AcceptDocument()
        {
            // Registers the access key with _document.aspx. Only the RET node is checked, and any
            // value other than "OK" raises error 001.
            drabetroHashtable param = new drabetroHashtable();
            param.Add("mode", "ACCEPT_ACCKEY");
            param.Add("acckey", acckey.Value.Trim());
            string strResult = GetRequest("_document.aspx", param);

            XmlDocument docResult = new XmlDocument();
            docResult.LoadXml(strResult);
            // SelectSingleNode returns null when the node is absent, so reading InnerText throws
            // and the error reaches Page_Load's catch.
            string error_code = docResult.SelectSingleNode("/ALRILIA/RET").InnerText.Trim();
            string error_msg = docResult.SelectSingleNode("/ALRILIA/MSG").InnerText.Trim();
            if (error_code != "OK")
            {
                throw new System.Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(001)");
            }
        }

        /// <summary>
        /// serial로 세금계산서 정보 가져옴
        /// </summary>
        private void GetDocState()
        {
            // Fetches the document's status columns and copies them into hidden fields, the title
            // image and the view checkboxes.
            drabetroHashtable param = new drabetroHashtable();
            param.Add("mode", "GETDOCSTATE_ACCKEY");
            param.Add("acckey", acckey.Value.Trim());

            //_document.aspx페이지에서 국세청 전송 상태, 정보 확인
            string strResult = GetRequest("_document.aspx", param);

            XmlDocument docResult = new XmlDocument();
            docResult.LoadXml(strResult);
            string error_code = docResult.SelectSingleNode("/ALRILIA/RET").InnerText.Trim();
            string error_msg = docResult.SelectSingleNode("/ALRILIA/MSG").InnerText.Trim();
            if (error_code != "OK")
            {
                throw new System.Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(001)");
            }

            // Every COLUMN read here must exist, or the NullReferenceException aborts the load.
            read_state.Value = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='read_state']").InnerText.Trim();
            proc_state.Value = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='proc_state']").InnerText.Trim();
            NTS_return_state.Value = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='return_state']").InnerText.Trim();
            NTS_process_statuscode.Value = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='failreson_statuscode']").InnerText.Trim();
            NTS_create_time.Value = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='create_time']").InnerText.Trim();
            NTS_procresult_time.Value = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='procresult_time']").InnerText.Trim();
            string taxasp_email = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='taxasp_email']").InnerText.Trim();
            // issue_id is the one optional column. If it is absent, print_issue_id keeps its prior
            // value and btnPlaceHolder_Click falls back to the URL for the file name.
            try
            {
                print_issue_id.Value = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='issue_id']").InnerText.Trim();
            }
            catch { }

            // The system email block is shown only when taxasp_email is non-blank.
            if (taxasp_email.Trim() != "")
            {
                taxaspemail.Visible = true;
                lblSystemEmail.Text = taxasp_email;
            }
            else
            {
                taxaspemail.Visible = false;
            }
            // doc_gubn selects the title image, for example "4" gives images/view_title_4.gif.
            // Value "1" checks the main view and "4" checks the detail view; any other value
            // leaves both checkboxes as the markup set them.
            System.String NTS_doc_gubn = docResult.SelectSingleNode("/ALRILIA/COLUMN[@NAME='doc_gubn']").InnerText.Trim();
            imgTitle.Src = "images/view_title_" + NTS_doc_gubn + ".gif";
            if (NTS_doc_gubn == "1")
            {
                chkViewMain.Checked = true;
            }
            if (NTS_doc_gubn == "4")
            {
                chkViewDetail.Checked = true;
            }
        }

        /// <summary>
        /// 문서목록(상세 or 간이) 출력
        /// </summary>
        private void BindDocImgList()
        {
            // Asks RelDocImg.aspx for the document body as HTML and places it in the viewer.
            drabetroHashtable param = new drabetroHashtable();
            param.Add("acckey", acckey.Value.Trim());
            // dp=1 requests the detail layout and dp=0 the simple one, based on the checkbox set
            // in GetDocState.
            if (chkViewDetail.Checked)
            {
                param.Add("dp", "1");           //상세
            }
            else
            {
                param.Add("dp", "0");           //간이
            }
            // Only the seventh character (index 6) of the key is checked. For a key such as
            // "ABCDEF1…", color=red is sent; for any other character, no color parameter is sent
            // at all.
            if (acckey.Value.Trim().Substring(6, 1) == "1")
            {
                param.Add("color", "red");
            }
            //RelDocImg.aspx페이지에서 문서목록 모니터상에 출력해줌
            string strResult = GetRequest("RelDocImg.aspx", param);
            // The reply is inserted unchanged. A failed request yields "" and an empty viewer,
            // with no exception.
            viewer.InnerHtml = strResult;
        }

        /// <summary>        
        /// 국세청 결과 메세지 출력
        /// </summary>
        private void BindNtsList()
        {
            // This local builder hides the ntsMsg field, which is why the control is reached
            // through this.ntsMsg at the end.
            StringBuilder ntsMsg = new StringBuilder();
            ntsMsg.Append("<div id='ntsMsgText' style='width: 652px;text-align:left'>");

            string create_time = "";
            // Both timestamps are parsed in the server culture and cut to the yyyy.MM.dd form. An
            // empty value leaves the text blank, and an unparsable one throws into Page_Load.
            if (!String.IsNullOrEmpty(NTS_create_time.Value))
            {
                DateTime dt = DateTime.Parse(NTS_create_time.Value);
                create_time = dt.ToString("yyyy.MM.dd");
            }

            string procresult_time = "";
            if (!String.IsNullOrEmpty(NTS_procresult_time.Value))
            {
                DateTime dt = DateTime.Parse(NTS_procresult_time.Value);
                procresult_time = dt.ToString("yyyy.MM.dd");
            }

            // These four checks are independent ifs, not else-ifs. An empty return state gives the
            // temporary message. A non-empty state with no status code gives the in-progress
            // message. When the state is "3" and the code is empty, both the in-progress and
            // failure checks match, so both texts are appended and print_msg1 ends with the
            // failure text. Any other state that has a code matches nothing.
            if (NTS_return_state.Value == "")
            {
                print_msg1.Value = "* 이 전자세금계산서는 아직 국세청 발행되지 않은 임시 세금계산서 입니다.";
                ntsMsg.Append(print_msg1.Value);
            }
            if (NTS_return_state.Value != "" && NTS_process_statuscode.Value == "")
            {
                print_msg1.Value = "<b>* 이 전자세금계산서는 " + create_time + " 에 발행되었으며, 현재 국세청 전송이 진행 중입니다.</b>";
                ntsMsg.Append(print_msg1.Value);
            }
            if (NTS_return_state.Value == "3" && NTS_process_statuscode.Value == "SUC001")
            {
                // The screen text adds an XML download link. The key is JavaScript-escaped, then
                // URI-escaped, then attribute-encoded, which keeps it valid inside both the JS
                // string and the href.
                print_msg1.Value = "<font color='blue'><b>* 이 전자세금계산서는  " + create_time + "  에 발행되었으며, 국세청 전송에 성공했습니다.<a href=\"javascript:DownloadXmlDocument('" + HttpUtility.HtmlAttributeEncode(Uri.EscapeDataString(HttpUtility.JavaScriptStringEncode(acckey.Value))) + "')\">(XML 원본문서 다운로드)</a></b></font>";
                ntsMsg.Append(print_msg1.Value);
                // print_msg1 is then replaced with the plain wording, since the PDF prints this
                // value as raw text.
                print_msg1.Value = "* 이 전자세금계산서는  " + create_time + "  에 발행되었으며, 국세청 전송에 성공했습니다.";
            }
            if (NTS_return_state.Value == "3" && NTS_process_statuscode.Value != "SUC001")
            {
                ntsMsg.Append("<font color='red'><b>* 이 전자세금계산서는 국세청 전송이 실패 했습니다. 발행처에 문의 해 주시기 바랍니다.</b></font>");
                print_msg1.Value = "* 이 전자세금계산서는 국세청 전송이 실패 했습니다. 발행처에 문의 해 주시기 바랍니다.";
            }
            // The closing tags are added even when no branch matched, so the div is always well
            // formed.
            ntsMsg.Append("<p>");
            ntsMsg.Append("</div>");

            this.ntsMsg.InnerHtml = ntsMsg.ToString();
        }

        /// <summary>
        /// 첨부파일
        /// </summary>
        private void BindAttachFileList()
        {
            // Lists the attachments returned for the key. A non-OK result raises error 002.
            drabetroHashtable param = new drabetroHashtable();
            param.Add("mode", "SELECTATTACHFILE_ACCKEY");
            param.Add("acckey", acckey.Value.Trim());
            string strResult = GetRequest("_document.aspx", param);

            XmlDocument docResult = new XmlDocument();
            docResult.LoadXml(strResult);
            string error_code = docResult.SelectSingleNode("/ALRILIA/RET").InnerText.Trim();
            string error_msg = docResult.SelectSingleNode("/ALRILIA/MSG").InnerText.Trim();
            if (error_code != "OK")
            {
                throw new System.Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(002)");
            }
            // With zero rows, the builder stays empty and the control is cleared, with no header
            // table.
            XmlNodeList docRows = docResult.SelectNodes("/ALRILIA/DT/ROW");
            StringBuilder fileList = new StringBuilder();
            if (docRows.Count > 0)
            {
                fileList.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" align=\"center\">");
                fileList.Append("   <tr>");
                fileList.Append("       <td style=\"padding-bottom:15px;\"><img src=\"images/file.gif\" width=\"89\" height=\"16\"></td>");
                fileList.Append("   </tr>");
            }
            for (int i = 0; i < docRows.Count; i++)
            {
                // Each row must have filename and acc_key cells, or the loop throws.
                string filename = docRows[i].SelectSingleNode("C[@NAME='filename']").InnerText.Trim();
                string acc_key = docRows[i].SelectSingleNode("C[@NAME='acc_key']").InnerText.Trim();

                fileList.Append("<tr>");
                fileList.Append("    <td width=\"520\" height=\"25\" background=\"images/filebox.gif\">");
                fileList.Append("        <table cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
                fileList.Append("	        <tr>");
                // The filename is HTML-encoded for display. Both the name link and the button call
                // DownloadFile with the row's acc_key.
                fileList.Append("		        <td style=\"font-size:12px; color:#555555; padding-left:10px; padding-top:4px;\"><a href=\"javascript:DownloadFile('" + acc_key + "')\"><b>" + HttpUtility.HtmlEncode(filename) + "</b></a></td>");
                fileList.Append("	        </tr>");
                fileList.Append("        </table>");
                fileList.Append("    </td>");
                fileList.Append("    <td style=\"padding-left:17px;\"><a href=\"javascript:DownloadFile('" + acc_key + "')\"><img src=\"images/button.gif\" width=\"56\" height=\"19\"></a></td>");
                fileList.Append("</tr>");
                fileList.Append("<tr>");
                fileList.Append("    <td height=\"8\" colspan=\"2\"></td>");
                fileList.Append("</tr>");
            }
            // Closes the outer table only when the opening markup was written above.
            if (docRows.Count > 0)
            {
                fileList.Append("</table>");
            }

            this.fileList.InnerHtml = fileList.ToString();
        }

        /// <summary>
        /// 승인,거부,출력 버튼
        /// </summary>
        private void DisplayButtons()
        {
            // All buttons start hidden, so only the states below can reveal them.
            btnAgreement.Visible = false;
            btnReject.Visible = false;
            btnPrint.Visible = false;
            btnPdfDownload.Visible = false;

            // Approve and Reject appear only when read_state is "0" or "1" and proc_state is "S".
            // Print and PDF appear for "O" or "F". Because proc_state has a single value, the two
            // groups never show together.
            if (read_state.Value == "0" || read_state.Value == "1")
            {
                if (proc_state.Value == "S")
                {
                    btnAgreement.Visible = true;
                    btnReject.Visible = true;
                }
            }

            if (proc_state.Value == "O" || proc_state.Value == "F")
            {
                btnPrint.Visible = true;
                btnPdfDownload.Visible = true;
            }
        }

        /// <summary>
        /// 요청 데이터 (Form or QueryString)
        /// </summary>
        /// <param name="sParamName"></param>
        /// <returns></returns>
        protected string GetReqData(string sParamName)
        {
            // Returns the trimmed form value. If that is missing or blank, it returns the trimmed
            // query string value, and "" if neither exists.
            string sParamValue = "";

            if (Request.Form[sParamName] != null)
            {
                sParamValue = Request.Form[sParamName].Trim();
            }

            if (sParamValue.Trim() == "" && Request.QueryString[sParamName] != null)
            {
                sParamValue = Request.QueryString[sParamName].Trim();
            }

            return sParamValue;
        }

        /// <summary>
        /// 페이지 요청 처리
        /// </summary>
        /// <param name="sPage"></param>
        /// <param name="hParamData"></param>
        /// <returns></returns>
        private string GetRequest(string sPage, drabetroHashtable hParamData)
        {
            // POSTs url-encoded parameters to a page under Settings.SiteUrl and returns the
            // response body as a string.
            BinaryWriter bw = null;
            WebResponse webResponse = null;
            Stream webResponseStream = null;
            StreamReader strReader = null;
            string sResult = "";

            try
            {
                string sUrl = Settings.SiteUrl;
                if (!sUrl.Trim().EndsWith("/")) sUrl += "/";

                string sParam = makeParam(hParamData);

                Uri webRequestUri = new Uri(sUrl + sPage);
                WebRequest webReq = WebRequest.Create(webRequestUri);
                webReq.Method = "POST";
                webReq.ContentType = "application/x-www-form-urlencoded";
                // Encoding.Default is used both here and in makeParam, so the escaped bytes and
                // the body bytes agree. ContentLength is the byte count, not the character count.
                byte[] requestStreamMemory = System.Text.Encoding.Default.GetBytes(sParam);
                webReq.ContentLength = requestStreamMemory.Length;
                bw = new System.IO.BinaryWriter(webReq.GetRequestStream());
                bw.Write(requestStreamMemory, 0, requestStreamMemory.Length);
                bw.Close();

                webResponse = webReq.GetResponse();
                webResponseStream = webResponse.GetResponseStream();
                strReader = new System.IO.StreamReader(webResponseStream);
                sResult = strReader.ReadToEnd();

                return sResult;

            }
            catch
            {
                return "";
            }
            finally
            {
                if (strReader != null) strReader.Close();
                if (webResponse != null) webResponse.Close();
            }
        }

        /// <summary>
        /// 파라미터 생성
        /// </summary>
        /// <param name="requestParam"></param>
        /// <returns></returns>
        private string makeParam(drabetroHashtable requestParam)
        {

            // Builds a "k=v&k=v" body, writing "&" only between pairs. A string[] value repeats
            // its key, so "a" with {"x","y"} gives "a=x&a=y". A null table gives "".
            StringBuilder RequestStr = new StringBuilder();
            if (requestParam != null)
            {
                string[] valueArr;

                foreach (string key in requestParam.Keys)
                {
                    if (requestParam[key].GetType() == typeof(string[]))
                    {
                        valueArr = (string[])requestParam[key];
                        for (int i = 0; i < valueArr.Length; i++)
                        {
                            if (RequestStr.Length > 0) RequestStr.Append("&");
                            RequestStr.Append(key + "=" + HttpUtility.UrlEncode(valueArr[i], Encoding.Default));
                        }
                    }
                    else
                    {
                        if (RequestStr.Length > 0) RequestStr.Append("&");
                        RequestStr.Append(key + "=" + HttpUtility.UrlEncode(requestParam.GetString(key), Encoding.Default));
                    }
                }
            }

            return RequestStr.ToString();


        }

        /// <summary>
        /// 출력시 프린트 텍스트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnPlaceHolder_Click(object sender, EventArgs e)
        {
            // Rebuilds the view as a PDF from the round-tripped hidden fields, then hands the
            // table to CreatePDF.
            try
            {
                string test = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
                string pvstr = Settings.SiteUrl;
                string file_id = print_issue_id.Value;
                // Without an issue id, the file name is everything after the first "=" in the URL.
                // "…?acckey=XYZ" gives "XYZ", and a URL with no "=" gives the whole URL, because
                // IndexOf returns -1 and the +1 makes it 0.
                if (file_id == "")
                {
                    file_id = test.Substring(test.IndexOf('=') + 1);
                }
                string color = "red";
                // This applies the same index-6 rule as BindDocImgList, but here any other
                // character picks blue instead of sending no color.
                if (acckey.Value.Trim().Substring(6, 1) == "1")//접수자
                {
                    color = "red";
                }
                else
                {
                    color = "blue";
                }

                // One column gives three stacked rows: the title image, the rendered document and
                // the status text. iTextSharp loads both images from their URLs at this point.
                PdfPTable table = new PdfPTable(1);

                string ImageURL = pvstr + "/images/view_title_1.gif";
                iTextSharp.text.Image image;

                PdfPCell cell;

                image = iTextSharp.text.Image.GetInstance(ImageURL);
                cell = new PdfPCell(image);
                cell.Border = 0;
                table.AddCell(cell);




                // The key is URL-encoded so that any reserved characters it contains survive in
                // the query string.
                ImageURL = string.Format(pvstr + "/DocImg.aspx?color={0}&print={1}&acckey={2}", color, "0", HttpUtility.UrlEncode(acckey.Value));

                image = iTextSharp.text.Image.GetInstance(ImageURL);
                cell = new PdfPCell(image);
                cell.Border = 0;
                table.AddCell(cell);

                string Contents = print_msg1.Value;
                // A CJK-capable font is needed, or the Korean status text would not render in the
                // PDF.
                iTextSharp.text.Font SetF = SetCustomFont(Contents);
                cell = new PdfPCell(new Phrase(Contents, SetF));
                cell.Border = 0;

                table.AddCell(cell);
                CreatePDF(file_id, table);
            }
            catch (Exception ex)
            {
                // Any error, such as an unreachable image URL, is written as plain text into the
                // response in place of the PDF.
                Response.Write(ex.Message);
            }
        }

        private Font SetCustomFont(string inFont)
        {
            // Uses the PdfFontFile app setting, or otherwise batang.ttc in the Windows Fonts
            // folder next to the System folder. The font is registered under an alias and loaded
            // with Identity-H encoding at 10 points so Unicode glyphs map directly.
            string fontFilePath = System.Configuration.ConfigurationManager.AppSettings["PdfFontFile"] ?? Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\..\Fonts\batang.ttc";
            FontFactory.Register(fontFilePath, "바탕체"); // 설정 PdfFontFile (예: 나눔명조) 을 "바탕체" 라는 이름으로 등록; 없으면 Windows 의 batang.ttc
            Font SetFont = FontFactory.GetFont("바탕체", "Identity-H", 10);

            return SetFont;

        }
    }
}
