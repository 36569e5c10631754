/*
 * Posts to the web pages over HTTP and checks what the mail and SMS stubs received. Mails are read
 * as files from RunDir/mail/new, and SMS messages and coin balances are read from JSON files under
 * RunDir/sms. Each test creates its own contract and builds recipient addresses and SMS guest
 * numbers from its SinchNo. That lets the shared folders be filtered per test without ever being
 * cleared. MailsTo polls the mail folder for a few seconds, while SmsLines and Coins read their
 * files once, right after the request that should have written them.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// 메일과 SMS(J05/J06 알림, J33, J35, J38): 프로그램이 보낸 것을 SMTP 서버의 run/mail/new 와
    /// SMS 대리 서버의 run/sms 에서 읽는다. 계약 매입 등록(J03 INSERT_MAIL)도 여기서 본다.
    /// </summary>
    public class MailSmsTests
    {
        /// <summary>
        /// This is the root folder the stub servers write into, taken from Site.
        /// </summary>
        private static readonly string RunDir = Site.RunDir;

        /// <summary>받는 주소(header 가 To 나 Cc)로 온 메일의 본문들(base64/quoted-printable 을 풀어서). 몇 초 기다린다.</summary>
        private static string[] MailsTo(string address, int atLeast = 1, string header = "To")
        {
            string[] found = new string[0];
            // The loop makes up to 20 scans, 300 ms apart, or about six seconds in all. The Sleep
            // sits in the loop's increment, so a pause follows every scan, including the one that
            // reached atLeast. A mail matches when a line starting with the header name contains
            // the escaped address anywhere after it, ignoring case. If fewer than atLeast mails
            // arrive, whatever was found is returned, and the callers' Single() or Length checks
            // then fail.
            for (int i = 0; i < 20 && found.Length < atLeast; i++, Thread.Sleep(300))
                found = Directory.GetFiles(Path.Combine(RunDir, "mail", "new"))
                    .Select(f => File.ReadAllText(f, Encoding.UTF8))
                    .Where(m => Regex.IsMatch(m, "^" + header + ": .*" + Regex.Escape(address), RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    .Select(Body).ToArray();
            return found;
        }

        /// <summary>clsMail 은 본문을 UTF-8, base64 로 보낸다.</summary>
        private static string Body(string mail)
        {
            // The body is everything after the first blank line written with bare LF characters.
            string body = mail.Substring(mail.IndexOf("\n\n", StringComparison.Ordinal) + 2);
            // All whitespace is stripped first, because base64 bodies are wrapped over several
            // lines. The decoded bytes are then read as UTF-8. A body that is not base64 makes
            // FromBase64String throw.
            return Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, @"\s", "")));
        }

        private static string[] SmsLines(string guestNo)
        {
            string file = Path.Combine(RunDir, "sms", "messages.jsonl");
            // The stub writes one JSON object per line. The match is plain text and expects
            // exactly one space after the colon of guest_no. If the file does not exist yet, there
            // are no lines.
            return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8).Where(l => l.Contains("\"guest_no\": \"" + guestNo + "\"")).ToArray() : new string[0];
        }

        private static int Coins(string smsId)
        {
            // This finds the smsId key in balances.json and takes the first coin value inside its
            // object. No closing brace may come before coin.
            Match m = Regex.Match(File.ReadAllText(Path.Combine(RunDir, "sms", "balances.json")), "\"" + smsId + "\": \\{[^}]*\"coin\": (\\d+)");
            // If the pattern does not match, the group is empty and int.Parse throws, so an
            // unknown id fails the test.
            return int.Parse(m.Groups[1].Value);
        }

        [Fact]
        public void Send_WithSms_MailsAmountsAndTextsOnce_CancelNotifiesAgain()
        {
            Contract c = Site.NewContract();
            // The receiver address carries the SinchNo, so only this contract's mail matches it.
            string recv = "recv" + c.SinchNo + "@example.com";
            string dockey = NtsTests.InsertTaxInvoice(c, "123-45-67890", recv);

            // SEND with sms_send_yn=Y should mail the receiver, text the invoice's phone number
            // and log the sender fields given here.
            Site.Post("_document.aspx", "mode", "SEND", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "mng_id", "admin" + c.SinchNo,
                "dockey", dockey, "sms_send_yn", "Y", "send_mng_id", "sender1", "send_mng_name", "송신자", "send_mng_dept", "영업부").Expect("OK");
            using (SqlConnection conn = Site.UserDb(c))
            {
                // The three sender fields are joined with slashes in SQL, so one scalar compares
                // all of them.
                Assert.Equal("sender1/송신자/영업부", new SqlCommand("SELECT send_mng_id + '/' + send_mng_name + '/' + send_mng_dept FROM sendtaxlog WHERE doc_key = '" + dockey + "'", conn).ExecuteScalar());
            }
            string mail = MailsTo(recv).Single();
            // These are the amounts InsertTaxInvoice posts: 10000 supply, 1000 tax and 11000
            // total, shown with thousands separators.
            Assert.Contains("10,000", mail);
            Assert.Contains("1,000", mail);
            Assert.Contains("11,000", mail);
            // SMS messages for this contract are keyed by ALR001 followed by its SinchNo.
            string[] sms = SmsLines("ALR001" + c.SinchNo);
            Assert.Single(sms);
            // The number texted is the doc__mng_htel value that InsertTaxInvoice posts.
            Assert.Contains("\"stran_phone\": \"010-9999-8888\"", sms[0]);

            Site.Post("_document.aspx", "mode", "SENDDELETE", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "mng_id", "admin" + c.SinchNo,
                "dockey", dockey, "sms_send_yn", "Y").Expect("OK");
            // The cancellation sends a second mail to the same receiver, so the wait asks for two
            // mails in total.
            Assert.Equal(2, MailsTo(recv, 2).Length);
            // The newest SMS line for this guest number must be the cancellation notice.
            Assert.Contains("취소", SmsLines("ALR001" + c.SinchNo).Last());
        }

        [Fact]
        public void FindLogin_MailsManagerId_WrongNumberRefused()
        {
            Contract c = Site.NewContract();
            // With type 1, the manager id is looked up by firm name and business number and
            // returned in the message.
            Assert.Equal("admin" + c.SinchNo, Site.Post("_service.aspx", "mode", "FINDLOGIN", "mst_key", Site.MasterKey, "type", "1",
                "firm_name", "테스트상사" + c.SinchNo, "saup_no", c.SaupNo).Expect("OK").Msg());
            // With type 2, the id is sent by mail instead. The test expects that mail at the admin
            // address built from the SinchNo.
            Site.Post("_service.aspx", "mode", "FINDLOGIN", "mst_key", Site.MasterKey, "type", "2", "mng_id", "admin" + c.SinchNo,
                "saup_no", c.SaupNo).Expect("OK");
            Assert.Contains("admin" + c.SinchNo, MailsTo("admin" + c.SinchNo + "@example.com").Single());

            // A business number that does not belong to the given id is refused with a mismatch
            // message.
            Assert.StartsWith("해당 아이디와 사업자등록번호가 일치하지 않습니다.", Site.Post("_service.aspx", "mode", "FINDLOGIN",
                "mst_key", Site.MasterKey, "type", "2", "mng_id", "admin" + c.SinchNo, "saup_no", "1000000000").Expect("FAIL").Msg());
        }

        [Fact]
        public void MailSend_JoinMember_MailsTemplateWithMemberData()
        {
            Contract c = Site.NewContract();
            // Logging in as the contract's member gives the mem_no that the mail pages need.
            string memNo = Site.Post("_member.aspx", "mode", "LOGIN", "mst_key", Site.MasterKey, "mem_id", c.MemId, "mem_pwd", "pw" + c.SinchNo)
                .Expect("OK").Column("mem_no");
            string to = "join" + c.SinchNo + "@example.com";

            // With send_type 3, the mail goes straight to user_emails. Its body must be filled in
            // from the member's data, the id and the firm name.
            Site.Post("_mailsend.aspx", "mode", "SENDMAILJOINMEMBER", "mst_key", Site.MasterKey, "mem_no", memNo, "send_type", "3",
                "user_emails", to).Expect("OK");
            string mail = MailsTo(to).Single();
            Assert.Contains(c.MemId, mail);
            Assert.Contains("테스트상사" + c.SinchNo, mail);

            // send_type=2: 담당자에게 보내고 user_emails 를 참조(Cc)로 넣는다.
            string cc = "cc" + c.SinchNo + "@example.com";
            Site.Post("_mailsend.aspx", "mode", "SENDMAILMANAGERAUTHINFO", "mst_key", Site.MasterKey, "sinch_no", c.SinchNo, "send_type", "2",
                "user_emails", cc).Expect("OK");
            // Here the mail is found through its Cc line rather than To, and it must carry the
            // manager id.
            Assert.Contains("admin" + c.SinchNo, MailsTo(cc, header: "Cc").Single());

            // 참조 목록 끝의 구분자는 빈 주소가 아니라 없는 것으로 본다.
            string cc2 = "cc2" + c.SinchNo + "@example.com";
            Site.Post("_mailsend.aspx", "mode", "SENDMAILMANAGERAUTHINFO", "mst_key", Site.MasterKey, "sinch_no", c.SinchNo, "send_type", "2",
                "user_emails", cc2 + ";").Expect("OK");
            Assert.Contains("admin" + c.SinchNo, MailsTo(cc2, header: "Cc").Single());

            // A request without send_type is refused, and the message names the missing field.
            Assert.Equal("메일발송 형식(send_type) 지정은 필수 입니다.",
                Site.Post("_mailsend.aspx", "mode", "SENDMAILJOINMEMBER", "mst_key", Site.MasterKey, "mem_no", memNo).Expect("FAIL").Msg());
        }

        [Fact]
        public void SmsService_ApplyThenTopUp_RaisesBalance()
        {
            Contract c = Site.NewContract();
            string memNo = Site.Post("_member.aspx", "mode", "LOGIN", "mst_key", Site.MasterKey, "mem_id", c.MemId, "mem_pwd", "pw" + c.SinchNo)
                .Expect("OK").Column("mem_no");

            // SMSSINCHSERVICE opens an SMS contract tied to the tax contract and returns the new
            // contract's own SinchNo as the message.
            string smsSinchNo = Site.Post("_service.aspx", "mode", "SMSSINCHSERVICE", "mst_key", Site.MasterKey, "pack_code", "9",
                "svcunit_code", "301", "pay_method", "1", "use_amt", "10000", "pay_amt", "10000", "inst_amt", "0",
                "tax_sinch_no", c.SinchNo, "tax_saup_no", c.SaupNo, "mem_no", memNo, "mng_id", "sms" + c.SinchNo, "mng_pwd", "pw").Expect("OK").Msg();
            // A payment of 10000 credits 500 coins at the stub, under ALR001 plus the SMS SinchNo.
            Assert.Equal(500, Coins("ALR001" + smsSinchNo));

            Site.Post("_service.aspx", "mode", "SMSEXTENDSERVICE", "mst_key", Site.MasterKey, "sinch_no", smsSinchNo, "pack_code", "9",
                "svcunit_code", "301", "pay_method", "1", "use_amt", "10000", "pay_amt", "10000", "host_ip", "127.0.0.1").Expect("OK");
            // The extension adds another 500 coins for the same 10000, so the balance rises to
            // 1000 instead of being reset.
            Assert.Equal(1000, Coins("ALR001" + smsSinchNo));
        }

        [Fact]
        public void InsertMail_StoresPurchaseDocument_SelectShowsIt()
        {
            Contract c = Site.NewContract();
            // The invoicer number and issueId both carry the SinchNo, so this purchase document is
            // unique to the contract.
            string invoicer = "5" + c.SinchNo + "123";
            string issueId = DateTime.Now.ToString("yyyyMMdd") + "4100000" + c.SinchNo + "abc";
            // This builds a minimal tax invoice with one line item: 4 units at 5000 give 20000,
            // plus 2000 tax, for 22000 in total. The invoicee is this contract's own business
            // number.
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><TaxInvoice xmlns=\"urn:kr:or:kec:standard:Tax:ReusableAggregateBusinessInformationEntitySchemaModule:1:0\">" +
                "<ExchangedDocument><ID>" + issueId + "</ID></ExchangedDocument><TaxInvoiceDocument><IssueID>" + issueId + "</IssueID><TypeCode>0101</TypeCode>" +
                "<IssueDateTime>" + DateTime.Now.ToString("yyyyMMdd") + "</IssueDateTime><PurposeCode>02</PurposeCode></TaxInvoiceDocument><TaxInvoiceTradeSettlement>" +
                "<InvoicerParty><ID>" + invoicer + "</ID><NameText>파는상사</NameText><SpecifiedPerson><NameText>정판매</NameText></SpecifiedPerson></InvoicerParty>" +
                "<InvoiceeParty><ID>" + c.SaupNo + "</ID><NameText>테스트상사" + c.SinchNo + "</NameText><SpecifiedPerson><NameText>김대표</NameText></SpecifiedPerson></InvoiceeParty>" +
                "<SpecifiedMonetarySummation><ChargeTotalAmount>20000</ChargeTotalAmount><TaxTotalAmount>2000</TaxTotalAmount><GrandTotalAmount>22000</GrandTotalAmount></SpecifiedMonetarySummation>" +
                "</TaxInvoiceTradeSettlement><TaxInvoiceTradeLineItem><SequenceNumeric>1</SequenceNumeric><InvoiceAmount>20000</InvoiceAmount><ChargeableUnitQuantity>4</ChargeableUnitQuantity>" +
                "<NameText>복사지</NameText><PurchaseExpiryDateTime>" + DateTime.Now.ToString("yyyyMMdd") + "</PurchaseExpiryDateTime><TotalTax><CalculatedAmount>2000</CalculatedAmount></TotalTax>" +
                "<UnitPrice><UnitAmount>5000</UnitAmount></UnitPrice></TaxInvoiceTradeLineItem></TaxInvoice>";

            // INSERT_MAIL takes the XML as base64 of its UTF-8 bytes and answers with the new
            // dockey.
            string dockey = Site.Post("_document.aspx", "mode", "INSERT_MAIL", "sinch_no", c.SinchNo, "svc_key", c.SvcKey,
                "enc_taxinvoice", Convert.ToBase64String(Encoding.UTF8.GetBytes(xml))).Expect("OK").Column("dockey");

            // The stored document is read back with buy_gubn=1.
            XmlDocument doc = Site.Post("_document.aspx", "mode", "SELECT", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "buy_gubn", "1", "dockey", dockey).Expect("OK");
            Assert.Equal(issueId, doc.Column("issue_id"));
            // The stored provider number is the plain invoicer number split 3-2-rest with dashes.
            // For a SinchNo of 123456, 5123456123 becomes 512-34-56123.
            Assert.Equal(invoicer.Substring(0, 3) + "-" + invoicer.Substring(3, 2) + "-" + invoicer.Substring(5), doc.Column("provider_regist_no"));
            Assert.Equal("파는상사", doc.Column("provider_firm_name"));
            Assert.Equal("22000", doc.Column("tot_amt"));
            // Line item fields come back as item__ columns numbered from 1.
            Assert.Equal("복사지", doc.Column("item__item1"));
        }
    }
}
