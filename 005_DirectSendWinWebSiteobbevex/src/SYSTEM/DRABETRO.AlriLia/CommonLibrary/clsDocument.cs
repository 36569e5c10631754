/*
 * Validates one invoice-style document given as a hashtable of header fields plus an item table,
 * then saves it to as many as three databases: the caller's own, a partner's that is found by
 * registration number, and a consignor's. Insert runs strict steps in order. It checks remaining
 * usage, then normalises and checks the date, amounts, payment split, signs, modification codes
 * and registration numbers, and then resolves group and parent keys. Next it inserts and
 * cross-links the master, consign and item rows in one transaction per connection, charges usage
 * and commits. Last, it builds XML and stores the encoded result on each master row outside those
 * transactions. Validation failures are thrown as exceptions, while database failures come back as
 * a ProcReturnInfo with IsError set.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Diagnostics;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 문서 정보 관리
    /// </summary>
    public partial class clsDocument : clsBaseClass
    {
        #region 문서를 데이터베이스에 저장 (API)

        /// <summary>
        /// 문서를 데이터베이스에 저장
        /// </summary>
        /// <param name="sSinchNo">승인번호 / 사업자번호(10자리)</param>
        /// <param name="sBuyGubn">매출 / 매입 구분 0:매출, 1:매입</param>
        /// <param name="sRefBizInf">
        ///     사업자정보 참조 여부 
        ///     0: (dataHeader에 지정된 정보 그대로 My홈택스에 전송)
        ///     1: (MASTER.DBO.SETUP 테이블 및 BIZINFO.DBO.BIZINFO 테이블에 등록된 정보를 활용하여 My홈택스에 전송)
        /// </param>
        /// <param name="org_issue_id">수정세금계산서 수정사유에 따른 원본 세금계산서 관리번호 (선택필드, 수정세금계산서 작성시 필수)</param>
        /// <param name="hMasterData">문서 데이터 - dataHeader.Tagname 컬럼명으로 구성</param>
        /// <param name="dtItemData">문서 품목 데이터</param>
        /// <param name="dtParamData">기타 파라미터</param>
        /// <returns>ProcReturnInfo - 처리정보</returns>
        public ProcReturnInfo Insert(string sSinchNo, string sBuyGubn, string sRefBizInf, string org_issue_id, DRABETRO.CommonLibrary.drabetroHashtable hMasterData, DataTable dtItemData, DRABETRO.CommonLibrary.drabetroHashtable dtParamData)
        {
            // This single result object is filled in and returned on every non-throwing path; only
            // the fully successful path sets Result to true and ReturnValue to the new own-side
            // dockey.
            ProcReturnInfo procReturnInfo = InitProcReturnInfo();

            // The array created here is replaced by the one CheckRemainCnt returns; index 0 is
            // read as the number of documents still allowed.
            int[] aRemainCnt = new int[2];
            // The usage check runs before any validation or database work, so an account with no
            // quota is rejected without touching the input hashtable.
            ProcReturnInfo procChkRemainCnt = CheckRemainCnt(sSinchNo);
            // A failed usage lookup is thrown, not returned, so the caller gets an exception
            // carrying the lookup's message instead of an IsError result.
            if (procChkRemainCnt.IsError)
                throw new Exception(procChkRemainCnt.ReturnMessage);

            // The "as" cast yields null if ReturnValue is not an int array, and the index read
            // below would then throw.
            aRemainCnt = procChkRemainCnt.ReturnValue as int[];

            // Zero or a negative remaining count stops the insert; the same message is thrown
            // again later if the stored procedure reports the quota is used up during the save.
            if (aRemainCnt[0] <= 0)
                throw new Exception("사용량을 초과하였습니다. 관리자에게 문의해 주세요.");

            #region 데이터 검사 (작성일)
            // The Hashtable indexer returns null for a missing key, so a header without dp_date
            // throws a NullReferenceException here instead of the format message.
            string sDpDate = ((Hashtable)hMasterData)["dp_date"].ToString().Trim();
            // The date must have exactly three dot-separated parts; a value using dashes or
            // slashes fails here with code (001) before any padding happens.
            string[] aDpData = sDpDate.Split('.');
            if (aDpData.Length != 3)
                throw new Exception("작성일을 YYYY.MM.DD 형식으로 입력해 주세요.(001)");

            // Only month and day are padded to two digits, so a month "3" becomes "03" and a day
            // "5" becomes "05"; the year is left as given, so a two-digit year fails the pattern
            // below.
            aDpData[1] = aDpData[1].Trim().PadLeft(2, '0');
            aDpData[2] = aDpData[2].Trim().PadLeft(2, '0');
            // The parts are joined again with dots, giving the normalised form that is checked,
            // written back and later compared with the issue id.
            sDpDate = aDpData[0] + "." + aDpData[1] + "." + aDpData[2];

            // The pattern needs four digits, a dot, two digits, a dot and two digits; it checks
            // shape only, so a month of "13" or a day of "00" still passes.
            string sPattern = "^[\\d]{4}[.][\\d]{2}[.][\\d]{2}$";
            Regex regex = new Regex(sPattern);
            Match oMatch = regex.Match(sDpDate);
            // On success the padded string replaces dp_date in the hashtable, so the issue-id date
            // comparison and the stored date column both use the normalised form.
            if (!oMatch.Success)
                throw new Exception("작성일을 YYYY.MM.DD 형식으로 입력해 주세요.(002)");

            ((Hashtable)hMasterData)["dp_date"] = sDpDate;
            #endregion

            #region 기본 데이터 Default값 넣어주기
            // A blank mng_selgubn is set to "1" here, before the column lists are built, so the
            // default is stored with the document.
            if (hMasterData.GetString("mng_selgubn").Trim() == "")
            {
                ((Hashtable)hMasterData)["mng_selgubn"] = "1";
            }
            #endregion

            #region 계산서 검사
            // A blank tot_amt counts as 0; this parse is outside the try below, so a non-numeric
            // or decimal total throws a raw FormatException rather than one of the item-check
            // messages.
            long total_amt = long.Parse(((Hashtable)hMasterData)["tot_amt"].ToString().Trim() == "" ? "0" : ((Hashtable)hMasterData)["tot_amt"].ToString().Trim()); // 총 금액

            // Checks inside this try signal failure by throwing the short codes "001" to "007";
            // the catch turns each into a user message, and any other exception (a bad parse or a
            // missing item column) becomes the generic item-format message.
            try
            {
                // This stays 0 when doc_gubn is "3", because the item loop is skipped; the
                // zero-rate and no-tax checks below then see only the header tax.
                long itemTotalTaxAmt = 0; // 계산서 세금
                // Documents with doc_gubn "3" are not totalled from their items at all.
                if (hMasterData.GetString("doc_gubn") != "3")
                {
                    long itemTotalAmt = 0;
                    for (int i = 0; i < dtItemData.Rows.Count; i++)
                    {
                        DataRow oRow = dtItemData.Rows[i];
                        // An empty or DBNull cell turns into an empty string here, which the
                        // parses below treat as zero.
                        string quantity = oRow["quantity"].ToString().Trim(); // 수량
                        string price = oRow["price"].ToString().Trim(); // 단가
                        string svcAmt = oRow["svc_amt"].ToString().Trim(); // 품목별 공급가액
                        string taxAmt = oRow["tax_amt"].ToString().Trim(); // 품목별 세금

                        #region 수량/단가/공급가액/세금 유효성 체크
                        // Quantity may have at most two decimals: "1.234" splits into "1" and
                        // "234", and the three-digit fraction raises "001". A value with two dots
                        // splits into three parts and is not caught by this length-2 test.
                        string[] sDecCnt0 = quantity.Split('.');
                        if ((sDecCnt0.Length == 2) && sDecCnt0[1].Length > 2)
                            throw new Exception("001");

                        // Price uses the same rule as quantity, and a fraction longer than two
                        // digits raises "002".
                        string[] sDecCnt1 = price.Split('.');
                        if ((sDecCnt1.Length == 2) && sDecCnt1[1].Length > 2)
                            throw new Exception("002");

                        // Supply and tax amounts must be whole numbers; any dot in either one
                        // yields more than one part and raises "003".
                        string[] sDecCnt2 = svcAmt.Split('.');
                        string[] sDecCnt3 = taxAmt.Split('.');

                        if ((sDecCnt2.Length > 1) || (sDecCnt3.Length > 1))
                            throw new Exception("003");

                        // Blank amounts count as 0, and negative whole numbers parse, so
                        // credit-note style items pass these checks.
                        long svcAmtExc = long.Parse((svcAmt == "" ? "0" : svcAmt)); // 품목별 공급가액
                        long taxAmtExc = long.Parse((taxAmt == "" ? "0" : taxAmt)); // 품목별 세금

                        // 계산서/세금계산서 합계금액 체크
                        itemTotalAmt += svcAmtExc;
                        // Each row adds supply plus tax to the grand total. For example, rows of
                        // 1000+100 and 2000+200 give 3300, which must equal tot_amt unless
                        // doc_gubn is "4", or "004" is thrown.
                        itemTotalAmt += taxAmtExc;

                        // The item tax is totalled on its own so the zero-rate and plain-invoice
                        // checks can reject any positive tax at item level.
                        itemTotalTaxAmt += taxAmtExc;
                        #endregion
                    }
                    // 계산서 기재사항의 일부가 잘못 적힌 세금계산서/지출증빙서일 경우 체크 안함
                    if ((hMasterData.GetString("doc_gubn") != "4") && (total_amt != itemTotalAmt))
                        throw new Exception("004");
                }

                #region 계산서 기재사항의 일부가 잘못 적힌 세금계산서 또는 계산서가 합계금액 유효성 체크
                // 계산서 기재사항의 일부가 잘못 적힌 세금계산서/지출증빙서일 경우 체크 안함
                long masterSvcAmt = long.Parse(hMasterData.GetString("svc_amt").Trim() == "" ? "0" : hMasterData.GetString("svc_amt").Trim()); // 공급가액
                // The header supply and tax amounts are parsed the same way, with blank meaning 0;
                // they drive the header total check and the tax-presence checks.
                long masterTaxAmt = long.Parse(hMasterData.GetString("tax_amt").Trim() == "" ? "0" : hMasterData.GetString("tax_amt").Trim()); // 세액

                // For doc_gubn other than "3" and "4", the header parts must add up to the total.
                // For example, supply 10000 plus tax 1000 passes against 11000, but fails with
                // "005" against 11001.
                if ((hMasterData.GetString("doc_gubn") != "4") && (hMasterData.GetString("doc_gubn") != "3") && (total_amt != (masterSvcAmt + masterTaxAmt)))
                    throw new Exception("005");
                #endregion

                #region 영세율 세금계산서 세액 체크
                // surtax_gubn "2" or "4" marks the zero-rate case; a positive tax on any item or
                // on the header raises "006", while zero or negative tax passes.
                if (
                    (hMasterData.GetString("surtax_gubn").Trim() == "2") ||
                    (hMasterData.GetString("surtax_gubn").Trim() == "4")
                   )
                {
                    if ((itemTotalTaxAmt > 0) || (masterTaxAmt > 0))
                        throw new Exception("006");
                }
                #endregion

                #region 계산서는 세액이 존재하면 안됨
                // doc_gubn "2" also may not carry positive tax, and raises "007"; this is tested
                // after the zero-rate check, so a document matching both gets the zero-rate
                // message.
                if (hMasterData.GetString("doc_gubn").Trim() == "2")
                {
                    if ((itemTotalTaxAmt > 0) || (masterTaxAmt > 0))
                        throw new Exception("007");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The codes are tested in order, and each match throws a new exception with the
                // readable message; the original exception and its stack are discarded.
                if (ex.Message.Trim() == "001")
                    throw new Exception("수량은 소수점 2자리까지만 가능합니다.");
                if (ex.Message.Trim() == "002")
                    throw new Exception("단가는 소수점 2자리까지만 가능합니다.");
                if (ex.Message.Trim() == "003")
                    throw new Exception("단가와 수량을 제외한 모든 값은 소수점 값을 가질 수 없습니다.");
                if (ex.Message.Trim() == "004")
                    throw new Exception("공급가액과 세액의 합계금액이 일치해야 합니다.(001)");
                if (ex.Message.Trim() == "005")
                    throw new Exception("공급가액과 세액의 합계금액이 일치해야 합니다.(002)");
                if (ex.Message.Trim() == "006")
                    throw new Exception("영세율 세금계산서는 세액이 존재할 수 없습니다.");
                if (ex.Message.Trim() == "007")
                    throw new Exception("계산서는 세액이 존재할 수 없습니다.");
                // Any exception that is not one of the seven codes, including a FormatException
                // from a long.Parse above, ends up as this generic message.
                throw new Exception("품목정보가 형식에 맞지 않습니다.");
            }

            // The four payment-method amounts are optional; they are read trimmed so that
            // whitespace-only input counts as not given.
            string sCashAmt = hMasterData.GetString("cash_amt").Trim();
            string sCheckAmt = hMasterData.GetString("check_amt").Trim();
            string sBillAmt = hMasterData.GetString("bill_amt").Trim();
            string sCreditAmt = hMasterData.GetString("credit_amt").Trim();

            // The split is checked only when at least one method is filled in. Blanks count as 0,
            // so cash 5000 plus credit 6000 passes against a total of 11000, and a non-numeric
            // value throws a FormatException.
            if ((sCashAmt != "") || (sCheckAmt != "") || (sBillAmt != "") || (sCreditAmt != ""))
            {
                long iTotPymtAmt = 0;
                iTotPymtAmt += long.Parse((sCashAmt == "" ? "0" : sCashAmt));
                iTotPymtAmt += long.Parse((sCheckAmt == "" ? "0" : sCheckAmt));
                iTotPymtAmt += long.Parse((sBillAmt == "" ? "0" : sBillAmt));
                iTotPymtAmt += long.Parse((sCreditAmt == "" ? "0" : sCreditAmt));

                if (total_amt != iTotPymtAmt)
                    throw new Exception("현금, 수표, 어음, 외상미수금에 값이 있을 경우 합계가 총합계금액과 일치해야 합니다.");
            }
            #endregion

            #region 공급 가액/세액 마이너스 체크
            // The header amounts are parsed again here; they may not have opposite signs, so
            // supply -1000 with tax 100 is rejected, while -1000 with tax 0 passes because zero
            // has no sign in this test.
            long svcAmtChk = long.Parse(hMasterData.GetString("svc_amt").Trim() == "" ? "0" : hMasterData.GetString("svc_amt").Trim());
            long taxAmtChk = long.Parse(hMasterData.GetString("tax_amt").Trim() == "" ? "0" : hMasterData.GetString("tax_amt").Trim());

            if ((svcAmtChk < 0 && taxAmtChk > 0) || (taxAmtChk < 0 && svcAmtChk > 0))
                throw new Exception("공급가액과 세액은 부호가 같아야 합니다.");

            #endregion

            #region 수정세금계산서 관련 형식 체크
            // 국세청 문서구분
            switch (hMasterData.GetString("ntstax_doctype").Trim())
            {
                // A blank or "1" document type is a normal document, which must not carry a
                // modification reason; a blank type is later stored as "1".
                case "":
                case "1":
                    if (hMasterData.GetString("modcause_gubn").Trim() != "")
                        throw new Exception("수정세금계산서 관련 데이터가 올바르지 않습니다. 일반 세금계산서는 수정사유를 지정하지 않아야 합니다.");
                    break;
                // Types "2" and "3" are modified documents and require a modification reason,
                // which is checked against the allowed list below.
                case "2":
                case "3":
                    if (hMasterData.GetString("modcause_gubn").Trim() == "")
                        throw new Exception("수정세금계산서 관련 데이터가 올바르지 않습니다. 수정세금계산서는 수정사유가 필수입니다.");
                    break;
                // Any other document-type value is rejected before any database work.
                default:
                    throw new Exception("국세청 문서구분 관련 데이터가 올바르지 않습니다.");
            }
            // 수정사유
            if (hMasterData.GetString("modcause_gubn").Trim() != "")
            {
                // Reasons one to six are accepted with or without a leading zero; the value is
                // stored exactly as trimmed, so "1" and "01" are not unified here.
                switch (hMasterData.GetString("modcause_gubn").Trim())
                {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                    case "5":
                    case "6":
                    case "01":
                    case "02":
                    case "03":
                    case "04":
                    case "05":
                    case "06":
                        break;
                    default:
                        throw new Exception("수정세금계산서 관련 데이터가 올바르지 않습니다. 알 수 없는 수정사유 입니다.");
                }
            }
            #endregion

            #region 문서 구분자 필수 검사
            // doc_gubn is required, but the amount checks above already ran with it; a blank value
            // there matched none of "2", "3" or "4" and so went through every total check.
            if (hMasterData.GetString("doc_gubn").Trim() == "")
                throw new Exception("doc_gubn 파라미터는 필수로 지정 되어야 합니다.");
            #endregion

            #region 영수/청구 선택자 입력 확인
            // ask_gubn is optional; when it is present only "1" or "2" are accepted, and the
            // rejected value is echoed in the message.
            if (hMasterData.GetString("ask_gubn").Trim() != "")
            {
                string sAskGubn = hMasterData.GetString("ask_gubn").Trim();
                if ((sAskGubn != "1") && (sAskGubn != "2"))
                    throw new Exception("'" + sAskGubn + "' 은 알 수 없는 영수/청구 구분(ask_gubn) 값입니다.");
            }
            #endregion

            #region 승인번호 생성
            // Only doc_gubn "1" and "2" receive a generated issue id; every other type is stored
            // without one.
            string sIssueId = "";
            if ((hMasterData.GetString("doc_gubn").Trim() == "1") || (hMasterData.GetString("doc_gubn").Trim() == "2"))
            {
                // The generator is given the already-normalised date, so its result can be checked
                // against that date below.
                ProcReturnInfo procIssueId = GetIssueId(hMasterData.GetString("dp_date").Trim());
                if (procIssueId.IsError)
                    throw new Exception(procIssueId.ReturnMessage);

                sIssueId = procIssueId.ReturnValue.ToString();
                string strLogMsg1 = "clsDocument>Insert: \n"
                                    + "hMasterData.GetString(\"dp_date\").Trim(): " + hMasterData.GetString("dp_date").Trim() + "\n"
                                    + "sIssueId: " + sIssueId + "\n";
                // This debug entry is written to the event log every time, whatever
                // m_IsWriteEventLog says, and it happens before the date comparison.
                EventLog.WriteEntry("AlriLiaApi_debug", strLogMsg1);

                // The first eight characters of the issue id must equal the date with its dots
                // removed, for example a date "yyyy.mm.dd" against the id prefix "yyyymmdd"; an id
                // shorter than eight characters makes Substring throw.
                if (hMasterData.GetString("dp_date").Trim().Replace(".", "") != sIssueId.Substring(0, 8))
                    throw new Exception("승인번호 생성 도중 작성일자 불일치오류가 발생 했습니다.");

                // 승인번호 생성 후 작성일자 불일치 체크
                ((Hashtable)hMasterData)["issue_id"] = sIssueId;
            }
            else
            {
                // For types without an issue id, any caller-supplied issue_id is blanked, and the
                // column builder below then stores it as NULL.
                if (((Hashtable)hMasterData).ContainsKey("issue_id") == true)
                    ((Hashtable)hMasterData)["issue_id"] = string.Empty;
            }
            #endregion

            #region 거래처 디비 정보 가져오기
            // The partner is looked up by the counterparty number (the buyer's for sales, the
            // provider's for purchases), using the raw input before the dash normalisation below.
            // Only a true Result gives a connection, and ReturnMessage then carries the partner's
            // own number.
            ProcReturnInfo joinSqlConn = service.GetDbInfoBySaupNo((sBuyGubn == "0" ? hMasterData.GetString("regist_no").Trim() : hMasterData.GetString("provider_regist_no").Trim()));
            // Without a partner connection this stays null, and every mirrored-copy step below is
            // skipped.
            SqlConnection sqlJoinConn = null;
            string sJoinDocSinchNo = "";
            if (joinSqlConn.Result == true)
            {
                sqlJoinConn = joinSqlConn.ReturnValue as SqlConnection;
                sJoinDocSinchNo = joinSqlConn.ReturnMessage.Trim();
            }

            SqlConnection sqlConsignorConn = null;
            string sConsignorDocSinchNo = "";
            // A consignor is looked up only for surtax_gubn "4" or "5". Result is not tested, so a
            // lookup that found nothing leaves the connection null through the "as" cast while
            // still keeping its ReturnMessage.
            if ((hMasterData.GetString("surtax_gubn") == "4") || (hMasterData.GetString("surtax_gubn") == "5"))
            {
                ProcReturnInfo consignorSqlConn = service.GetDbInfoBySaupNo(hMasterData.GetString("consignor_regist_no").Trim());
                sqlConsignorConn = consignorSqlConn.ReturnValue as SqlConnection;
                sConsignorDocSinchNo = consignorSqlConn.ReturnMessage.Trim();
            }
            #endregion

            #region 기업정보 기초데이터 가공
            // With sRefBizInf "1", the caller's own side is overwritten from stored business info:
            // the provider fields for sales and the buyer fields for purchases. Any other sBuyGubn
            // value leaves the hashtable unchanged.
            if (sRefBizInf.Trim() == "1")
            {
                ProcReturnInfo procBizInf = function.GetBizInf(sSinchNo);
                // A failure reading the business info is returned as IsError, with the lookup's
                // message in SqlMessage, instead of being thrown like the validation errors.
                if (procBizInf.IsError)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "사업자 정보를 가져오는 도중 오류가 발생하였습니다.";
                    procReturnInfo.SqlMessage = procBizInf.ReturnMessage;
                    return procReturnInfo;
                }

                DataRow drBizInf = procBizInf.ReturnValue as DataRow;
                if (sBuyGubn == "0")
                {
                    ((Hashtable)hMasterData)["provider_regist_no"] = drBizInf["saup_no"].ToString();
                    ((Hashtable)hMasterData)["provider_firm_name"] = drBizInf["bupin_name"].ToString();
                    ((Hashtable)hMasterData)["provider_owner_name"] = drBizInf["owner_name"].ToString();
                    ((Hashtable)hMasterData)["provider_zip_no"] = drBizInf["zip_no"].ToString();
                    ((Hashtable)hMasterData)["provider_addr"] = drBizInf["zip_addr"].ToString();
                    ((Hashtable)hMasterData)["provider_upte"] = drBizInf["upte"].ToString();
                    ((Hashtable)hMasterData)["provider_jongmok"] = drBizInf["jongmok"].ToString();
                    ((Hashtable)hMasterData)["provider_jong_mng_no"] = drBizInf["jong_mng_no"].ToString();
                }
                else if (sBuyGubn == "1")
                {
                    ((Hashtable)hMasterData)["regist_no"] = drBizInf["saup_no"].ToString();
                    ((Hashtable)hMasterData)["firm_name"] = drBizInf["bupin_name"].ToString();
                    ((Hashtable)hMasterData)["owner_name"] = drBizInf["owner_name"].ToString();
                    ((Hashtable)hMasterData)["zip_no"] = drBizInf["zip_no"].ToString();
                    ((Hashtable)hMasterData)["addr"] = drBizInf["zip_addr"].ToString();
                    ((Hashtable)hMasterData)["upte"] = drBizInf["upte"].ToString();
                    ((Hashtable)hMasterData)["jongmok"] = drBizInf["jongmok"].ToString();
                    ((Hashtable)hMasterData)["jong_mng_no"] = drBizInf["jong_mng_no"].ToString();
                }
            }
            #endregion

            #region 사업자번호/주민번호 형식 체크
            // There are four accepted shapes: a dashed 3-2-5 business number, ten plain digits, a
            // dashed 6-7 resident number and thirteen plain digits.
            string patternBizNo = "^[\\d]{3}[-][\\d]{2}[-][\\d]{5}$";
            string patternBizNoNum = "^[\\d]{10}$";
            string patternJuNo = "^[\\d]{6}[-][\\d]{7}$";
            string patternJuNoNum = "^[\\d]{13}$";

            // All matches are computed once, before any rewrite; provider_regist_no and regist_no
            // are read with the indexer and so must be present, while the consignor value goes
            // through GetString.
            bool blnProviderRegNoBiz = Regex.IsMatch(((Hashtable)hMasterData)["provider_regist_no"].ToString().Trim(), patternBizNo);
            bool blnProviderRegNoBizNum = Regex.IsMatch(((Hashtable)hMasterData)["provider_regist_no"].ToString().Trim(), patternBizNoNum);
            bool blnRegNoBiz = Regex.IsMatch(((Hashtable)hMasterData)["regist_no"].ToString().Trim(), patternBizNo);
            bool blnRegNoBizNum = Regex.IsMatch(((Hashtable)hMasterData)["regist_no"].ToString().Trim(), patternBizNoNum);
            bool blnRegNoJu = Regex.IsMatch(((Hashtable)hMasterData)["regist_no"].ToString().Trim(), patternJuNo);
            bool blnRegNoJuNum = Regex.IsMatch(((Hashtable)hMasterData)["regist_no"].ToString().Trim(), patternJuNoNum);

            bool blnConsignorRegNoBiz = Regex.IsMatch(hMasterData.GetString("consignor_regist_no").Trim(), patternBizNo);
            bool blnConsignorRegNoBizNum = Regex.IsMatch(hMasterData.GetString("consignor_regist_no").Trim(), patternBizNoNum);
            bool blnConsignorRegNoJu = Regex.IsMatch(hMasterData.GetString("consignor_regist_no").Trim(), patternJuNo);
            bool blnConsignorRegNoJuNum = Regex.IsMatch(hMasterData.GetString("consignor_regist_no").Trim(), patternJuNoNum);

            // 공급자 사업자번호 형식이 올바르지 않을 경우
            if (blnProviderRegNoBiz == false && blnProviderRegNoBizNum == true)
            {
                // The provider must be a business number; ten plain digits are re-dashed, so
                // "1234567890" becomes "123-45-67890", and an already dashed value is kept as is.
                string sProviderRegNo = ((Hashtable)hMasterData)["provider_regist_no"].ToString().Trim();
                string sProviderRegNoBiz = sProviderRegNo.Substring(0, 3) + "-" + sProviderRegNo.Substring(3, 2) + "-" + sProviderRegNo.Substring(5, 5);
                ((Hashtable)hMasterData)["provider_regist_no"] = sProviderRegNoBiz;
            }
            else if (blnProviderRegNoBiz == false && blnProviderRegNoBizNum == false)
            {
                // Resident-number shapes are not accepted for the provider, so anything that is
                // not a business number ends here.
                throw new Exception("공급자 사업자번호 형식이 올바르지 않습니다.");
            }

            // Master.dbo.Setup.Regist_No
            string sRegNo = ((Hashtable)hMasterData)["regist_no"].ToString().Trim();
            // Master.dbo.Setup.Regist_No - 사업자 숫자열(-포함) 여부(T/F)
            string sRegNoBiz = "";
            // Master.dbo.Setup.Regist_No - 사업자 숫자열(-미포함) 여부(T/F)
            if (blnRegNoBiz == false && blnRegNoBizNum == true)
            {
                // Ten plain buyer digits are re-dashed as a business number, for example
                // "1234567890" becoming "123-45-67890".
                sRegNoBiz = sRegNo.Substring(0, 3) + "-" + sRegNo.Substring(3, 2) + "-" + sRegNo.Substring(5, 5);
                ((Hashtable)hMasterData)["regist_no"] = sRegNoBiz;
            }
            // Master.dbo.Setup.Regist_No - 주민코드 숫자열(-포함) 여부(T/F)
            else if (blnRegNoJu == false && blnRegNoJuNum == true)
            {
                // Thirteen plain buyer digits are re-dashed as a resident number, so
                // "1234561234567" becomes "123456-1234567"; an already dashed value of either kind
                // falls through every branch unchanged.
                sRegNoBiz = sRegNo.Substring(0, 6) + "-" + sRegNo.Substring(6, 7);
                ((Hashtable)hMasterData)["regist_no"] = sRegNoBiz;
            }
            // Master.dbo.Setup.Regist_No 형식이 올바르지 않을 경우
            else if ((blnRegNoBiz == false && blnRegNoBizNum == false) && (blnRegNoJu == false && blnRegNoJuNum == false))
            {
                // The buyer is rejected only when none of the four shapes matches.
                throw new Exception("공급받는자 사업자번호 또는 주민번호 형식이 올바르지 않습니다.");
            }


            // 수탁자/위수탁자 사업자번호 형식이 올바르지 않을 경우
            string sConsignorRegNo = hMasterData.GetString("consignor_regist_no").Trim();
            // This stays empty unless a plain consignor number is re-dashed below.
            string sConsignorRegNoBiz = "";
            // The consignor number is validated only for the consignment surtax codes, with the
            // same four shapes and rewrites as the buyer number.
            if ((hMasterData.GetString("surtax_gubn") == "4") || (hMasterData.GetString("surtax_gubn") == "5"))
            {
                // Master.dbo.Setup.Regist_No - 사업자 숫자열(-포함) 여부(T/F)
                if (blnConsignorRegNoBiz == false && blnConsignorRegNoBizNum == true)
                {
                    sConsignorRegNoBiz = sConsignorRegNo.Substring(0, 3) + "-" + sConsignorRegNo.Substring(3, 2) + "-" + sConsignorRegNo.Substring(5, 5);
                    ((Hashtable)hMasterData)["consignor_regist_no"] = sConsignorRegNoBiz;
                }
                // Master.dbo.Setup.Regist_No - 주민코드 숫자열(-포함) 여부(T/F)
                else if (blnConsignorRegNoJu == false && blnConsignorRegNoJuNum == true)
                {
                    sConsignorRegNoBiz = sConsignorRegNo.Substring(0, 6) + "-" + sConsignorRegNo.Substring(6, 7);
                    ((Hashtable)hMasterData)["consignor_regist_no"] = sConsignorRegNoBiz;
                }
                // Master.dbo.Setup.Regist_No 형식이 올바르지 않을 경우
                else if ((blnConsignorRegNoBiz == false && blnConsignorRegNoBizNum == false) && (blnConsignorRegNoJu == false && blnConsignorRegNoJuNum == false))
                {
                    throw new Exception("수탁자 사업자번호 또는 주민번호 형식이 올바르지 않습니다.");
                }
            }
            #endregion

            #region 데이터 저장준비
            // This one string is reused for every SQL statement that follows, and it is copied
            // into SqlQuery whenever a statement fails.
            string sDareResult = string.Empty;
            // Every entry added to these builders starts with ", ", so the lists can be appended
            // straight after the fixed columns of each INSERT; keys and values are appended in the
            // same step, so they stay aligned.
            System.Text.StringBuilder oMasterKey = new System.Text.StringBuilder();
            System.Text.StringBuilder oMasterDataField = new System.Text.StringBuilder();

            System.Text.StringBuilder oConsignorKey = new System.Text.StringBuilder();
            System.Text.StringBuilder oConsignorDataField = new System.Text.StringBuilder();

            // doc_state and proc_state default to "N" and "W"; they are written explicitly by the
            // INSERTs, and "W" decides below whether mirrored copies get a state.
            if (hMasterData.GetString("doc_state") == "")
                ((Hashtable)hMasterData)["doc_state"] = "N";

            if (hMasterData.GetString("proc_state") == "")
                ((Hashtable)hMasterData)["proc_state"] = "W";

            // The first pass turns every header key into a column except the state, group and
            // parent keys, which are written explicitly, and the consignor fields, which go to the
            // consign table. A blank value becomes an unquoted NULL.
            foreach (string tagName in ((Hashtable)hMasterData).Keys)
            {
                switch (tagName)
                {
                    case "doc_state":
                    case "proc_state":
                    case "read_state":
                    case "gkey":
                    case "pkey":
                    case "consignor_firm_name":
                    case "consignor_regist_no":
                    case "consignor_jong_mng_no":
                    case "consignor_owner_name":
                    case "consignor_zip_no":
                    case "consignor_addr":
                    case "consignor_upte":
                    case "consignor_jongmok":
                    case "consignor_mng_name":
                    case "consignor_mng_tel":
                    case "consignor_mng_htel":
                    case "consignor_mng_email":
                    case "consignor_mng_name1":
                    case "consignor_mng_tel1":
                    case "consignor_mng_htel1":
                    case "consignor_mng_email1":
                    case "consignor_mng_name2":
                    case "consignor_mng_tel2":
                    case "consignor_mng_htel2":
                    case "consignor_mng_email2":
                    case "consignor_rmk":
                    case "consignor_mng_selgubn":
                        break;
                    default:
                        oMasterKey.Append(", " + StringLib.AddQuotation(tagName.Trim()));
                        oMasterDataField.Append(", " + (((Hashtable)hMasterData)[tagName].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(((Hashtable)hMasterData)[tagName].ToString().Trim()) + "'"));
                        break;
                }
            }

            // The second pass collects only the consignor fields; they are gathered whatever the
            // surtax code is, but they are inserted only for codes "4" and "5".
            foreach (string tagName in ((Hashtable)hMasterData).Keys)
            {
                switch (tagName)
                {
                    case "consignor_firm_name":
                    case "consignor_regist_no":
                    case "consignor_jong_mng_no":
                    case "consignor_owner_name":
                    case "consignor_zip_no":
                    case "consignor_addr":
                    case "consignor_upte":
                    case "consignor_jongmok":
                    case "consignor_mng_name":
                    case "consignor_mng_tel":
                    case "consignor_mng_htel":
                    case "consignor_mng_email":
                    case "consignor_mng_name2":
                    case "consignor_mng_tel2":
                    case "consignor_mng_htel2":
                    case "consignor_mng_email2":
                    case "consignor_rmk":
                    case "consignor_mng_selgubn":
                        oConsignorKey.Append(", " + StringLib.AddQuotation(tagName.Trim()));
                        oConsignorDataField.Append(", " + (((Hashtable)hMasterData)[tagName].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(((Hashtable)hMasterData)[tagName].ToString().Trim()) + "'"));
                        break;
                    case "consignor_mng_name1":
                    case "consignor_mng_tel1":
                    case "consignor_mng_htel1":
                    case "consignor_mng_email1":
                        // For the "1"-suffixed contact fields every "1" is removed from the column
                        // name, so consignor_mng_email1 is stored as consignor_mng_email, while
                        // the "2"-suffixed fields keep their names.
                        oConsignorKey.Append(", " + StringLib.AddQuotation(tagName.Trim().Replace("1", "")));
                        oConsignorDataField.Append(", " + (((Hashtable)hMasterData)[tagName].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(((Hashtable)hMasterData)[tagName].ToString().Trim()) + "'"));
                        break;
                }
            }

            // These keys hold either a number or the literal text "NULL", which the INSERTs place
            // unquoted into the SQL.
            string sReverseGkey = "";
            string sReverseDockey = "";
            string sGkey = "";
            string sPkey = "";
            string sCnsgnGkey = "";
            string sCnsgnDockey = "";

            #region 연결계산서에 대한 처리
            // 당사가 공급하는 사업자번호대상문서 생성
            if (sqlJoinConn != null)
            {
                // 당사가 공급하는 사업자인지 체크
                if (hMasterData.GetString("gkey").Trim() != "")
                {
                    // With a partner and a given gkey, the newest own row in that group supplies
                    // reverse_dockey, meaning the partner's row; that row's gkey, read on the
                    // partner connection, becomes the mirrored copy's group.
                    sGkey = hMasterData.GetString("gkey").Trim();
                    sDareResult = "SELECT TOP 1 ISNULL(reverse_dockey,0) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " WHERE gkey = '" + StringLib.AddQuotation(sGkey) + "' ORDER BY dockey DESC";
                    string sLinkDockey = DbUtil.fnGetScalarValue(ref sqlConn, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);

                    if (sLinkDockey.Trim() != "0" && sLinkDockey.Trim() != "")
                    {
                        sDareResult = "SELECT TOP 1 ISNULL(gkey,0) FROM " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) + " WHERE dockey = " + sLinkDockey + " ORDER BY dockey DESC";
                        sReverseGkey = DbUtil.fnGetScalarValue(ref sqlJoinConn, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                    }
                }
                else
                {
                    // Without a gkey, the own row gets a NULL group here and a self-referencing
                    // gkey after insert.
                    sGkey = "NULL";
                }

                // A missing or zero partner group is stored as NULL on the mirrored copy.
                if ((sReverseGkey.Trim() == "") || (sReverseGkey.Trim() == "0"))
                    sReverseGkey = "NULL";

                if (hMasterData.GetString("pkey").Trim() != "")
                {
                    // A given pkey is looked up as an own dockey, and its reverse_dockey becomes
                    // the mirrored copy's parent, so parent links point inside the partner's data.
                    sPkey = hMasterData.GetString("pkey").Trim();
                    sDareResult = "SELECT ISNULL(reverse_dockey,0) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " WHERE dockey = '" + StringLib.AddQuotation(sPkey) + "'";
                    sReverseDockey = DbUtil.fnGetScalarValue(ref sqlConn, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                }
                else
                {
                    sPkey = "NULL";
                }

                // A missing or zero partner parent is stored as NULL on the mirrored copy.
                if ((sReverseDockey.Trim() == "") || (sReverseDockey.Trim() == "0"))
                    sReverseDockey = "NULL";
            }
            // 당사가 구매하는 사업자번호대상문서 생성
            else
            {
                // Without a partner only the caller's own gkey and pkey are needed, each kept as
                // given or set to NULL.
                if (hMasterData.GetString("gkey").Trim() == "")
                    sGkey = "NULL";
                else
                    sGkey = hMasterData.GetString("gkey").Trim();



                if (hMasterData.GetString("pkey").Trim() == "")
                    sPkey = "NULL";
                else
                    sPkey = hMasterData.GetString("pkey").Trim();
            }
            // 수탁사가 존재하는경우 수탁사에대한 대상문서 생성
            if (sqlConsignorConn != null)
            {
                // 수탁사가 당사에 존재하는지 체크
                if (hMasterData.GetString("gkey").Trim() != "")
                {
                    // The consignor path follows cnsgn_dockey instead of reverse_dockey; the
                    // second query uses the same-side table on the consignor connection, because
                    // the consignor copy is not side-swapped.
                    sGkey = hMasterData.GetString("gkey").Trim();
                    sDareResult = "SELECT TOP 1 ISNULL(cnsgn_dockey,0) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " WHERE gkey = '" + StringLib.AddQuotation(sGkey) + "' ORDER BY dockey DESC";
                    string sConsignorDockey = DbUtil.fnGetScalarValue(ref sqlConn, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);

                    if (sConsignorDockey.Trim() != "0" && sConsignorDockey.Trim() != "")
                    {
                        sDareResult = "SELECT TOP 1 ISNULL(gkey,0) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " WHERE dockey = " + sConsignorDockey + " ORDER BY dockey DESC";
                        sCnsgnGkey = DbUtil.fnGetScalarValue(ref sqlConsignorConn, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                    }
                }
                else
                {
                    sGkey = "NULL";
                }

                // A missing or zero consignor group is stored as NULL on the consignor copy.
                if ((sCnsgnGkey.Trim() == "") || (sCnsgnGkey.Trim() == "0"))
                    sCnsgnGkey = "NULL";

                if (hMasterData.GetString("pkey").Trim() != "")
                {
                    // The parent of the consignor copy is the cnsgn_dockey of the own row named by
                    // pkey.
                    sPkey = hMasterData.GetString("pkey").Trim();
                    sDareResult = "SELECT ISNULL(cnsgn_dockey,0) FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " WHERE dockey = '" + StringLib.AddQuotation(sPkey) + "'";
                    sCnsgnDockey = DbUtil.fnGetScalarValue(ref sqlConn, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                }
                else
                {
                    sPkey = "NULL";
                }

                // A missing or zero consignor parent is stored as NULL on the consignor copy.
                if ((sCnsgnDockey.Trim() == "") || (sCnsgnDockey.Trim() == "0"))
                    sCnsgnDockey = "NULL";
            }
            #endregion
            #endregion

            #region 디비 데이터 처리
            // 매출문서 처리
            if (sqlConn.State == ConnectionState.Closed)
                sqlConn.Open();

            // 매입문서 처리
            if (sqlJoinConn != null)
            {
                // Each connection must be open before BeginTransaction; connections that are
                // already open are reused as they are.
                if (sqlJoinConn.State == ConnectionState.Closed) sqlJoinConn.Open();
            }

            // 수탁사에대한 처리
            if (sqlConsignorConn != null)
            {
                if (sqlConsignorConn.State == ConnectionState.Closed) sqlConsignorConn.Open();
            }

            // There is one separate transaction per connection, each at ReadUncommitted; they are
            // committed one after another at the end, and every failure path below rolls back the
            // transactions that are open.
            SqlTransaction sqlTran = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
            {
                SqlTransaction sqlJoinTran = null;
                if (sqlJoinConn != null)
                {
                    sqlJoinTran = sqlJoinConn.BeginTransaction(IsolationLevel.ReadUncommitted);

                }

                SqlTransaction sqlConsignorTran = null;
                if (sqlConsignorConn != null)
                {
                    sqlConsignorTran = sqlConsignorConn.BeginTransaction(IsolationLevel.ReadUncommitted);
                }

                // These dockeys stay empty when the matching copy is not created, and later steps
                // test for that empty value.
                string sMasterDockey = "";
                string sJoinDocDockey = "";
                string sConsignorDockey = "";
                #region 매출/매입문서 (doclstmst)
                try
                {
                    #region // 작업문서를 생성 하기 전에 해당 문서의 문서정보를 입력 후 처리
                    // The own row gets fixed columns, read_state "0", cnsgn_gubn "2" on sales
                    // only, the hashtable columns and org_issue_id, with null stored as an empty
                    // string; sBuyGubn picks the sales or purchase master table.
                    sDareResult = "INSERT INTO " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " (wtime, doc_state, proc_state, gkey, pkey, read_state " + (sBuyGubn == "0" ? ",cnsgn_gubn " : "") + oMasterKey.ToString() + ", org_issue_id ) VALUES (GETDATE(), '" + StringLib.AddQuotation(hMasterData.GetString("doc_state")) + "','" + StringLib.AddQuotation(hMasterData.GetString("proc_state")) + "'," + (sGkey == "NULL" ? "NULL" : "'" + StringLib.AddQuotation(sGkey) + "'") + "," + (sPkey == "NULL" ? "NULL" : "'" + StringLib.AddQuotation(sPkey) + "'") + ",'0'" + (sBuyGubn == "0" ? ",'2'" : "") + oMasterDataField.ToString() + ", '" + StringLib.AddQuotation(org_issue_id ?? "") + "')";
                    int iInsertCnt0 = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                    // Zero affected rows is treated as failure; the SQL text is returned for
                    // diagnosis and every open transaction is rolled back.
                    if (iInsertCnt0 <= 0)
                    {
                        procReturnInfo.IsError = true;
                        procReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                        procReturnInfo.SqlQuery = sDareResult.Trim();
                        DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                        if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                        if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                        return procReturnInfo;
                    }

                    // 당사의 문서 고유키를 획득
                    sDareResult = "SELECT ISNULL(@@IDENTITY,-1) AS dockey";

                    // @@IDENTITY is read on the same connection and transaction right after the
                    // insert; ISNULL turns "no identity" into "-1", which is tested next.
                    sMasterDockey = DbUtil.fnTranGetScalarValue(ref sqlConn, ref sqlTran, sDareResult, m_DbCommandTimeout);
                    if (sMasterDockey == "-1")
                    {
                        procReturnInfo.IsError = true;
                        procReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(001)";
                        procReturnInfo.SqlQuery = sDareResult.Trim();
                        DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                        if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                        if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                        return procReturnInfo;
                    }

                    // 당사가 공급하는 사업자번호 문서 매입 정보
                    if ((hMasterData.GetString("surtax_gubn") == "4") || (hMasterData.GetString("surtax_gubn") == "5"))
                    {
                        // Consignment documents get a consign row keyed by the new dockey, holding
                        // the consignor fields gathered earlier.
                        sDareResult = "INSERT INTO " + (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE) + " (dockey " + oConsignorKey.ToString() + ") VALUES (" + sMasterDockey + oConsignorDataField.ToString() + ")";
                        int iConsignorInsertCnt0 = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iConsignorInsertCnt0 <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                            return procReturnInfo;
                        }
                    }

                    // 당사가 구매하는 사업자번호 문서 매출 정보
                    if (sqlJoinConn != null)
                    {
                        // A mirrored copy takes the sender's doc_state. When proc_state is not "W"
                        // it also gets proc_state and read_state "2"; when it is "W", both are
                        // left blank.
                        string sSeriYN = "";
                        string sSeriYN1 = "";
                        string sConfSend = "";

                        // 전송 에러있으면 작업자번호에 보낸상태를 넣기, -> 정상건만 '세금계산서를 입력해주세요' 보여줌
                        if (((Hashtable)hMasterData)["proc_state"].ToString().Trim().ToUpper() != "W")
                        {
                            sSeriYN = ((Hashtable)hMasterData)["doc_state"].ToString().Trim();
                            sSeriYN1 = ((Hashtable)hMasterData)["proc_state"].ToString().Trim();
                            sConfSend = "2";
                        }
                        else
                        {
                            sSeriYN = ((Hashtable)hMasterData)["doc_state"].ToString().Trim();
                            sSeriYN1 = "";
                            sConfSend = "";
                        }

                        // The partner copy goes into the opposite-side master table, pointing back
                        // through reverse_sinch_no and reverse_dockey to the own row; its group
                        // and parent come from the partner-side lookups above.
                        sDareResult = "INSERT INTO " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) + " (wtime, doc_state, proc_state, gkey, pkey, reverse_sinch_no, reverse_dockey, read_state " + oMasterKey.ToString() + ") VALUES (GETDATE(), '" + StringLib.AddQuotation(sSeriYN) + "','" + StringLib.AddQuotation(sSeriYN1) + "'," + sReverseGkey + "," + sReverseDockey + ",'" + StringLib.AddQuotation(sSinchNo ?? "") + "'," + sMasterDockey + ",'" + StringLib.AddQuotation(sConfSend) + "' " + oMasterDataField.ToString() + ")";
                        int iInsertCnt1 = DbUtil.fnTranExecuteCommand(ref sqlJoinConn, ref sqlJoinTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iInsertCnt1 <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(002)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                            return procReturnInfo;
                        }

                        // 매입사의 문서 고유키를 획득
                        sDareResult = "SELECT ISNULL(@@IDENTITY,-1) AS dockey";

                        // The partner copy's dockey is read inside the partner transaction and is
                        // used below to link the rows, set its group and insert its items.
                        sJoinDocDockey = DbUtil.fnTranGetScalarValue(ref sqlJoinConn, ref sqlJoinTran, sDareResult, m_DbCommandTimeout);
                        if (sJoinDocDockey == "-1")
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(002)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                            return procReturnInfo;
                        }

                        // 당사가 구매하는 사업자번호 문서 매출 정보
                        if ((hMasterData.GetString("surtax_gubn") == "4") || (hMasterData.GetString("surtax_gubn") == "5"))
                        {
                            // The partner's consign row goes into the opposite-side consign table,
                            // keyed by the partner copy's dockey.
                            sDareResult = "INSERT INTO " + (sBuyGubn == "0" ? BUYCONSIGN_TABLE : CONSIGN_TABLE) + " (dockey " + oConsignorKey.ToString() + ") VALUES (" + sJoinDocDockey + oConsignorDataField.ToString() + ")";
                            int iConsignorInsertCnt0 = DbUtil.fnTranExecuteCommand(ref sqlJoinConn, ref sqlJoinTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iConsignorInsertCnt0 <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }
                        }
                    }

                    // 수탁사가 당사에 존재하는경우 처리
                    if (sqlConsignorConn != null)
                    {
                        // The consignor copy follows the same state rule as the partner copy.
                        string sSeriYN = "";
                        string sSeriYN1 = "";
                        string sConfSend = "";

                        if (((Hashtable)hMasterData)["proc_state"].ToString().Trim().ToUpper() != "W")
                        {
                            sSeriYN = ((Hashtable)hMasterData)["doc_state"].ToString().Trim();
                            sSeriYN1 = ((Hashtable)hMasterData)["proc_state"].ToString().Trim();
                            sConfSend = "2";
                        }
                        else
                        {
                            sSeriYN = ((Hashtable)hMasterData)["doc_state"].ToString().Trim();
                            sSeriYN1 = "";
                            sConfSend = "";
                        }

                        // The consignor copy stays on the same side and links to the partner copy
                        // (reverse_*) and to the own row (cnsgn_*); on sales it is marked
                        // cnsgn_gubn "1", against "2" on the own row.
                        sDareResult = "INSERT INTO " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " (wtime, doc_state, proc_state, gkey, pkey, reverse_sinch_no, reverse_dockey, cnsgn_sinch_no, cnsgn_dockey, read_state" + (sBuyGubn == "0" ? ", cnsgn_gubn" : "") + oMasterKey.ToString() + ") VALUES (GETDATE(), '" + StringLib.AddQuotation(sSeriYN) + "', '" + StringLib.AddQuotation(sSeriYN1) + "', " + (sCnsgnGkey.Trim() == "" ? "NULL" : sCnsgnGkey) + ", " + (sCnsgnDockey.Trim() == "" ? "NULL" : sCnsgnDockey) + ", '" + sJoinDocSinchNo + "'," + (sJoinDocDockey.Trim() == "" ? "NULL" : sJoinDocDockey) + ", '" + StringLib.AddQuotation(sSinchNo ?? "") + "', " + (sMasterDockey.Trim() == "" ? "NULL" : sMasterDockey) + ", '" + StringLib.AddQuotation(sConfSend) + "' " + (sBuyGubn == "0" ? ",'1'" : "") + oMasterDataField.ToString() + ")";

                        int iInsertCnt1 = DbUtil.fnTranExecuteCommand(ref sqlConsignorConn, ref sqlConsignorTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iInsertCnt1 <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(002)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                            return procReturnInfo;
                        }

                        // 수탁사의 문서 고유키를 획득
                        sDareResult = "SELECT ISNULL(@@IDENTITY,-1) AS dockey";

                        // The consignor copy's dockey is needed for the link updates, the group
                        // update, its items and its XML update.
                        sConsignorDockey = DbUtil.fnTranGetScalarValue(ref sqlConsignorConn, ref sqlConsignorTran, sDareResult, m_DbCommandTimeout);
                        if (sConsignorDockey == "-1")
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(002)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                            return procReturnInfo;
                        }

                        // 수탁사 문서 위수탁
                        if ((hMasterData.GetString("surtax_gubn") == "4") || (hMasterData.GetString("surtax_gubn") == "5"))
                        {
                            // The consignor side gets its own consign row keyed by the consignor
                            // copy's dockey.
                            sDareResult = "INSERT INTO " + (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE) + " (dockey " + oConsignorKey.ToString() + ") VALUES (" + sConsignorDockey + oConsignorDataField.ToString() + ")";
                            int iConsignorInsertCnt0 = DbUtil.fnTranExecuteCommand(ref sqlConsignorConn, ref sqlConsignorTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iConsignorInsertCnt0 <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }
                        }
                    }

                    // 주 문서에 gkey 필드가 비어있을경우(단일문서) gkey 생성
                    if (hMasterData.GetString("gkey").Trim() == "")
                    {
                        // A document sent without a gkey forms its own group, so each new row's
                        // gkey is set to its own dockey; a given gkey was already written by the
                        // INSERTs.
                        sDareResult = "UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " SET gkey = '" + sMasterDockey + "' WHERE dockey = '" + sMasterDockey + "' ";
                        int iUpdate2Cnt0 = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iUpdate2Cnt0 <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "문서를 그룹화 하는 도중 오류가 발생하였습니다.(001)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            return procReturnInfo;
                        }

                        if (sqlJoinConn != null)
                        {
                            // The partner copy forms its own group in the same way, using the
                            // partner dockey.
                            sDareResult = "UPDATE " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) + " SET gkey = '" + sJoinDocDockey + "' WHERE dockey = '" + sJoinDocDockey + "' ";
                            iUpdate2Cnt0 = DbUtil.fnTranExecuteCommand(ref sqlJoinConn, ref sqlJoinTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iUpdate2Cnt0 <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "문서를 그룹화 하는 도중 오류가 발생하였습니다.(002)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                return procReturnInfo;
                            }
                        }

                        if (sqlConsignorConn != null)
                        {
                            // The consignor copy forms its own group in the same way, using the
                            // consignor dockey.
                            sDareResult = "UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " SET gkey = '" + sConsignorDockey + "' WHERE dockey = '" + sConsignorDockey + "' ";
                            iUpdate2Cnt0 = DbUtil.fnTranExecuteCommand(ref sqlConsignorConn, ref sqlConsignorTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iUpdate2Cnt0 <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "문서를 그룹화 하는 도중 오류가 발생하였습니다.(002)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }
                        }
                    }

                    // 당사의 대상사업자 문서 KEY를 입력
                    if (sqlJoinConn != null)
                    {
                        // Only when a partner copy exists, the own row stores links to both
                        // copies; the fixed not-found text from the consignor lookup is stored as
                        // an empty number, and cnsgn_dockey is empty when there is no consignor
                        // copy.
                        sDareResult = " UPDATE " + (sBuyGubn.Trim() == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE)
                                    + " SET  cnsgn_sinch_no = '" + (sConsignorDocSinchNo.Trim() == "사업자정보가 없습니다." ? "" : sConsignorDocSinchNo)
                                    + "',  cnsgn_dockey = '" + sConsignorDockey
                                    + "',  reverse_sinch_no = '" + sJoinDocSinchNo
                                    + "',  reverse_dockey = " + sJoinDocDockey
                                    + "  WHERE dockey = " + sMasterDockey;

                        int iUpdate3Cnt = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iUpdate3Cnt <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "대상문서 정보 입력도중 오류가 발생하였습니다.";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            return procReturnInfo;
                        }
                    }

                    // 당사의 하위위수탁 수탁사 문서 정보 입력
                    if ((sqlConsignorConn != null) && (sJoinDocDockey.Trim() != ""))
                    {
                        // The partner copy is linked to the consignor copy, so all three rows can
                        // reach one another.
                        sDareResult = " UPDATE " + (sBuyGubn.Trim() == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE)
                                    + " SET  cnsgn_sinch_no = '" + (sConsignorDocSinchNo.Trim() == "사업자정보가 없습니다." ? "" : sConsignorDocSinchNo)
                                    + "',  cnsgn_dockey = '" + sConsignorDockey
                                    + "' WHERE dockey = " + sJoinDocDockey;
                        int iUpdate3Cnt = DbUtil.fnTranExecuteCommand(ref sqlJoinConn, ref sqlJoinTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iUpdate3Cnt <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "대상문서 정보 입력도중 오류가 발생하였습니다.";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            return procReturnInfo;
                        }
                    }

                    // 수정세금계산서 일 경우 수정세금계산서 항목을 반대 문서에도 입력해준다.
                    if (sBuyGubn == "0")
                    {
                        // On sales the modification fields are copied to each row, with a blank
                        // document type stored as "1"; only the own row is set as its own group
                        // with pair key 0.
                        sDareResult = " UPDATE doclstmst SET ";
                        if (hMasterData.GetString("modcause_gubn").Trim() != "")
                        {
                            sDareResult += " modcause_gubn = '" + StringLib.AddQuotation(hMasterData.GetString("modcause_gubn").Trim()) + "', ";
                        }
                        else
                        {
                            sDareResult += " modcause_gubn = '', ";
                        }

                        if (hMasterData.GetString("ntstax_doctype").Trim() != "")
                        {
                            sDareResult += " ntstax_doctype = '" + StringLib.AddQuotation(hMasterData.GetString("ntstax_doctype").Trim()) + "', ";
                        }
                        else
                        {
                            sDareResult += " ntstax_doctype = '1', ";
                        }

                        sDareResult += " ntstax_groupkey = " + sMasterDockey + ",  ntstax_pairkey = 0  WHERE dockey = " + sMasterDockey;

                        int iUpdate4Cnt = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iUpdate4Cnt <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "매출문서 정보를 변경하는 도중 오류가 발생하였습니다.(001)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                            return procReturnInfo;
                        }

                        if (sqlJoinConn != null)
                        {
                            sDareResult = " UPDATE buydoclstmst SET ";
                            if (hMasterData.GetString("modcause_gubn").Trim() != "")
                            {
                                sDareResult += " modcause_gubn = '" + StringLib.AddQuotation(hMasterData.GetString("modcause_gubn").Trim()) + "', ";
                            }
                            else
                            {
                                sDareResult += " modcause_gubn = '', ";
                            }

                            if (hMasterData.GetString("ntstax_doctype").Trim() != "")
                            {
                                sDareResult += " ntstax_doctype = '" + StringLib.AddQuotation(hMasterData.GetString("ntstax_doctype").Trim()) + "' ";
                            }
                            else
                            {
                                sDareResult += " ntstax_doctype = '1' ";
                            }

                            sDareResult += " WHERE dockey = " + sJoinDocDockey;

                            iUpdate4Cnt = DbUtil.fnTranExecuteCommand(ref sqlJoinConn, ref sqlJoinTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iUpdate4Cnt <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "매입문서 정보를 변경하는 도중 오류가 발생하였습니다.(001)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }
                        }

                        if (sqlConsignorConn != null)
                        {
                            sDareResult = " UPDATE doclstmst SET ";
                            if (hMasterData.GetString("modcause_gubn").Trim() != "")
                            {
                                sDareResult += " modcause_gubn = '" + StringLib.AddQuotation(hMasterData.GetString("modcause_gubn").Trim()) + "', ";
                            }
                            else
                            {
                                sDareResult += " modcause_gubn = '', ";
                            }

                            if (hMasterData.GetString("ntstax_doctype").Trim() != "")
                            {
                                sDareResult += " ntstax_doctype = '" + StringLib.AddQuotation(hMasterData.GetString("ntstax_doctype").Trim()) + "' ";
                            }
                            else
                            {
                                sDareResult += " ntstax_doctype = '1' ";
                            }

                            sDareResult += " WHERE dockey = " + sConsignorDockey;

                            iUpdate4Cnt = DbUtil.fnTranExecuteCommand(ref sqlConsignorConn, ref sqlConsignorTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iUpdate4Cnt <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "매출문서 정보를 변경하는 도중 오류가 발생하였습니다.(001)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }

                        }
                    }
                    else
                    {
                        // On purchases the input modification fields are ignored: the own row and
                        // the consignor copy are reset to type "1" with no reason, and the
                        // partner's sales copy also becomes its own group with pair key 0.
                        sDareResult = " UPDATE buydoclstmst SET  ntstax_doctype = '1',  modcause_gubn = ''  WHERE dockey = " + sMasterDockey;
                        int iUpdate4Cnt = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iUpdate4Cnt <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "매입문서 정보를 변경하는 도중 오류가 발생하였습니다.(002)";
                            procReturnInfo.SqlQuery = sDareResult.Trim();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                            return procReturnInfo;
                        }

                        if (sqlJoinConn != null)
                        {
                            sDareResult = " UPDATE doclstmst SET  ntstax_groupkey = " + sJoinDocDockey + ",  ntstax_pairkey = 0,  ntstax_doctype = '1',  modcause_gubn = ''  WHERE dockey = " + sJoinDocDockey;
                            iUpdate4Cnt = DbUtil.fnTranExecuteCommand(ref sqlJoinConn, ref sqlJoinTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iUpdate4Cnt <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "매출문서 정보를 변경하는 도중 오류가 발생하였습니다.(002)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }
                        }

                        if (sqlConsignorConn != null)
                        {
                            sDareResult = " UPDATE buydoclstmst SET  ntstax_doctype = '1',  modcause_gubn = ''  WHERE dockey = " + sConsignorDockey;
                            iUpdate4Cnt = DbUtil.fnTranExecuteCommand(ref sqlConsignorConn, ref sqlConsignorTran, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iUpdate4Cnt <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "매입문서 정보를 변경하는 도중 오류가 발생하였습니다.(002)";
                                procReturnInfo.SqlQuery = sDareResult.Trim();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }
                        }
                    }

                    #endregion

                    // 각 문서 세부 입력
                    #region // 당사의 문서 품목 정보 입력
                    System.Text.StringBuilder oSbItemQuery = new System.Text.StringBuilder();
                    // Items whose column named by ITEM_TABLE is blank are skipped; the others are
                    // joined into one batch of INSERTs run once, and an empty batch is not run at
                    // all.
                    foreach (DataRow oRow in dtItemData.Rows)
                    {
                        if (oRow[ITEM_TABLE].ToString().Trim() != "")
                        {
                            oSbItemQuery.Append("INSERT INTO " + ((sBuyGubn.Trim() == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE) + " (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) VALUES ("));
                            oSbItemQuery.Append("'" + sMasterDockey + "', ");
                            oSbItemQuery.Append((oRow["month"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["month"].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow["day"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["day"].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow[ITEM_TABLE].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow[ITEM_TABLE].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow["detail"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["detail"].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow["quantity"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["quantity"].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow["price"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["price"].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow["svc_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["svc_amt"].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow["tax_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["tax_amt"].ToString().Trim()) + "'") + ", ");
                            oSbItemQuery.Append((oRow["rmk"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["rmk"].ToString().Trim()) + "'") + ") \n");
                        }
                    }
                    if (oSbItemQuery.Length > 0)
                    {
                        int iInsertCnt2 = DbUtil.fnTranExecuteCommand(ref sqlConn, ref sqlTran, oSbItemQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iInsertCnt2 <= 0)
                        {
                            procReturnInfo.IsError = true;
                            procReturnInfo.ReturnMessage = "문서 품목 저장 도중 오류가 발생하였습니다.(001)";
                            procReturnInfo.SqlQuery = oSbItemQuery.ToString();
                            DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                            if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                            return procReturnInfo;
                        }
                    }
                    #endregion

                    // 당사가 구매한 거래처 문서 품목 정보 입력
                    if (sqlJoinConn != null)
                    {
                        // The same item rows are copied to the partner copy in the opposite-side
                        // item table.
                        System.Text.StringBuilder oSbItemQueryJoin = new System.Text.StringBuilder();
                        foreach (DataRow oRow in dtItemData.Rows)
                        {
                            if (oRow[ITEM_TABLE].ToString().Trim() != "")
                            {
                                oSbItemQueryJoin.Append("INSERT INTO " + ((sBuyGubn.Trim() == "0" ? BUYDOC_SLAVE_TABLE : DOC_SLAVE_TABLE) + " (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) VALUES ("));
                                oSbItemQueryJoin.Append("'" + sJoinDocDockey + "', ");
                                oSbItemQueryJoin.Append((oRow["month"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["month"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow["day"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["day"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow[ITEM_TABLE].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow[ITEM_TABLE].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow["detail"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["detail"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow["quantity"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["quantity"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow["price"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["price"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow["svc_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["svc_amt"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow["tax_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["tax_amt"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryJoin.Append((oRow["rmk"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["rmk"].ToString().Trim()) + "'") + ") \n");
                            }
                        }
                        if (oSbItemQueryJoin.Length > 0)
                        {
                            int iInsertCnt2 = DbUtil.fnTranExecuteCommand(ref sqlJoinConn, ref sqlJoinTran, oSbItemQueryJoin.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iInsertCnt2 <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "문서 품목 저장 도중 오류가 발생하였습니다.(002)";
                                procReturnInfo.SqlQuery = oSbItemQueryJoin.ToString();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                                return procReturnInfo;
                            }
                        }
                    }
                    // 수탁사 정보 등록
                    if (sqlConsignorConn != null)
                    {
                        // The same item rows are copied to the consignor copy in the same-side
                        // item table.
                        System.Text.StringBuilder oSbItemQueryConsignor = new System.Text.StringBuilder();
                        foreach (DataRow oRow in dtItemData.Rows)
                        {
                            if (oRow[ITEM_TABLE].ToString().Trim() != "")
                            {
                                oSbItemQueryConsignor.Append("INSERT INTO " + ((sBuyGubn.Trim() == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE) + " (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) VALUES ("));
                                oSbItemQueryConsignor.Append("'" + sConsignorDockey + "', ");
                                oSbItemQueryConsignor.Append((oRow["month"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["month"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow["day"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["day"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow[ITEM_TABLE].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow[ITEM_TABLE].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow["detail"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["detail"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow["quantity"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["quantity"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow["price"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["price"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow["svc_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["svc_amt"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow["tax_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["tax_amt"].ToString().Trim()) + "'") + ", ");
                                oSbItemQueryConsignor.Append((oRow["rmk"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(oRow["rmk"].ToString().Trim()) + "'") + ") \n");
                            }
                        }
                        if (oSbItemQueryConsignor.Length > 0)
                        {
                            int iInsertCnt2 = DbUtil.fnTranExecuteCommand(ref sqlConsignorConn, ref sqlConsignorTran, oSbItemQueryConsignor.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iInsertCnt2 <= 0)
                            {
                                procReturnInfo.IsError = true;
                                procReturnInfo.ReturnMessage = "문서 품목 저장 도중 오류가 발생하였습니다.(002)";
                                procReturnInfo.SqlQuery = oSbItemQueryConsignor.ToString();
                                DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                                if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                                return procReturnInfo;
                            }
                        }
                    }

                    // 세금계산서/계산서 일경우 작성할 수 있는 남은 건수를 체크
                    if (hMasterData.GetString("doc_gubn") == "1" || hMasterData.GetString("doc_gubn") == "2")
                    {
                        // 사용량 체크
                        sDareResult = " DECLARE @sResult VARCHAR \n" +
                                      " EXEC spDiscountTaxVolume '" + StringLib.AddQuotation(sSinchNo) + "', 1, 'dockey:" + sMasterDockey + "'\n" +
                                      " SELECT @sResult";
                        // Usage is charged through a stored procedure on a separate master
                        // connection, outside the three transactions; a result of "empty" or
                        // "deficient", in any case, throws into the catch below, which rolls the
                        // document back.
                        string sResult = DbUtil.fnGetScalarValue(ref sqlMstConn, sDareResult, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (sResult.Trim().ToLower() == "empty" || sResult.Trim().ToLower() == "deficient")
                        {
                            throw new Exception("사용량을 초과하였습니다. 관리자에게 문의해 주세요.");
                        }
                    }

                    // Commits run in a fixed order: own, then partner, then consignor.
                    DbUtil.fnTranCommit(ref sqlConn, ref sqlTran);
                    if (sqlJoinConn != null) DbUtil.fnTranCommit(ref sqlJoinConn, ref sqlJoinTran);
                    if (sqlConsignorConn != null) DbUtil.fnTranCommit(ref sqlConsignorConn, ref sqlConsignorTran);

                    procReturnInfo.Result = true;
                    // The new own-side dockey is returned as a string; XML generation below
                    // changes this result only when it fails.
                    procReturnInfo.ReturnValue = sMasterDockey;
                }
                catch (Exception ex)
                {
                    // Any exception in the save block, including the usage-exceeded one, is
                    // returned as IsError with an "INSERT_C>" prefix after every open transaction
                    // is rolled back.
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "INSERT_C>" + ex.Message;
                    DbUtil.fnTranRollback(ref sqlConn, ref sqlTran);
                    if (sqlJoinConn != null) DbUtil.fnTranRollback(ref sqlJoinConn, ref sqlJoinTran);
                    if (sqlConsignorConn != null) DbUtil.fnTranRollback(ref sqlConsignorConn, ref sqlConsignorTran);
                    return procReturnInfo;
                }
                #endregion

                #region XML 생성 및 저장
                // XML is built only after commit, from the one own-side dockey; a failure returns
                // IsError while the saved rows stay in place.
                string[] sDockey = new string[1];
                sDockey[0] = sMasterDockey;
                ProcReturnInfo procMakeXml = MakeXml(sSinchNo, sBuyGubn, sDockey, false, false, "UTF-8");
                if (procMakeXml.IsError)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(101)";
                    // Failure details go to the event log only when m_IsWriteEventLog is "1".
                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string strLogMsg = "clsDocument>Insert_C_Error : \n" +
                                            "ReturnMessage : " + procReturnInfo.ReturnMessage + "\n" +
                                            "procMakeXml_ReturnMessage : " + procMakeXml.ReturnMessage + "\n";
                        EventLog.WriteEntry("AlriLiaApi", strLogMsg);
                    }

                    return procReturnInfo;
                }

                // The counterparty number is already in dashed form after normalisation; removing
                // the dashes leaves ten or thirteen digits.
                string sCheckSaupNo = (sBuyGubn == "0" ? ((Hashtable)hMasterData)["regist_no"].ToString().Trim() : ((Hashtable)hMasterData)["provider_regist_no"].ToString().Trim()); // 바이패스에 데이터를 보낼 사업자 정보
                sCheckSaupNo = sCheckSaupNo.Replace("-", "");

                // Key들을 암호화 해준다.
                string sSrvKey = StringLib.Base64Encode(procMakeXml.ReturnValue.ToString(), "SYSTEMDEFAULT");
                string sCertKey = StringLib.Base64Encode(sCheckSaupNo, "SYSTEMDEFAULT");

                // 문서 XML 정보 데이터베이스에 저장
                sDareResult = " UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " SET  accountdata = '" + StringLib.AddQuotation(sSrvKey) + "',  confirmkey = '" + StringLib.AddQuotation(sCertKey) + "'  WHERE dockey = " + sMasterDockey + " \n";
                // This update runs without a transaction; Result is already true from the commit
                // step, so on this failure both Result and IsError are true.
                int iUpdateCnt = DbUtil.fnExecuteCommand(ref sqlConn, sDareResult, m_DbCommandTimeout);
                if (iUpdateCnt <= 0)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(102)";
                    procReturnInfo.SqlQuery = sDareResult.Trim();
                    if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                    {
                        string strLogMsg = "clsDocument>Insert_C_Error : \n" +
                                            "ReturnMessage : " + procReturnInfo.ReturnMessage + "\n" +
                                            "SqlQuery : " + procReturnInfo.SqlQuery + "\n";
                        EventLog.WriteEntry("AlriLiaApi", strLogMsg);
                    }
                    return procReturnInfo;
                }

                if (sqlJoinConn != null)
                {
                    // The partner copy receives the same encoded values in its opposite-side
                    // master table.
                    sDareResult = " UPDATE " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) + " SET  accountdata = '" + StringLib.AddQuotation(sSrvKey) + "',  confirmkey = '" + StringLib.AddQuotation(sCertKey) + "'  WHERE dockey = " + sJoinDocDockey + " \n";
                    iUpdateCnt = DbUtil.fnExecuteCommand(ref sqlJoinConn, sDareResult, m_DbCommandTimeout);
                    if (iUpdateCnt <= 0)
                    {
                        procReturnInfo.IsError = true;
                        procReturnInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(202)";
                        procReturnInfo.SqlQuery = sDareResult.Trim();
                        if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                        {
                            string strLogMsg = "clsDocument>Insert_C_Error : \n" +
                                               "ReturnMessage : " + procReturnInfo.ReturnMessage + "\n" +
                                               "SqlQuery : " + procReturnInfo.SqlQuery + "\n";
                            EventLog.WriteEntry("AlriLiaApi", strLogMsg);
                        }
                        return procReturnInfo;
                    }
                }

                if (sqlConsignorConn != null)
                {
                    // The consignor copy receives the same encoded values in its same-side master
                    // table.
                    sDareResult = " UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) + " SET  accountdata = '" + StringLib.AddQuotation(sSrvKey) + "',  confirmkey = '" + StringLib.AddQuotation(sCertKey) + "'  WHERE dockey = " + sConsignorDockey + " \n";
                    iUpdateCnt = DbUtil.fnExecuteCommand(ref sqlConsignorConn, sDareResult, m_DbCommandTimeout);
                    if (iUpdateCnt <= 0)
                    {
                        procReturnInfo.IsError = true;
                        procReturnInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(202)";
                        procReturnInfo.SqlQuery = sDareResult.Trim();
                        if (m_IsWriteEventLog != null && m_IsWriteEventLog == "1")
                        {
                            string strLogMsg = "clsDocument>Insert_C_Error : \n" +
                                               "ReturnMessage : " + procReturnInfo.ReturnMessage + "\n" +
                                               "SqlQuery : " + procReturnInfo.SqlQuery + "\n";
                            EventLog.WriteEntry("AlriLiaApi", strLogMsg);
                        }
                        return procReturnInfo;
                    }
                }

                // Reaching here means every copy was saved and tagged, and the result carries the
                // own-side dockey.
                return procReturnInfo;
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
