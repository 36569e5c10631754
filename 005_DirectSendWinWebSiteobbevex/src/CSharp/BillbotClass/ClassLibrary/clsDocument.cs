/*
 * Streams a PNG image of a taxbill straight into the current HTTP response. _MakeTaxbillImg builds
 * the image into a memory stream from the document fields, line items, sender details, stamp and
 * colour options. The shorter overload forwards with an empty print option. The longer one sets
 * no-cache headers before writing the bytes, so it needs a live HttpContext.
 */
using DRABETRO.CommonLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Web;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {
        #region Variable

        clsFunction function;
        clsService service;
        MailInfo dMailInfo;

        public string m_SinchNo;
        string m_MasterDbHost;
        string m_MasterDbPort;
        string m_MasterDbUser;
        string m_MasterDbPwd;
        string m_MasterDbName;
        string m_TaxTmpImgPath;
        string m_SiteUrl;        
        string m_IsWriteEventLog;
        string m_NtsId;
        string m_NtsAgentUrl;
        string m_MailTemplatePath;
        string m_UserDbTimeout;
        string m_SmtpServer;
        string m_SmtpUserName;
        string m_SmtpUserPwd;
        string m_LogFilePath;
        string m_CreateTableScriptFile;
        string m_SpScriptFilePath;
        string m_DbSelectYn;
        string m_DbSelectId;
        string m_MailAgentUrl;
        string m_DbCommandTimeout;

        #endregion


        #region 세금계산서 이미지 생성

        public void MakeTaxbillImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor)
        {
            // Passes an empty string as sPrint, so callers without a print mode take the same
            // rendering path as an explicit "" argument.
            MakeTaxbillImg(dicDocInfo, lstItemList, dicSenderInfo, sStamp, sColor, "");
        }

        public void MakeTaxbillImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPrint)
        {
            // Headers are set before any body bytes are written. The no-store, no-cache and
            // immediate expiry settings make the browser fetch a fresh image on each request.
            HttpContext.Current.Response.ContentType = "image/png";
            HttpContext.Current.Response.Cache.SetNoStore();
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            HttpContext.Current.Response.Cache.SetExpires(System.DateTime.Now);
            HttpContext.Current.Response.Cache.SetValidUntilExpires(false);
            HttpContext.Current.Response.ContentType = "image/png";

            MemoryStream ms = new MemoryStream();
            try
            {
                // The stream is passed by ref, so _MakeTaxbillImg can fill it or put another
                // stream in its place. Whichever stream ms holds afterwards is the one written out
                // and then closed.
                _MakeTaxbillImg(dicDocInfo, lstItemList, dicSenderInfo, sStamp, sColor, sPrint, ref ms);
                HttpContext.Current.Response.BinaryWrite(ms.GetBuffer());
            }
            catch
            { }
            finally
            {
                // Runs even when rendering throws, so the stream is released on every path.
                ms.Close();
                ms.Dispose();
            }
        }

        #endregion
    }
}
