/*
 * Runs the document endpoint's issue, amendment, revision, send, discard and delete modes end to
 * end, each test starting from a fresh contract from Site.NewContract. Doc posts a full two-row
 * form with the contract's own sinch_no and svc_key through Site.Post, and Call sends later modes
 * through Site.Call. State, Items and Documents read results back as XML, and Mails counts files
 * in the mail drop folder. In every test the dockey returned by an insert ties the later steps
 * together: it is fed into updates, sends and deletes, and then into the readers that assert the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// _document.aspx 의 발행·수정세금계산서·수정·발송·폐기/삭제 작업(J01, J02, J04-J06)과 그 규칙들.
    /// </summary>
    public class DocumentIssueTests
    {
        /// <summary>
        /// The form fields use this dotted format. The issue_id check strips the dots, so
        /// yyyy.MM.dd becomes the yyyyMMdd prefix it looks for. The value is computed once, when
        /// the class loads.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy.MM.dd");

        /// <summary>
        /// 품목 두 줄(ARRAY: 형식)짜리 문서 필드로 _document.aspx 를 부른다. extra 는 같은 이름의 기본값을 덮어쓴다.
        /// </summary>
        private static XmlDocument Doc(Contract c, string mode, string docGubn, string registNo, params string[] extra)
        {
            // Only kind 1 carries tax. Its header is 30000 + 3000 = 33000 with item taxes 1000 and
            // 2000. Every other kind gets zero tax and a 30000 total, so the header always equals
            // the sum of the two item rows (10000 + 20000).
            bool tax = docGubn == "1";
            // Each ARRAY: value holds one entry per item row, split by ~I~. Every item__ field
            // therefore describes the same two rows in the same order, and an override must keep
            // the same number of entries across fields.
            var f = new Dictionary<string, string> {
                { "mode", mode }, { "sinch_no", c.SinchNo }, { "svc_key", c.SvcKey }, { "mng_id", "admin" + c.SinchNo },
                { "doc__doc_gubn", docGubn }, { "doc__dp_date", Today },
                { "doc__provider_regist_no", c.SaupNo }, { "doc__provider_firm_name", "공급상사" }, { "doc__provider_owner_name", "김대표" },
                { "doc__regist_no", registNo }, { "doc__firm_name", "받는상사" }, { "doc__owner_name", "이대표" },
                { "doc__mng_name", "박담당" }, { "doc__mng_email", "buyer" + c.SinchNo + "@example.com" },
                { "doc__svc_amt", "30000" }, { "doc__tax_amt", tax ? "3000" : "0" }, { "doc__tot_amt", tax ? "33000" : "30000" },
                { "item__month", "ARRAY:05~I~05" }, { "item__day", "ARRAY:10~I~11" }, { "item__item", "ARRAY:사과~I~배" },
                { "item__detail", "ARRAY:박스~I~상자" }, { "item__quantity", "ARRAY:1~I~2" }, { "item__price", "ARRAY:10000~I~10000" },
                { "item__svc_amt", "ARRAY:10000~I~20000" }, { "item__tax_amt", tax ? "ARRAY:1000~I~2000" : "ARRAY:0~I~0" },
                { "item__rmk", "ARRAY:~I~" } };
            // Overrides are read as name/value pairs. The i + 1 bound drops a trailing name that
            // has no value. Because the indexer assigns, a name missing from the defaults is added
            // as a new field.
            for (int i = 0; i + 1 < extra.Length; i += 2)
                f[extra[i]] = extra[i + 1];
            // Flattens the dictionary back into the alternating name/value array that Site.Post
            // takes. Each key appears only once, so an override replaces a default instead of
            // sending it twice.
            return Site.Post("_document.aspx", f.SelectMany(p => new[] { p.Key, p.Value }).ToArray());
        }

        /// <summary>바로 발송하고(doc__proc_state=S) 거래명세서(details__*)를 함께 만드는 필드.</summary>
        internal static readonly string[] SentWithStatement = { "doc__proc_state", "S",
            "details__doc__svc_amt", "200", "details__doc__tax_amt", "20", "details__doc__tot_amt", "220",
            "details__item__month", "ARRAY:05~I~05", "details__item__day", "ARRAY:10~I~10", "details__item__item", "ARRAY:상세1~I~상세2",
            "details__item__detail", "ARRAY:x~I~y", "details__item__quantity", "ARRAY:1~I~1", "details__item__price", "ARRAY:100~I~100",
            "details__item__svc_amt", "ARRAY:100~I~100", "details__item__tax_amt", "ARRAY:10~I~10", "details__item__rmk", "ARRAY:~I~" };

        /// <summary>
        /// Puts mode in front of the given name/value pairs and passes the contract to Site.Call,
        /// so callers give only the fields specific to that mode.
        /// </summary>
        private static XmlDocument Call(Contract c, string mode, params string[] fields)
        {
            return Site.Call(c, "_document.aspx", new[] { "mode", mode }.Concat(fields).ToArray());
        }

        /// <summary>
        /// The tests pass buyGubn 0 for documents the contract issued and 1 for copies it received
        /// as a buyer, as in the buyer test that reads purchase dockey 1.
        /// </summary>
        private static XmlDocument State(Contract c, string dockey, string buyGubn = "0")
        {
            return Call(c, "GETDOCSTATE", "dockey", dockey, "buy_gubn", buyGubn);
        }

        private static string[] Items(Contract c, string dockey, string col, string buyGubn = "0")
        {
            // Returns the text of every ITEMS child named col, in document order. Callers can then
            // compare against arrays in item row order; for example, col "item" yields the two
            // item names.
            return Call(c, "ITEMS", "dockey", dockey, "buy_gubn", buyGubn).SelectNodes("/ALRILIA/ITEMS/" + col).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private static int Documents(Contract c)
        {
            // Counts ROW elements of the SIMPLELIST reply for buy_gubn 0. The amendment test
            // compares this count before and after to show that only one document was added.
            return Call(c, "SIMPLELIST", "buy_gubn", "0").SelectNodes("/ALRILIA/DT/ROW").Count;
        }

        /// <summary>SMTP 대리 서버(run/mail/new)에 받는 이가 to 인 메일 수.</summary>
        internal static int Mails(string to)
        {
            // Matches the "To: " header line by substring in each stored file. Every test mails an
            // address containing its own contract number, which keeps counts apart from other
            // tests that share the folder.
            return Directory.GetFiles(Path.Combine(Site.RunDir, "mail", "new")).Count(p => File.ReadAllText(p).Contains("To: " + to));
        }

        /// <summary>
        /// Issues one unsent document of each kind 1 to 4 and checks its kind, state W, items, and
        /// which kinds get an issue_id. It then sends one document together with a statement and
        /// checks that a missing kind fails.
        /// </summary>
        [Fact]
        public void Insert_IssuesEachDocumentKind_AndSendsAtOnce()
        {
            Contract c = Site.NewContract();

            foreach (string gubn in new[] { "1", "2", "3", "4" })
            {
                // Kind 2 goes through INSERT_C and the others through INSERT. Both return the new
                // dockey in the OK reply.
                string dockey = Doc(c, gubn == "2" ? "INSERT_C" : "INSERT", gubn, "2208100001").Expect("OK").Column("dockey");
                XmlDocument state = State(c, dockey).Expect("OK");
                Assert.Equal(gubn, state.Column("doc_gubn"));
                Assert.Equal("W", state.Column("proc_state"));
                // 세금계산서·계산서는 NTS 에이전트에서 작성일로 시작하는 승인번호를 받는다.
                Assert.Equal(gubn == "1" || gubn == "2", state.Column("issue_id").StartsWith(Today.Replace(".", "")));
                Assert.Equal(new[] { "사과", "배" }, Items(c, dockey, "item"));
            }

            // doc__proc_state=S: 거래명세서(details__*)와 함께 바로 발송하고 받는 이에게 메일이 간다.
            XmlDocument sent = Doc(c, "INSERT", "1", "2208100001", SentWithStatement).Expect("OK");
            // The sent document reads S, and the reply's subkey is the dockey of the statement
            // created alongside it. That statement is checked as kind 4 and already sent.
            Assert.Equal("S", State(c, sent.Column("dockey")).Column("proc_state"));
            XmlDocument sub = State(c, sent.Column("subkey")).Expect("OK");
            Assert.Equal(new[] { "4", "S" }, new[] { sub.Column("doc_gubn"), sub.Column("proc_state") });
            // The test requires exactly one mail to the buyer address for the invoice and its
            // statement together.
            Assert.Equal(1, Mails("buyer" + c.SinchNo + "@example.com"));

            // An empty doc_gubn replaces the default kind, and the request must fail with the
            // required-parameter message.
            Assert.Equal("doc_gubn 파라미터는 필수로 지정 되어야 합니다.", Doc(c, "INSERT", "", "2208100001").Expect("FAIL").Msg());
        }

        [Fact]
        public void InsertNts_IssuesMinusAndPlusDocumentsOfAnIssuedOne()
        {
            Contract c = Site.NewContract();
            // The original is sent at once so it carries an issue_id, which both amendments must
            // repeat as org_issue_id.
            string org = Doc(c, "INSERT", "1", "2208100001", "doc__proc_state", "S").Expect("OK").Column("dockey");
            string orgIssueId = State(c, org).Column("issue_id");

            // Reason 1 returns two keys. minusdockey holds every item amount negated (10000
            // becomes -10000), and dockey holds a reissue with the original amounts.
            XmlDocument nts = Doc(c, "INSERT_NTS", "1", "2208100001", "ref_dockey", org, "doc__modcause_gubn", "1").Expect("OK");
            Assert.Equal(new[] { "-10000", "-20000" }, Items(c, nts.Column("minusdockey"), "svc_amt"));
            Assert.Equal(new[] { "10000", "20000" }, Items(c, nts.Column("dockey"), "svc_amt"));
            Assert.Equal(orgIssueId, State(c, nts.Column("minusdockey")).Column("org_issue_id"));
            Assert.Equal(orgIssueId, State(c, nts.Column("dockey")).Column("org_issue_id"));

            // 사유 2(공급가액 변동)는 차액 문서 한 장만 만든다: 당초분의 음수 사본은 없다.
            int before = Documents(c);
            // These overrides replace the two-row item fields with single-entry ARRAY values (no
            // ~I~). The difference document therefore has one 5000 item, and its header 5000 + 500
            // = 5500 matches that item.
            XmlDocument diff = Doc(c, "INSERT_NTS", "1", "2208100001", "ref_dockey", org, "doc__modcause_gubn", "2",
                "doc__svc_amt", "5000", "doc__tax_amt", "500", "doc__tot_amt", "5500", "item__month", "ARRAY:05", "item__day", "ARRAY:10",
                "item__item", "ARRAY:추가", "item__detail", "ARRAY:x", "item__quantity", "ARRAY:1", "item__price", "ARRAY:5000",
                "item__svc_amt", "ARRAY:5000", "item__tax_amt", "ARRAY:500", "item__rmk", "ARRAY:").Expect("OK");
            // An empty minusdockey shows that no negative copy was made, and the count check
            // confirms exactly one new document.
            Assert.Equal("", diff.Column("minusdockey"));
            Assert.Equal(before + 1, Documents(c));
            Assert.Equal(new[] { "5000" }, Items(c, diff.Column("dockey"), "svc_amt"));

            // 거래명세서가 딸린 세금계산서의 사유 1 을 buy_gubn 없이 부르면 음수분에 명세서 사본이 붙는다.
            string withStatement = Doc(c, "INSERT", "1", "2208100001", SentWithStatement).Expect("OK").Column("dockey");
            // Reads the state of the negative copy made from an invoice that has a statement. A
            // sub_doc_gubn of 4 shows that a statement copy is attached to it.
            XmlDocument minus = State(c, Doc(c, "INSERT_NTS", "1", "2208100001", "ref_dockey", withStatement, "doc__modcause_gubn", "1").Expect("OK").Column("minusdockey"));
            Assert.Equal("4", minus.Column("sub_doc_gubn"));

            // ref_dockey 99999 names no document in a fresh contract, so the amendment is refused.
            Assert.Equal("이미 삭제되었거나 없는 문서입니다.", Doc(c, "INSERT_NTS", "1", "2208100001", "ref_dockey", "99999", "doc__modcause_gubn", "1").Expect("FAIL").Msg());
        }

        /// <summary>
        /// Editing an unsent document keeps its dockey. Editing a sent one through UPDATE_C creates
        /// a new revision and marks the original as discarded.
        /// </summary>
        [Fact]
        public void Update_ChangesUnsentInPlace_AndSentOneAsRevision()
        {
            Contract c = Site.NewContract();
            string unsent = Doc(c, "INSERT", "1", "2208100001").Expect("OK").Column("dockey");
            // UPDATE returns the same dockey it was given. Only item__item is overridden, so every
            // other field is posted exactly as inserted.
            Assert.Equal(unsent, Doc(c, "UPDATE", "1", "2208100001", "dockey", unsent, "item__item", "ARRAY:귤~I~감").Expect("OK").Column("dockey"));
            Assert.Equal(new[] { "귤", "감" }, Items(c, unsent, "item"));

            string sent = Doc(c, "INSERT", "1", "2208100001", "doc__proc_state", "S").Expect("OK").Column("dockey");
            string revision = Doc(c, "UPDATE_C", "1", "2208100001", "dockey", sent, "item__item", "ARRAY:귤~I~감").Expect("OK").Column("dockey");
            Assert.NotEqual(sent, revision);
            // The sent original moves to D. The revision carries doc_state U and a gkey that
            // points back to the original dockey.
            Assert.Equal("D", State(c, sent).Column("proc_state"));
            XmlDocument rev = State(c, revision);
            Assert.Equal(new[] { "U", sent }, new[] { rev.Column("doc_state"), rev.Column("gkey") });

            // UPDATE with a dockey that doesn't exist fails with the missing-document message.
            Assert.Equal("이미 삭제되었거나 없는 문서입니다.", Doc(c, "UPDATE", "1", "2208100001", "dockey", "99999").Expect("FAIL").Msg());
        }

        /// <summary>
        /// Sends an unsent kind 3 document with new recipient details and modify_mnginfo 1. The
        /// test checks that the document reads S, that taxasp_email is stored, and that one mail
        /// reaches the new address.
        /// </summary>
        [Fact]
        public void Send_MarksSentAndMailsTheRecipient()
        {
            Contract c = Site.NewContract();
            string dockey = Doc(c, "INSERT", "3", "2208100001").Expect("OK").Column("dockey");
            // This address differs from the buyer address used at insert, so the count of 1 shows
            // the mail went to recv__mng_email.
            string to = "new" + c.SinchNo + "@example.com";

            Call(c, "SEND", "dockey", dockey, "recv__mng_name", "새담당", "recv__mng_email", to, "modify_mnginfo", "1",
                "doc__taxasp_email", "asp" + c.SinchNo + "@example.com").Expect("OK");
            Assert.Equal("S", State(c, dockey).Column("proc_state"));
            Assert.Equal("asp" + c.SinchNo + "@example.com", Call(c, "SELECT", "dockey", dockey).Column("taxasp_email"));
            Assert.Equal(1, Mails(to));

            // SEND_C with an unknown key fails with the same missing-document message as the other
            // modes.
            Assert.Equal("이미 삭제되었거나 없는 문서입니다.", Call(c, "SEND_C", "dockey", "99999").Expect("FAIL").Msg());
        }

        /// <summary>
        /// Covers three cases: discarding a sent document (with notice), discarding an unsent one
        /// (no mail), and FDELETE, which removes the row entirely.
        /// </summary>
        [Fact]
        public void SendDeleteDeleteAndFDelete_DiscardOrRemoveDocuments()
        {
            Contract c = Site.NewContract();
            // The buyer address that Doc inserts by default. The counts below are cumulative for
            // this address.
            string buyer = "buyer" + c.SinchNo + "@example.com";

            // 발송한 문서의 폐기는 받는 이에게 알린다.
            string sent = Doc(c, "INSERT", "1", "2208100001", "doc__proc_state", "S").Expect("OK").Column("dockey");
            Call(c, "SENDDELETE", "dockey", sent, "mng_memo", "폐기합니다").Expect("OK");
            Assert.Equal("D", State(c, sent).Column("proc_state"));
            // Two mails are expected: one from the send at insert and one for the discard notice.
            Assert.Equal(2, Mails(buyer));

            string unsent = Doc(c, "INSERT", "4", "2208100001").Expect("OK").Column("dockey");
            // Discarding an unsent kind 4 document also gives D, but the buyer's count stays at 2.
            Call(c, "DELETE_C", "dockey", unsent).Expect("OK");
            Assert.Equal("D", State(c, unsent).Column("proc_state"));
            Assert.Equal(2, Mails(buyer));

            string gone = Doc(c, "INSERT", "3", "2208100001").Expect("OK").Column("dockey");
            Call(c, "FDELETE", "dockey", gone).Expect("OK");
            // After FDELETE the state lookup itself fails, so the row is gone rather than marked
            // D.
            Assert.Equal("이미 삭제되었거나 없는 문서입니다.", State(c, gone).Expect("FAIL").Msg());

            // An unknown key given to FDELETE fails with a lookup-error message, not the
            // missing-document message the other modes return.
            Assert.Equal("문서정보를 가져오는 도중 오류가 발생했습니다.", Call(c, "FDELETE", "dockey", "99999").Expect("FAIL").Msg());
        }

        [Fact]
        public void StateGuards_FiledOrDiscardedDocumentIsNotChangedInPlace()
        {
            Contract c = Site.NewContract();

            // 폐기된 문서는 수정할 수 없다.
            string discarded = Doc(c, "INSERT", "3", "2208100001").Expect("OK").Column("dockey");
            Call(c, "DELETE", "dockey", discarded).Expect("OK");
            // UPDATE of the discarded document is refused with the discarded-document message.
            Assert.Equal("폐기된 문서는 수정할 수 없습니다.", Doc(c, "UPDATE", "3", "2208100001", "dockey", discarded).Expect("FAIL").Msg());

            // 국세청에 신고한 세금계산서(인증서가 있는 공급자 123-45-67890)는 지우지도 폐기하지도 못한다.
            string filed = Doc(c, "INSERT", "1", "2208100001", "doc__proc_state", "S", "doc__provider_regist_no", "1234567890").Expect("OK").Column("dockey");
            // Filing goes through the separate tax-invoice endpoint's REQNTS mode with the dockey.
            // After that, both FDELETE and SENDDELETE are refused.
            Site.Post("_taxinvoice.aspx", "mode", "REQNTS", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockeys", filed).Expect("OK");
            Assert.Equal("이미 국세청에 전송처리된 문서는 삭제할 수 없습니다.", Call(c, "FDELETE", "dockey", filed).Expect("FAIL").Msg());
            // For the discard refusal only the start of the message is checked.
            Assert.StartsWith("국세청 전송", Call(c, "SENDDELETE", "dockey", filed).Expect("FAIL").Msg());
            // The state is still S, so neither refused call changed the document.
            Assert.Equal("S", State(c, filed).Column("proc_state"));
        }

        [Fact]
        public void Contract_WrongSvcKeyOrExpiredContract_IsRefused()
        {
            Contract c = Site.NewContract();
            // Keeps the real contract number and business number but uses a wrong key, so only the
            // key check can fail, giving code 002.
            Assert.Equal("서비스 인증 실패(002)", Doc(new Contract { SinchNo = c.SinchNo, SvcKey = "WRONG", SaupNo = c.SaupNo }, "INSERT", "3", "2208100001").Expect("FAIL").Msg());

            // A contract created with an end date in the past is refused as expired, even for an
            // otherwise valid insert.
            Contract expired = Site.NewContract(endDate: "2021.01.31");
            Assert.Equal("서비스 기간이 종료되었습니다.", Doc(expired, "INSERT", "3", "2208100001").Expect("FAIL").Msg());
        }

        [Fact]
        public void Insert_ForBuyerWhoIsAContract_CopiesIntoBuyersDb()
        {
            Contract seller = Site.NewContract();
            Contract buyer = Site.NewContract();

            // The recipient registration number is the buyer contract's SaupNo. That is what links
            // the two contracts and produces the copy.
            string dockey = Doc(seller, "INSERT", "1", buyer.SaupNo, "doc__proc_state", "S").Expect("OK").Column("dockey");

            // 공급받는 계약의 새 DB 에는 매입문서 1번으로 같은 승인번호의 사본이 생긴다.
            XmlDocument copy = State(buyer, "1", "1").Expect("OK");
            Assert.Equal(new[] { "1", "S", State(seller, dockey).Column("issue_id") }, new[] { copy.Column("doc_gubn"), copy.Column("proc_state"), copy.Column("issue_id") });
            Assert.Equal(new[] { "사과", "배" }, Items(buyer, "1", "item", "1"));

            // 공급자의 폐기는 사본에도 미친다.
            Call(seller, "SENDDELETE", "dockey", dockey).Expect("OK");
            // After the seller's SENDDELETE, the buyer's copy also reads D.
            Assert.Equal("D", State(buyer, "1", "1").Column("proc_state"));
        }
    }
}
