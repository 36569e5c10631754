/*
 * Parses a tax invoice XML string into a tree of nested info objects whose get-only properties are
 * all strings. The constructor loads the text and finds the TaxInvoice root element. It then hands
 * child nodes to each nested class's constructor. That constructor reads its own values through
 * GetText and passes deeper children on through FindChild. Every lookup compares local names only
 * and looks one level down, so namespace prefixes are ignored. A missing element yields an empty
 * string, or an info object whose properties are all empty, never null. Repeated elements, which
 * are line items and payment means, become lists in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// -------------------------------------------------------------------
    /// <summary>
    /// 국세청 표준 전자세금계산서 XML 읽기 클래스
    /// 요소는 local name 으로 찾으므로 네임스페이스 접두어와 무관하다.
    /// 값은 모두 문자열이며, 요소가 없으면 빈 문자열("")이다.
    /// </summary>
    /// -------------------------------------------------------------------
    public class TaxInvoiceXml
    {
        /// <summary>교환문서 (ID : 국세청 승인번호)</summary>
        public ExchangedDocumentInfo ExchangedDocument { get; }

        /// <summary>세금계산서 문서 (종류, 영수/청구, 수정사유)</summary>
        public TaxInvoiceDocumentInfo TaxInvoiceDocument { get; }

        /// <summary>거래 정산 (공급자, 공급받는자, 결제방법, 합계)</summary>
        public TradeSettlementInfo TaxInvoiceTradeSettlement { get; }

        /// <summary>품목 목록</summary>
        public List<TradeLineItemInfo> TaxInvoiceTradeLineItem { get; }

        /// -------------------------------------------------------------------
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="xml">전자세금계산서 XML 문자열</param>
        /// -------------------------------------------------------------------
        public TaxInvoiceXml(string xml)
        {
            XmlDocument xDoc = new XmlDocument();
            // Null input becomes an empty string, which LoadXml rejects with an XmlException.
            // Surrounding whitespace and a leading U+FEFF byte order mark are removed because
            // LoadXml fails when the text starts with that character.
            xDoc.LoadXml((xml ?? "").Trim().TrimStart('\uFEFF'));

            XmlNode xRoot = xDoc.DocumentElement;
            // When the document element is not TaxInvoice, as when the invoice sits inside some
            // outer element, the first TaxInvoice element anywhere in the tree is used instead.
            // The XPath matches on local-name(), so no namespace manager is needed.
            if (xRoot.LocalName != "TaxInvoice")
            {
                xRoot = xDoc.SelectSingleNode("//*[local-name()='TaxInvoice']");
            }
            // SelectSingleNode returns null when nothing matches, and that is the only way to
            // reach this throw. A root that is already TaxInvoice skips the search.
            if (xRoot == null)
            {
                throw new Exception("전자세금계산서(TaxInvoice) XML 이 아닙니다.");
            }

            // Each section is built even when its element is absent. FindChild then returns null,
            // and the nested constructor fills every property with an empty string, so these
            // properties never need a null check.
            ExchangedDocument = new ExchangedDocumentInfo(FindChild(xRoot, "ExchangedDocument"));
            TaxInvoiceDocument = new TaxInvoiceDocumentInfo(FindChild(xRoot, "TaxInvoiceDocument"));
            TaxInvoiceTradeSettlement = new TradeSettlementInfo(FindChild(xRoot, "TaxInvoiceTradeSettlement"));

            TaxInvoiceTradeLineItem = new List<TradeLineItemInfo>();
            // Only direct children of the root are collected, in document order. A document with
            // no line items gives an empty list, not null.
            foreach (XmlNode xItem in FindChildren(xRoot, "TaxInvoiceTradeLineItem"))
            {
                TaxInvoiceTradeLineItem.Add(new TradeLineItemInfo(xItem));
            }
        }

        #region 노드 정보 클래스

        /// <summary>ExchangedDocument</summary>
        public class ExchangedDocumentInfo
        {
            public string ID { get; }

            internal ExchangedDocumentInfo(XmlNode xNode)
            {
                // xNode may be null when ExchangedDocument is missing; ID is then an empty string.
                ID = GetText(xNode, "ID");
            }
        }

        /// <summary>TaxInvoiceDocument</summary>
        public class TaxInvoiceDocumentInfo
        {
            /// <summary>세금계산서 종류 (4자리)</summary>
            public string TypeCode { get; }
            /// <summary>영수(01)/청구(02)</summary>
            public string PurposeCode { get; }
            /// <summary>수정사유 (AmendmentStatusCode, 2자리)</summary>
            public string AmendmentCode { get; }

            internal TaxInvoiceDocumentInfo(XmlNode xNode)
            {
                TypeCode = GetText(xNode, "TypeCode");
                PurposeCode = GetText(xNode, "PurposeCode");
                AmendmentCode = GetText(xNode, "AmendmentStatusCode");
                // AmendmentStatusCode is read first. AmendmentCode supplies the value only when
                // that element is missing or blank after trimming, so a document that has both
                // uses AmendmentStatusCode.
                if (AmendmentCode == "")
                {
                    AmendmentCode = GetText(xNode, "AmendmentCode");
                }
            }
        }

        /// <summary>TaxInvoiceTradeSettlement</summary>
        public class TradeSettlementInfo
        {
            /// <summary>공급자</summary>
            public PartyInfo InvoicerParty { get; }
            /// <summary>공급받는자</summary>
            public PartyInfo InvoiceeParty { get; }
            /// <summary>결제방법별 금액 (10:현금, 20:수표, 30:어음, 40:외상미수금)</summary>
            public List<PaymentMeansInfo> SpecifiedPaymentMeans { get; }
            /// <summary>합계 (공급가액, 세액, 총금액)</summary>
            public MonetarySummationInfo SpecifiedMonetarySummation { get; }

            internal TradeSettlementInfo(XmlNode xNode)
            {
                InvoicerParty = new PartyInfo(FindChild(xNode, "InvoicerParty"));
                // The invoicer and the invoicee are parsed the same way; only their element names
                // differ.
                InvoiceeParty = new PartyInfo(FindChild(xNode, "InvoiceeParty"));

                SpecifiedPaymentMeans = new List<PaymentMeansInfo>();
                // Each SpecifiedPaymentMeans child becomes one entry. For example, a document
                // listing cash and credit yields two entries in document order, and a document
                // with none yields an empty list.
                foreach (XmlNode xPayment in FindChildren(xNode, "SpecifiedPaymentMeans"))
                {
                    SpecifiedPaymentMeans.Add(new PaymentMeansInfo(xPayment));
                }

                SpecifiedMonetarySummation = new MonetarySummationInfo(FindChild(xNode, "SpecifiedMonetarySummation"));
            }
        }

        /// <summary>InvoicerParty / InvoiceeParty</summary>
        public class PartyInfo
        {
            /// <summary>등록번호</summary>
            public string ID { get; }
            /// <summary>상호</summary>
            public string NameText { get; }
            /// <summary>업태</summary>
            public string TypeCode { get; }
            /// <summary>종목</summary>
            public string ClassificationCode { get; }
            /// <summary>종사업장번호</summary>
            public OrganizationInfo SpecifiedOrganization { get; }
            /// <summary>대표자</summary>
            public PersonInfo SpecifiedPerson { get; }
            /// <summary>주소</summary>
            public AddressInfo SpecifiedAddress { get; }
            /// <summary>담당자 (공급받는자는 PrimaryDefinedContact)</summary>
            public ContactInfo DefinedContact { get; }

            internal PartyInfo(XmlNode xNode)
            {
                ID = GetText(xNode, "ID");
                NameText = GetText(xNode, "NameText");
                TypeCode = GetText(xNode, "TypeCode");
                ClassificationCode = GetText(xNode, "ClassificationCode");
                SpecifiedOrganization = new OrganizationInfo(FindChild(xNode, "SpecifiedOrganization"));
                SpecifiedPerson = new PersonInfo(FindChild(xNode, "SpecifiedPerson"));
                SpecifiedAddress = new AddressInfo(FindChild(xNode, "SpecifiedAddress"));
                // The invoicee writes its contact under PrimaryDefinedContact, so DefinedContact
                // is tried first and the other name is the fallback. When neither exists,
                // ContactInfo gets null and all its properties are empty.
                DefinedContact = new ContactInfo(FindChild(xNode, "DefinedContact") ?? FindChild(xNode, "PrimaryDefinedContact"));
            }
        }

        /// <summary>SpecifiedOrganization</summary>
        public class OrganizationInfo
        {
            public string TaxRegistrationID { get; }

            internal OrganizationInfo(XmlNode xNode)
            {
                // When SpecifiedOrganization is absent, xNode is null and TaxRegistrationID is an
                // empty string. The same holds for the person and address classes below.
                TaxRegistrationID = GetText(xNode, "TaxRegistrationID");
            }
        }

        /// <summary>SpecifiedPerson</summary>
        public class PersonInfo
        {
            public string NameText { get; }

            internal PersonInfo(XmlNode xNode)
            {
                NameText = GetText(xNode, "NameText");
            }
        }

        /// <summary>SpecifiedAddress</summary>
        public class AddressInfo
        {
            public string LineOneText { get; }

            internal AddressInfo(XmlNode xNode)
            {
                LineOneText = GetText(xNode, "LineOneText");
            }
        }

        /// <summary>DefinedContact</summary>
        public class ContactInfo
        {
            public string PersonNameText { get; }
            public string TelephoneCommunication { get; }
            public string URICommunication { get; }

            internal ContactInfo(XmlNode xNode)
            {
                PersonNameText = GetText(xNode, "PersonNameText");
                TelephoneCommunication = GetText(xNode, "TelephoneCommunication");
                // Each contact value is read separately, so a contact with only an e-mail has
                // empty name and telephone strings.
                URICommunication = GetText(xNode, "URICommunication");
            }
        }

        /// <summary>SpecifiedPaymentMeans</summary>
        public class PaymentMeansInfo
        {
            public string TypeCode { get; }
            public string PaidAmount { get; }

            internal PaymentMeansInfo(XmlNode xNode)
            {
                TypeCode = GetText(xNode, "TypeCode");
                // Amounts stay as the raw trimmed text, for example "100000". No number parsing
                // happens here, so any conversion is left to callers.
                PaidAmount = GetText(xNode, "PaidAmount");
            }
        }

        /// <summary>SpecifiedMonetarySummation</summary>
        public class MonetarySummationInfo
        {
            /// <summary>공급가액 합계</summary>
            public string ChargeTotalAmount { get; }
            /// <summary>세액 합계</summary>
            public string TaxTotalAmount { get; }
            /// <summary>총금액</summary>
            public string GrandTotalAmount { get; }

            internal MonetarySummationInfo(XmlNode xNode)
            {
                // The three totals are read independently. A document without TaxTotalAmount gives
                // an empty TaxTotalAmount while the other two keep their values.
                ChargeTotalAmount = GetText(xNode, "ChargeTotalAmount");
                TaxTotalAmount = GetText(xNode, "TaxTotalAmount");
                GrandTotalAmount = GetText(xNode, "GrandTotalAmount");
            }
        }

        /// <summary>TaxInvoiceTradeLineItem</summary>
        public class TradeLineItemInfo
        {
            /// <summary>공급일자 (yyyyMMdd)</summary>
            public string PurchaseExpiryDateTime { get; }
            /// <summary>품목</summary>
            public string NameText { get; }
            /// <summary>규격</summary>
            public string InformationText { get; }
            /// <summary>수량</summary>
            public string ChargeableUnitQuantity { get; }
            /// <summary>단가 (UnitPrice/UnitAmount)</summary>
            public string UnitAmount { get; }
            /// <summary>공급가액</summary>
            public string InvoiceAmount { get; }
            /// <summary>세액 (TotalTax/CalculatedAmount)</summary>
            public string CalculatedAmount { get; }
            /// <summary>비고 (DescriptionText)</summary>
            public string Description { get; }

            internal TradeLineItemInfo(XmlNode xNode)
            {
                // The date text is returned as written, with no date parsing or length check.
                PurchaseExpiryDateTime = GetText(xNode, "PurchaseExpiryDateTime");
                NameText = GetText(xNode, "NameText");
                InformationText = GetText(xNode, "InformationText");
                ChargeableUnitQuantity = GetText(xNode, "ChargeableUnitQuantity");
                // Unit price and item tax sit one level deeper, inside UnitPrice and TotalTax.
                // When the wrapper is missing, FindChild gives null and GetText turns that into an
                // empty string.
                UnitAmount = GetText(FindChild(xNode, "UnitPrice"), "UnitAmount");
                InvoiceAmount = GetText(xNode, "InvoiceAmount");
                CalculatedAmount = GetText(FindChild(xNode, "TotalTax"), "CalculatedAmount");
                // The property is named Description but is read from the DescriptionText element.
                Description = GetText(xNode, "DescriptionText");
            }
        }

        #endregion

        #region 공통 함수

        // 이름(local name)이 같은 첫번째 자식 요소
        private static XmlNode FindChild(XmlNode xParent, string sLocalName)
        {
            List<XmlNode> lstNodes = FindChildren(xParent, sLocalName);
            // Returns the first match in document order, or null when there is none. GetText and
            // the nested constructors both accept that null.
            return lstNodes.Count > 0 ? lstNodes[0] : null;
        }

        // 이름(local name)이 같은 자식 요소 목록
        private static List<XmlNode> FindChildren(XmlNode xParent, string sLocalName)
        {
            List<XmlNode> lstNodes = new List<XmlNode>();
            // A null parent gives an empty list, which lets lookups chain through missing elements
            // without separate checks.
            if (xParent == null)
            {
                return lstNodes;
            }

            foreach (XmlNode xChild in xParent.ChildNodes)
            {
                // Text, comment and whitespace nodes are skipped, and only direct children are
                // examined, not deeper descendants. LocalName drops any prefix, so ns:ID and ID
                // both match "ID".
                if (xChild.NodeType == XmlNodeType.Element && xChild.LocalName == sLocalName)
                {
                    lstNodes.Add(xChild);
                }
            }
            return lstNodes;
        }

        // 자식 요소의 값, 없으면 빈 문자열
        private static string GetText(XmlNode xParent, string sLocalName)
        {
            XmlNode xNode = FindChild(xParent, sLocalName);
            // InnerText joins all descendant text, so an element with nested children yields their
            // combined text. The result is trimmed, so " 1000 " becomes "1000".
            return xNode == null ? "" : xNode.InnerText.Trim();
        }

        #endregion
    }
}
