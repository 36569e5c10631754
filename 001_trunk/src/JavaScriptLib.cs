using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// Javascript 사용에 관련된 라이브러리 함수들을 모아놓은 클래스입니다.
    /// </summary>
    public static class JavaScriptLib
    {
        /// <summary>
        /// 전달받은 메시지 스트링 중 Javascript alert로 처리되는 문자들을 치환하여 반환함
        /// </summary>
        /// <param name="sMsg">Javascript로 처리할 문자열</param>
        /// <returns>Javascript Alert 이 가능하도록 내부 문자열이 변경된 반환값</returns>
        private static string sClientScriptMsgReplace(string sMsg)
        {
            string rtnMsg;

            // Backslashes have to be doubled first; otherwise the backslashes added by the later
            // replacements would be doubled too.
            rtnMsg = sMsg.Replace("\\", "\\\\");
            rtnMsg = rtnMsg.Replace("'", "'");
            rtnMsg = rtnMsg.Replace("\"", "\\\"");
            // CRLF is replaced before single CR and LF, so one line break becomes one \n and not
            // two.
            rtnMsg = rtnMsg.Replace("\r\n", "\\n");
            rtnMsg = rtnMsg.Replace("\r", "\\n");
            rtnMsg = rtnMsg.Replace("\n", "\\n");

            return rtnMsg;
        }

        /// <summary>
        /// 설정한 자바스크립트 문자열의 경고창을 보여주고 이전 페이지로 이동하는 기능을 스크립트로 구성합니다.
        /// </summary>
        /// <param name="oPage">문서의 페이지 개체</param>
        /// <param name="sMsg">경고창에 표시할 문자열</param>
        public static void ViewMsgGoBack(System.Web.UI.Page oPage, string sMsg)
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();

            if (!string.IsNullOrEmpty(sMsg))
            {
                // The message sits inside double quotes, which is why escaped double quotes are
                // needed. A null or empty message skips the alert.
                sw.WriteLine("\talert (\"" + sClientScriptMsgReplace(sMsg) + "\");");            
            }

            sw.WriteLine("\thistory.back();");

            // All three methods register under the same page type and the same "errAlert" key.
            // RegisterStartupScript ignores a second registration with that pair, so only the
            // first call in a request takes effect. true wraps the script in script tags.
            oPage.ClientScript.RegisterStartupScript(oPage.GetType(), "errAlert", sw.ToString(), true);
        }

        /// <summary>
        /// 설정한 자바스크립트 문자열의 경고창을 보여주고 해당창을 닫습니다.
        /// </summary>
        /// <param name="oPage">문서의 페이지 개체</param>
        /// <param name="sMsg">경고창에 표시할 문자열</param>
        public static void ViewMsgAndClose(System.Web.UI.Page oPage, string sMsg)
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();

            if (!string.IsNullOrEmpty(sMsg))
            {
                sw.WriteLine("\talert (\"" + sClientScriptMsgReplace(sMsg) + "\");");            
            }

            sw.WriteLine("\tself.close();");

            oPage.ClientScript.RegisterStartupScript(oPage.GetType(), "errAlert", sw.ToString(), true);
        }

        /// <summary>
        /// 설정한 자바스크립트 문자열의 경고창을 보여주고 부모창을 새로고침한 후 필요하면 해당창을 닫습니다.
        /// </summary>
        /// <param name="oPage">문서의 페이지 개체</param>
        /// <param name="sMsg">경고창에 표시할 문자열</param>
        /// <param name="bClose">새로고침을 한 후 현재창의 닫기 여부</param>
        public static void ViewMsgOpenerReLoad(System.Web.UI.Page oPage, string sMsg, bool bClose)
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();

            if (!string.IsNullOrEmpty(sMsg))
            {
                sw.WriteLine("\talert (\"" + sClientScriptMsgReplace(sMsg) + "\");");            
            }

            sw.WriteLine("");
            // The reload runs only when the window has an opener, meaning another window opened
            // it.
            sw.WriteLine("\tif (self.opener ) ");
            sw.WriteLine("\t{ ");
            sw.WriteLine("\t\tself.opener.location.reload(); ");
            sw.WriteLine("\t} ");
            sw.WriteLine("");

            if (bClose)
            {
                sw.WriteLine("\tself.close(); ");
            }

            oPage.ClientScript.RegisterStartupScript(oPage.GetType(), "errAlert", sw.ToString(), true);
        }
    }
}
