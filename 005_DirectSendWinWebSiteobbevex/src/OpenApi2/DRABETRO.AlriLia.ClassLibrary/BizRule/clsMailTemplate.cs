/*
 * Builds and sends notification emails for members and service subscriptions by filling templates
 * stored in the database. The constructor first loads the sender name and address from setcustom.
 * Each Send method that builds a message then follows the same steps on the shared sqlConn: it
 * fetches one record, fetches the subject and body for a fixed mail_class code, replaces
 * {placeholder} tokens with record columns, picks recipients from send_type, and hands the message
 * to a new clsMail built from the stored SMTP settings. Inside those methods, failures become
 * exceptions that are caught and reported through the returned ProcReturnInfo together with the
 * last prepared query, so callers check IsError instead of catching.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DRABETRO.AlriLia.ClassLibrary
{
    using DRABETRO.CommonLibrary;

    /// <summary>
    /// 메일 템플릿 처리 모듈
    /// </summary>
    public class clsMailTemplate : clsCommon
    {
        /// <summary>
        /// Shared connection passed by reference into every DbUtil call, so the constructor's
        /// sender lookup and all Send methods run on this same object.
        /// </summary>
        public SqlConnection sqlConn;

        private string m_SmtpServer;
        private string m_SmtpUserName;
        private string m_SmtpUserPwd;
        private string m_LogFilePath;

        /// <summary>
        /// Kept as a string and forwarded unchanged to each DbUtil.fnGetSingleRow call.
        /// </summary>
        private string m_DbCommandTimeout;

        /// <summary>
        /// Filled by GetFromMailInfo during construction and read only through MailSender.
        /// </summary>
        private string mailsender_name = System.String.Empty;
        private string mailsender_addr = System.String.Empty;

        /// <summary>
        /// Returns "N&lt;A&gt;" only when both the sender name N and the address A are non-empty,
        /// and the empty string otherwise. Every Send method passes this as the sender and clsMail
        /// parses it with MailAddress, so an empty value makes each send fail and come back as an
        /// error result.
        /// </summary>
        public string MailSender
        {
            get 
            {
                if (!mailsender_addr.Equals(System.String.Empty) && !mailsender_name.Equals(System.String.Empty))
                {
                    return mailsender_name + "<" + mailsender_addr + ">";
                }
                return System.String.Empty;
            }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public clsMailTemplate(SqlConnection DbConn, string smtpServer, string smtpUserName, string smtpUserPwd, string logFilePath, string dbCommandTimeout)
        {
            sqlConn = DbConn;
            m_SmtpServer = smtpServer;
            m_SmtpUserName = smtpUserName;
            m_SmtpUserPwd = smtpUserPwd;
            m_LogFilePath = logFilePath;
            m_DbCommandTimeout = dbCommandTimeout;

            // Runs during construction, so a failed sender lookup throws out of the constructor
            // and no instance is created.
            GetFromMailInfo();
        }

        /// <summary>
        /// 소멸자
        /// </summary>
        ~clsMailTemplate()
        {
            // The finalizer hands cleanup to the inherited DisposeClass.
            DisposeClass();
        }

        /// <summary>
        /// Reads sender_mail and sender_name from the row DbUtil returns for an unfiltered query on
        /// setcustom.
        /// </summary>
        private void GetFromMailInfo()
        {
            // 메일 발송자 정보조회
            string strQuery = @"SELECT sender_mail, sender_name FROM setcustom";

            string[] strRow = new string[2];
            // A result of "0" from fnGetSingleRow is treated as failure throughout this class;
            // here it aborts construction with an exception.
            if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow, m_DbCommandTimeout).Equals("0"))
            {
                throw new Exception("메일 발송자 정보를 조회하는 중 에러가 발생하였습니다.");
            }

            // Slots follow the SELECT list: slot 0 is sender_mail and slot 1 is sender_name.
            mailsender_addr = strRow[0];
            mailsender_name = strRow[1];
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL literal by doubling each apostrophe,
        /// so O'Neil becomes O''Neil. A null value becomes the empty string, so the query compares
        /// against ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Renders a value as a bare SQL number. "42" stays "42", while null, empty or non-numeric
        /// text such as "4a" becomes NULL. A column compared with = NULL matches no row under
        /// standard SQL null rules, so a bad id ends in the lookup-failure error and not in a
        /// malformed query.
        /// </summary>
        private static string SqlNumber(string value)
        {
            long number;
            // long.TryParse with default styles accepts a leading sign and surrounding whitespace,
            // and ToString re-renders the parsed value, so " 007" becomes "7".
            return long.TryParse(value, out number) ? number.ToString() : "NULL";
        }

        /// <summary>
        /// 회원아이디, 발급암호 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailMemberAuthInfo(drabetroHashtable hReqData)
        {
            // Member account mail using template class 01. It looks up the member by numeric
            // mem_no, fills {bupin_name}, {mem_id} and {mem_pwd} in both subject and body, and
            // sends the result.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 회원아이디, 발급암호 메일 정보조회
            string strQuery = @"SELECT mem_bupin_name, mem_id, mem_pwd, mem_email FROM meminfo WHERE mem_no = " + SqlNumber(hReqData.GetString("mem_no"));

            // Everything from here runs inside one try, so database, template and SMTP failures
            // all end as IsError true with the exception message.
            try
            {
                string[] strRow1 = new string[4];
                // The row counts as missing when DbUtil reports "0" or leaves the first slot null,
                // so a member whose mem_bupin_name is null also takes this error path.
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("회원정보를 조회하는 중 에러가 발생하였습니다.(001:회원정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '01'";

                string[] strRow2 = new string[2];
                // Same two failure tests for the template. Only the subject in slot 0 is checked,
                // so a null body passes this test.
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                // string.Replace with a null replacement removes the token, so a null mem_id turns
                // "ID: {mem_id}" into "ID: ". Tokens not replaced here stay in the text as
                // written.
                mailSubject = mailSubject.Replace("{bupin_name}", strRow1[0]);
                mailSubject = mailSubject.Replace("{mem_id}", strRow1[1]);
                mailSubject = mailSubject.Replace("{mem_pwd}", strRow1[2]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{bupin_name}", strRow1[0]);
                mailContent = mailContent.Replace("{mem_id}", strRow1[1]);
                mailContent = mailContent.Replace("{mem_pwd}", strRow1[2]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                // send_type 1 sends to the member's own mem_email. Type 2 also adds the request's
                // user_emails as Cc, and type 3 sends only to user_emails. Any other value leaves
                // mailTo empty, which clsMail rejects, so the call returns an error.
                if (hReqData.GetString("send_type") == "1")
                {
                    mailTo = strRow1[3];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[3];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                // The seven-argument overload passes no Bcc and no attachments, and the true flag
                // marks the body as HTML.
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    // Rethrowing moves clsMail's error message into this method's catch, so the
                    // caller sees the SMTP failure text in ReturnMessage.
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "회원아이디, 암호 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                // strQuery holds the member query if that lookup failed. For any later failure it
                // holds the template query, because it is reassigned before the template lookup.
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 관리자 아이디, 발급암호 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailManagerAuthInfo(drabetroHashtable hReqData)
        {
            // Manager account mail using template class 02. It follows the member version, but the
            // record comes from sinchmst by numeric sinch_no and the recipient column is
            // mng_email.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 관리자아이디, 발급암호 정보조회
            string strQuery = @"SELECT mng_id, mng_pwd, mng_name, mng_email FROM sinchmst WHERE sinch_no = " + SqlNumber(hReqData.GetString("sinch_no"));

            try
            {
                string[] strRow1 = new string[4];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("관리자 정보를 조회하는 중 에러가 발생하였습니다.(001:관리자정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '02'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                // Slots follow the SELECT order, so {mng_id}, {mng_pwd} and {mng_name} take slots
                // 0, 1 and 2, and slot 3 is the address used below.
                mailSubject = mailSubject.Replace("{mng_id}", strRow1[0]);
                mailSubject = mailSubject.Replace("{mng_pwd}", strRow1[1]);
                mailSubject = mailSubject.Replace("{mng_name}", strRow1[2]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{mng_id}", strRow1[0]);
                mailContent = mailContent.Replace("{mng_pwd}", strRow1[1]);
                mailContent = mailContent.Replace("{mng_name}", strRow1[2]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    // Slot 3 here is mng_email from sinchmst.
                    mailTo = strRow1[3];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[3];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "관리자아이디, 암호 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 회원가입 완료 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailJoinMember(drabetroHashtable hReqData)
        {
            // Join-complete mail. It uses the same member lookup and tokens as
            // SendMailMemberAuthInfo and differs only in template class 03 and the success
            // message.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 회원아이디, 발급암호 메일 정보조회
            string strQuery = @"SELECT mem_bupin_name, mem_id, mem_pwd, mem_email FROM meminfo WHERE mem_no = " + SqlNumber(hReqData.GetString("mem_no"));

            try
            {
                string[] strRow1 = new string[4];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("정보를 조회하는 중 에러가 발생하였습니다.(001:정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '03'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                mailSubject = mailSubject.Replace("{bupin_name}", strRow1[0]);
                mailSubject = mailSubject.Replace("{mem_id}", strRow1[1]);
                mailSubject = mailSubject.Replace("{mem_pwd}", strRow1[2]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{bupin_name}", strRow1[0]);
                mailContent = mailContent.Replace("{mem_id}", strRow1[1]);
                mailContent = mailContent.Replace("{mem_pwd}", strRow1[2]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    mailTo = strRow1[3];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[3];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "회원가입 완료 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 회원탈퇴 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailMemberEnd(drabetroHashtable hReqData)
        {
            // Withdrawal mail. It uses the same member lookup and tokens, with template class 04.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 회원아이디, 발급암호 메일 정보조회
            string strQuery = @"SELECT mem_bupin_name, mem_id, mem_pwd, mem_email FROM meminfo WHERE mem_no = " + SqlNumber(hReqData.GetString("mem_no"));

            try
            {
                string[] strRow1 = new string[4];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("정보를 조회하는 중 에러가 발생하였습니다.(001:정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '04'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                mailSubject = mailSubject.Replace("{bupin_name}", strRow1[0]);
                mailSubject = mailSubject.Replace("{mem_id}", strRow1[1]);
                mailSubject = mailSubject.Replace("{mem_pwd}", strRow1[2]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{bupin_name}", strRow1[0]);
                mailContent = mailContent.Replace("{mem_id}", strRow1[1]);
                mailContent = mailContent.Replace("{mem_pwd}", strRow1[2]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    mailTo = strRow1[3];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[3];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "회원탈퇴 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 서비스 신청완료 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailSinchServiceCommit(drabetroHashtable hReqData)
        {
            // Service-application mail using template class 05. It reads manager, package and
            // usage data for one subscription, comparing sinch_no as quoted text through SqlText,
            // not as a number.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 신청 서비스 정보조회
            string strQuery = @"SELECT TOP 1 a.mng_email, a.mng_name, (select pack_name from packagemst where pack_code = a.pack_code) as pack_name, b.svcunit_name, a.end_date, b.sinch_volume - b.used_volume as remand_cnt, a.mng_id, a.mng_pwd FROM sinchmst a INNER JOIN sinchslv b ON a.sinch_no = b.sinch_no WHERE a.sinch_no = '" + SqlText(hReqData.GetString("sinch_no")) + "' ORDER BY b.sinch_time DESC";

            // TOP 1 with ORDER BY sinch_time DESC keeps only the latest sinchslv row when a
            // subscription has several. The pack_name subquery yields null when no packagemst row
            // matches pack_code.
            try
            {
                // Eight slots match the eight selected columns. remand_cnt in slot 5 is
                // sinch_volume minus used_volume, so 1000 and 250 give 750.
                string[] strRow1 = new string[8];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("정보를 조회하는 중 에러가 발생하였습니다.(001:정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '05'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                // The subject gets only the name, package and unit tokens. The end date, remaining
                // count and login tokens are filled in the body alone.
                mailSubject = mailSubject.Replace("{mng_name}", strRow1[1]);
                mailSubject = mailSubject.Replace("{pack_name}", strRow1[2]);
                mailSubject = mailSubject.Replace("{svcunit_name}", strRow1[3]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{mng_name}", strRow1[1]);
                mailContent = mailContent.Replace("{pack_name}", strRow1[2]);
                mailContent = mailContent.Replace("{svcunit_name}", strRow1[3]);
                mailContent = mailContent.Replace("{end_date}", strRow1[4]);
                mailContent = mailContent.Replace("{remand_cnt}", strRow1[5]);
                mailContent = mailContent.Replace("{mng_id}", strRow1[6]);
                mailContent = mailContent.Replace("{mng_pwd}", strRow1[7]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    // For this and the other subscription mails, the record's address is mng_email
                    // in slot 0, not slot 3.
                    mailTo = strRow1[0];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[0];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "서비스 신청완료 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 서비스 해지 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailServiceEnd(drabetroHashtable hReqData)
        {
            // Cancellation mail using template class 06. It uses the same subscription join
            // without TOP 1 and takes four columns, and the ORDER BY places the newest sinchslv
            // row first.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 신청 서비스 정보조회
            string strQuery = @"SELECT 
                                    a.mng_email, a.mng_name, (select pack_name from packagemst where pack_code = a.pack_code) as pack_name, b.svcunit_name
                                FROM sinchmst a 
                                INNER JOIN sinchslv b ON a.sinch_no = b.sinch_no 
                                WHERE a.sinch_no = '" + SqlText(hReqData.GetString("sinch_no")) + "' ORDER BY b.sinch_time DESC";

            try
            {
                // Four slots match the four selected columns: mng_email, mng_name, pack_name and
                // svcunit_name.
                string[] strRow1 = new string[4];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("정보를 조회하는 중 에러가 발생하였습니다.(001:정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '06'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                mailSubject = mailSubject.Replace("{mng_name}", strRow1[1]);
                mailSubject = mailSubject.Replace("{pack_name}", strRow1[2]);
                mailSubject = mailSubject.Replace("{svcunit_name}", strRow1[3]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{mng_name}", strRow1[1]);
                mailContent = mailContent.Replace("{pack_name}", strRow1[2]);
                mailContent = mailContent.Replace("{svcunit_name}", strRow1[3]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    mailTo = strRow1[0];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[0];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "서비스 해지 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 서비스 만료예정 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailServicePreExpire(drabetroHashtable hReqData)
        {
            // Pre-expiry mail using template class 07. It adds a.end_date as the fifth column and
            // substitutes it for {expire_date}.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 신청 서비스 정보조회
            string strQuery = @"SELECT 
                                    a.mng_email, a.mng_name, (select pack_name from packagemst where pack_code = a.pack_code) as pack_name, b.svcunit_name, a.end_date
                                FROM sinchmst a 
                                INNER JOIN sinchslv b ON a.sinch_no = b.sinch_no 
                                WHERE a.sinch_no = '" + SqlText(hReqData.GetString("sinch_no")) + "' ORDER BY b.sinch_time DESC";

            try
            {
                string[] strRow1 = new string[5];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("정보를 조회하는 중 에러가 발생하였습니다.(001:정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '07'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                mailSubject = mailSubject.Replace("{mng_name}", strRow1[1]);
                mailSubject = mailSubject.Replace("{pack_name}", strRow1[2]);
                mailSubject = mailSubject.Replace("{svcunit_name}", strRow1[3]);
                // {expire_date} is filled from end_date in both subject and body. The application
                // mail instead puts its end date only in the body, under {end_date}.
                mailSubject = mailSubject.Replace("{expire_date}", strRow1[4]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{mng_name}", strRow1[1]);
                mailContent = mailContent.Replace("{pack_name}", strRow1[2]);
                mailContent = mailContent.Replace("{svcunit_name}", strRow1[3]);
                mailContent = mailContent.Replace("{expire_date}", strRow1[4]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    mailTo = strRow1[0];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[0];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "서비스 만료예정 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 서비스 만료알림 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailServiceExpire(drabetroHashtable hReqData)
        {
            // Expiry notice using template class 08. It has the same query, slots and tokens as
            // SendMailServicePreExpire; only the template class and the success message differ.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 신청 서비스 정보조회
            string strQuery = @"SELECT 
                                    a.mng_email, a.mng_name, (select pack_name from packagemst where pack_code = a.pack_code) as pack_name, b.svcunit_name, a.end_date
                                FROM sinchmst a 
                                INNER JOIN sinchslv b ON a.sinch_no = b.sinch_no 
                                WHERE a.sinch_no = '" + SqlText(hReqData.GetString("sinch_no")) + "' ORDER BY b.sinch_time DESC";

            try
            {
                string[] strRow1 = new string[5];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("정보를 조회하는 중 에러가 발생하였습니다.(001:정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '08'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                mailSubject = mailSubject.Replace("{mng_name}", strRow1[1]);
                mailSubject = mailSubject.Replace("{pack_name}", strRow1[2]);
                mailSubject = mailSubject.Replace("{svcunit_name}", strRow1[3]);
                mailSubject = mailSubject.Replace("{expire_date}", strRow1[4]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{mng_name}", strRow1[1]);
                mailContent = mailContent.Replace("{pack_name}", strRow1[2]);
                mailContent = mailContent.Replace("{svcunit_name}", strRow1[3]);
                mailContent = mailContent.Replace("{expire_date}", strRow1[4]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    mailTo = strRow1[0];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[0];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "서비스 만료알림 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        /// <summary>
        /// 서비스 요금청구 메일 발송
        /// </summary>
        public ProcReturnInfo SendMailServiceAskPay(drabetroHashtable hReqData)
        {
            // Billing mail using template class 09. It reads the recipient rct_email together with
            // package, usage and payment figures for one text sinch_no and one numeric paysid.
            ProcReturnInfo procRet = InitProcReturnInfo();

            // 요금청구 정보조회
            string strQuery = @"SELECT 
                                     a.rct_email, (select pack_name from packagemst where pack_code = a.pack_code) as pack_name, b.svcunit_name, a.end_date
                                    ,b.base_amt, b.offer_mrate_volume, b.offer_mrate_volume_amt, b.used_volume, c.pay_amt, c.pay_date
                                FROM sinchmst a 
                                INNER JOIN sinchslv b ON a.sinch_no = b.sinch_no 
                                LEFT JOIN sinchpaymst c ON b.sinch_no = c.sinch_no 
                                WHERE a.sinch_no = '" + SqlText(hReqData.GetString("sinch_no")) + "' AND c.paysid = " + SqlNumber(hReqData.GetString("paysid")) + " ORDER BY b.sinch_time DESC";

            // Because the WHERE clause tests c.paysid, rows with no matching sinchpaymst record
            // drop out despite the LEFT JOIN. A non-numeric paysid becomes = NULL and matches
            // nothing. Either case ends in the 001 error.
            try
            {
                // Ten slots in SELECT order: 0 rct_email, 1 pack_name, 2 svcunit_name, 3 end_date,
                // 4 to 7 the base amount and volume figures, 8 pay_amt, 9 pay_date.
                string[] strRow1 = new string[10];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow1, m_DbCommandTimeout).Equals("0") || strRow1[0] == null)
                {
                    throw new Exception("정보를 조회하는 중 에러가 발생하였습니다.(001:정보 조회실패");
                }

                // 회원템플릿 메일템플릿 정보조회
                strQuery = "SELECT mail_subject, mail_content FROM mail_template WHERE mail_class = '09'";

                string[] strRow2 = new string[2];
                if (DbUtil.fnGetSingleRow(ref sqlConn, strQuery, ref strRow2, m_DbCommandTimeout).Equals("0") || strRow2[0] == null)
                {
                    throw new Exception("메일템플릿 정보를 조회하는 중 에러가 발생하였습니다.(002:메일템플릿 조회실패");
                }

                string mailSubject = strRow2[0];
                mailSubject = mailSubject.Replace("{pack_name}", strRow1[1]);
                mailSubject = mailSubject.Replace("{svcunit_name}", strRow1[2]);
                // {startend_date} is filled from end_date alone, slot 3.
                mailSubject = mailSubject.Replace("{startend_date}", strRow1[3]);

                string mailContent = strRow2[1];
                mailContent = mailContent.Replace("{pack_name}", strRow1[1]);
                mailContent = mailContent.Replace("{svcunit_name}", strRow1[2]);
                mailContent = mailContent.Replace("{startend_date}", strRow1[3]);
                // Amounts go into the body as the text DbUtil returned; no number formatting is
                // applied here.
                mailContent = mailContent.Replace("{base_amt}", strRow1[4]);
                mailContent = mailContent.Replace("{offer_mrate_volume}", strRow1[5]);
                mailContent = mailContent.Replace("{offer_mrate_volume_amt}", strRow1[6]);
                mailContent = mailContent.Replace("{used_volume}", strRow1[7]);
                mailContent = mailContent.Replace("{pay_amt}", strRow1[8]);
                mailContent = mailContent.Replace("{pay_date}", strRow1[9]);

                string mailTo = string.Empty;
                string mailCc = string.Empty;

                if (hReqData.GetString("send_type") == "1")
                {
                    // For send_type 1 and 2 the recipient is rct_email, not the manager address
                    // used by the other subscription mails.
                    mailTo = strRow1[0];
                }
                else if (hReqData.GetString("send_type") == "2")
                {
                    mailTo = strRow1[0];
                    mailCc = hReqData.GetString("user_emails");
                }
                else if (hReqData.GetString("send_type") == "3")
                {
                    mailTo = hReqData.GetString("user_emails");
                }

                // 메일발송
                clsMail mailClass = new clsMail(m_SmtpServer, m_SmtpUserName, m_SmtpUserPwd, m_LogFilePath);
                ProcReturnInfo retVal = mailClass.doMailSend(MailSender, mailTo, mailCc, "", mailSubject, mailContent, true);
                if (retVal.IsError)
                {
                    throw new Exception(retVal.ReturnMessage);
                }

                procRet.IsError = false;
                procRet.ReturnMessage = "요금청구 메일이 발송되었습니다.";
            }
            catch (Exception ex)
            {
                procRet.IsError = true;
                procRet.ReturnMessage = ex.Message;
                procRet.SqlQuery = strQuery;
            }

            return procRet;
        }

        public ProcReturnInfo SendMailServicePayCommit()
        {
            ProcReturnInfo procRet = InitProcReturnInfo();

            return procRet;
        }
    }
}
