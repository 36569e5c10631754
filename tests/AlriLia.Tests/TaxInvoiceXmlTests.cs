/*
 * Checks that the tax invoice XML built by clsMakeTaxInvoice reads back through TaxInvoiceXml with
 * the same parties, amounts and lines, and that clsDocument.Insert_Mail refuses malformed business
 * numbers. Master and Lines build in-memory DataRows with the columns the builder reads, so no
 * database is needed. RoundTrip serialises the builder's XmlDocument to text and parses it again,
 * so each assertion covers both writing and reading. Amounts are given as decimals with trailing
 * zeros, and some cells are DBNull, so the tests also pin how those are formatted or left out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRABETRO.AlriLia.ClassLibrary;
using Xunit;

namespace AlriLia.Tests
{
    public class TaxInvoiceXmlTests
    {
        /// <summary>
        /// Issue id handed to the builder; the round trip expects it back unchanged as
        /// ExchangedDocument.ID.
        /// </summary>
        private const string IssueId = "20240315410000010000abcd";

        // doclstmst + consignorinfo 한 행 (CreateTaxInvoiceXml 조회 결과와 같은 컬럼)
        private static DataRow Master(string providerRegistNo, string registNo, string surtaxGubn = "1", string modcause = "")
        {
            // Each call builds its own table, because a DataRow can only live in the table that
            // created it.
            DataTable t = new DataTable();
            string[] texts = { "doc_gubn", "ask_gubn", "surtax_gubn", "dp_date", "remark", "modcause_gubn", "org_issue_id",
                "provider_regist_no", "provider_jong_mng_no", "provider_firm_name", "provider_owner_name", "provider_addr", "provider_upte", "provider_jongmok",
                "regist_no", "jong_mng_no", "firm_name", "owner_name", "addr", "upte", "jongmok", "mng_name", "mng_tel", "mng_email", "mng_selgubn",
                "consignor_regist_no", "consignor_firm_name", "consignor_owner_name", "consignor_addr", "consign_yn" };
            foreach (string c in texts) t.Columns.Add(c, typeof(string));
            // Amount columns are decimal, so the builder's number formatting is exercised:
            // 150000.0000m must read back as "150000".
            foreach (string c in new[] { "svc_amt", "tax_amt", "tot_amt", "cash_amt", "check_amt", "bill_amt", "credit_amt" }) t.Columns.Add(c, typeof(decimal));

            DataRow r = t.NewRow();
            r["doc_gubn"] = "1"; r["ask_gubn"] = "1"; r["surtax_gubn"] = surtaxGubn; r["dp_date"] = "2024.03.15"; r["remark"] = "3월분";
            // An original issue id is filled only for an amended invoice, that is when modcause is
            // non-empty.
            r["modcause_gubn"] = modcause; r["org_issue_id"] = modcause == "" ? "" : "20240301410000010000aaaa";
            r["provider_regist_no"] = providerRegistNo; r["provider_jong_mng_no"] = "0001"; r["provider_firm_name"] = "(주)공급";
            r["provider_owner_name"] = "김공급"; r["provider_addr"] = "서울시 중구 1"; r["provider_upte"] = "도소매"; r["provider_jongmok"] = "전자";
            r["regist_no"] = registNo; r["firm_name"] = "받는상사"; r["owner_name"] = "이받음"; r["addr"] = "부산시 2";
            r["upte"] = "서비스"; r["jongmok"] = "소프트웨어"; r["mng_name"] = "박담당"; r["mng_tel"] = "02-123-4567"; r["mng_email"] = "buyer@example.com";
            r["consignor_regist_no"] = "111-22-33333"; r["consignor_firm_name"] = "위탁상사"; r["consignor_owner_name"] = "최위탁"; r["consignor_addr"] = "대구시 3";
            // consign_yn follows surtaxGubn: "4" or "5" gives "Y", anything else gives "N".
            r["consign_yn"] = surtaxGubn == "4" || surtaxGubn == "5" ? "Y" : "N";
            r["svc_amt"] = 150000.0000m; r["tax_amt"] = 15000m; r["tot_amt"] = 165000m; r["cash_amt"] = 65000m; r["credit_amt"] = 100000m;
            // The cheque and bill payments are null, so the round trip expects just the cash and
            // credit entries.
            r["check_amt"] = DBNull.Value; r["bill_amt"] = DBNull.Value;
            t.Rows.Add(r);
            return r;
        }

        // doclstslv 행들
        private static DataRow[] Lines()
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "month", "day", "item", "detail", "rmk" }) t.Columns.Add(c, typeof(string));
            foreach (string c in new[] { "quantity", "price", "svc_amt", "tax_amt" }) t.Columns.Add(c, typeof(decimal));
            // The month is zero-padded here, but the day is not, and the price carries decimals;
            // the test expects "20240305" and "50000".
            t.Rows.Add("03", "5", "모니터", "27인치", "", 2m, 50000.00m, 100000m, 10000m);
            // The price is null and the quantity is fractional, so UnitAmount must come back empty
            // and the quantity as "1.5".
            t.Rows.Add("3", "15", "키보드", "", "교환분", 1.5m, DBNull.Value, 50000m, 5000m);
            // Select() with no filter returns all rows in insertion order, which the line
            // assertions rely on.
            return t.Select();
        }

        private static TaxInvoiceXml RoundTrip(DataRow master)
        {
            // The issue time is fixed so the built document is the same on every run.
            string xml = new clsMakeTaxInvoice(IssueId, master, Lines(), new DateTime(2024, 3, 16, 9, 30, 0)).MakeTaxInvoiceXml().OuterXml;
            return new TaxInvoiceXml(xml);
        }

        [Fact]
        public void MadeXml_ReadsBackSamePartiesAmountsAndLines()
        {
            // The provider number is given with hyphens and the buyer number without, so both
            // forms are checked to read back as bare digits.
            TaxInvoiceXml x = RoundTrip(Master("123-45-67890", "2208123456"));
            TaxInvoiceXml.TradeSettlementInfo s = x.TaxInvoiceTradeSettlement;

            Assert.Equal(IssueId, x.ExchangedDocument.ID);
            // With surtaxGubn "1" and no modcause, the type code is "0101" and the amendment code
            // is empty.
            Assert.Equal("0101", x.TaxInvoiceDocument.TypeCode);
            Assert.Equal("01", x.TaxInvoiceDocument.PurposeCode);
            Assert.Equal("", x.TaxInvoiceDocument.AmendmentCode);

            Assert.Equal("1234567890", s.InvoicerParty.ID);
            Assert.Equal("(주)공급", s.InvoicerParty.NameText);
            Assert.Equal("김공급", s.InvoicerParty.SpecifiedPerson.NameText);
            Assert.Equal("서울시 중구 1", s.InvoicerParty.SpecifiedAddress.LineOneText);
            Assert.Equal("도소매", s.InvoicerParty.TypeCode);
            Assert.Equal("전자", s.InvoicerParty.ClassificationCode);
            Assert.Equal("0001", s.InvoicerParty.SpecifiedOrganization.TaxRegistrationID);

            Assert.Equal("2208123456", s.InvoiceeParty.ID);
            Assert.Equal("받는상사", s.InvoiceeParty.NameText);
            Assert.Equal("이받음", s.InvoiceeParty.SpecifiedPerson.NameText);
            Assert.Equal("부산시 2", s.InvoiceeParty.SpecifiedAddress.LineOneText);
            Assert.Equal("서비스", s.InvoiceeParty.TypeCode);
            Assert.Equal("소프트웨어", s.InvoiceeParty.ClassificationCode);
            Assert.Equal("박담당", s.InvoiceeParty.DefinedContact.PersonNameText);
            Assert.Equal("02-123-4567", s.InvoiceeParty.DefinedContact.TelephoneCommunication);
            Assert.Equal("buyer@example.com", s.InvoiceeParty.DefinedContact.URICommunication);

            Assert.Equal("150000", s.SpecifiedMonetarySummation.ChargeTotalAmount);
            Assert.Equal("15000", s.SpecifiedMonetarySummation.TaxTotalAmount);
            Assert.Equal("165000", s.SpecifiedMonetarySummation.GrandTotalAmount);
            // Only non-null payment amounts become payment entries: cash 65000 gives code "10" and
            // credit 100000 gives code "40", two entries in all.
            Assert.Equal(2, s.SpecifiedPaymentMeans.Count);
            Assert.Equal("10", s.SpecifiedPaymentMeans[0].TypeCode);
            Assert.Equal("65000", s.SpecifiedPaymentMeans[0].PaidAmount);
            Assert.Equal("40", s.SpecifiedPaymentMeans[1].TypeCode);
            Assert.Equal("100000", s.SpecifiedPaymentMeans[1].PaidAmount);

            Assert.Equal(2, x.TaxInvoiceTradeLineItem.Count);
            TaxInvoiceXml.TradeLineItemInfo l1 = x.TaxInvoiceTradeLineItem[0];
            // The date is built as year 2024 plus the two-digit month and day, so "03" and "5"
            // become "20240305". An empty remark gives an empty Description.
            Assert.Equal(new[] { "20240305", "모니터", "27인치", "2", "50000", "100000", "10000", "" },
                new[] { l1.PurchaseExpiryDateTime, l1.NameText, l1.InformationText, l1.ChargeableUnitQuantity, l1.UnitAmount, l1.InvoiceAmount, l1.CalculatedAmount, l1.Description });
            TaxInvoiceXml.TradeLineItemInfo l2 = x.TaxInvoiceTradeLineItem[1];
            Assert.Equal(new[] { "20240315", "키보드", "", "1.5", "", "50000", "5000", "교환분" },
                new[] { l2.PurchaseExpiryDateTime, l2.NameText, l2.InformationText, l2.ChargeableUnitQuantity, l2.UnitAmount, l2.InvoiceAmount, l2.CalculatedAmount, l2.Description });
        }

        [Fact]
        public void ModifiedConsignment_PutsConsignorAsInvoicerAndAmendmentCode()
        {
            // surtaxGubn "5" sets consign_yn to "Y" and modcause "1" adds an original issue id, so
            // this case covers both the amended and the consignment paths.
            TaxInvoiceXml x = RoundTrip(Master("123-45-67890", "2208123456", surtaxGubn: "5", modcause: "1"));

            Assert.Equal("0203", x.TaxInvoiceDocument.TypeCode);
            Assert.Equal("01", x.TaxInvoiceDocument.AmendmentCode);
            // With consignment, the invoicer comes from the consignor columns, with the hyphens of
            // "111-22-33333" removed.
            Assert.Equal("1112233333", x.TaxInvoiceTradeSettlement.InvoicerParty.ID);
            Assert.Equal("위탁상사", x.TaxInvoiceTradeSettlement.InvoicerParty.NameText);
        }

        [Theory]
        [InlineData("12-345", "2208123456", "공급자 사업자번호 형식이 올바르지 않습니다.")]
        [InlineData("123-45-67890", "22081234", "공급받는자 사업자번호 또는 주민번호 형식이 올바르지 않습니다.")]
        public void InsertMail_RefusesMalformedBusinessNumber(string invoicerNo, string invoiceeNo, string message)
        {
            // The current time is enough here, because only the validation message is asserted.
            string xml = new clsMakeTaxInvoice(IssueId, Master(invoicerNo, invoiceeNo), Lines(), DateTime.Now).MakeTaxInvoiceXml().OuterXml;
            // The 22 string arguments of clsDocument are all empty; the test depends only on the
            // number checks in Insert_Mail.
            string[] s = new string[22];
            for (int i = 0; i < s.Length; i++) s[i] = "";

            // 형식 검사가 DB 연결보다 먼저이므로 열지 않은 연결로 충분하다
            clsDocument document = new clsDocument(new SqlConnection(), s[0], s[1], s[2], s[3], s[4], s[5], s[6], s[7], s[8], s[9],
                s[10], s[11], s[12], s[13], s[14], s[15], s[16], s[17], s[18], s[19], s[20], s[21]);

            // Assert.Throws matches the exact type, so Insert_Mail must throw a plain Exception
            // and not a subclass.
            Exception ex = Assert.Throws<Exception>(() => document.Insert_Mail("000001", xml));
            Assert.Equal(message, ex.Message);
        }
    }
}
