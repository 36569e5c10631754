/*
 * Lets a user approve or reject a contract identified by acckey and leave a comment. On first load
 * it copies acckey, c_mode and c_reload into hidden fields. It then fetches read_state, proc_state
 * and the saved comment with a GETDOCSTATE_ACCKEY post to _document.aspx, and chooses the title
 * image and buttons from c_mode plus those two states. On postback the OK image button sends
 * AGREEMENT_ACCKEY or REJECT_ACCKEY with the comment. On an OK reply it shows a completion message
 * and either reloads the opener or closes the window. The hidden fields carry the state between
 * the two requests.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Net;
using System.IO;

using DRABETRO.CommonLibrary;
using DRABETRO.AlriLia.ClassLibrary;

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public partial class ChangeState2 : basePage
    {
        /// <summary>
        /// Only the first load reads the request; on the btnOk postback the hidden fields come back
        /// with the posted form, so btnOk_Click sees the same acckey, c_mode and c_reload.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // 보여주기 버튼으로 실행되었을 때 데이터 가저옴.
            if (!this.Page.IsPostBack)
            {
                acckey.Value = GetReqData("acckey");
                c_mode.Value = GetReqData("c_mode");
                c_reload.Value = GetReqData("c_reload");



                // GetDocState must run first because BindTitleImage reads the read_state and
                // proc_state fields it fills. An exception from either step, including a non-OK
                // reply, is shown to the user and the window is closed.
                try
                {
                    //계약문서 상태 정보 읽음.
                    GetDocState();
                    //이미지 / 버튼 Setting
                    BindTitleImage();
                }
                catch (Exception ex)
                {
                    DRABETRO.CommonLibrary.JavaScriptLib.ViewMsgAndClose(this, ex.Message);
                }
            }
        }

        /// <summary>
        /// _document.aspx : acckey 기준으로 계약문서 정보 읽어옴.
        /// </summary>
        private void GetDocState()
        {
            drabetroHashtable hParamData = new drabetroHashtable();

            hParamData.Add("mode", "GETDOCSTATE_ACCKEY");
            // The value is URL-encoded here because this class's makeParam appends values as they
            // are.
            hParamData.Add("acckey", HttpUtility.UrlEncode(acckey.Value.Trim()));

            // 문서 기본 정보 조회
            string sResult = GetRequest("_document.aspx", hParamData);

            XmlDocument xmlDoc = new XmlDocument();
            // GetRequest returns "" on any failure, and LoadXml then throws; Page_Load's catch
            // reports that exception.
            xmlDoc.LoadXml(sResult);
            string sRet = xmlDoc.SelectSingleNode("/ALRILIA/RET").InnerText.Trim();
            string sMessage = xmlDoc.SelectSingleNode("/ALRILIA/MSG").InnerText.Trim();

            // Anything other than exactly "OK" after trimming aborts with a fixed message; the
            // server's MSG text is read but not shown.
            if (sRet != "OK")
            {
                throw new Exception("문서 정보를 가져오는 도중 오류가 발생하였습니다.(001)");
            }

            // Each COLUMN element is picked by its NAME attribute, so the reply must hold all
            // three columns for the fields to be set.
            read_state.Value = xmlDoc.SelectSingleNode("/ALRILIA/COLUMN[@NAME='read_state']").InnerText.Trim();
            proc_state.Value = xmlDoc.SelectSingleNode("/ALRILIA/COLUMN[@NAME='proc_state']").InnerText.Trim();
            txtComment.Value = xmlDoc.SelectSingleNode("/ALRILIA/COLUMN[@NAME='okfail_memo']").InnerText.Trim();
        }

        /// <summary>
        /// Picks the title image and buttons from c_mode and the two states. When c_mode is empty
        /// nothing is changed, and the markup's defaults stand.
        /// </summary>
        private void BindTitleImage()
        {
            if (c_mode.Value != "") // if문 1
            {
                // The first six branches all need read_state "1". For example, c_mode "O",
                // read_state "1" and proc_state "S" shows memo_txt_01 with OK and Cancel, so the
                // user can still act. The proc_state "F" and "O" branches are finished states:
                // they show only Close and make the comment read-only.
                if ((c_mode.Value == "O") && (read_state.Value == "1") && (proc_state.Value == "S")) //if문 2
                {
                    imgTitle.Src = "images/memo_txt_01.gif";
                    btnOk.Visible = true;
                    btnCancel.Visible = true;
                    btnClose.Visible = false;
                }
                else if ((c_mode.Value == "O") && (read_state.Value == "1") && (proc_state.Value == "F"))
                {
                    imgTitle.Src = "images/memo_txt_09.gif";
                    btnOk.Visible = false;
                    btnCancel.Visible = false;
                    btnClose.Visible = true;
                    // Setting the readonly attribute stops the browser from editing a comment for
                    // a decision that is already recorded.
                    txtComment.Attributes["readonly"] = "true";
                }
                else if ((c_mode.Value == "F") && (read_state.Value == "1") && (proc_state.Value == "S"))
                {
                    imgTitle.Src = "images/memo_txt_02.gif";
                    btnOk.Visible = true;
                    btnCancel.Visible = true;
                    btnClose.Visible = false;
                }
                else if ((c_mode.Value == "F") && (read_state.Value == "1") && (proc_state.Value == "O"))
                {
                    imgTitle.Src = "images/memo_txt_03.gif";
                    btnOk.Visible = false;
                    btnCancel.Visible = false;
                    btnClose.Visible = true;
                    txtComment.Attributes["readonly"] = "true";
                }
                else if ((c_mode.Value == "O") && (read_state.Value == "1") && (proc_state.Value == "O"))
                {
                    imgTitle.Src = "images/memo_txt_03.gif";
                    btnOk.Visible = false;
                    btnCancel.Visible = false;
                    btnClose.Visible = true;
                    txtComment.Attributes["readonly"] = "true";
                }
                else if ((c_mode.Value == "F") && (read_state.Value == "1") && (proc_state.Value == "F"))
                {
                    imgTitle.Src = "images/memo_txt_09.gif";
                    btnOk.Visible = false;
                    btnCancel.Visible = false;
                    btnClose.Visible = true;
                    txtComment.Attributes["readonly"] = "true";
                }
                else if (proc_state.Value == "D")
                {
                    imgTitle.Src = "images/memo_txt_10.gif";
                    btnOk.Visible = false;
                    btnCancel.Visible = false;
                    btnClose.Visible = true;
                    txtComment.Attributes["readonly"] = "true";
                }
                else // if문 3
                {
                    // Any other combination shows only Close, keeps the markup's image and leaves
                    // the comment editable.
                    btnOk.Visible = false;
                    btnCancel.Visible = false;
                    btnClose.Visible = true;
                }
            }

        }




        /// <summary>
        /// A c_mode other than "O" or "F" returns without sending anything or showing a message.
        /// </summary>
        protected void btnOk_Click(object sender, ImageClickEventArgs e)
        {
            drabetroHashtable hParamData = new drabetroHashtable();

            if (c_mode.Value.Trim() == "O")
            {
                hParamData.Add("mode", "AGREEMENT_ACCKEY");
            }
            else if (c_mode.Value.Trim() == "F")
            {
                hParamData.Add("mode", "REJECT_ACCKEY");
            }
            else
            {
                return;
            }

            // Both values are encoded before being added, because this class's makeParam appends
            // them as they are; a comment holding '&' would otherwise split into extra parameters.
            hParamData.Add("acckey", HttpUtility.UrlEncode(acckey.Value.Trim()));
            hParamData.Add("comment", HttpUtility.UrlEncode(txtComment.Value.Trim()));

            // 문서 기본 정보 조회
            string sResult = GetRequest("_document.aspx", hParamData);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(sResult);
            string sRet = xmlDoc.SelectSingleNode("/ALRILIA/RET").InnerText.Trim();
            string sMessage = xmlDoc.SelectSingleNode("/ALRILIA/MSG").InnerText.Trim();

            // A non-OK reply shows an error and sends the browser back, so the comment the user
            // typed can be resubmitted.
            if (sRet != "OK")
            {
                DRABETRO.CommonLibrary.JavaScriptLib.ViewMsgGoBack(this, "데이터 처리 도중 오류가 발생하였습니다.");
                return;
            }

            // When c_reload is "Y" the opener is reloaded with the completion message; otherwise
            // the message is shown and the window closed.
            if (c_reload.Value.Trim() == "Y")
            {
                DRABETRO.CommonLibrary.JavaScriptLib.ViewMsgOpenerReLoad(this, "처리가 완료되었습니다.", true);
            }
            else
            {
                DRABETRO.CommonLibrary.JavaScriptLib.ViewMsgAndClose(this, "처리가 완료되었습니다.");
            }
        }

        /// <summary>
        /// The form value is used unless it is blank, and then the query string is tried; for
        /// example, form "" with query "x" gives "x". The result is trimmed and never null.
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
        /// Same as the ChangeState version except that the target page comes from sPage; it still
        /// returns "" on any exception.
        /// </summary>
        private string GetRequest(string sPage, drabetroHashtable hParamData)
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

                // page 처리                
                Uri uriRequest = new Uri(_siteUrl + (_siteUrl.Trim().EndsWith("/") ? "" : "/") + sPage);


                // post
                WebRequest webRequest = System.Net.WebRequest.Create(uriRequest);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // 강제로 UTF-8 처리하지 않음.
                // 모바일에서도 디폴트 리턴값등을 제대로 리턴해야 함.

                byte[] bParam = System.Text.Encoding.Default.GetBytes(sParam);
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
        /// Joins key=value pairs with '&amp;' and adds no encoding of its own, so callers must
        /// URL-encode values first. For example, an acckey of "a&amp;b" must arrive as "a%26b", or
        /// the receiving page would see a stray parameter "b".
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
                            paramString.Append(key + "=" + paramValuesForKey[i]);
                        }
                    }
                    else
                    {
                        if (paramString.Length > 0) paramString.Append("&");
                        paramString.Append(key + "=" + requestParam.GetString(key));
                    }

                }
            }
            return paramString.ToString();
        }
    }
}
