/*
 * Shows a printable view of a document identified by an access key. On first load it copies acckey
 * and dp into hidden fields, then posts to _document.aspx twice, first to read the document state
 * and then to record the print-out. It then fetches RelDocImg.aspx's HTML into the viewer element.
 * Each server call goes through GetRequest and makeParam as a form-encoded POST to the site's own
 * URL. Any exception stops the remaining steps, and its message goes to
 * JavaScriptLib.ViewMsgAndClose.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DRABETRO.CommonLibrary;
using System.Xml;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class PrintDocument1 : basePage
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlImage imgTitle;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkViewMain;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkViewDetail;
        protected System.Web.UI.HtmlControls.HtmlGenericControl viewer;
        protected System.Web.UI.HtmlControls.HtmlImage btnPrint;
        protected System.Web.UI.HtmlControls.HtmlForm fmprint;
        protected System.Web.UI.HtmlControls.HtmlInputHidden acckey;
        protected System.Web.UI.HtmlControls.HtmlInputHidden dp;
        protected System.Web.UI.HtmlControls.HtmlInputHidden vp;
        /// <summary>
        /// These hidden inputs are rendered carrying the read and process state values that
        /// GetDocState copies from the server reply.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden read_state;
        protected System.Web.UI.HtmlControls.HtmlInputHidden proc_state;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The work runs only on first load; postbacks repeat no server calls and keep the
            // posted hidden values.
            if (!Page.IsPostBack)
            {
                // acckey and dp must be filled before the calls below, because each step reads
                // them.
                acckey.Value = GetReqData("acckey");
                dp.Value = GetReqData("dp");
                
                try
                {
                    // The order matters: the state lookup comes before the print record and the
                    // image list comes last, and an exception in any step skips the rest.
                    GetDocState();          // 세금계산서 정보 가져오기
                    PrintOutDocument();     // 세금계산서 출력처리
                    GetSenderInfo();        // 공급자 정보 가져오기 
                    BindDocImgList();       // 세금계산서 불러오기
                }
                catch (Exception ex)
                {
                    // This also catches the empty reply GetRequest returns on failure, since
                    // LoadXml then throws.
                    JavaScriptLib.ViewMsgAndClose(this, ex.Message);
                }
            }
        }

        private void GetDocState()
        {
            #region 세금계산서
            drabetroHashtable htRequestParam = new drabetroHashtable();
            htRequestParam.Add("mode", "GETDOCSTATE_ACCKEY");
            htRequestParam.Add("acckey", acckey.Value.Trim());

            // 파라메터를 담아서 서버로 전송한 후 결과를 받는다.
            string xml = GetRequest("_document.aspx", htRequestParam);

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            // A missing RET or MSG node makes SelectSingleNode return null and InnerText throw,
            // which Page_Load reports the same way as a reply that is not OK.
            string ret = xmldoc.SelectSingleNode("/ALRILIA/RET").InnerText.Trim();
            string msg = xmldoc.SelectSingleNode("/ALRILIA/MSG").InnerText.Trim();
            if (ret != "OK")
            {
                throw new Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(001)");
            }

            read_state.Value = xmldoc.SelectSingleNode("/ALRILIA/COLUMN[@NAME='read_state']").InnerText.Trim();
            proc_state.Value = xmldoc.SelectSingleNode("/ALRILIA/COLUMN[@NAME='proc_state']").InnerText.Trim();
            // The title image name is built from doc_gubn; for example, doc_gubn 4 gives
            // images/view_title_4.gif.
            imgTitle.Src = "images/view_title_" + xmldoc.SelectSingleNode("/ALRILIA/COLUMN[@NAME='doc_gubn']").InnerText.Trim() + ".gif";
            #endregion
        }

        private void PrintOutDocument()
        {
            #region 문서 처리 및 출력 처리
            drabetroHashtable htRequestParam = new drabetroHashtable();
            htRequestParam.Add("mode", "PRINTOUT_ACCKEY");   // 문서 출력 처리 요청
            htRequestParam.Add("acckey", acckey.Value.Trim());
            // print_gubn 1 is sent with the key, and the reply is checked only for RET OK; nothing
            // else is read from it.
            htRequestParam.Add("print_gubn", "1");

            // 파라메터를 담아서 서버로 전송한 후 결과를 받는다.
            string xml = GetRequest("_document.aspx", htRequestParam);

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            string ret = xmldoc.SelectSingleNode("/ALRILIA/RET").InnerText.Trim();
            string msg = xmldoc.SelectSingleNode("/ALRILIA/MSG").InnerText.Trim();
            if (ret != "OK")
            {
                throw new Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(001)");
            }
            #endregion
        }

        private void GetSenderInfo()
        {
        }

        /// <summary>
        /// 문서 이미지 보기
        /// </summary>
        private void BindDocImgList()
        {
            drabetroHashtable htRequestParam = new drabetroHashtable();
            htRequestParam.Add("acckey", acckey.Value.Trim());
            htRequestParam.Add("print", "1");
            // The seventh character of the access key selects red images when it is 1; otherwise
            // no color is sent and RelDocImg falls back to blue. A key shorter than seven
            // characters makes Substring throw here.
            if (acckey.Value.Trim().Substring(6, 1) == "1")
            {
                htRequestParam.Add("color", "red");
            }

            // dp maps to the two checkboxes: 0 checks neither and forwards dp=0 so RelDocImg hides
            // detail pages, 1 checks main only, 2 detail only, 3 both. Any other value sends no
            // dp, so RelDocImg treats it as 1.
            if (dp.Value == "0")
            {
                htRequestParam.Add("dp", "0");
                chkViewMain.Checked = false;
                chkViewDetail.Checked = false;
            }
            else if (dp.Value == "1")
            {
                chkViewMain.Checked = true;
                chkViewDetail.Checked = false;
            }
            else if (dp.Value == "2")
            {
                chkViewMain.Checked = false;
                chkViewDetail.Checked = true;
            }
            else if (dp.Value == "3")
            {
                chkViewMain.Checked = true;
                chkViewDetail.Checked = true;
            }

            string result = GetRequest("RelDocImg.aspx", htRequestParam);
            // The HTML fragment from RelDocImg.aspx is placed into viewer unchanged, so an empty
            // reply leaves the viewer empty.
            viewer.InnerHtml = result;
        }

        /// <summary>
        /// 폼 또는 쿼리스트링에서 파라메터 값을 가져온다.
        /// </summary>
        protected string GetReqData(string sParamName)
        {
            // Form values take precedence over the query string; for example, a blank form dp with
            // dp=2 in the query returns "2", and when neither is present the result is empty.
            string value = "";
            if (Request.Form[sParamName] != null)
            {
                value = Request.Form[sParamName].Trim();
            }

            if (value.Trim() == "" && Request.QueryString[sParamName] != null)
            {
                value = Request.QueryString[sParamName].Trim();
            }
            return value;
        }

        /// <summary>
        /// 지정한 페이지로 파라메터를 전송한 후 결과를 받는다.
        /// </summary>
        private string GetRequest(string sPage, drabetroHashtable hParamData)
        {
            BinaryWriter writer = null;
            WebResponse response = null;
            Stream responseStream = null;
            StreamReader reader = null;
            string result = "";
            try
            {
                // Targets pages on the same site by prefixing SiteUrl with exactly one trailing
                // slash.
                string url = Settings.SiteUrl;
                if (url.Trim().EndsWith("/") == false)
                {
                    url += "/";
                }

                string param = makeParam(hParamData);
                Uri uri = new Uri(url + sPage);
                WebRequest request = WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                // The body bytes use Encoding.Default, the same encoding makeParam uses to
                // URL-encode values, and ContentLength must equal this byte count.
                byte[] data = Encoding.Default.GetBytes(param);
                request.ContentLength = data.Length;

                writer = new BinaryWriter(request.GetRequestStream());
                writer.Write(data, 0, data.Length);
                writer.Close();

                response = request.GetResponse();
                responseStream = response.GetResponseStream();
                reader = new StreamReader(responseStream);
                result = reader.ReadToEnd();
                return result;
            }
            catch
            {
                // A network failure or an HTTP error status returns an empty string instead of
                // throwing, so callers that parse XML then fail in LoadXml.
                return "";
            }
            finally
            {
                // Whatever was opened is closed on the success path and the failure path alike.
                if (writer != null)
                {
                    writer.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// 전송할 파라메터 문자열을 만든다.
        /// </summary>
        private string makeParam(drabetroHashtable requestParam)
        {
            StringBuilder param = new StringBuilder();
            if (requestParam != null)
            {
                Hashtable table = requestParam;
                // String-array values expand into repeated pairs; for example, key ids holding
                // {"a","b"} gives ids=a&ids=b. Other values go through GetString. Only values are
                // encoded, not keys, and pair order follows Hashtable enumeration.
                foreach (string key in table.Keys)
                {
                    if (table[key].GetType() == typeof(string[]))
                    {
                        string[] values = (string[])table[key];
                        for (int inx = 0; inx < values.Length; inx++)
                        {
                            if (param.Length > 0)
                            {
                                param.Append("&");
                            }
                            param.Append(key + "=" + HttpUtility.UrlEncode(values[inx], Encoding.Default));
                        }
                    }
                    else
                    {
                        if (param.Length > 0)
                        {
                            param.Append("&");
                        }
                        param.Append(key + "=" + HttpUtility.UrlEncode(requestParam.GetString(key), Encoding.Default));
                    }
                }
            }
            // A null table yields an empty string, so the POST body is empty.
            return param.ToString();
        }
    }
}
