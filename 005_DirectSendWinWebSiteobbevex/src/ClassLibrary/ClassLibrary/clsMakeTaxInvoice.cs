/*
 * Builds a tax invoice XmlDocument from one master DataRow and an array of item rows, using the
 * element paths that TaxInvoiceXml reads back. The constructor only stores its inputs.
 * MakeTaxInvoiceXml creates a fresh document in m_xDoc on each call, then writes
 * ExchangedDocument, TaxInvoiceDocument, the settlement with parties, payments and totals, and one
 * line item per item row. Every element is created through CreateElement in the NTS_NAMESPACE
 * namespace from m_xDoc, so the append helpers need MakeTaxInvoiceXml to have created that
 * document first. Column reads go through GetValue, which turns missing columns and DB nulls into
 * empty strings. AppendTextIfExists leaves out elements whose value ends up empty, while
 * AppendText writes them even when empty.
 */
using System;
using System.Data;
using System.Globalization;
using System.Xml;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// -------------------------------------------------------------------
    /// <summary>
    /// 국세청 표준 전자세금계산서 XML 생성 클래스
    /// 문서 마스터(doclstmst + consignorinfo) 한 건과 품목(doclstslv) 목록으로
    /// TaxInvoice 문서를 만든다. 요소 이름은 TaxInvoiceXml 이 읽는 이름과 같다.
    /// </summary>
    /// -------------------------------------------------------------------
    public class clsMakeTaxInvoice
    {
        //국세청 표준 네임스페이스
        private const string NTS_NAMESPACE = "urn:kr:or:kec:standard:Tax:ReusableAggregateBusinessInformationEntitySchemaModule:1:0";

        //기본변수
        private string m_sIssueId;
        /// <summary>
        /// This single row holds both document and party columns. Null is accepted here but
        /// rejected when the XML is built.
        /// </summary>
        private DataRow m_drMaster;
        /// <summary>
        /// Never null after construction: a null array becomes an empty one, so the line item loop
        /// runs zero times.
        /// </summary>
        private DataRow[] m_drSub;
        private DateTime m_dtIssueDate;

        /// <summary>
        /// Replaced by each MakeTaxInvoiceXml call and returned to the caller; CreateElement
        /// depends on it.
        /// </summary>
        private XmlDocument m_xDoc;

        /// -------------------------------------------------------------------
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="sIssueId">국세청 승인번호</param>
        /// <param name="drMaster">문서 마스터 정보 (doclstmst + consignorinfo)</param>
        /// <param name="drSub">품목 정보 (doclstslv)</param>
        /// <param name="issueDate">발행일시</param>
        /// -------------------------------------------------------------------
        public clsMakeTaxInvoice(string sIssueId, DataRow drMaster, DataRow[] drSub, DateTime issueDate)
        {
            // The trimmed issue ID is written twice, as ExchangedDocument/ID and as
            // TaxInvoiceDocument/IssueID.
            m_sIssueId = (sIssueId ?? "").Trim();
            m_drMaster = drMaster;
            m_drSub = drSub ?? new DataRow[0];
            m_dtIssueDate = issueDate;
        }

        #region xml 생성

        /// -------------------------------------------------------------------
        /// <summary>
        /// 전자세금계산서 XML 을 생성한다.
        /// </summary>
        /// -------------------------------------------------------------------
        public XmlDocument MakeTaxInvoiceXml()
        {
            if (m_drMaster == null)
            {
                throw new Exception("세금계산서 문서 정보가 없습니다.");
            }

            m_xDoc = new XmlDocument();
            // The declaration is appended before the root so it is the first node of the document.
            m_xDoc.AppendChild(m_xDoc.CreateXmlDeclaration("1.0", "utf-8", null));

            XmlElement xRoot = CreateElement("TaxInvoice");
            m_xDoc.AppendChild(xRoot);

            bool bModify = IsModify();
            bool bConsign = IsConsign();
            // For doc_gubn "2" every tax amount is left out, both the summation's TaxTotalAmount
            // and each item's TotalTax.
            bool bTaxFree = GetMaster("doc_gubn") == "2";   // 계산서는 세액이 없다
            // Keeps digits only, so a value written as yyyy-MM-dd becomes yyyyMMdd. This string is
            // also the base for each item's purchase date.
            string sDpDate = GetDigits(GetMaster("dp_date"));

            #region ExchangedDocument (관리번호 = 승인번호, 발행일시)
            XmlElement xExchanged = AppendElement(xRoot, "ExchangedDocument");
            AppendText(xExchanged, "ID", m_sIssueId);
            // The issue time passed to the constructor is formatted with the invariant culture so
            // the digits do not depend on the server locale. The document date below comes from
            // dp_date instead.
            AppendText(xExchanged, "IssueDateTime", m_dtIssueDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            #endregion

            #region TaxInvoiceDocument (승인번호, 종류, 비고, 작성일자, 수정사유, 영수/청구)
            XmlElement xDocument = AppendElement(xRoot, "TaxInvoiceDocument");
            AppendText(xDocument, "IssueID", m_sIssueId);
            AppendText(xDocument, "TypeCode", GetTypeCode(bModify));
            AppendTextIfExists(xDocument, "DescriptionText", GetMaster("remark"));
            AppendText(xDocument, "IssueDateTime", sDpDate);
            if (bModify)
            {
                // modcause_gubn is left-padded to two digits, so "1" becomes "01". It is written
                // only for an amended invoice, which IsModify decides from the same column.
                AppendText(xDocument, "AmendmentStatusCode", GetMaster("modcause_gubn").PadLeft(2, '0'));
            }
            // ask_gubn "1" maps to "01", and any other value, including empty, maps to "02".
            AppendText(xDocument, "PurposeCode", GetMaster("ask_gubn") == "1" ? "01" : "02");
            if (bModify)
            {
                // The original issue ID is written only for an amended invoice, and only when
                // org_issue_id is not empty.
                AppendTextIfExists(xDocument, "OriginalIssueID", GetMaster("org_issue_id"));
            }
            #endregion

            #region TaxInvoiceTradeSettlement (공급자, 공급받는자, 수탁자, 결제방법, 합계)
            XmlElement xSettlement = AppendElement(xRoot, "TaxInvoiceTradeSettlement");

            if (bConsign)
            {
                //위수탁 : 공급자란에 위탁자, 수탁자란에 발행자(provider)
                bool bSecond = GetMaster("consignor_mng_selgubn") == "2";
                // The consignor's columns fill InvoicerParty, with consignor_mng_selgubn "2"
                // selecting the consignor's second contact columns. The provider_ columns then
                // fill BrokerParty without a contact.
                AppendParty(xSettlement, "InvoicerParty", "DefinedContact", "consignor_", "consignor_mng_", bSecond);
                AppendParty(xSettlement, "InvoiceeParty", "PrimaryDefinedContact", "", "mng_", GetMaster("mng_selgubn") == "2");
                AppendParty(xSettlement, "BrokerParty", "DefinedContact", "provider_", null, false);
            }
            else
            {
                AppendParty(xSettlement, "InvoicerParty", "DefinedContact", "provider_", null, false);
                // The invoicee always uses the unprefixed columns and the mng_ contact columns,
                // and mng_selgubn "2" picks the …2 set.
                AppendParty(xSettlement, "InvoiceeParty", "PrimaryDefinedContact", "", "mng_", GetMaster("mng_selgubn") == "2");
            }

            //결제방법별 금액 (10:현금, 20:수표, 30:어음, 40:외상미수금)
            AppendPaymentMeans(xSettlement, "10", GetMaster("cash_amt"));
            // Each payment kind is written only when its amount parses as a number. A zero is
            // still written as "0", while empty or non-numeric amounts are skipped.
            AppendPaymentMeans(xSettlement, "20", GetMaster("check_amt"));
            AppendPaymentMeans(xSettlement, "30", GetMaster("bill_amt"));
            AppendPaymentMeans(xSettlement, "40", GetMaster("credit_amt"));

            string sSvcAmt = FormatNumber(GetMaster("svc_amt"));
            // For doc_gubn "2" sTaxAmt stays empty. That drops TaxTotalAmount and counts as zero
            // in the fallback total.
            string sTaxAmt = bTaxFree ? "" : FormatNumber(GetMaster("tax_amt"));
            string sTotAmt = FormatNumber(GetMaster("tot_amt"));
            if (sTotAmt == "")
            {
                // When tot_amt is missing or non-numeric, the total is svc_amt plus tax_amt, so
                // 100000 + 10000 gives "110000". ParseNumber turns an empty string into 0, so
                // GrandTotalAmount is never empty.
                sTotAmt = FormatNumber((ParseNumber(sSvcAmt) + ParseNumber(sTaxAmt)).ToString(CultureInfo.InvariantCulture));
            }

            XmlElement xSummation = AppendElement(xSettlement, "SpecifiedMonetarySummation");
            // ChargeTotalAmount is always written, as "0" when svc_amt is empty or non-numeric.
            AppendText(xSummation, "ChargeTotalAmount", sSvcAmt == "" ? "0" : sSvcAmt);
            AppendTextIfExists(xSummation, "TaxTotalAmount", sTaxAmt);
            AppendText(xSummation, "GrandTotalAmount", sTotAmt);
            #endregion

            #region TaxInvoiceTradeLineItem (품목)
            for (int iLoop = 0; iLoop < m_drSub.Length; iLoop++)
            {
                DataRow drItem = m_drSub[iLoop];
                XmlElement xItem = AppendElement(xRoot, "TaxInvoiceTradeLineItem");

                // SequenceNumeric counts from 1 in array order; it is not read from any column.
                AppendText(xItem, "SequenceNumeric", (iLoop + 1).ToString(CultureInfo.InvariantCulture));
                AppendTextIfExists(xItem, "DescriptionText", GetValue(drItem, "rmk"));
                string sItemAmt = FormatNumber(GetValue(drItem, "svc_amt"));
                // InvoiceAmount is always written, falling back to "0". Remark, quantity, spec and
                // name are omitted when empty.
                AppendText(xItem, "InvoiceAmount", sItemAmt == "" ? "0" : sItemAmt);
                AppendTextIfExists(xItem, "ChargeableUnitQuantity", FormatNumber(GetValue(drItem, "quantity")));
                AppendTextIfExists(xItem, "InformationText", GetValue(drItem, "detail"));
                AppendTextIfExists(xItem, "NameText", GetValue(drItem, "item"));
                AppendText(xItem, "PurchaseExpiryDateTime", GetPurchaseDate(sDpDate, drItem));

                if (!bTaxFree)
                {
                    string sItemTax = FormatNumber(GetValue(drItem, "tax_amt"));
                    if (sItemTax != "")
                    {
                        // Item tax is nested as TotalTax/CalculatedAmount, the path TaxInvoiceXml
                        // reads. It is left out for doc_gubn "2" or when tax_amt is not numeric.
                        AppendText(AppendElement(xItem, "TotalTax"), "CalculatedAmount", sItemTax);
                    }
                }

                string sPrice = FormatNumber(GetValue(drItem, "price"));
                if (sPrice != "")
                {
                    // UnitPrice/UnitAmount is written only when price parses as a number.
                    AppendText(AppendElement(xItem, "UnitPrice"), "UnitAmount", sPrice);
                }
            }
            #endregion

            return m_xDoc;
        }

        #endregion

        #region 당사자 정보

        /// -------------------------------------------------------------------
        /// <summary>
        /// 공급자/공급받는자/수탁자 노드를 만든다.
        /// </summary>
        /// <param name="sPrefix">사업자 컬럼 접두어 (provider_, consignor_, "")</param>
        /// <param name="sMngPrefix">담당자 컬럼 접두어 (null 이면 담당자 없음)</param>
        /// <param name="bSecondMng">두번째 담당자(…2) 사용 여부</param>
        /// -------------------------------------------------------------------
        private void AppendParty(XmlElement xParent, string sPartyName, string sContactName, string sPrefix, string sMngPrefix, bool bSecondMng)
        {
            XmlElement xParty = AppendElement(xParent, sPartyName);

            // Only digits are kept, so "123-45-67890" becomes "1234567890". The digit count also
            // decides the invoicee's BusinessTypeCode below.
            string sRegistNo = GetDigits(GetMaster(sPrefix + "regist_no"));
            AppendText(xParty, "ID", sRegistNo);
            AppendTextIfExists(xParty, "TypeCode", GetMaster(sPrefix + "upte"));
            // NameText is written even when empty, while TypeCode and ClassificationCode are
            // omitted when empty.
            AppendText(xParty, "NameText", GetMaster(sPrefix + "firm_name"));
            AppendTextIfExists(xParty, "ClassificationCode", GetMaster(sPrefix + "jongmok"));

            //종사업장번호, 공급받는자는 등록번호 구분 (01:사업자등록번호, 02:주민등록번호)
            string sJongMngNo = GetMaster(sPrefix + "jong_mng_no");
            string sBizTypeCode = "";
            if (sPartyName == "InvoiceeParty")
            {
                // A 13-digit number becomes code "02" and any other length becomes "01". Since
                // this code is never empty for the invoicee, its SpecifiedOrganization is always
                // written.
                sBizTypeCode = sRegistNo.Length == 13 ? "02" : "01";
            }
            if (sJongMngNo != "" || sBizTypeCode != "")
            {
                XmlElement xOrg = AppendElement(xParty, "SpecifiedOrganization");
                AppendTextIfExists(xOrg, "TaxRegistrationID", sJongMngNo);
                AppendTextIfExists(xOrg, "BusinessTypeCode", sBizTypeCode);
            }

            // SpecifiedPerson is always written, with an empty NameText when owner_name is
            // missing.
            AppendText(AppendElement(xParty, "SpecifiedPerson"), "NameText", GetMaster(sPrefix + "owner_name"));

            // A null contact prefix, used for BrokerParty and the provider invoicer, means no
            // contact element at all.
            if (sMngPrefix != null)
            {
                // bSecondMng appends "2" to every contact column name, as in mng_name2 and
                // mng_tel2. An empty tel falls back to htel from the same set.
                string sSuffix = bSecondMng ? "2" : "";
                string sMngName = GetMaster(sMngPrefix + "name" + sSuffix);
                string sMngTel = GetMaster(sMngPrefix + "tel" + sSuffix);
                if (sMngTel == "")
                {
                    sMngTel = GetMaster(sMngPrefix + "htel" + sSuffix);
                }
                string sMngEmail = GetMaster(sMngPrefix + "email" + sSuffix);

                // The contact element is written only when at least one of name, phone or e-mail
                // is present. Its element name comes from the caller.
                if (sMngName != "" || sMngTel != "" || sMngEmail != "")
                {
                    XmlElement xContact = AppendElement(xParty, sContactName);
                    AppendTextIfExists(xContact, "PersonNameText", sMngName);
                    AppendTextIfExists(xContact, "TelephoneCommunication", sMngTel);
                    AppendTextIfExists(xContact, "URICommunication", sMngEmail);
                }
            }

            string sAddr = GetMaster(sPrefix + "addr");
            if (sAddr != "")
            {
                // The address element is written only when addr is not empty.
                AppendText(AppendElement(xParty, "SpecifiedAddress"), "LineOneText", sAddr);
            }
        }

        /// -------------------------------------------------------------------
        /// <summary>
        /// 결제방법별 금액 노드 (금액이 없으면 만들지 않음)
        /// </summary>
        /// -------------------------------------------------------------------
        private void AppendPaymentMeans(XmlElement xParent, string sTypeCode, string sAmount)
        {
            // Amounts go through FormatNumber, so "30000.0000" is written as "30000", and empty or
            // non-numeric text adds nothing.
            string sPaidAmount = FormatNumber(sAmount);
            if (sPaidAmount == "")
            {
                return;
            }

            XmlElement xPayment = AppendElement(xParent, "SpecifiedPaymentMeans");
            AppendText(xPayment, "TypeCode", sTypeCode);
            AppendText(xPayment, "PaidAmount", sPaidAmount);
        }

        #endregion

        #region 코드 변환

        // 수정세금계산서 여부 (수정사유가 있으면 수정)
        private bool IsModify()
        {
            string sModCause = GetMaster("modcause_gubn");
            // An empty value, or one made only of zeros such as "0" or "00", counts as not
            // amended. A value such as "1" or "01" counts as amended.
            return sModCause != "" && sModCause.Trim('0') != "";
        }

        // 위수탁 여부 (조회 쿼리의 consign_yn : surtax_gubn 4 영세율 위수탁, 5 일반 위수탁)
        private bool IsConsign()
        {
            string sSurTaxGubn = GetMaster("surtax_gubn");
            // surtax_gubn "4" or "5" switches the invoicer side to the consignor and adds
            // BrokerParty.
            return sSurTaxGubn == "4" || sSurTaxGubn == "5";
        }

        /// -------------------------------------------------------------------
        /// <summary>
        /// 국세청 세금계산서 종류코드 (4자리)
        /// 앞 2자리 : 01 세금계산서, 02 수정세금계산서, 03 계산서, 04 수정계산서
        /// 뒤 2자리 : 01 일반, 02 영세율, 03 위수탁, 05 영세율위수탁
        /// </summary>
        /// -------------------------------------------------------------------
        private string GetTypeCode(bool bModify)
        {
            string sSurTaxGubn = GetMaster("surtax_gubn");

            // For doc_gubn "2" the prefix is 03, or 04 when amended. The suffix is 03 for
            // surtax_gubn 4 or 5, and 01 otherwise.
            if (GetMaster("doc_gubn") == "2")
            {
                return (bModify ? "04" : "03") + (sSurTaxGubn == "4" || sSurTaxGubn == "5" ? "03" : "01");
            }

            string sKind;
            // The mapping is 2→02, 4→05, 5→03, and anything else →01. For example, an amended
            // document with surtax_gubn "4" gives "0205".
            switch (sSurTaxGubn)
            {
                case "2": sKind = "02"; break;
                case "4": sKind = "05"; break;
                case "5": sKind = "03"; break;
                default: sKind = "01"; break;
            }

            return (bModify ? "02" : "01") + sKind;
        }

        // 품목 공급일자 (yyyyMMdd) : 작성년도 + 품목의 월/일, 없으면 작성일자
        private string GetPurchaseDate(string sDpDate, DataRow drItem)
        {
            string sMonth = GetDigits(GetValue(drItem, "month"));
            string sDay = GetDigits(GetValue(drItem, "day"));

            // A document date shorter than eight digits, or an item without month or day, falls
            // back to sDpDate unchanged.
            if (sDpDate.Length < 8 || sMonth == "" || sDay == "")
            {
                return sDpDate;
            }

            // For month "3" and day "7", the result is the first four digits of sDpDate followed
            // by "0307".
            return sDpDate.Substring(0, 4) + sMonth.PadLeft(2, '0') + sDay.PadLeft(2, '0');
        }

        #endregion

        #region 공통 함수

        private string GetMaster(string sColumn)
        {
            return GetValue(m_drMaster, sColumn);
        }

        // 컬럼이 없거나 NULL 이면 빈 문자열
        private static string GetValue(DataRow dr, string sColumn)
        {
            // A column missing from the row's table yields an empty string instead of the
            // ArgumentException the indexer would throw. A null row also yields an empty string.
            if (dr == null || !dr.Table.Columns.Contains(sColumn) || dr[sColumn] == DBNull.Value)
            {
                return "";
            }

            return dr[sColumn].ToString().Trim();
        }

        // 숫자만 남김 (사업자번호, 날짜)
        private static string GetDigits(string sValue)
        {
            // Every non-digit character is dropped. char.IsDigit also accepts non-ASCII decimal
            // digits.
            char[] aChars = Array.FindAll(sValue.ToCharArray(), char.IsDigit);
            return new string(aChars);
        }

        private static decimal ParseNumber(string sValue)
        {
            decimal dValue;
            // Commas are removed before parsing, so "1,000" gives 1000. Empty or unparsable text
            // gives 0.
            return decimal.TryParse(sValue.Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out dValue) ? dValue : 0m;
        }

        // DB 숫자값(100000.0000)을 표준 형식(100000)으로, 숫자가 아니면 빈 문자열
        private static string FormatNumber(string sValue)
        {
            decimal dValue;
            // Returns an empty string for empty or non-numeric text, and callers use that result
            // to decide whether to write an element.
            if (!decimal.TryParse(sValue.Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out dValue))
            {
                return "";
            }

            // The format drops trailing zeros and rounds to at most six decimals, so "100000.0000"
            // becomes "100000" and "1.5000" becomes "1.5".
            return dValue.ToString("0.######", CultureInfo.InvariantCulture);
        }

        private XmlElement CreateElement(string sName)
        {
            // Every element, children included, gets the same namespace, so a single default
            // namespace declaration on the root covers them when the document is serialized.
            return m_xDoc.CreateElement(sName, NTS_NAMESPACE);
        }

        private XmlElement AppendElement(XmlElement xParent, string sName)
        {
            XmlElement xElement = CreateElement(sName);
            xParent.AppendChild(xElement);
            return xElement;
        }

        private void AppendText(XmlElement xParent, string sName, string sValue)
        {
            AppendElement(xParent, sName).InnerText = sValue ?? "";
        }

        private void AppendTextIfExists(XmlElement xParent, string sName, string sValue)
        {
            // Only null or empty values are skipped. Values that come from GetValue are already
            // trimmed.
            if (!string.IsNullOrEmpty(sValue))
            {
                AppendText(xParent, sName, sValue);
            }
        }

        #endregion
    }
}
