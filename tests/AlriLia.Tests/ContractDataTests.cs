/*
 * Drives the per-contract data endpoints: customers, items, bulk tab-separated uploads, HTML-table
 * downloads, statistics and options. Most calls go through Site.Call with a contract, while Text
 * and Upload add sinch_no and svc_key themselves. Upload posts multipart form data without
 * following redirects, so a successful upload shows up as "302 " plus the gourl target. DocHeader,
 * ItemHeads and DocRow build the header and data rows of the bulk document templates. Issue
 * creates sales tax invoices that the download and statistics tests count and total. Every test
 * makes its own contract, which is why counts such as total_count can be asserted exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// 계약 데이터 작업: 거래처, 품목, 대량 업로드, 엑셀 다운로드, 통계, 옵션 (J22-J26, J28).
    /// </summary>
    public class ContractDataTests
    {
        /// <summary>
        /// Returns the raw text answer. It is used for the download pages, whose answers are HTML
        /// tables rather than XML results.
        /// </summary>
        private static string Text(Contract c, string page, params string[] fields)
        {
            return Site.PostText(page, new[] { "sinch_no", c.SinchNo, "svc_key", c.SvcKey }.Concat(fields).ToArray());
        }

        private static string[] Col(XmlDocument doc, string column)
        {
            // Inner text of the named C cell in each DT/ROW, in document order, so comparing
            // arrays also checks row order.
            return doc.SelectNodes("//DT/ROW/C[@NAME='" + column + "']").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>통계 표에서 state_code 행의 열 값.</summary>
        private static string Stat(XmlDocument doc, string gubn, string state, string column)
        {
            // Selects the one row where both summary_gubn and state_code match. If none matches,
            // SelectSingleNode returns null and InnerText throws, so a missing state fails the
            // test instead of reading as zero.
            return doc.SelectSingleNode("//DT/ROW[C[@NAME='summary_gubn']='" + gubn + "' and C[@NAME='state_code']='" + state + "']/C[@NAME='" + column + "']").InnerText;
        }

        /// <summary>file_bulk 로 탭 구분 파일을 올린다. 302 면 Location 을, 아니면 본문을 돌려준다.</summary>
        private static string Upload(Contract c, string page, string tsv, params string[] fields)
        {
            // Redirects are not followed, so the 302 and its Location stay visible instead of
            // leading to gourl.
            using (HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (MultipartFormDataContent form = new MultipartFormDataContent())
            {
                // gourl is where the bulk pages redirect after success; the caller's fields come
                // after it.
                string[] all = new[] { "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "gourl", "http://example.com/done" }.Concat(fields).ToArray();
                // Fields are read two at a time; a trailing name without a value is dropped.
                for (int i = 0; i + 1 < all.Length; i += 2)
                    form.Add(new StringContent(all[i + 1]), all[i]);
                // The TSV goes as UTF-8 bytes in the file part named file_bulk, the name the bulk
                // test forms use.
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(tsv)), "file_bulk", "bulk.txt");
                HttpResponseMessage rsp = client.PostAsync(Site.Url + page, form).Result;
                // A redirect gives "302 " plus Location; any other status gives the body, where
                // validation errors appear as script alerts.
                return rsp.StatusCode == HttpStatusCode.Found ? "302 " + rsp.Headers.Location : rsp.Content.ReadAsStringAsync().Result;
            }
        }

        private static string Tsv(params IEnumerable<string>[] rows)
        {
            // Cells are joined with tabs and rows with CRLF, and a final CRLF follows: rows {a, b}
            // and {c} give "a\tb\r\nc\r\n".
            return string.Join("\r\n", rows.Select(r => string.Join("\t", r))) + "\r\n";
        }

        /// <summary>
        /// Twelve columns, in the order the customer data rows follow.
        /// </summary>
        private const string CustomerHeader = "상호(법인명)\t성명(대표자)\t사업자등록번호\t업태\t종목\t우편번호\t사업장소재지\t담당자\t이메일\t전화번호\t휴대폰번호\t비고";

        private static IEnumerable<string> ItemHeads(bool tax)
        {
            // Four item groups, each with nine headers, or eight without tax because the 세액 header
            // is skipped: 36 or 32 in all.
            foreach (int n in new[] { 1, 2, 3, 4 })
                foreach (string h in new[] { "품목{0} 작성월", "품목{0} 작성일", "품목{0}", "규격{0}", "수량{0}", "단가{0}", "공급가액{0}", "세액{0}", "비고{0}" })
                    if (tax || !h.StartsWith("세액")) yield return string.Format(h, n);
        }

        /// <summary>세금계산서(60열) 또는 계산서(54열) 대량 업로드 서식의 머리행.</summary>
        private static IEnumerable<string> DocHeader(bool tax)
        {
            // With tax: 6 + 1 + 5 + 1 + 1 + 36 + 10 = 60 columns. Without: 6 + 5 + 1 + 32 + 10 =
            // 54.
            return new[] { "책번호(권)", "책번호(호)", "일련번호", "상호(법인명)", "성명(대표자)", "사업자등록번호" }
                .Concat(tax ? new[] { "부가세유형" } : new string[0])
                .Concat(new[] { "업태", "종목", "사업장주소", "작성일", "공급가액" })
                .Concat(tax ? new[] { "세액" } : new string[0])
                .Concat(new[] { "비고" }).Concat(ItemHeads(tax))
                .Concat(new[] { "합계금액", "현금", "수표", "어음", "외상미수금", "영수/청구", "담당자", "이메일", "전화번호", "핸드폰번호" });
        }

        /// <summary>품목 한 줄짜리 세금계산서(tax) 또는 계산서 한 행.</summary>
        private static IEnumerable<string> DocRow(bool tax, string firm, string registNo, string date, int svc, int taxAmt)
        {
            List<string> r = new List<string> { "", "", "", firm, "대표", registNo };
            if (tax) r.Add("과세");
            r.AddRange(new[] { "도매", "잡화", "서울시", date, svc.ToString() });
            if (tax) r.Add(taxAmt.ToString());
            // date must be yyyy.MM.dd, because Substring(5, 2) is read as the month and
            // Substring(8, 2) as the day. The leading empty string fills the document remark. Then
            // come item 1's month, day, name, spec, quantity 1, and unit price and supply amount,
            // both svc.
            r.AddRange(new[] { "", date.Substring(5, 2), date.Substring(8, 2), "상품", "규격", "1", svc.ToString(), svc.ToString() });
            if (tax) r.Add(taxAmt.ToString());
            r.Add("");
            // Fills the three unused item groups, 3 × 9 = 27 cells with tax or 3 × 8 = 24 without,
            // so the row length matches DocHeader.
            r.AddRange(Enumerable.Repeat("", tax ? 27 : 24));
            // The total is svc + taxAmt, e.g. 10000 + 1000 = 11000. 영수/청구 is the fifth cell from
            // the end, the one the malformed-bill test overwrites.
            r.AddRange(new[] { (svc + taxAmt).ToString(), "", "", "", "", "청구", "담당", "buyer@example.com", "02-000-0000", "010-0000-0000" });
            return r;
        }

        /// <summary>_document.aspx INSERT 로 저장만 한(미발행) 매출 세금계산서를 발행한다.</summary>
        private static void Issue(Contract c, string date, string registNo, int svc, int tax)
        {
            // doc__ fields describe the invoice and item__ fields its only item; tot_amt is svc +
            // tax, and month and day come from the date as in DocRow. The statistics and download
            // tests count these invoices by date, so the date must fall inside the range they
            // query.
            Site.Call(c, "_document.aspx", "mode", "INSERT", "buy_gubn", "0", "ref_bizinf", "1", "mng_id", "admin" + c.SinchNo,
                "doc__doc_gubn", "1", "doc__dp_date", date, "doc__surtax_gubn", "1", "doc__ask_gubn", "2", "doc__proc_state", "W",
                "doc__regist_no", registNo, "doc__firm_name", "매출처" + registNo, "doc__owner_name", "홍대표", "doc__addr", "서울시",
                "doc__mng_email", "buyer@example.com", "doc__svc_amt", svc.ToString(), "doc__tax_amt", tax.ToString(), "doc__tot_amt", (svc + tax).ToString(),
                "item__month", date.Substring(5, 2), "item__day", date.Substring(8, 2), "item__item", "상품", "item__detail", "", "item__quantity", "1",
                "item__price", svc.ToString(), "item__svc_amt", svc.ToString(), "item__tax_amt", tax.ToString(), "item__rmk", "").Expect("OK");
        }

        private static string AddCustomer(Contract c, string firm, string registNo)
        {
            // The Msg of the insert is the new customer's cid.
            return Site.Call(c, "_customer.aspx", "mode", "INSERT", "firm_name", firm, "regist_no", registNo, "owner_name", "김대표",
                "addr", "서울시", "mng_email", "c@example.com").Expect("OK").Msg();
        }

        private static string AddItem(Contract c, string item, string detail, string price)
        {
            // The Msg of the insert is the new item's tid. An empty price string is accepted here,
            // while leaving the price field out fails.
            return Site.Call(c, "_item.aspx", "mode", "INSERT", "item", item, "detail", detail, "price", price, "rmk", "").Expect("OK").Msg();
        }

        [Fact]
        public void Customer_ListNameDetailEditDelete()
        {
            Contract c = Site.NewContract();
            string a = AddCustomer(c, "가나상사", "1010101010");
            string b = AddCustomer(c, "다라상회", "2020202020");

            // Keyword 상 in firm_name matches both customers, and the later insert b comes first.
            XmlDocument list = Site.Call(c, "_customer.aspx", "mode", "MULTILIST", "search__keyword", "상", "search__firm_name", "Y").Expect("OK");
            Assert.Equal(new[] { b, a }, Col(list, "cid"));
            Assert.Equal("2", list.Column("total_count"));
            // SIMPLELIST reports its count as customer_total_count and is not passed to Expect.
            XmlDocument layer = Site.Call(c, "_customer.aspx", "mode", "SIMPLELIST", "search__keyword", "202020", "search__regist_no", "Y");
            Assert.Equal(new[] { "다라상회" }, Col(layer, "firm_name"));
            Assert.Equal("1", layer.Column("customer_total_count"));
            Assert.Equal(new[] { a }, Col(Site.Call(c, "_customer.aspx", "mode", "SINGLELIST", "cid", a), "cid"));

            // A partial firm name is enough for GETNAME; no match answers EMPTY rather than FAIL.
            Assert.Equal(new[] { "가나상사" }, Col(Site.Call(c, "_customer.aspx", "mode", "GETNAME", "firm_name", "가나").Expect("OK"), "firm_name"));
            Site.Call(c, "_customer.aspx", "mode", "GETNAME", "firm_name", "없는이름").Expect("EMPTY");
            // prefix c_ renames the returned columns, so regist_no comes back as c_regist_no.
            Assert.Equal("2020202020", Site.Call(c, "_customer.aspx", "mode", "SELECT", "cid", b, "prefix", "c_").Expect("OK").Column("c_regist_no"));

            Assert.Equal(b, Site.Call(c, "_customer.aspx", "mode", "UPDATE", "cid", b, "firm_name", "다라상사", "regist_no", "2020202020", "rmk", "단골").Expect("OK").Msg());
            // With cid APIEX the customer is found through pre_regist_no, its current registration
            // number, and APIEX is echoed back. The detail of b then shows the new name and
            // number. Without pre_regist_no the same cid answers FAIL.
            Assert.Equal("APIEX", Site.Call(c, "_customer.aspx", "mode", "UPDATE", "cid", "APIEX", "pre_regist_no", "2020202020", "firm_name", "마바상사", "regist_no", "3030303030").Expect("OK").Msg());
            Site.Call(c, "_customer.aspx", "mode", "UPDATE", "cid", "APIEX", "firm_name", "x", "regist_no", "4040404040").Expect("FAIL");
            XmlDocument detail = Site.Call(c, "_customer.aspx", "mode", "SELECT", "cid", b).Expect("OK");
            Assert.Equal("마바상사", detail.Column("firm_name"));
            Assert.Equal("3030303030", detail.Column("regist_no"));

            // After the delete, both SELECT and a second DELETE answer FAIL.
            Site.Call(c, "_customer.aspx", "mode", "DELETE", "cid", a).Expect("OK");
            Assert.Equal("이미 삭제되었거나 없는 거래처 정보입니다.", Site.Call(c, "_customer.aspx", "mode", "SELECT", "cid", a).Expect("FAIL").Msg());
            Site.Call(c, "_customer.aspx", "mode", "DELETE", "cid", a).Expect("FAIL");
        }

        [Fact]
        public void Item_ListDetailEditDelete()
        {
            Contract c = Site.NewContract();
            string a = AddItem(c, "사과", "1kg", "1000");
            string b = AddItem(c, "사과즙", "1L", "");

            // The item with the empty price lists an empty string, while 1000 comes back with two
            // decimals as 1000.00.
            XmlDocument list = Site.Call(c, "_item.aspx", "mode", "MULTILIST", "search__keyword", "사과", "search__item", "Y").Expect("OK");
            Assert.Equal(new[] { b, a }, Col(list, "tid"));
            Assert.Equal(new[] { "", "1000.00" }, Col(list, "price"));
            XmlDocument layer = Site.Call(c, "_item.aspx", "mode", "SIMPLELIST", "search__keyword", "1L", "search__detail", "Y");
            Assert.Equal(new[] { b }, Col(layer, "tid"));
            Assert.Equal("1", layer.Column("item_total_count"));
            Assert.Equal(new[] { a }, Col(Site.Call(c, "_item.aspx", "mode", "SINGLELIST", "tid", a), "tid"));

            // Leaving price out of the fields fails with the required message.
            Assert.Equal("단가(price)는 필수입니다.", Site.Call(c, "_item.aspx", "mode", "INSERT", "item", "배", "detail", "2kg").Expect("FAIL").Msg());
            Assert.Equal(a, Site.Call(c, "_item.aspx", "mode", "UPDATE", "tid", a, "item", "사과", "detail", "2kg", "price", "1800", "rmk", "햇").Expect("OK").Msg());
            XmlDocument detail = Site.Call(c, "_item.aspx", "mode", "SELECT", "tid", a).Expect("OK");
            Assert.Equal("2kg", detail.Column("detail"));
            Assert.Equal("1800.00", detail.Column("price"));

            // DELETE takes tids separated by commas and removes both, leaving total_count 0.
            Site.Call(c, "_item.aspx", "mode", "DELETE", "tid", a + "," + b).Expect("OK");
            Assert.Equal("0", Site.Call(c, "_item.aspx", "mode", "MULTILIST").Column("total_count"));
            Assert.Equal("이미 삭제되었거나 없는 품목 정보입니다.", Site.Call(c, "_item.aspx", "mode", "SELECT", "tid", a).Expect("FAIL").Msg());
        }

        [Fact]
        public void MultiList_SecondPage_AndOrderColumnOutsideTheAllowedList()
        {
            Contract c = Site.NewContract();
            string a = AddCustomer(c, "가", "1111111111");
            string b = AddCustomer(c, "나", "2222222222");
            string d = AddCustomer(c, "다", "3333333333");
            // Sorted by firm_name ascending (가, 나, 다) with two per page, page 2 holds only d,
            // while total_count still counts all three.
            XmlDocument page2 = Site.Call(c, "_customer.aspx", "mode", "MULTILIST", "page__lines", "2", "page__pg", "2", "orderby__ordname", "firm_name", "orderby__ordtype", "ASC");
            Assert.Equal(new[] { d }, Col(page2, "cid"));
            Assert.Equal("3", page2.Column("total_count"));
            // With no order given, the newest come first (d, b, a), so page 2 holds a.
            Assert.Equal(new[] { a }, Col(Site.Call(c, "_customer.aspx", "mode", "MULTILIST", "page__lines", "2", "page__pg", "2"), "cid"));
            // 정렬 열 이름에서 영문/숫자/밑줄/점 밖의 문자는 지워지고, 없는 열이면 목록 조회가 실패한다.
            Assert.Equal(new[] { d, b, a }, Col(Site.Call(c, "_customer.aspx", "mode", "MULTILIST", "orderby__ordname", "firm_name;", "orderby__ordtype", "DESC"), "cid"));
            // Removing the space and comma from "firm_name desc, cid" leaves "firm_namedesccid".
            // No such column exists, so the list fails, whereas "firm_name;" above became
            // "firm_name" and sorted.
            Assert.Equal("거래처 목록을 검색하는 도중 오류가 발생하였습니다.",
                Site.Call(c, "_customer.aspx", "mode", "MULTILIST", "orderby__ordname", "firm_name desc, cid").Expect("FAIL").Msg());

            string x = AddItem(c, "가", "", "300");
            string y = AddItem(c, "나", "", "100");
            string z = AddItem(c, "다", "", "200");
            // With price ascending (100, 200, 300) and two per page, page 2 holds only x. No
            // ordtype is given, so the items sort ascending.
            Assert.Equal(new[] { x }, Col(Site.Call(c, "_item.aspx", "mode", "MULTILIST", "page__lines", "2", "page__pg", "2", "orderby__ordname", "price"), "tid"));
            // 품목은 허용 형식 밖의 정렬 열을 버리고 기본 정렬(tid DESC)로 답한다.
            Assert.Equal(new[] { z, y, x }, Col(Site.Call(c, "_item.aspx", "mode", "MULTILIST", "orderby__ordname", "price desc, tid"), "tid"));
        }

        [Fact]
        public void Duplicates_AreRefused()
        {
            Contract c = Site.NewContract();
            string a = AddCustomer(c, "가나상사", "5050505050");
            string b = AddCustomer(c, "다라상사", "6060606060");
            const string dupCustomer = "해당 등록번호와 일치하는 거래처는 이미 등록되어 있습니다.";
            // Inserting a customer, or updating b, to an existing registration number fails with
            // the same message.
            Assert.Equal(dupCustomer, Site.Call(c, "_customer.aspx", "mode", "INSERT", "firm_name", "또", "regist_no", "5050505050").Expect("FAIL").Msg());
            Assert.Equal(dupCustomer, Site.Call(c, "_customer.aspx", "mode", "UPDATE", "cid", b, "firm_name", "다라", "regist_no", "5050505050").Expect("FAIL").Msg());

            string x = AddItem(c, "사과", "1kg", "1000");
            string y = AddItem(c, "사과", "2kg", "1900");
            const string dupItem = "해당 품목(품목명 + 규격)과 일치하는 품목이 이미 등록되어 있습니다.";
            // Items clash only on name plus spec: 사과 2kg sits beside 사과 1kg, but another 사과 1kg,
            // by insert or by update of y, fails.
            Assert.Equal(dupItem, Site.Call(c, "_item.aspx", "mode", "INSERT", "item", "사과", "detail", "1kg", "price", "5", "rmk", "").Expect("FAIL").Msg());
            Assert.Equal(dupItem, Site.Call(c, "_item.aspx", "mode", "UPDATE", "tid", y, "item", "사과", "detail", "1kg", "price", "5", "rmk", "").Expect("FAIL").Msg());

            // The refused calls leave both lists as they were.
            Assert.Equal("2", Site.Call(c, "_customer.aspx", "mode", "MULTILIST").Column("total_count"));
            Assert.Equal("6060606060", Site.Call(c, "_customer.aspx", "mode", "SELECT", "cid", b).Column("regist_no"));
            Assert.Equal("2kg", Site.Call(c, "_item.aspx", "mode", "SELECT", "tid", y).Column("detail"));
        }

        [Fact]
        public void BulkUpload_CustomersItemsTaxBillsBills_RedirectToGourl()
        {
            // Each bulk test form must post multipart data to its matching _bulk_ page with a file
            // input named file_bulk.
            foreach (string name in new[] { "customer", "item", "taxbill", "bill" })
            {
                string form = Site.PostText("bulk" + name + ".test.aspx");
                Assert.Contains("action=\"_bulk_" + name + ".aspx\"", form);
                Assert.Contains("enctype=\"multipart/form-data\"", form);
                Assert.Contains("<input type=\"file\" name=\"file_bulk\" id=\"file_bulk\" />", form);
            }

            Contract c = Site.NewContract();
            AddCustomer(c, "기존상사", "7070707070");
            // The row repeating 7070707070 updates the existing customer instead of adding one.
            // Sorted by regist_no, it comes before 8080808080 under its new name. That row also
            // leaves out the final remark column and is still accepted.
            Assert.Equal("302 http://example.com/done", Upload(c, "_bulk_customer.aspx", CustomerHeader + "\r\n"
                + "새상사\t김대표\t8080808080\t도매\t잡화\t12345\t서울시\t박담당\tnew@example.com\t02-111\t010-111\t비고\r\n"
                + "기존상사(바뀜)\t이대표\t7070707070\t소매\t식품\t54321\t부산시\t최담당\told@example.com\t02-222\t010-222\r\n"));
            XmlDocument customers = Site.Call(c, "_customer.aspx", "mode", "MULTILIST", "orderby__ordname", "regist_no");
            Assert.Equal(new[] { "기존상사(바뀜)", "새상사" }, Col(customers, "firm_name"));

            // "1,000" with a thousands separator is stored as 1000.00. The 배 row leaves out the
            // remark. The list shows the later item first.
            Assert.Equal("302 http://example.com/done", Upload(c, "_bulk_item.aspx", "품목\t규격\t단가\t비고\r\n사과\t1kg\t1,000\t햇\r\n배\t2kg\t2000\r\n"));
            Assert.Equal(new[] { "2000.00", "1000.00" }, Col(Site.Call(c, "_item.aspx", "mode", "MULTILIST"), "price"));

            // Two sales invoices, 10000 + 1000 and 20000 + 2000, give 2 documents and a total of
            // 33000 under state 11.
            Assert.Equal("302 http://example.com/done", Upload(c, "_bulk_taxbill.aspx",
                Tsv(DocHeader(true), DocRow(true, "매출처A", "3234567801", "2026.01.05", 10000, 1000), DocRow(true, "매출처B", "3234567802", "2026.01.06", 20000, 2000)),
                "buy_gubn", "0"));
            XmlDocument sales = Site.Call(c, "_statistics.aspx", "mode", "SALESSUMMARY", "date_from", "2026.01.01", "date_to", "2026.01.31").Expect("OK");
            Assert.Equal("2", Stat(sales, "SALES", "11", "doc_cnt"));
            Assert.Equal("33000", Stat(sales, "SALES", "11", "tot_amt"));

            // Bills are counted with doc_gubn 2; their supply amounts add up to 5000 + 7000 =
            // 12000.
            Assert.Equal("302 http://example.com/done", Upload(c, "_bulk_bill.aspx",
                Tsv(DocHeader(false), DocRow(false, "매출처C", "3234567803", "2026.01.07", 5000, 0), DocRow(false, "매출처D", "3234567804", "2026.01.08", 7000, 0))));
            XmlDocument bills = Site.Call(c, "_statistics.aspx", "mode", "SALESSUMMARY", "doc_gubn", "2", "date_from", "2026.01.01", "date_to", "2026.01.31").Expect("OK");
            Assert.Equal("2", Stat(bills, "SALES", "11", "doc_cnt"));
            Assert.Equal("12000", Stat(bills, "SALES", "11", "svc_amt"));
        }

        [Fact]
        public void BulkFile_MalformedRow_AnswersGoBack_AndAddsNothing()
        {
            Contract c = Site.NewContract();
            // The header counts as row 1, so the second data row is row 3. The failed upload
            // leaves no customer, though the row before it was valid.
            Assert.Contains("alert(\"3번째 행의 성명(대표자) 항목이 입력되지 않았습니다.\");", Upload(c, "_bulk_customer.aspx", CustomerHeader + "\r\n"
                + "새상사\t김대표\t8080808080\t도매\t잡화\t12345\t서울시\t박담당\tnew@example.com\t02-111\t010-111\t\r\n"
                + "빈대표상사\t\t9090909090\t도매\t잡화\t12345\t서울시\t박담당\tnew@example.com\t02-111\t010-111\t\r\n"));
            Assert.Equal("0", Site.Call(c, "_customer.aspx", "mode", "MULTILIST").Column("total_count"));

            // A one-cell row fails the column count, and swapping the first two header names fails
            // the order check. The error answer is an alert followed by history.go(-1).
            Assert.Contains("alert(\"3번째 행의 열 개수가 올바르지 않습니다.\");\n  history.go(-1);", Upload(c, "_bulk_item.aspx", "품목\t규격\t단가\t비고\r\n사과\t1kg\t1000\t\r\n배\r\n"));
            Assert.Contains("alert(\"서식의 열 순서가 올바르지 않습니다.\");", Upload(c, "_bulk_item.aspx", "규격\t품목\t단가\t비고\r\n"));
            Assert.Equal("0", Site.Call(c, "_item.aspx", "mode", "MULTILIST").Column("total_count"));

            // The nine-digit registration number fails the format check.
            List<string> bad = DocRow(true, "매출처", "323456780", "2026.02.01", 1000, 100).ToList();
            Assert.Contains("alert(\"2번째 행의 사업자등록번호 항목이 형식에 일치하지 않습니다.\");",
                Upload(c, "_bulk_taxbill.aspx", Tsv(DocHeader(true), bad), "buy_gubn", "0"));
            List<string> badBill = DocRow(false, "매출처", "3234567805", "2026.02.01", 1000, 0).ToList();
            // Replaces 청구 with 외상, a value outside the two allowed ones.
            badBill[badBill.Count - 5] = "외상";
            Assert.Contains("alert(\"2번째 행의 영수/청구 입력 형식이 올바르지 않습니다.(영수/청구 중 택1)\");",
                Upload(c, "_bulk_bill.aspx", Tsv(DocHeader(false), badBill)));

            // 앞 행이 등록된 뒤 다음 행이 틀리면 앞 행도 남기지 않는다.
            Assert.Contains("alert(\"3번째 행의 사업자등록번호 항목이 형식에 일치하지 않습니다.\");", Upload(c, "_bulk_taxbill.aspx",
                Tsv(DocHeader(true), DocRow(true, "매출처", "3234567806", "2026.02.01", 1000, 100), bad), "buy_gubn", "0"));
            Assert.Contains("alert(\"3번째 행의 영수/청구 입력 형식이 올바르지 않습니다.(영수/청구 중 택1)\");", Upload(c, "_bulk_bill.aspx",
                Tsv(DocHeader(false), DocRow(false, "매출처", "3234567807", "2026.02.01", 1000, 0), badBill)));
            // State 31 stays at 0 across the whole year for both invoices and bills. These calls
            // are not passed to Expect.
            XmlDocument sales = Site.Call(c, "_statistics.aspx", "mode", "SALESSUMMARY", "date_from", "2026.01.01", "date_to", "2026.12.31");
            Assert.Equal("0", Stat(sales, "SALES", "31", "doc_cnt"));
            XmlDocument bills = Site.Call(c, "_statistics.aspx", "mode", "SALESSUMMARY", "doc_gubn", "2", "date_from", "2026.01.01", "date_to", "2026.12.31");
            Assert.Equal("0", Stat(bills, "SALES", "31", "doc_cnt"));
        }

        [Fact]
        public void Download_CustomersAndDocuments_AsExcel()
        {
            Contract c = Site.NewContract();
            AddCustomer(c, "가나상사", "1212121212");
            AddCustomer(c, "다라상사", "3434343434");
            // Rows come out as HTML cells marked x:str and separated by two tabs, in column order:
            // name, owner, registration number.
            string customers = Text(c, "CustomerDownload.aspx", "search__keyword", "상사", "search__firm_name", "Y");
            Assert.Contains("<td x:str>다라상사</td>\t\t<td x:str>김대표</td>\t\t<td x:str>3434343434</td>", customers);
            Assert.Contains("<td x:str>가나상사</td>", customers);
            // A search with no match answers a message instead of rows.
            Assert.Contains("거래처 정보가 존재하지 않습니다.", Text(c, "CustomerDownload.aspx", "search__keyword", "없음", "search__firm_name", "Y"));

            Issue(c, "2026.03.02", "5656565656", 30000, 3000);
            Issue(c, "2026.03.03", "7878787878", 40000, 4000);
            string docs = Text(c, "DocDownload.aspx", "mode", "SALES_1_11", "date_from", "2026.03.01", "date_to", "2026.03.31");
            // Splitting gives one more piece than there are "<tr " openings, hence the -1; three
            // are expected for the two invoices.
            Assert.Equal(3, docs.Split(new[] { "<tr " }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<td x:str>매출처5656565656</td>", docs);
            Assert.Contains("<td x:str>40000</td>\t\t<td x:str>4000</td>", docs);
            // SALES_1_12 lists neither invoice, while NTS_1_1 limited to a single day still finds
            // the 7878787878 invoice.
            Assert.DoesNotContain("매출처", Text(c, "DocDownload.aspx", "mode", "SALES_1_12", "date_from", "2026.03.01", "date_to", "2026.03.31"));
            Assert.Contains("<td x:str>매출처7878787878</td>", Text(c, "DocDownload.aspx", "mode", "NTS_1_1", "date_from", "2026.03.03", "date_to", "2026.03.03"));
        }

        [Fact]
        public void Statistics_ElevenModes_Answer()
        {
            Contract c = Site.NewContract();
            Issue(c, "2026.04.10", "1313131313", 10000, 1000);
            // These tests pass the range as search__wdate1 and search__wdate2; the SALESSUMMARY
            // calls elsewhere use date_from and date_to.
            string[] range = { "search__wdate1", "2026.04.01", "search__wdate2", "2026.04.30" };
            foreach (string mode in new[] { "SUMMARYDOCUMENT", "LISTDOCUMENT", "SUMMARYCUSTOMER", "LISTCUSTOMER", "SUMMARYITEM", "LISTITEM", "PENDDOCUMENT" })
                Assert.NotEmpty(Site.Call(c, "_statistics.aspx", new[] { "mode", mode }.Concat(range).ToArray()).Expect("OK").SelectNodes("//DT"));
            Assert.Equal("1", Stat(Site.Call(c, "_statistics.aspx", "mode", "MAINSUMMARY", "month", "2026.04").Expect("OK"), "SALES", "11", "doc_cnt"));
            // NTS state 5 totals 10000 + 1000 = 11000.
            Assert.Equal("11000", Stat(Site.Call(c, "_statistics.aspx", new[] { "mode", "NTSSUMMARY" }.Concat(range).ToArray()).Expect("OK"), "NTS", "5", "tot_amt"));
            Assert.Equal("1", Stat(Site.Call(c, "_statistics.aspx", new[] { "mode", "SALESSUMMARY" }.Concat(range).ToArray()).Expect("OK"), "SALES", "16", "doc_cnt"));
            // No purchase document exists, so BUY state 16 counts 0.
            Assert.Equal("0", Stat(Site.Call(c, "_statistics.aspx", new[] { "mode", "BUYSUMMARY" }.Concat(range).ToArray()).Expect("OK"), "BUY", "16", "doc_cnt"));
        }

        [Fact]
        public void Summaries_TotalTheDocumentsIssued()
        {
            Contract c = Site.NewContract();
            Issue(c, "2026.05.03", "2424242424", 12000, 1200);
            Issue(c, "2026.05.20", "2525252525", 30000, 3000);
            Issue(c, "2026.06.01", "2626262626", 50000, 5000);
            XmlDocument sales = Site.Call(c, "_statistics.aspx", "mode", "SALESSUMMARY", "date_from", "2026.05.01", "date_to", "2026.05.31");
            // The two invoices inside the range give 12000 + 30000 = 42000 supply, 1200 + 3000 =
            // 4200 tax and 46200 total, the same under states 11, 16 and 31. The third invoice
            // lies outside the range.
            foreach (string state in new[] { "11", "16", "31" })
            {
                Assert.Equal("2", Stat(sales, "SALES", state, "doc_cnt"));
                Assert.Equal("42000", Stat(sales, "SALES", state, "svc_amt"));
                Assert.Equal("4200", Stat(sales, "SALES", state, "tax_amt"));
                Assert.Equal("46200", Stat(sales, "SALES", state, "tot_amt"));
            }
            Assert.Equal("0", Stat(sales, "SALES", "12", "doc_cnt"));
            // This range holds all three invoices: NTS state 1 counts 3, and state 5 totals 13200
            // + 33000 + 55000 = 101200.
            XmlDocument nts = Site.Call(c, "_statistics.aspx", "mode", "NTSSUMMARY", "date_from", "2026.05.01", "date_to", "2026.06.30");
            Assert.Equal("3", Stat(nts, "NTS", "1", "doc_cnt"));
            Assert.Equal("101200", Stat(nts, "NTS", "5", "tot_amt"));
            XmlDocument main = Site.Call(c, "_statistics.aspx", "mode", "MAINSUMMARY", "month", "2026.06");
            // MAINSUMMARY names its table after the month and counts only that month's invoice:
            // 50000 + 5000 = 55000.
            Assert.NotNull(main.SelectSingleNode("//DT[@NAME='DT__taxbill_main_summary_2026.06']"));
            Assert.Equal("55000", Stat(main, "SALES", "11", "tot_amt"));
        }

        [Fact]
        public void Option_InsertThenCmd()
        {
            Contract c = Site.NewContract();
            // msg is sent percent-encoded and OPTION_CMD must return it as 켜짐. A second
            // OPTION_INSERT for the same cmd replaces msg and used, and mngid holds the manager
            // id. An unknown cmd answers FAIL.
            Site.Call(c, "_option.aspx", "mode", "OPTION_INSERT", "cmd", "AUTOSEND", "mng_id", "admin" + c.SinchNo, "msg", "%EC%BC%9C%EC%A7%90", "used", "Y").Expect("OK");
            XmlDocument on = Site.Call(c, "_option.aspx", "mode", "OPTION_CMD", "cmd", "AUTOSEND").Expect("OK");
            Assert.Equal("켜짐", on.Column("msg"));
            Assert.Equal("Y", on.Column("used"));
            Site.Call(c, "_option.aspx", "mode", "OPTION_INSERT", "cmd", "AUTOSEND", "mng_id", "admin" + c.SinchNo, "msg", "off", "used", "N").Expect("OK");
            XmlDocument off = Site.Call(c, "_option.aspx", "mode", "OPTION_CMD", "cmd", "AUTOSEND").Expect("OK");
            Assert.Equal(new[] { "off", "N", "admin" + c.SinchNo }, new[] { off.Column("msg"), off.Column("used"), off.Column("mngid") });
            Site.Call(c, "_option.aspx", "mode", "OPTION_CMD", "cmd", "NOSUCH").Expect("FAIL");
        }
    }
}
