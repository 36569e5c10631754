/*
 * Reads a template XML file into a hashtable with eight fixed keys covering mail name, subject,
 * type, content and sender plus SMS content, sender and send flag. Each value is the trimmed inner
 * text of the first matching child of an ALRILIA root element. A missing element gives an empty
 * string.
 */
using System;
using System.Xml;

namespace DRABETRO.CommonLibrary
{
    public class XmlParser
    {
        public static drabetroHashtable fnParseMailXml(string strMailTempletPath)
        {
            if (!System.IO.File.Exists(strMailTempletPath))
            {
                throw new Exception("XML파일이 없습니다.");
            }

            XmlDocument xdoc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the file are not fetched.
            xdoc.XmlResolver = null;
            try
            {
                // Any load failure is rethrown as a plain Exception with a fixed message and no
                // inner exception, so the caller does not see the parser's own error.
                xdoc.Load(strMailTempletPath);
            }
            catch
            {
                throw new Exception("XML데이터가 올바르지 않습니다.");
            }

            drabetroHashtable myHt = new drabetroHashtable();
            XmlNode Name = xdoc.SelectSingleNode("ALRILIA/MailName");
            myHt.Add("mail_name", (Name != null ? Name.InnerText.Trim() : ""));
            XmlNode Sbjt = xdoc.SelectSingleNode("ALRILIA/MailSubject");
            myHt.Add("mail_subject", (Sbjt != null ? Sbjt.InnerText.Trim() : ""));
            XmlNode Type = xdoc.SelectSingleNode("ALRILIA/MailType");
            myHt.Add("mail_type", (Type != null ? Type.InnerText.Trim() : ""));
            XmlNode Cont = xdoc.SelectSingleNode("ALRILIA/MailContent");
            myHt.Add("mail_content", (Cont != null ? Cont.InnerText.Trim() : ""));
            XmlNode Sender = xdoc.SelectSingleNode("ALRILIA/MailSender");
            myHt.Add("mail_sender", (Sender != null ? Sender.InnerText.Trim() : ""));
            XmlNode SMSContent = xdoc.SelectSingleNode("ALRILIA/SmsContent");
            myHt.Add("sms_content", (SMSContent != null ? SMSContent.InnerText.Trim() : ""));
            XmlNode SMSSender = xdoc.SelectSingleNode("ALRILIA/SmsSender");
            myHt.Add("sms_sender", (SMSSender != null ? SMSSender.InnerText.Trim() : ""));
            XmlNode SMSSendYn = xdoc.SelectSingleNode("ALRILIA/SmsSendYn");
            myHt.Add("sms_send_yn", (SMSSendYn != null ? SMSSendYn.InnerText.Trim() : ""));

            return myHt;
        }
    }
}
