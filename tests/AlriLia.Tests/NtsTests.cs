/*
 * Tests filing tax invoices with the tax authority through the web pages and the NTS agent stub,
 * along with the certificate checks and mail resends around filing. InsertTaxInvoice stores one
 * invoice and is also used by other test classes. Select reads a document back, and WaitForResult
 * polls Select until the result callback has set NTS_return_state to 3. Filing needs a provider
 * number with a registered certificate. So the success paths use CertSaupNo, and the refusal path
 * uses the contract's own number.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// 국세청 신고(J16-J19): 프로그램이 NTS 에이전트 대리 서버(stubs/ntsagent)와 주고받는 일을 HTTP 로 돌린다.
    /// 인증서는 stubs/ntsagent/certificates.txt 에 등록된 사업자번호(123-45-67890)를 공급자 번호로 쓴다.
    /// </summary>
    public class NtsTests
    {
        /// <summary>
        /// This provider number has a certificate at the agent stub. In the signed XML and in
        /// CHECKIDN it appears without dashes.
        /// </summary>
        private const string CertSaupNo = "123-45-67890";

        /// <summary>세금계산서 한 장을 저장(INSERT)하고 문서키를 돌려준다. 받는 쪽 번호는 어느 계약에도 없는 번호.</summary>
        internal static string InsertTaxInvoice(Contract c, string providerRegistNo, string recvEmail, params string[] more)
        {
            // The fields are name/value pairs in posting order. The receiver number is 888-88-
            // plus SinchNo without its first character. The one line item is 10 × 1000 = 10000
            // supply with 1000 tax, matching the header total of 11000.
            string[] fields = { "mode", "INSERT", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "mng_id", "admin" + c.SinchNo,
                "doc__doc_gubn", "1", "doc__ask_gubn", "1", "doc__surtax_gubn", "1", "doc__dp_date", DateTime.Now.ToString("yyyy.MM.dd"),
                "doc__regist_no", "888-88-" + c.SinchNo.Substring(1), "doc__firm_name", "받는상사", "doc__owner_name", "이대표",
                "doc__provider_regist_no", providerRegistNo, "doc__provider_firm_name", "공급상사", "doc__provider_owner_name", "김공급",
                "doc__svc_amt", "10000", "doc__tax_amt", "1000", "doc__tot_amt", "11000",
                "doc__mng_name", "박담당", "doc__mng_email", recvEmail, "doc__mng_htel", "010-9999-8888",
                "item__item[]", "볼펜", "item__quantity[]", "10", "item__price[]", "1000", "item__svc_amt[]", "10000", "item__tax_amt[]", "1000" };
            // Extra pairs from callers go after the fixed fields. Both arrays are copied into one,
            // so Site.Post gets a single flat list.
            string[] all = new string[fields.Length + more.Length];
            fields.CopyTo(all, 0);
            more.CopyTo(all, fields.Length);
            return Site.Post("_document.aspx", all).Expect("OK").Column("dockey");
        }

        private static XmlDocument Select(Contract c, string dockey)
        {
            return Site.Post("_document.aspx", "mode", "SELECT", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockey", dockey).Expect("OK");
        }

        /// <summary>국세청 결과 콜백(RECVRESULT)이 return_state 3 을 남길 때까지 몇 초 기다린다.</summary>
        private static XmlDocument WaitForResult(Contract c, string dockey)
        {
            XmlDocument doc = null;
            // There are at most 40 reads, 500 ms apart, about 20 seconds. The last document is
            // returned even if the state never reached 3, so the caller's assertion reports the
            // failure.
            for (int i = 0; i < 40; i++)
            {
                doc = Select(c, dockey);
                if (doc.Column("NTS_return_state") == "3") break;
                Thread.Sleep(500);
            }
            return doc;
        }

        [Fact]
        public void ReqNts_FilesInvoice_CallbacksEndWithSuc001_AndSignedXmlDownloads()
        {
            Contract c = Site.NewContract();
            string dockey = InsertTaxInvoice(c, CertSaupNo, "buyer" + c.SinchNo + "@example.com");
            string issueId = Select(c, dockey).Column("issue_id");
            // The issue id is 24 characters long and starts with today's date as yyyyMMdd.
            Assert.Equal(24, issueId.Length);
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), issueId);

            XmlDocument made = new XmlDocument();
            // MAKETAXINVOICE answers with the invoice XML itself, so it is read with PostText and
            // parsed here.
            made.LoadXml(Site.PostText("_taxinvoice.aspx", "mode", "MAKETAXINVOICE", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockey", dockey));
            Assert.Equal("TaxInvoice", made.DocumentElement.LocalName);

            XmlDocument ret = Site.Post("_taxinvoice.aspx", "mode", "REQNTS", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockeys", dockey).Expect("OK");
            // One dockey was sent, so one document is allowed.
            Assert.Equal("1", ret.SelectSingleNode("/ALRILIA/ALLOWD_QUANTITY").InnerText);

            XmlDocument doc = WaitForResult(c, dockey);
            Assert.Equal("3", doc.Column("NTS_return_state"));
            Assert.Equal("SUC001", doc.Column("NTS_result_statuscode"));
            // Filing the same document again is refused once it is in progress or done.
            Assert.Equal("이미 국세청에 전송 중이거나 전송이 완료된 문서입니다.",
                Site.Post("_taxinvoice.aspx", "mode", "REQNTS", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockeys", dockey).Expect("FAIL").Msg());

            string signed;
            // The signed XML is fetched using the acckey stored with the document after filing.
            using (WebClient client = new WebClient())
                signed = Encoding.UTF8.GetString(client.DownloadData(Site.Url + "XmlDocDownload.aspx?acckey=" + doc.Column("acckey")));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(signed);
            // XPath 1.0 matches namespaced elements only through a prefix, so t is bound to the
            // root element's namespace.
            XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", xml.DocumentElement.NamespaceURI);
            Assert.Equal(issueId, xml.SelectSingleNode("/t:TaxInvoice/t:ExchangedDocument/t:ID", ns).InnerText);
            // The invoicer appears as CertSaupNo with its dashes removed.
            Assert.Equal("1234567890", xml.SelectSingleNode("//t:InvoicerParty/t:ID", ns).InnerText);
            Assert.Equal("11000", xml.SelectSingleNode("//t:SpecifiedMonetarySummation/t:GrandTotalAmount", ns).InnerText);
        }

        [Fact]
        public void MultiList_StaleFiling_IsReQueriedFromAgent()
        {
            Contract c = Site.NewContract();
            string dockey = InsertTaxInvoice(c, CertSaupNo, "buyer" + c.SinchNo + "@example.com");
            Site.Post("_taxinvoice.aspx", "mode", "REQNTS", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockeys", dockey).Expect("OK");
            Assert.Equal("3", WaitForResult(c, dockey).Column("NTS_return_state"));

            // 하루 전에 접수만 되고 결과가 오지 않은 신고로 되돌린다; refsubmit_id 가 없으니 에이전트의 MySQL 에서 찾아야 한다.
            using (SqlConnection conn = Site.UserDb(c))
            {
                // The dockey goes unquoted into the statement. Clearing failreson_statuscode as
                // well leaves no trace of the first result.
                new SqlCommand("UPDATE ntstaxinvoice SET return_state='1', refsubmit_id=NULL, failreson_statuscode=NULL, " +
                    "create_time=DATEADD(day,-1,GETDATE()) WHERE dockey=" + dockey, conn).ExecuteNonQuery();
            }
            // This confirms that SELECT now reports the reset state before MULTILIST runs.
            Assert.Equal("1", Select(c, dockey).Column("NTS_return_state"));

            // A plain MULTILIST request is what should trigger the new query for the stale filing.
            Site.Post("_document.aspx", "mode", "MULTILIST", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Expect("OK");
            XmlDocument doc = WaitForResult(c, dockey);
            Assert.Equal("3", doc.Column("NTS_return_state"));
            Assert.Equal("SUC001", doc.Column("NTS_result_statuscode"));
        }

        [Fact]
        public void Certificates_UnregisteredNumberIsRefused()
        {
            Contract c = Site.NewContract();
            // The helper posts the given _taxinvoice.aspx mode with an idn value for this
            // contract.
            Func<string, string, XmlDocument> tax = (mode, idn) =>
                Site.Post("_taxinvoice.aspx", "mode", mode, "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "idn", idn);

            // CHECKIDN fails for the contract's own number and passes for the certificate number
            // written without dashes.
            Assert.Equal("FAIL", tax("CHECKIDN", c.SaupNo).Ret());
            Assert.Equal("OK", tax("CHECKIDN", "1234567890").Ret());
            Assert.Equal("시스템에 인증서가 존재하지 않습니다.", tax("VALIDATEIDN", c.SaupNo).Expect("FAIL").Msg());
            // VALIDATEIDN reports the certificate state in VARIFY: Valid for the registered
            // certificate, and Expired for the stub's other number.
            Assert.Equal("Valid", tax("VALIDATEIDN", CertSaupNo).Expect("OK").SelectSingleNode("/ALRILIA/VARIFY").InnerText);
            Assert.Equal("Expired", tax("VALIDATEIDN", "333-44-55555").Expect("OK").SelectSingleNode("/ALRILIA/VARIFY").InnerText);

            // With the contract's own number as provider there is no certificate, so REQNTS
            // refuses the filing.
            string dockey = InsertTaxInvoice(c, c.SaupNo, "buyer" + c.SinchNo + "@example.com");
            Assert.Equal("인증서가 등록되어 있지 않습니다.",
                Site.Post("_taxinvoice.aspx", "mode", "REQNTS", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockeys", dockey).Expect("FAIL").Msg());
        }

        [Fact]
        public void AspMailList_ResendAndPendingMonitor()
        {
            Contract c = Site.NewContract();
            // GETASPEMAILLIST answers with an EmailList root element, so only that name is
            // checked.
            Assert.Equal("EmailList", Site.Post("_taxinvoice.aspx", "mode", "GETASPEMAILLIST", "sinch_no", c.SinchNo).DocumentElement.Name);
            // An unknown issue id is refused, and the message names that id.
            Assert.Contains("20000101unknown", Site.Post("_taxinvoice.aspx", "mode", "RESENDNTSMAIL", "sinch_no", c.SinchNo, "svc_key", c.SvcKey,
                "issue_id", "20000101unknown", "ntstax_email", "asp@example.com").Expect("FAIL").Msg());

            // 신고된 세금계산서는 메일 에이전트가 준 주소로 다시 보낸다.
            string dockey = InsertTaxInvoice(c, CertSaupNo, "buyer" + c.SinchNo + "@example.com");
            Site.Post("_taxinvoice.aspx", "mode", "REQNTS", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockeys", dockey).Expect("OK");
            string to = "asp" + c.SinchNo + "@example.com";
            // The issue id is read after WaitForResult, so the resend acts on a completed filing.
            // This mode answers with a TaxInvoiceResult root element.
            XmlDocument resent = Site.Post("_taxinvoice.aspx", "mode", "RESENDNTSMAIL", "sinch_no", c.SinchNo, "svc_key", c.SvcKey,
                "issue_id", WaitForResult(c, dockey).Column("issue_id"), "ntstax_email", to);
            Assert.Equal("OK", resent.SelectSingleNode("/TaxInvoiceResult/RET").InnerText);
            // Exactly one mail must reach the new address, as counted by DocumentIssueTests.Mails.
            Assert.Equal(1, DocumentIssueTests.Mails(to));

            // The pending monitor needs only the master key and answers with a TaxBillServiceList
            // inside ResponsePendingNtsDocInfo.
            XmlDocument pending = Site.Post("_system.aspx", "mode", "GETRESPONSEPENDINGNTSDOCINFO", "mst_key", Site.MasterKey).Expect("OK");
            Assert.NotNull(pending.SelectSingleNode("/ALRILIA/ResponsePendingNtsDocInfo/TaxBillServiceList"));
        }
    }
}
