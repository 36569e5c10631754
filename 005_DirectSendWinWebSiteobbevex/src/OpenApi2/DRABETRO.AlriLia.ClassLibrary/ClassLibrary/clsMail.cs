/*
 * Sends one SMTP message built from a sender, recipient lists, a subject, a body and up to two
 * text attachments. Every doMailSend overload funnels into the ten-argument one. That method
 * filters and joins the To list, adds an encrypted X-Bill-Identify header, applies Cc, Bcc and
 * attachments, and sends through a SmtpClient bound to the stored server, adding credentials only
 * when a login id was given. Exceptions during the send are caught: success sets Result, while
 * failure sets IsError and the message and writes the result to the log file.
 */
using System;
using System.Data.SqlClient;

using System.Net;
using System.Net.Mail;
using System.Text;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 메일 발송 모듈
    /// </summary>
    public class clsMail
    {
        private string m_SmtpServer;
        private string m_LogFilePath;
        /// <summary>
        /// Both default to empty, so an instance from the one-argument constructor sends without
        /// credentials.
        /// </summary>
        private string m_SmtpLoginId = "";
        private string m_SmtpLoginPwd = "";

        /// <summary>
        /// Leaves the log path null, so later failures are logged with a null path.
        /// </summary>
        public clsMail(string sSmtpServer)
        {
            m_SmtpServer = sSmtpServer;
        }
        public clsMail(string sSmtpServer, string sSmtpLoginId, string sSmtpLoginPwd, string logFilePath)
        {
            m_SmtpServer = sSmtpServer;
            m_SmtpLoginId = sSmtpLoginId;
            m_SmtpLoginPwd = sSmtpLoginPwd;
            m_LogFilePath = logFilePath;
        }

        /// <summary>
        /// 소멸자
        /// </summary>
        ~clsMail() { }

        #region public ProcReturnInfo doMailSend(string sFrom, string sTo, string sCc, string sBcc, string sMailSubject, string sMailBody, bool IsMailBodyHtml)
        public ProcReturnInfo doMailSend(string sFrom, string sTo, string sCc, string sBcc, string sMailSubject, string sMailBody, bool IsMailBodyHtml)
        {
            // Passing null for both attachments makes the ten-argument overload skip the
            // attachment steps.
            return doMailSend(sFrom, sTo, sCc, sBcc, sMailSubject, sMailBody, IsMailBodyHtml, null, null);
        }
        #endregion

        #region public ProcReturnInfo doMailSend(string sFrom, string sTo, string sCc, string sBcc, string sMailSubject, string sMailBody, bool IsMailBodyHtml, drabetroHashtable hAttachFile1, drabetroHashtable hAttachFile2)
        public ProcReturnInfo doMailSend(string sFrom, string sTo, string sCc, string sBcc, string sMailSubject, string sMailBody, bool IsMailBodyHtml, drabetroHashtable hAttachFile1, drabetroHashtable hAttachFile2)
        {
            // sFrom becomes sFromAddr and the name slot gets an empty string; MailAddress parses a
            // "Name<address>" string on its own.
            return doMailSend("", sFrom, sTo, sCc, sBcc, sMailSubject, sMailBody, IsMailBodyHtml, hAttachFile1, hAttachFile2);
        }
        #endregion

        #region public ProcReturnInfo doMailSend(string sFromName, string sFromAddr, string sTo, string sCc, string sBcc, string sMailSubject, string sMailBody, bool IsMailBodyHtml, drabetroHashtable hAttachFile1, drabetroHashtable hAttachFile2)
        public ProcReturnInfo doMailSend(string sFromName, string sFromAddr, string sTo, string sCc, string sBcc,
                                         string sMailSubject, string sMailBody, bool IsMailBodyHtml, drabetroHashtable hAttachFile1, drabetroHashtable hAttachFile2)
        {
            //반환값 초기화
            ProcReturnInfo procRet = new ProcReturnInfo(false, false, "");

            try
            {
                MailAddress addrFrom = null;
                // A malformed or empty sender throws here and lands in the catch.
                addrFrom = new MailAddress(sFromAddr);

                // Semicolons are treated like commas, and only trimmed entries that pass
                // ValidEmail are kept, so " a@x; bad ;b@y" yields "a@x,b@y". If none survive,
                // To.Add receives an empty string and throws, which becomes the error result.
                string[] arrTo = sTo.Trim().Replace(";", ",").Split(',');
                string tmpTo = "";

                for (int col = 0; col < arrTo.Length; col++)
                {
                    if (arrTo[col].Trim() != "" && ValidCheckUtil.ValidEmail(arrTo[col].Trim()))
                    {
                        tmpTo += "," + arrTo[col].Trim();
                    }
                }

                if (tmpTo.StartsWith(",")) tmpTo = tmpTo.Substring(1);

                MailMessage addrMessage = new MailMessage();
                addrMessage.From = addrFrom;
                addrMessage.To.Add(tmpTo);
                // The header is built from the joined To list and the subject length, so it must
                // follow the final tmpTo.
                addrMessage.Headers.Add("X-Bill-Identify", GetBillIdentifyHeaderString(sMailSubject, tmpTo));
                addrMessage.Subject = sMailSubject;
                addrMessage.Body = sMailBody;

                addrMessage.SubjectEncoding = Encoding.UTF8;
                addrMessage.BodyEncoding = Encoding.UTF8;

                addrMessage.IsBodyHtml = IsMailBodyHtml;
                Attachment attFile1, attFile2;

                //Cc 할당
                if (sCc.Trim() != "")
                {
                    // Cc and Bcc are split and trimmed like To but not validated, so a malformed
                    // entry makes Add throw and the whole send fails.
                    string[] arrCc = sCc.Trim().Replace(";", ",").Split(',');

                    foreach (string value in arrCc)
                    {
                        if (value.Trim() != "") addrMessage.CC.Add(value.Trim());
                    }
                }

                //Bcc 할당
                if (sBcc.Trim() != "")
                {
                    string[] arrBcc = sBcc.Trim().Replace(";", ",").Split(',');

                    foreach (string value in arrBcc)
                    {
                        if (value.Trim() != "") addrMessage.Bcc.Add(value.Trim());
                    }
                }

                //첨부파일1
                if (hAttachFile1 != null)
                {
                    // Each attachment table must carry "content" and "filename" keys. The content
                    // string is encoded as UTF-8, typed application/octet-stream and sent as
                    // Base64.
                    attFile1 = Attachment.CreateAttachmentFromString(hAttachFile1["content"].ToString(), hAttachFile1["filename"].ToString(),
                                                Encoding.UTF8, "application/octet-stream");
                    attFile1.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                    addrMessage.Attachments.Add(attFile1);
                }

                //첨부파일2
                if (hAttachFile2 != null) 
                {
                    attFile2 = Attachment.CreateAttachmentFromString(hAttachFile2["content"].ToString(), hAttachFile2["filename"].ToString(),
                                                Encoding.UTF8, "application/octet-stream");
                    attFile2.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                    addrMessage.Attachments.Add(attFile2);
                }

                // Credentials are attached only for a non-blank login id; otherwise the client
                // sends with its defaults.
                SmtpClient smtpClient = new SmtpClient(m_SmtpServer);
                //보안메일 발송용
                if (m_SmtpLoginId.Trim() != "")
                {
                    NetworkCredential myCredential = new NetworkCredential();
                    myCredential.UserName = m_SmtpLoginId;
                    myCredential.Password = m_SmtpLoginPwd;

                    smtpClient.Credentials = myCredential;
                }

                //클라이언트 핸들러에 메시지 할당
                smtpClient.Send(addrMessage);
                
                // Result true marks that Send completed without an exception.
                procRet.Result = true;

            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message.Trim();

                // The failure is logged before returning, using the path the constructor stored.
                clsLogUtil.WriteLog(procRet, m_LogFilePath);
            }

            return procRet;
        }
        #endregion

        /// <summary>
        /// Encrypts "|MMdd|subject length|local part|" with AES. MMdd is the current month and day,
        /// and the local part is the text before the first '@' of the joined To list, cut to 10
        /// characters. For example, a 12-character subject with To "abcdefghijkl@x,b@y" gives the
        /// plain text "|MMdd|12|abcdefghij|".
        /// </summary>
        private string GetBillIdentifyHeaderString(string mailSubject, string mailTo)
        {
            string strMailUniq = mailTo.Split('@')[0];
            if (strMailUniq.Length > 10) strMailUniq = strMailUniq.Substring(0, 10);
            return CryptLib.EncryptAES(string.Format("|{0}|{1}|{2}|", DateTime.Now.ToString("MMdd"), mailSubject.Length.ToString(), strMailUniq), "YOUR_AES_KEY_16B");
        }
    }
}
