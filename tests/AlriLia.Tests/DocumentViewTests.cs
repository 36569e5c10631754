/*
 * Runs the read-side and response modes of the document endpoint, the change-state pages, and the
 * access-key helpers of clsDocument. The modes covered are lists, detail, state, approve/reject,
 * printing, XML export, attachments and the API modify flag. NewDoc inserts a two-row document and
 * returns its dockey, and Doc sends further modes through Site.Call. The acckey modes are posted
 * through Site.Post with only the mode and the key, with no contract number or svc_key. AccKey
 * derives that key the same way the library does, so a test can act as a recipient who holds
 * nothing but the key. Each test starts from a new contract, so counts and orders depend only on
 * what it inserts.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using DRABETRO.AlriLia.ClassLibrary;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// _document.aspx 의 조회·응답·인쇄·XML·첨부 작업(J07-J09, J13-J15, J21). 문서는 INSERT 로 만든다.
    /// </summary>
    public class DocumentViewTests
    {
        private static XmlDocument Doc(Contract c, params string[] fields)
        {
            // Unlike the issue tests' helper, the fields here include mode itself, so callers
            // always pass "mode" and its value first.
            return Site.Call(c, "_document.aspx", fields);
        }

        /// <summary>품목 두 줄짜리 문서를 INSERT 로 만들고 dockey 를 돌려준다.</summary>
        private static string NewDoc(Contract c, string docGubn, string firmName, string dpDate, params string[] extra)
        {
            // Item fields repeat by name once per row instead of using ARRAY: values. The rows
            // total 1000 + 2000 = 3000 supply and 100 + 200 = 300 tax, which matches the header
            // total of 3300.
            string[] fields = {
                "mode", "INSERT", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "mng_id", "admin" + c.SinchNo,
                "doc__doc_gubn", docGubn, "doc__provider_regist_no", c.SaupNo, "doc__provider_firm_name", "테스트상사" + c.SinchNo,
                "doc__provider_owner_name", "김대표", "doc__firm_name", firmName, "doc__regist_no", "2208162517", "doc__owner_name", "이사장",
                "doc__mng_name", "박담당", "doc__mng_email", "buyer@example.com", "doc__dp_date", dpDate, "doc__surtax_gubn", "1",
                "doc__svc_amt", "3000", "doc__tax_amt", "300", "doc__tot_amt", "3300", "doc__cash_amt", "3300", "doc__ask_gubn", "1",
                "item__month", "12", "item__day", "01", "item__item", "사과", "item__detail", "box", "item__quantity", "1",
                "item__price", "1000", "item__svc_amt", "1000", "item__tax_amt", "100", "item__rmk", "-",
                "item__month", "12", "item__day", "01", "item__item", "배", "item__detail", "box", "item__quantity", "2",
                "item__price", "1000", "item__svc_amt", "2000", "item__tax_amt", "200", "item__rmk", "-" };
            var list = fields.ToList();
            for (int i = 0; i + 1 < extra.Length; i += 2)
            {
                // IndexOf finds the first occurrence, so overriding a repeated item field changes
                // only the first row. A name not present is appended as a new pair.
                int at = list.IndexOf(extra[i]);
                if (at >= 0) list[at + 1] = extra[i + 1]; else list.AddRange(new[] { extra[i], extra[i + 1] });
            }
            // The insert must answer OK. The dockey from its reply becomes the test's handle to
            // the document.
            return Site.Post("_document.aspx", list.ToArray()).Expect("OK").Column("dockey");
        }

        private static string[] Rows(XmlDocument doc, string col)
        {
            // Takes the C element named col from every ROW, in row order. col is inserted into the
            // XPath as written.
            return doc.SelectNodes("/ALRILIA/DT/ROW/C[@NAME='" + col + "']").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private static string AccKey(Contract c, string buyGubn, string dockey)
        {
            // Uses the library's own key derivation, so a test can reach a document holding only
            // its access key.
            return clsDocument.MakeDocAccKey(c.SinchNo, buyGubn, dockey);
        }

        [Fact]
        public void J07_Lists_HistoryAndItems()
        {
            Contract c = Site.NewContract();
            string k1 = NewDoc(c, "4", "첫째상사", "2026.11.01");
            string k2 = NewDoc(c, "4", "둘째상사", "2026.11.02");

            XmlDocument multi = Doc(c, "mode", "MULTILIST").Expect("OK");
            Assert.Equal("2", multi.Column("total_count"));
            // k2 has the later dp_date, so under the default descending order it is listed first,
            // and its acckey is in the first row.
            Assert.Equal(new[] { k2, k1 }, Rows(multi, "dockey"));
            Assert.Equal(AccKey(c, "0", k2), Rows(multi, "acckey")[0]);

            XmlDocument simple = Doc(c, "mode", "SIMPLELIST").Expect("OK");
            // SIMPLELIST reports its count under document_total_count, not under total_count as
            // MULTILIST does.
            Assert.Equal("2", simple.Column("document_total_count"));
            Assert.Equal(new[] { "둘째상사", "첫째상사" }, Rows(simple, "firm_name"));

            Assert.Equal(new[] { k2, k1 }, Rows(Doc(c, "mode", "SINGLELIST").Expect("OK"), "dockey"));

            XmlDocument items = Doc(c, "mode", "ITEMS", "dockey", k1).Expect("OK");
            // ITEMS returns the item rows in the order they were inserted.
            Assert.Equal(new[] { "사과", "배" }, items.SelectNodes("/ALRILIA/ITEMS/item").Cast<XmlNode>().Select(n => n.InnerText));

            // A non-numeric dockey fails with the item-listing error message.
            Assert.Equal("문서 품목 내역 조회 도중 오류가 발생하였습니다.", Doc(c, "mode", "ITEMS", "dockey", "x1").Expect("FAIL").Msg());
        }

        [Fact]
        public void MultiList_PagesOrdersAndSearches()
        {
            Contract c = Site.NewContract();
            string k1 = NewDoc(c, "4", "가나상사", "2026.10.03");
            string k2 = NewDoc(c, "4", "다라상사", "2026.10.01");
            string k3 = NewDoc(c, "4", "가나물산", "2026.10.02");

            // 기본 순서는 dp_date 내림차순, 쪽 나누기는 page__lines 씩.
            Assert.Equal(new[] { k1, k3 }, Rows(Doc(c, "mode", "MULTILIST", "page__lines", "2", "page__pg", "1"), "dockey"));
            XmlDocument page2 = Doc(c, "mode", "MULTILIST", "page__lines", "2", "page__pg", "2");
            Assert.Equal(new[] { k2 }, Rows(page2, "dockey"));
            // Page 2 holds only k2, but total_count still reports all three documents.
            Assert.Equal("3", page2.Column("total_count"));

            // dockey ASC follows insert order k1, k2, k3. wdate ASC gives k2, k3, k1, which
            // matches dp_date order rather than creation order.
            Assert.Equal(new[] { k1, k2, k3 }, Rows(Doc(c, "mode", "MULTILIST", "orderby__ordname", "dockey", "orderby__ordtype", "ASC"), "dockey"));
            Assert.Equal(new[] { k2, k3, k1 }, Rows(Doc(c, "mode", "MULTILIST", "orderby__ordname", "wdate", "orderby__ordtype", "ASC"), "dockey"));

            // With search__firm_name Y the keyword is matched against the firm name. k1 and k3
            // contain it and k2 doesn't, and total_count reports the 2 matches.
            XmlDocument found = Doc(c, "mode", "MULTILIST", "search__keyword", "가나", "search__firm_name", "Y", "orderby__ordname", "dockey", "orderby__ordtype", "ASC");
            Assert.Equal(new[] { k1, k3 }, Rows(found, "dockey"));
            Assert.Equal("2", found.Column("total_count"));
            // wdate1 and wdate2 bound a single day, and only k2 has that date.
            Assert.Equal(new[] { k2 }, Rows(Doc(c, "mode", "MULTILIST", "search__wdate1", "2026.10.01", "search__wdate2", "2026.10.01"), "dockey"));
            // SIMPLELIST follows the same dockey ordering, returning the firm names in insert
            // order.
            Assert.Equal(new[] { "가나상사", "다라상사", "가나물산" }, Rows(Doc(c, "mode", "SIMPLELIST", "orderby__ordname", "dockey", "orderby__ordtype", "ASC"), "firm_name"));

            // 매입 목록의 상호 검색은 공급자 상호로 세며, 총 건수도 목록과 같다.
            Contract buyer = Site.NewContract();
            // A sent invoice whose recipient is the buyer contract, which creates a purchase copy
            // in the buyer's data.
            NewDoc(c, "1", "받는상사", "2026.10.04", "doc__regist_no", buyer.SaupNo, "doc__proc_state", "S");
            // buy_gubn 1 lists the buyer's purchases, searched by the supplier's firm name. Both
            // the single row and total_count must agree.
            XmlDocument bought = Doc(buyer, "mode", "MULTILIST", "buy_gubn", "1", "search__keyword", "테스트상사" + c.SinchNo, "search__firm_name", "Y");
            Assert.Single(Rows(bought, "dockey"));
            Assert.Equal("1", bought.Column("total_count"));
        }
        [Fact]
        public void J08_View_DetailStateSenderAndProvider()
        {
            Contract c = Site.NewContract();
            string k = NewDoc(c, "1", "받는상사", "2026.11.05");
            string acckey = AccKey(c, "0", k);

            // SELECT flattens the items into numbered columns item__item1 and item__item2, in row
            // order.
            XmlDocument detail = Doc(c, "mode", "SELECT", "dockey", k).Expect("OK");
            Assert.Equal("사과", detail.Column("item__item1"));
            Assert.Equal("배", detail.Column("item__item2"));
            Assert.Equal(acckey, detail.Column("acckey"));
            // SELECTX adds an ITEMSLIST node and still keeps the numbered columns.
            XmlDocument x = Doc(c, "mode", "SELECTX", "dockey", k).Expect("OK");
            Assert.NotNull(x.SelectSingleNode("/ALRILIA/ITEMSLIST"));
            Assert.Equal("배", x.Column("item__item2"));

            Assert.Equal("W", Doc(c, "mode", "GETDOCSTATE", "dockey", k).Expect("OK").Column("proc_state"));
            // GETDOCSTATE_ACCKEY takes only the access key, which resolves back to the same
            // dockey.
            Assert.Equal(k, Site.Post("_document.aspx", "mode", "GETDOCSTATE_ACCKEY", "acckey", acckey).Expect("OK").Column("dockey"));

            XmlDocument sender = Site.Post("_document.aspx", "mode", "GETSENDERINFO", "sinch_no", c.SinchNo, "dockey", k).Expect("OK");
            // send_name is not among the fields NewDoc posts. recv_name is the posted
            // doc__mng_name.
            Assert.Equal("김관리", sender.Column("send_name"));
            Assert.Equal("박담당", sender.Column("recv_name"));
            Assert.Equal("buyer@example.com", Site.Post("_document.aspx", "mode", "GETSENDERINFO_ACCKEY", "acckey", acckey).Expect("OK").Column("recv_email"));

            // A new document has no response yet, so its OK/fail message is empty.
            Assert.Equal("", Site.Post("_document.aspx", "mode", "GETOKFAILMSG", "sinch_no", c.SinchNo, "dockey", k).Expect("OK").Msg());
            Assert.Equal("테스트상사" + c.SinchNo, Doc(c, "mode", "GETPROVIDER").Expect("OK").Column("firm_name"));
            // CONFIRM with a sendkey that matches no issued document fails.
            Assert.Equal("해당 정보로 발행된 문서가 없습니다.", Doc(c, "mode", "CONFIRM", "regist_no", "2208162517", "sendkey", "nokey").Expect("FAIL").Msg());
            Assert.Equal("이미 삭제되었거나 없는 정보입니다.", Doc(c, "mode", "SELECT", "dockey", "999999").Expect("FAIL").Msg());
        }

        [Fact]
        public void Select_JongMngNoStateScript_GivesItsResult()
        {
            // clsDocument.GetDetail 의 #jong_mng_no_state 스크립트: 공급자 종사업장 S, 수탁자 C, 둘 다 D, 없음 N.
            Contract c = Site.NewContract();
            // Inserts one document without any branch-number field, which reads N.
            string none = NewDoc(c, "1", "받는상사", "2026.11.06");
            // NewDoc doesn't post doc__provider_jong_mng_no, so this override is appended and sets
            // only the supplier's branch number.
            string provider = NewDoc(c, "1", "받는상사", "2026.11.06", "doc__provider_jong_mng_no", "0001");

            Assert.Equal("N", Doc(c, "mode", "SELECT", "dockey", none).Expect("OK").Column("jong_mng_no_state"));
            Assert.Equal("S", Doc(c, "mode", "SELECT", "dockey", provider).Expect("OK").Column("jong_mng_no_state"));
        }

        [Fact]
        public void J09_Responses_ReachTheSuppliersCopy()
        {
            Contract supplier = Site.NewContract();
            Contract buyer = Site.NewContract();
            string k = NewDoc(supplier, "1", "받는상사", "2026.11.07", "doc__regist_no", buyer.SaupNo, "doc__proc_state", "S");
            string acckey = AccKey(supplier, "0", k);
            // reverse_dockey in the supplier's detail is the dockey of the buyer's copy. Every
            // buyer-side call below uses it with buy_gubn 1.
            string copy = Doc(supplier, "mode", "SELECT", "dockey", k).Column("reverse_dockey");

            // Opening the document by access key sets read_state to 1 on the supplier's original.
            Site.Post("_document.aspx", "mode", "ACCEPT_ACCKEY", "acckey", acckey).Expect("OK");
            Assert.Equal("1", Doc(supplier, "mode", "GETDOCSTATE", "dockey", k).Column("read_state"));

            // 공급받는 자가 자기 DB 의 사본(매입)에 답하면 공급자 원본에 보인다.
            Assert.Equal("승인이 완료되었습니다.", Doc(buyer, "mode", "AGREEMENT", "buy_gubn", "1", "dockey", copy, "comment", "확인").Expect("OK").Msg());
            Assert.Equal("O", Doc(supplier, "mode", "GETDOCSTATE", "dockey", k).Column("proc_state"));
            Assert.Equal("확인", Site.Post("_document.aspx", "mode", "GETOKFAILMSG", "sinch_no", supplier.SinchNo, "dockey", k).Msg());
            // The change-state page for mode O renders the stored comment inside its textarea.
            Assert.Contains(">확인</textarea>", Site.PostText("_changestate.aspx", "svcno", supplier.SinchNo, "dockey", k, "buy_gubn", "0", "c_mode", "O"));

            // The reset from the supplier side returns the buyer's copy to S, so the next
            // responses start again from a sent document.
            Doc(supplier, "mode", "RESETAPPROVALSTATE", "dockey", k).Expect("OK");
            Assert.Equal("S", Doc(buyer, "mode", "GETDOCSTATE", "buy_gubn", "1", "dockey", copy).Column("proc_state"));

            // A rejection on the buyer's copy shows on the supplier's original as F.
            Assert.Equal("거절이 완료되었습니다.", Doc(buyer, "mode", "REJECT", "buy_gubn", "1", "dockey", copy, "comment", "금액 틀림").Expect("OK").Msg());
            Assert.Equal("F", Doc(supplier, "mode", "GETDOCSTATE", "dockey", k).Column("proc_state"));

            // The acckey variants act through the supplier's key, and their result shows on the
            // buyer's copy, the reverse direction of the calls above.
            Site.Post("_document.aspx", "mode", "AGREEMENT_ACCKEY", "acckey", acckey, "comment", "재확인").Expect("OK");
            Assert.Equal("O", Doc(buyer, "mode", "GETDOCSTATE", "buy_gubn", "1", "dockey", copy).Column("proc_state"));
            Site.Post("_document.aspx", "mode", "REJECT_ACCKEY", "acckey", acckey, "comment", "취소").Expect("OK");
            Assert.Equal("F", Doc(supplier, "mode", "GETDOCSTATE", "dockey", k).Column("proc_state"));

            // Swaps only the character at index 10 between A and B. Length and layout stay intact,
            // so the failure comes from the mismatch and not from the format.
            string wrong = acckey.Substring(0, 10) + (acckey[10] == 'A' ? 'B' : 'A') + acckey.Substring(11);
            Assert.Equal("AccKey 값이 일치하지 않습니다.", Site.Post("_document.aspx", "mode", "REJECT_ACCKEY", "acckey", wrong).Expect("FAIL").Msg());
        }

        private static string Get(string page)
        {
            // A fresh WebClient for each call, disposed afterwards, reading the page as UTF-8 so
            // the Korean text and hidden values compare correctly.
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(Site.Url + page);
            }
        }

        private static string Hidden(string html, string name)
        {
            // Reads the value of a hidden input written with name, id and value in that order. No
            // match gives an empty string. HtmlDecode undoes entity escaping so the value can be
            // posted back.
            return WebUtility.HtmlDecode(Regex.Match(html, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value);
        }

        [Fact]
        public void ChangeState2_RejectsASentDocument_ButNotAnApprovedOne()
        {
            Contract c = Site.NewContract();
            string sent = NewDoc(c, "1", "받는상사", "2026.11.08", "doc__proc_state", "S");
            string approved = NewDoc(c, "1", "받는상사", "2026.11.08", "doc__proc_state", "S");
            foreach (string key in new[] { sent, approved })
                Site.Post("_document.aspx", "mode", "ACCEPT_ACCKEY", "acckey", AccKey(c, "0", key)).Expect("OK");
            // Only the second document is approved, which gives the two reject-page cases below.
            Doc(c, "mode", "AGREEMENT", "dockey", approved, "comment", "승인").Expect("OK");

            // 보낸(열람한) 문서는 반려 버튼이 있고, 누르면 반려된다.
            string page = "_changestate2.aspx?c_mode=F&acckey=" + AccKey(c, "0", sent);
            string html = Get(page);
            Assert.Contains("id=\"btnOk\"", html);
            // Replays the WebForms postback: __VIEWSTATE and __EVENTVALIDATION come from the GET,
            // and btnOk.x and btnOk.y simulate the image-button click that triggers the OK
            // handler.
            string done = Site.PostText(page, "__VIEWSTATE", Hidden(html, "__VIEWSTATE"), "__EVENTVALIDATION", Hidden(html, "__EVENTVALIDATION"),
                "txtComment", "반려합니다", "btnOk.x", "1", "btnOk.y", "1", "acckey", AccKey(c, "0", sent), "c_mode", "F", "c_reload", "");
            Assert.Contains("처리가 완료되었습니다.", done);
            Assert.Equal("F", Doc(c, "mode", "GETDOCSTATE", "dockey", sent).Column("proc_state"));

            // 승인된 문서는 반려 화면에 버튼이 없고 사유는 읽기 전용이다.
            html = Get("_changestate2.aspx?c_mode=F&acckey=" + AccKey(c, "0", approved));
            // The approved document's page has no OK button and shows the read-only memo image,
            // and its state remains O.
            Assert.DoesNotContain("id=\"btnOk\"", html);
            Assert.Contains("memo_txt_03.gif", html);
            Assert.Equal("O", Doc(c, "mode", "GETDOCSTATE", "dockey", approved).Column("proc_state"));
        }

        [Fact]
        public void AccKey_MadeKeyChecks_TamperedOneIsRefused()
        {
            // Builds and checks a key entirely in-process, with no server call.
            string key = clsDocument.MakeDocAccKey("123456", "1", "42");
            string sinch, buy, dockey, msg;

            Assert.True(clsDocument.CheckDocAccKey(key, out sinch, out buy, out dockey, out msg));
            Assert.Equal(new[] { "123456", "1", "42" }, new[] { sinch, buy, dockey });

            // Replacing the last character keeps the length, so the check reports a mismatch.
            Assert.False(clsDocument.CheckDocAccKey(key.Substring(0, key.Length - 1) + "3", out sinch, out buy, out dockey, out msg));
            Assert.Equal("AccKey 값이 일치하지 않습니다.", msg);
            // Cutting the key to 20 characters fails the format check instead, with its own
            // message.
            Assert.False(clsDocument.CheckDocAccKey(key.Substring(0, 20), out sinch, out buy, out dockey, out msg));
            Assert.Equal("AccKey 형식이 올바르지 않습니다.", msg);
        }

        [Fact]
        public void J13_PrintOut_RecordsWhoPrinted()
        {
            Contract c = Site.NewContract();
            string k = NewDoc(c, "4", "받는상사", "2026.11.09");

            Doc(c, "mode", "PRINTOUT", "dockey", k).Expect("OK");
            // A contract-side PRINTOUT leaves print_state at 2. A later PRINTOUT_ACCKEY with
            // print_gubn 1 moves it to 3.
            Assert.Equal("2", Doc(c, "mode", "SELECT", "dockey", k).Column("print_state"));
            Site.Post("_document.aspx", "mode", "PRINTOUT_ACCKEY", "acckey", AccKey(c, "0", k), "print_gubn", "1").Expect("OK");
            Assert.Equal("3", Doc(c, "mode", "SELECT", "dockey", k).Column("print_state"));

            // PRINTOUT with an unknown dockey fails with the missing-document message.
            Assert.Equal("이미 삭제되었거나 없는 문서입니다.", Doc(c, "mode", "PRINTOUT", "dockey", "999999").Expect("FAIL").Msg());
        }

        [Fact]
        public void J14_Xml_FromPostedAndStoredDocuments()
        {
            Contract c = Site.NewContract();
            string k1 = NewDoc(c, "1", "받는상사", "2026.11.10");
            string k2 = NewDoc(c, "4", "둘째상사", "2026.11.10");

            // GETXML takes document fields in the request instead of a dockey. The reply carries
            // them under recipient/saup and product.
            XmlDocument posted = Site.Post("_document.aspx", "mode", "GETXML", "sinch_no", c.SinchNo, "svc_key", c.SvcKey,
                "doc__doc_gubn", "1", "doc__dp_date", "2026.11.10", "doc__firm_name", "미리보기상사", "doc__tot_amt", "1100",
                "doc__mng_name2", "", "doc__mng_email2", "", "doc__mng_htel2", "", "doc__mng_selgubn", "1",
                "item__month", "11", "item__day", "10", "item__item", "귤", "item__detail", "", "item__quantity", "1",
                "item__price", "1000", "item__svc_amt", "1000", "item__tax_amt", "100", "item__rmk", "");
            Assert.Equal("미리보기상사", posted.SelectSingleNode("//recipient/saup/@firm_name").Value);
            Assert.Equal("귤", posted.SelectSingleNode("//product/@item").Value);

            // GETXML2 builds the XML from a stored document, and its certificate element carries
            // that dockey.
            Assert.Equal(k1, Doc(c, "mode", "GETXML2", "dockey", k1).SelectSingleNode("//certificate/@dockey").Value);
            // Two dockey fields in one request. The reply order isn't relied on, so values are
            // sorted before comparing.
            XmlDocument list = Site.Post("_document.aspx", "mode", "GETXMLLIST", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "dockey", k1, "dockey", k2);
            Assert.Equal(new[] { k1, k2 }, list.SelectNodes("//certificate/@dockey").Cast<XmlNode>().Select(n => n.Value).OrderBy(v => v));
            // 거래명세서가 딸린 세금계산서는 get_subdoc_yn=1 이면 명세서와 함께 나온다.
            string k3 = NewDoc(c, "1", "받는상사", "2026.11.10", new[] { "doc__cash_amt", "" }.Concat(DocumentIssueTests.SentWithStatement).ToArray());
            // With get_subdoc_yn 1 the reply contains the invoice followed by its statement.
            XmlDocument withSub = Doc(c, "mode", "GETXMLLIST_C", "dockey", k3, "get_subdoc_yn", "1");
            Assert.Equal(new[] { "세금계산서", "거래명세서" }, withSub.SelectNodes("//certificate/@sDocGubn").Cast<XmlNode>().Select(n => n.Value));
            XmlDocument print = Doc(c, "mode", "PRINT", "dockey", k1).Expect("OK");
            Assert.Equal("사과", print.SelectSingleNode("//product/@item").Value);

            // GETXMLLIST with a non-numeric dockey fails as invalid input.
            Assert.Equal("유효하지 않은 입력 데이터입니다.", Doc(c, "mode", "GETXMLLIST", "dockey", "x1").Expect("FAIL").Msg());
        }

        [Fact]
        public void J15_Attachments_AddListDeleteUpToFive()
        {
            Contract c = Site.NewContract();
            string k = NewDoc(c, "4", "받는상사", "2026.11.11");

            // One single-file insert and one list insert with repeated attach__ pairs add three
            // files, in that order.
            Doc(c, "mode", "INSERTATTACHFILE", "buy_gubn", "0", "dockey", k, "filename", "a.pdf", "acc_key", "K1").Expect("OK");
            Site.Post("_document.aspx", "mode", "INSERTATTACHFILELIST", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "buy_gubn", "0", "dockey", k,
                "attach__filename", "b.pdf", "attach__acc_key", "K2", "attach__filename", "c.pdf", "attach__acc_key", "K3").Expect("OK");

            XmlDocument files = Site.Post("_document.aspx", "mode", "SELECTATTACHFILE", "sinch_no", c.SinchNo, "buy_gubn", "0", "dockey", k).Expect("OK");
            Assert.Equal(new[] { "a.pdf", "b.pdf", "c.pdf" }, Rows(files, "filename"));
            // Deletes the first row's sid (a.pdf). The acckey listing then shows only K2 and K3
            // remain.
            Doc(c, "mode", "DELETEATTACHFILE", "buy_gubn", "0", "dockey", k, "sid", Rows(files, "sid")[0]).Expect("OK");
            XmlDocument byKey = Site.Post("_document.aspx", "mode", "SELECTATTACHFILE_ACCKEY", "acckey", AccKey(c, "0", k)).Expect("OK");
            Assert.Equal(new[] { "K2", "K3" }, Rows(byKey, "acc_key"));

            // With two files left, adding four would make six, over the limit of five, so the
            // reply is FAIL with the limit message.
            XmlDocument tooMany = Site.Post("_document.aspx", "mode", "INSERTATTACHFILELIST", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "buy_gubn", "0", "dockey", k,
                "attach__filename", "d.pdf", "attach__acc_key", "K4", "attach__filename", "e.pdf", "attach__acc_key", "K5", "attach__filename", "f.pdf", "attach__acc_key", "K6", "attach__filename", "g.pdf", "attach__acc_key", "K7");
            Assert.Equal("첨부파일은 5개 까지만 등록 가능합니다.", tooMany.Expect("FAIL").Msg());
        }

        [Fact]
        public void J21_ApiDocModifyFlag()
        {
            Contract c = Site.NewContract();

            // A new contract reads Y. The flag value is returned in the message text, not in a
            // column.
            Assert.Equal("Y", Doc(c, "mode", "GETAPIDOCMODIFYYN").Expect("OK").Msg());
            Doc(c, "mode", "SETAPIDOCMODIFYYN", "apidoc_modify_yn", "N").Expect("OK");
            Assert.Equal("N", Doc(c, "mode", "GETAPIDOCMODIFYYN").Expect("OK").Msg());

            // The same call with a wrong svc_key is refused with code 002.
            Assert.Equal("서비스 인증 실패(002)", Site.Post("_document.aspx", "mode", "SETAPIDOCMODIFYYN", "sinch_no", c.SinchNo, "svc_key", "WRONG", "apidoc_modify_yn", "Y").Expect("FAIL").Msg());
        }
    }
}
