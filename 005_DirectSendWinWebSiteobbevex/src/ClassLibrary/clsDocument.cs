/*
 * Turns a tax invoice XML string into rows of a purchase-document table. Insert_Mail first checks
 * and reformats the two parties' registration numbers, then derives document, tax and payment
 * codes from the XML. Inside one transaction on the shared sqlConn, it inserts a header row into
 * buydoclstmst, reads its identity key, sets that row's gkey to the key and inserts one
 * buydoclstslv row per line item. Once the transaction is open, a failed step rolls it back and
 * returns a ProcReturnInfo with IsError set, while success commits and returns the new key in
 * ReturnValue. Copy only hands back an initialized result.
 */
using System;
using System.Data;
using System.Data.SqlClient; 
using System.Web;
using System.Web.Configuration; 
using System.Text;
using System.Net.Mail;
using System.Data.OleDb;
using System.Text.RegularExpressions;

using DRABETRO.CommonLibrary;
using System.ServiceModel;



namespace DRABETRO.AlriLia.ClassLibrary
{
	public partial class clsDocument : clsBaseClass
	{
		#region 재반 API 연동 관련 메소드
		/// <summary>
		/// Errors inside the try block come back as a ProcReturnInfo rather than an exception. The
		/// registration number checks run before the try, though, so a malformed number throws
		/// straight out to the caller with no transaction opened.
		/// </summary>
		public ProcReturnInfo Insert_Mail(string sSinchNo, string sTaxInvoiceXml)
		{
			ProcReturnInfo ReturnInfo = InitProcReturnInfo();

			#region 거래처 사업자번호 검사하기
			TaxInvoiceXml xmlDoc = new TaxInvoiceXml(sTaxInvoiceXml);
			string sInvoicerID	= xmlDoc.TaxInvoiceTradeSettlement.InvoicerParty.ID;
			string sInvoiceeID	= xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.ID;
			string sPattern1	= @"^[\d]{3}[-][\d]{2}[-][\d]{5}$";	// 사업자번호 정규식(1)
			string sPattern2	= @"^[\d]{10}$";					// 사업자번호 정규식(2)
			string sPattern3	= @"^[\d]{6}[-][\d]{7}$";			// 주민번호    정규식(1)
			string sPattern4	= @"^[\d]{13}$";					// 주민번호    정규식(2)
			bool bMatchInvoicerID1	= Regex.IsMatch(sInvoicerID, sPattern1);		// 사업자번호 정규식(1) 검사
			bool bMatchInvoicerID2	= Regex.IsMatch(sInvoicerID, sPattern2);		// 사업자번호 정규식(2) 검사
			bool bMatchInvoiceeID1	= Regex.IsMatch(sInvoiceeID, sPattern1);		// 사업자번호 정규식(1) 검사
			bool bMatchInvoiceeID2	= Regex.IsMatch(sInvoiceeID, sPattern2);		// 사업자번호 정규식(2) 검사
			bool bMatchInvoiceeID3	= Regex.IsMatch(sInvoiceeID, sPattern3);		// 주민번호    정규식(1) 검사
			bool bMatchInvoiceeID4	= Regex.IsMatch(sInvoiceeID, sPattern4);		// 주민번호    정규식(2) 검사

			// The invoicer must be either dashed 3-2-5 or ten plain digits. Ten digits are
			// reformatted, e.g. 1234567890 becomes 123-45-67890; a dashed value passes unchanged
			// and anything else throws.
			if ((!bMatchInvoicerID1) && (bMatchInvoicerID2))
			{
				sInvoicerID = sInvoicerID.Substring(0,3) + "-" + sInvoicerID.Substring(3,2) + "-" + sInvoicerID.Substring(5,5);
			}
			else if (!bMatchInvoicerID1 && !bMatchInvoicerID2)		// 공급자 사업자번호 형식에 오류가 있을때는 에러를 반환한다.
			{
				throw new Exception("공급자 사업자번호 형식이 올바르지 않습니다.");
			}

			// The invoicee may also be a 13-digit number. The checks run in order, so ten digits
			// become 3-2-5 and thirteen digits become 6-7 (1234561234567 becomes 123456-1234567).
			// Already dashed forms pass unchanged, and only a value matching none of the four
			// patterns throws.
			if ((!bMatchInvoiceeID1) && (bMatchInvoiceeID2))
			{
				sInvoiceeID = sInvoiceeID.Substring(0,3) + "-" + sInvoiceeID.Substring(3,2) + "-" + sInvoiceeID.Substring(5,5);
			}
			else if ((!bMatchInvoiceeID3) && (bMatchInvoiceeID4))
			{
				sInvoiceeID = sInvoiceeID.Substring(0,6) + "-" + sInvoiceeID.Substring(6,7);
			}
			else if (!bMatchInvoiceeID1 && !bMatchInvoiceeID2 && !bMatchInvoiceeID3 && !bMatchInvoiceeID4)	// 공급받는자 사업자번호 형식에 오류가 있을때는 에러를 반환한다.
			{
				throw new Exception("공급받는자 사업자번호 또는 주민번호 형식이 올바르지 않습니다.");
			}
			#endregion


			// 고정 값 설정
			string sReadState		= "R";
			string sSvcGubn			= "N";
			string sDpInfo			= "0";
			
			// The connection is shared class state and is opened here only if it is closed. Every
			// DbUtil call below must use both this connection and the transaction begun on it.
			if (sqlConn.State == ConnectionState.Closed)
			{
				sqlConn.Open();
			}

			// ReadUncommitted applies to all statements below, and every early return rolls this
			// transaction back before leaving.
			SqlTransaction transaction = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
			string	sGKey	= "";	// 그룹키 : 등록된 문서의 고유키를 사용
			string sSql		= "";
			try
			{
				#region 세금계산서 문서번호 및 그룹키 획득
				string sDocType = xmlDoc.TaxInvoiceDocument.TypeCode.Trim();	// 세금계산서 종류
				string sDocGubn	= string.Empty;									// 문서 구분
				// The first two characters of the type code pick the document group: 01 or 02 give
				// 1, 03 or 04 give 2, and any other prefix leaves sDocGubn empty. A code shorter
				// than four characters throws at a Substring call and ends in the catch block.
				if (sDocType.Substring(0,2) == "01" || sDocType.Substring(0,2) == "02")
				{
					sDocGubn = "1";
				}
				else if (sDocType.Substring(0,2) == "03" || sDocType.Substring(0,2) == "04")
				{
					sDocGubn = "2";
				}

				string sPurposeCode = xmlDoc.TaxInvoiceDocument.PurposeCode.Trim();	// 발행목적 코드
				// For example, type code 0203 gives sDocGubn 1, sAskGubn 2 (the second character)
				// and, through the switch on characters three and four, sSurTaxGubn 4. Codes 01 to
				// 04 there map to 1, 2, 4 and 5, and anything else leaves sSurTaxGubn empty.
				string sAskGubn		= sDocType.Substring(1,1);
				string sSurTaxGubn	= string.Empty;									// 세액 구분
				switch (sDocType.Substring(2,2))
				{
					case "01":	sSurTaxGubn = "1"; break;
					case "02":	sSurTaxGubn = "2"; break;
					case "03":	sSurTaxGubn = "4"; break;
					case "04":	sSurTaxGubn = "5"; break;
					default:		break;
				}

				string sNtsConfirmNum		= xmlDoc.ExchangedDocument.ID.Trim();							// 국세청승인번호
				// The issue date is the first eight characters of the approval number split 4-2-2
				// with dots, so a number beginning YYYYMMDD yields YYYY.MM.DD. Fewer than eight
				// characters throws into the catch.
				string sDPDate				= sNtsConfirmNum.Substring(0,4) + "." + sNtsConfirmNum.Substring(4,2) + "." + sNtsConfirmNum.Substring(6,2);	// 발급일자

				#endregion


				#region 지급유형별 금액
				string sCash		= string.Empty;	// 현금
				string sCheck		= string.Empty;	// 수표
				string sBill		= string.Empty;	// 어음
				string sCredit	= string.Empty;	// 외상
				// Each payment entry is sorted by type code into one of four amounts. A repeated
				// type overwrites the earlier amount and unknown types are dropped. Types never
				// seen stay empty and are written as NULL.
				for(int i = 0; i < xmlDoc.TaxInvoiceTradeSettlement.SpecifiedPaymentMeans.Count; i++)
				{
					string sType	= xmlDoc.TaxInvoiceTradeSettlement.SpecifiedPaymentMeans[i].TypeCode;
					string sPaidAmt = xmlDoc.TaxInvoiceTradeSettlement.SpecifiedPaymentMeans[i].PaidAmount;
					if (sType == "10")		sCash	= sPaidAmt;
					else if (sType == "20")		sCheck	= sPaidAmt;
					else if (sType == "30")		sBill	= sPaidAmt;
					else if (sType == "40")		sCredit	= sPaidAmt;
				}
				#endregion

				#region 수정사유
				string sModCause		= string.Empty;	// 수정사유
				string sApiReqGubn	= string.Empty;	// API 요청구분
				// Only an amendment code of exactly two characters after trimming counts. Its
				// second character becomes the modification cause and the request kind is 2; any
				// other length leaves the cause empty and uses 1.
				if (xmlDoc.TaxInvoiceDocument.AmendmentCode.Trim().Length == 2)
				{
					sModCause			= xmlDoc.TaxInvoiceDocument.AmendmentCode.Trim().Substring(1,1);																			
					sApiReqGubn		= "2";	// 방법 : 현재 [TaxInvoiceDocument -> AmendmentCode -> ModificationReasonCode]의
					// 값이 있을경우 1:정상등록, 2:수정등록으로 설정
				}
				else
				{
					sApiReqGubn		= "1";	// 일반등록
				}
				#endregion

				#region 문서정보 등록 구문
				// The values are appended in the same order as the column list, because INSERT ...
				// SELECT maps them by position, so adding or removing a column means changing both
				// lists together. Text values pass through StringLib.AddQuotation before being
				// wrapped in single quotes.
				StringBuilder sbSql = new StringBuilder();
				sbSql.Append("INSERT INTO buydoclstmst ( ");
				sbSql.Append(" wtime, doc_gubn, ask_gubn, surtax_gubn, doc_state, ");
				sbSql.Append(" proc_state, read_state, dp_date, kwon, ho, bill_no, ");
				sbSql.Append(" regist_no, firm_name, owner_name, zip_no, addr, upte, jongmok, jong_mng_no, ");
				sbSql.Append(" provider_regist_no, provider_firm_name, provider_owner_name, provider_zip_no, provider_addr, provider_upte, provider_jongmok, provider_jong_mng_no, ");
				sbSql.Append(" svc_amt, tax_amt, tot_amt, ");
				sbSql.Append(" cash_amt, check_amt, bill_amt, credit_amt, ");
				sbSql.Append(" detail, remark, ");
				sbSql.Append(" mng_name, mng_tel, mng_htel, mng_email, ");
				sbSql.Append(" mng_name2, mng_tel2, mng_htel2, mng_email2, ");
				sbSql.Append(" mng_selgubn, mng_memo, taxasp_email, ");
				sbSql.Append(" ntstax_doctype, modcause_gubn, apireq_gubn, issue_id");
				sbSql.Append(") ");
				sbSql.Append(" SELECT ");
				sbSql.Append("GETDATE(), '" + StringLib.AddQuotation(sDocGubn) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(sAskGubn) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(sSurTaxGubn) + "', ");
				sbSql.Append("'" + sSvcGubn + "', ");
				sbSql.Append("'" + sReadState + "', ");
				sbSql.Append("'" + sDpInfo + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(sDPDate) + "', ");
				sbSql.Append("'', ");
				sbSql.Append("'', ");
				sbSql.Append("'', ");
				sbSql.Append("'" + StringLib.AddQuotation(sInvoiceeID) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.NameText) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.SpecifiedPerson.NameText) + "', ");
				sbSql.Append("'', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.SpecifiedAddress.LineOneText) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.TypeCode) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.ClassificationCode) + "', ");
				sbSql.Append("'', ");
				sbSql.Append("'" + StringLib.AddQuotation(sInvoicerID) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoicerParty.NameText) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoicerParty.SpecifiedPerson.NameText) + "', ");
				sbSql.Append("'', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoicerParty.SpecifiedAddress.LineOneText) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoicerParty.TypeCode) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoicerParty.ClassificationCode) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoicerParty.SpecifiedOrganization.TaxRegistrationID) + "', ");
				// An empty summary amount becomes a bare 0, while an empty payment amount below
				// becomes NULL, so the header totals are never NULL.
				sbSql.Append((xmlDoc.TaxInvoiceTradeSettlement.SpecifiedMonetarySummation.ChargeTotalAmount		== "" ? "0" : "'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.SpecifiedMonetarySummation.ChargeTotalAmount) + "'") + ", ");
				sbSql.Append((xmlDoc.TaxInvoiceTradeSettlement.SpecifiedMonetarySummation.TaxTotalAmount		== "" ? "0" : "'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.SpecifiedMonetarySummation.TaxTotalAmount) + "'") + ", ");
				sbSql.Append((xmlDoc.TaxInvoiceTradeSettlement.SpecifiedMonetarySummation.GrandTotalAmount	== "" ? "0" : "'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.SpecifiedMonetarySummation.GrandTotalAmount) + "'") + ", ");
				sbSql.Append((sCash		== "" ? "NULL" : "'" + StringLib.AddQuotation(sCash) + "'")		+ ", ");
				sbSql.Append((sCheck	== "" ? "NULL" : "'" + StringLib.AddQuotation(sCheck) + "'")		+ ", ");
				sbSql.Append((sBill	== "" ? "NULL" : "'" + StringLib.AddQuotation(sBill) + "'")		+ ", ");
				sbSql.Append((sCredit	== "" ? "NULL" : "'" + StringLib.AddQuotation(sCredit) + "'")	+ ", ");
				sbSql.Append("'', ");
				sbSql.Append("'', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.DefinedContact.PersonNameText) + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.DefinedContact.TelephoneCommunication) + "', ");
				sbSql.Append("'', ");
				sbSql.Append("'" + StringLib.AddQuotation(xmlDoc.TaxInvoiceTradeSettlement.InvoiceeParty.DefinedContact.URICommunication) + "', ");
				sbSql.Append("'', ");
				sbSql.Append("'', ");
				sbSql.Append("'', ");
				sbSql.Append("'', ");
				sbSql.Append("'1', ");
				sbSql.Append("'', ");
				sbSql.Append("'', ");
				sbSql.Append("'" + sApiReqGubn + "', ");
				sbSql.Append("'" + StringLib.AddQuotation(sModCause) + "', ");
				sbSql.Append("'2', ");
				sbSql.Append("'" + StringLib.AddQuotation(sNtsConfirmNum) + "' ");
				#endregion

				// A row count of zero or less counts as failure. The message and statement are
				// stored, the transaction is rolled back, and the method returns without throwing.
				int iRows = DbUtil.fnTranExecuteCommand(ref sqlConn, ref transaction, sbSql.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
				if (iRows <= 0)
				{
					ReturnInfo.IsError			= true;
					ReturnInfo.ReturnMessage	= "문서 저장 도중 오류가 발생하였습니다.(001)";
					ReturnInfo.SqlQuery			= sbSql.ToString();

					DbUtil.fnTranRollback(ref sqlConn, ref transaction);
					return ReturnInfo;
				}
				// 입력된 문서의 고유키번호 반환(식별자 사용)
				sSql = "SELECT ISNULL(@@IDENTITY,-1) AS dockey";
				// @@IDENTITY gives the last identity value created in this session, and ISNULL
				// turns a missing one into -1. That -1 is the only value treated as failure here.
				sGKey = DbUtil.fnTranGetScalarValue(ref sqlConn, ref transaction, sSql, m_DbCommandTimeout);
				if (sGKey == "-1")
				{
					ReturnInfo.IsError			= true;
					ReturnInfo.ReturnMessage	= "문서의 고유키를 획득하는데 실패하였습니다.(001)";
					ReturnInfo.SqlQuery			= sSql.Trim();

					DbUtil.fnTranRollback(ref sqlConn, ref transaction);
					return ReturnInfo;
				}

				// 문서를 그룹화 한다.
				sSql = "UPDATE buydoclstmst SET gkey = '" + sGKey + "' WHERE dockey = '" + sGKey + "' ";
				// The new row's gkey is set to its own dockey, so a freshly inserted document
				// forms a group of one. This step needs the key read just above, so it must follow
				// the identity query.
				iRows = DbUtil.fnTranExecuteCommand(ref sqlConn, ref transaction, sSql, m_IsWriteEventLog, m_DbCommandTimeout);
				if (iRows <= 0)
				{
					ReturnInfo.IsError			= true;
					ReturnInfo.ReturnMessage	= "문서를 그룹화 하는 도중 오류가 발생하였습니다.(001)";
					ReturnInfo.SqlQuery			= sSql.Trim();

					DbUtil.fnTranRollback(ref sqlConn, ref transaction);
					return ReturnInfo;
				}

				#region 품목세부내역 저장
				StringBuilder sbSql2 = new StringBuilder();
				// All line item INSERT statements are gathered into one newline-separated batch,
				// and each row's dockey is the group key.
				for (int i = 0; i < xmlDoc.TaxInvoiceTradeLineItem.Count; i++)
				{
					// The purchase date must hold at least eight characters after trimming.
					// Characters five and six become the month and seven and eight the day; a
					// shorter value throws into the catch.
					string	sMonth	= xmlDoc.TaxInvoiceTradeLineItem[i].PurchaseExpiryDateTime.Trim().Substring(4,2);	// 월
					string	sDay		= xmlDoc.TaxInvoiceTradeLineItem[i].PurchaseExpiryDateTime.Trim().Substring(6,2);	// 일
					string	sItem		= xmlDoc.TaxInvoiceTradeLineItem[i].NameText.Trim();					// 품목
					string	sDetail	= xmlDoc.TaxInvoiceTradeLineItem[i].InformationText.Trim();			// 세부내역
					string	sQty		= xmlDoc.TaxInvoiceTradeLineItem[i].ChargeableUnitQuantity.Trim();	// 수량
					string	sPrice	= xmlDoc.TaxInvoiceTradeLineItem[i].UnitAmount.Trim();				// 단가
					string	sSvcAmt	= xmlDoc.TaxInvoiceTradeLineItem[i].InvoiceAmount.Trim();				// 공급가액
					string	sTaxAmt	= xmlDoc.TaxInvoiceTradeLineItem[i].CalculatedAmount.Trim();			// 세액
					string	sRmk		= xmlDoc.TaxInvoiceTradeLineItem[i].Description.Trim();				// 비고

					sbSql2.Append("INSERT INTO buydoclstslv (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) VALUES (");
					sbSql2.Append("'" + sGKey + "', ");
					sbSql2.Append("'" + StringLib.AddQuotation(sMonth) + "', ");
					sbSql2.Append("'" + StringLib.AddQuotation(sDay) + "', ");
					sbSql2.Append("'" + StringLib.AddQuotation(sItem) + "', ");
					sbSql2.Append("'" + StringLib.AddQuotation(sDetail) + "', ");
					// Empty quantity, price, amounts or remark are stored as NULL, while empty
					// month, day, item and detail are stored as empty strings.
					sbSql2.Append((sQty == "" ? "NULL" : "'" + StringLib.AddQuotation(sQty) + "'" ) + ", ");
					sbSql2.Append((sPrice == "" ? "NULL" : "'" + StringLib.AddQuotation(sPrice) + "'" ) + ", ");
					sbSql2.Append((sSvcAmt == "" ? "NULL" : "'" + StringLib.AddQuotation(sSvcAmt) + "'" ) + ", ");
					sbSql2.Append((sTaxAmt == "" ? "NULL" : "'" + StringLib.AddQuotation(sTaxAmt) + "'" ) + ", ");
					sbSql2.Append((sRmk == "" ? "NULL" : "'" + StringLib.AddQuotation(sRmk) + "'" ) + ") \n");
				}

				// With no line items the batch stays empty and nothing is sent, so an invoice
				// without items still commits. When the batch is sent, it is judged as a whole by
				// a single row count.
				if (sbSql2.Length > 0)
				{
					iRows = DbUtil.fnTranExecuteCommand(ref sqlConn, ref transaction, sbSql2.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
					if (iRows <= 0)
					{
						ReturnInfo.IsError			= true;
						ReturnInfo.ReturnMessage	= "문서 품목 저장 도중 오류가 발생하였습니다.(001)";
						ReturnInfo.SqlQuery			= sbSql2.ToString();

						DbUtil.fnTranRollback(ref sqlConn, ref transaction);
						return ReturnInfo;
					}
				}
				#endregion

				// The commit happens only after the header, grouping and items have all succeeded.
				// The caller gets the group key, which equals the new dockey.
				DbUtil.fnTranCommit(ref sqlConn, ref transaction);

				ReturnInfo.Result = true;
				ReturnInfo.ReturnValue = sGKey;
				return ReturnInfo;
			}
			catch(Exception ex)
			{
				// Exceptions from parsing, Substring calls or the database become an error result
				// after the rollback. The message is prefixed with INSERT_MAIL> and no SqlQuery is
				// set.
				ReturnInfo.IsError			= true;
				ReturnInfo.ReturnMessage	= "INSERT_MAIL>" + ex.Message;

				DbUtil.fnTranRollback(ref sqlConn, ref transaction);
				return ReturnInfo;
			}
		}

		/// <summary>
		/// Returns the result from InitProcReturnInfo unchanged, without touching the connection or
		/// the arguments.
		/// </summary>
		public ProcReturnInfo Copy(string sSinchNo, string sRefDocKey)
		{
			ProcReturnInfo ReturnInfo = InitProcReturnInfo();

			return ReturnInfo;
		}
		#endregion
	}
}
