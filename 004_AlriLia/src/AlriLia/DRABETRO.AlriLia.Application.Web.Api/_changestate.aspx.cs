/*
 * Shows the approval or rejection reason stored for a contract. Page_Load copies request values
 * into hidden fields, and BindOkFailMessage then reads svcno, buy_gubn and dockey back from them.
 * It posts a GETOKFAILMSG request to _document.aspx on the configured site and writes the MSG
 * element of the XML reply into the c_comment text area. GetRequest builds the form body through
 * makeParam and turns any exception into an empty string, which BindOkFailMessage treats as having
 * no message to show. All of this runs on every load, postbacks included.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Net;
using System.IO;
using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class ChangeState : basePage
    {
        /// <summary>
        /// The hidden fields must be filled first, because BindOkFailMessage takes its request
        /// values from them rather than from Request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            svcno.Value = GetReqData("svcno");
            dockey.Value = GetReqData("dockey");
            subkey.Value = GetReqData("subkey");
            buy_gubn.Value = GetReqData("buy_gubn");
            c_mode.Value = GetReqData("c_mode");
            c_reload.Value = GetReqData("c_reload");

            BindOkFailMessage();

        }

        /// <summary>
        /// The form value wins unless it is empty or only whitespace, and then the query string is
        /// used; for example, form "  " with query "abc" gives "abc". The result is trimmed and is
        /// "" rather than null when neither source has the name.
        /// </summary>
        protected string GetReqData(string sParamName)
        {
            string sResult = "";

            if (Request.Form[sParamName] != null)
            {
                sResult = Request.Form[sParamName].Trim();
            }

            if (sResult.Trim() == "" && Request.QueryString[sParamName] != null)
            {
                sResult = Request.QueryString[sParamName].Trim();
            }

            return sResult;
        }



        /// <summary>
        /// 계약 가결/부결사유 정보 조회
        /// </summary>
        protected void BindOkFailMessage()
        {
            drabetroHashtable hParamData = new drabetroHashtable();

            hParamData.Add("sinch_no", this.svcno.Value);
            hParamData.Add("mode", "GETOKFAILMSG");
            hParamData.Add("buy_gubn", this.buy_gubn.Value);
            hParamData.Add("dockey", this.dockey.Value);

            // 문서 기본 정보 조회
            string sResult = GetRequest(hParamData);
            // An empty reply means GetRequest failed, so c_comment keeps whatever the markup gave
            // it.
            if (sResult.Trim() == "") return;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(sResult);

            string sMessage = xmlDoc.SelectSingleNode("/ALRILIA/MSG").InnerText;

            c_comment.Value = sMessage;
        }

        private string GetRequest(drabetroHashtable hParamData)
        {
            BinaryWriter binReader = null;
            WebResponse webRes = null;
            Stream sm = null;
            StreamReader sr = null;
            string Msg = "";

            try
            {
                // 기본 사이트 URL 정보
                string _siteUrl = this.Settings.SiteUrl;

                // make request code
                string sParam = this.makeParam(hParamData);

                // 일반 문서보기
                Uri uriRequest = new Uri(_siteUrl + (_siteUrl.Trim().EndsWith("/") ? "" : "/") + "_document.aspx");

                // post
                WebRequest webRequest = System.Net.WebRequest.Create(uriRequest);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // 강제로 UTF-8 처리하지 않음.
                // 모바일에서도 디폴트 리턴값등을 제대로 리턴해야 함.

                byte[] bParam = System.Text.Encoding.Default.GetBytes(sParam);
                // ContentLength must be the byte count, which differs from sParam.Length once a
                // value has multibyte characters.
                webRequest.ContentLength = bParam.Length;
                binReader = new BinaryWriter(webRequest.GetRequestStream());
                binReader.Write(bParam, 0, bParam.Length);
                binReader.Close();

                webRes = webRequest.GetResponse();
                sm = webRes.GetResponseStream();
                sr = new StreamReader(sm);
                Msg = sr.ReadToEnd();
                webRes.Close();
                return Msg;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Joins key=value pairs with '&amp;', URL-encoding each value with Encoding.Default; a
        /// string[] value repeats its key once per element, and a null table gives "". For example,
        /// mode GETOKFAILMSG plus dockey "a b" gives "mode=GETOKFAILMSG&amp;dockey=a+b" in the
        /// table's key order.
        /// </summary>
        private string makeParam(drabetroHashtable requestParam)
        {
            System.Text.StringBuilder paramString = new System.Text.StringBuilder();

            if (requestParam != null)
            {
                string[] paramValuesForKey;
                foreach (string key in requestParam.Keys)
                {
                    if (requestParam[key].GetType() == typeof(string[]))
                    {
                        paramValuesForKey = (string[])requestParam[key];
                        for (int i = 0; i < paramValuesForKey.Length; i++)
                        {
                            if (paramString.Length > 0) paramString.Append("&");
                            paramString.Append(key + "=" + HttpUtility.UrlEncode(paramValuesForKey[i], System.Text.Encoding.Default));
                        }
                    }
                    else
                    {
                        if (paramString.Length > 0) paramString.Append("&");
                        paramString.Append(key + "=" + HttpUtility.UrlEncode(requestParam.GetString(key), System.Text.Encoding.Default));
                    }

                }
            }
            return paramString.ToString();
        }
    }
}
