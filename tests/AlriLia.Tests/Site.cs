using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml;

namespace AlriLia.Tests
{
    /// <summary>
    /// ./start.sh 로 띄운 사이트(http://localhost:8080/Api/)에 폼 요청을 보낸다.
    /// </summary>
    public static class Site
    {
        public const string Url = "http://localhost:8080/Api/";

        public static string PostText(string page, params string[] fields)
        {
            NameValueCollection form = new NameValueCollection();
            for (int i = 0; i + 1 < fields.Length; i += 2)
                form.Add(fields[i], fields[i + 1]);

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return Encoding.UTF8.GetString(client.UploadValues(Url + page, "POST", form));
            }
        }

        public static XmlDocument Post(string page, params string[] fields)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(PostText(page, fields));
            return doc;
        }

        public static string Ret(this XmlDocument doc)
        {
            return doc.SelectSingleNode("/ALRILIA/RET").InnerText;
        }

        public static string Msg(this XmlDocument doc)
        {
            return doc.SelectSingleNode("/ALRILIA/MSG").InnerText;
        }
    }
}
