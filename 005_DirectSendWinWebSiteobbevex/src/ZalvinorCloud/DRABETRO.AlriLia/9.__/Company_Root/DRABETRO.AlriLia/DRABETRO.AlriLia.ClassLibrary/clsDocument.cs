/*
 * Validates an edit to an existing sales or purchase tax document and writes it to the document's
 * own row and to any linked copies. Header fields arrive in a hashtable and item rows in a
 * DataTable. Validation normalizes the writing date and checks decimals, totals, the payment
 * split, signs, and the document type against the correction reason, throwing on the first
 * failure. The update step refuses documents already sent and reads the stored row to find a
 * reverse-issue copy and a consignment copy. It gives each reachable database its own transaction
 * and rewrites master, consignment and item tables in the same order on each, then regenerates the
 * XML through MakeXml, stores it Base64 encoded and commits; failures after the transactions start
 * roll all of them back and return an error result.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.ServiceModel;
using DRABETRO.CommonLibrary;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Xsl;

namespace DRABETRO.AlriLia.ClassLibrary
{
	public partial class clsDocument : clsBaseClass
	{
        
        /// <summary>
        /// 문서 업데이트 (2016년09월부터 신규적용예정)
        /// </summary>
        /// <returns></returns>
        public ProcReturnInfo Update(string sSinchNo, string sBuyGubn, string sDocKey, drabetroHashtable hMasterData, DataTable dtItemData)
        { 
            //저장한 상태정보 리턴
            ProcReturnInfo rtInfo = InitProcReturnInfo();

            #region 데이터 체크

            //작성일 체크
            //이전버전에서는 작성일 입력시 03.23 혹은 2015.03.23 혹은 2015.3.23 혹은 15.03.21 등의 부정형 데이터를 받아 
            //처리하도록 되어있어서 기존 프로그램들은 부정형데이터를 입력하여 처리하고 있있습니다.
            //그러나 2015년부터는 이런 방식 사용할 수 없으며 반드시 YYYY.MM.DD 형태로 작성일을 입력받아야 합니다.
            //그러나 시행일은 2015년12월15일부터 입니다.
            string[] sMasterDate_Tmp = hMasterData["dp_date"].ToString().Trim().Split(".".ToCharArray()); //작성일을 년월일로 분리
            // Splitting on '.' must give exactly three parts: "2016/03/05" gives one part and
            // "2016.03.05.1" gives four, so both are rejected here with code (001).
            if (sMasterDate_Tmp.Length != 3) //작성일입력 오류
                throw new Exception("작성일을 YYYY.MM.DD 형식으로 입력해 주세요.(001)");

            //월을 두자리로 맞춘다
            sMasterDate_Tmp[1] = sMasterDate_Tmp[1].Trim().PadLeft(2, '0');
            
            //일을 두자리로 맞춘다
            sMasterDate_Tmp[2] = sMasterDate_Tmp[2].Trim().PadLeft(2, '0');

            //맞춰진 작성일
            string sMasterDateString = sMasterDate_Tmp[0]+"."+sMasterDate_Tmp[1]+"."+sMasterDate_Tmp[2];

            // After padding, the year must be four digits and the month and day two digits each.
            // "2016.3.5" becomes "2016.03.05" and passes, while "16.03.05" fails because its year
            // has two digits. Only digit counts are checked here, not the range of month or day.
            string pattern = "^[\\d]{4}[.][\\d]{2}[.][\\d]{2}$";
            Regex re = new Regex(pattern);
            Match m = re.Match(sMasterDateString);

            // A failure here throws rather than returning an error result, like every validation
            // rule above the update region, so the caller sees an exception for bad input.
            if (m.Success == false) //작성일입력 오류
            {
                throw new Exception("작성일을 YYYY.MM.DD 형식으로 입력해 주세요.(002)");
            }

            //작성일을 변경해준다
            hMasterData["dp_date"] = sMasterDateString;

            //총합계금액
            long lTmp_TotSupVat = long.Parse(hMasterData["tot_amt"].ToString().Trim() == "" ? "0" : hMasterData["tot_amt"].ToString().Trim());

            //상세품목정보 데이터 체크
            try
            {
                // These are running totals over every item row, one for supply amount plus tax and
                // one for tax alone. Both start at zero, so an empty item table gives zero totals.
                long lTmp_TotItemSupVat = 0;        //공급가액과 세액 전체
                long lTmp_TotItemTax = 0;           //세액 합계

                // Each row is checked and then summed. A failing row throws a short code such as
                // "001", which the catch below turns into a readable message.
                for (int i = 0; i < dtItemData.Rows.Count; i++)
                {
                    DataRow drRow = dtItemData.Rows[i];

                    // Values are compared as trimmed strings, and an empty amount counts as zero
                    // when summed.
                    string sQuantity = drRow["quantity"].ToString().Trim();
                    string sPrice = drRow["price"].ToString().Trim();
                    string sSvc_Amt = drRow["svc_amt"].ToString().Trim();
                    string sTax_Amt = drRow["tax_amt"].ToString().Trim();
                    string[] sTmp_Data = null;

                    //단가, 수량은 소숫점 둘째자리까지만 입력받는다
                    sTmp_Data = sQuantity.Split(".".ToCharArray());
                    // The two-decimal limit applies only when the value has exactly one dot.
                    // "1.25" passes, while "1.234" has three digits after the dot and throws
                    // "001".
                    if (sTmp_Data.Length == 2)
                    {
                        if (sTmp_Data[1].Length > 2)
                            throw new Exception("001");
                    }

                    //단가, 수량은 소숫점 둘째자리까지만 입력받는다
                    sTmp_Data = sPrice.Split(".".ToCharArray());
                    // The same rule applies to the unit price, thrown as "002" so the catch can
                    // name the field.
                    if (sTmp_Data.Length == 2)
                    {
                        if (sTmp_Data[1].Length > 2)
                            throw new Exception("002");
                    }

                    //금액만 소숫점을 허용하지 않는다
                    //소숫점 데이터가 있다면 에러처리
                    sTmp_Data = sSvc_Amt.Split(".".ToCharArray());
                    string[] sTmp_Data2 = sTax_Amt.Split(".".ToCharArray());
                    // Supply amount and tax must be whole numbers. "1000.5" splits into two parts
                    // and throws "003", and a dot in either field is enough.
                    if (sTmp_Data.Length > 1 || sTmp_Data2.Length > 1)
                        throw new Exception("003");

                    //공급가액 및 세액의 합 구하기
                    long lSvcAmt = long.Parse(sSvc_Amt == "" ? "0" : sSvc_Amt);
                    // long.Parse throws a FormatException on non-numeric text, which the catch
                    // maps to the generic item-format message. For example, svc_amt "1000" and
                    // tax_amt "100" add 1100 to the combined total and 100 to the tax total.
                    long lTaxAmt = long.Parse(sTax_Amt == "" ? "0" : sTax_Amt);
                    lTmp_TotItemSupVat += lSvcAmt;
                    // Both amounts go into one combined total so it can be compared with tot_amt,
                    // which covers supply amount plus tax.
                    lTmp_TotItemSupVat += lTaxAmt;

                    //세액의 합 구하기
                    lTmp_TotItemTax += lTaxAmt;

                }

                //총합계 금액과(총공급가액 + 총세액) 비교
                if (lTmp_TotSupVat != lTmp_TotItemSupVat)
                {
                    // If the header tot_amt differs from the item sum, for example 1100 against
                    // items summing to 1000, the document is rejected with "004". When doc_gubn is
                    // "3", this comparison is not made.
                    if (hMasterData.GetString("doc_gubn").Trim() != "3") //수정 사유가 작성일자 착오인 경우에는 체크하지 않는다.
                        throw new Exception("004");
                }

                //공급가액 + 세액 = 합계 금액
                //헤더에 입력된 공급가액 및 세액의 합
                long lMasterSvcAmt = long.Parse(hMasterData.GetString("svc_amt").Trim() == "" ? "0" : hMasterData.GetString("svc_amt").Trim());
                // Header supply amount plus header tax must equal tot_amt: 1000 + 100 against a
                // total of 1100 passes, while 1000 + 90 throws "005". This comparison is made for
                // every doc_gubn value.
                long lMasterTaxAmt = long.Parse(hMasterData.GetString("tax_amt").Trim() == "" ? "0" : hMasterData.GetString("tax_amt").Trim());

                //총합계 금액과(헤더-총공급가액 + 헤더-총세액) 비교
                if (lTmp_TotSupVat != lMasterSvcAmt + lMasterTaxAmt)
                    throw new Exception("005");

                //영세율의 경우 세액 입력금지
                if (hMasterData.GetString("surtax_gubn").Trim() == "2")
                {
                    // When surtax_gubn is "2", a positive tax in any item or in the header throws
                    // "006". A zero or negative tax is not rejected by this check.
                    if (lTmp_TotItemTax > 0 || lMasterTaxAmt > 0) //공급가액 및 세액에 세금이 존재해서는 안됨.
                        throw new Exception("006");
                        
                }
            }
            catch (Exception errMsg)
            {
                // Maps the short codes thrown inside the try to user messages. Any other
                // exception, such as a FormatException from long.Parse or a missing column in the
                // item table, becomes the generic item-format message, and its own text is not
                // passed on.
                if (errMsg.Message.Trim() == "001")
                    throw new Exception("수량은 소수점 2자리까지만 가능합니다.");
                else if (errMsg.Message.Trim() == "002")
                    throw new Exception("단가는 소수점 2자리까지만 가능합니다.");
                else if (errMsg.Message.Trim() == "003")
                    throw new Exception("단가와 수량을 제외한 모든 값은 소수점 값을 가질 수 없습니다.");
                else if (errMsg.Message.Trim() == "004")
                    throw new Exception("공급가액과 세액의 합계금액이 일치해야 합니다.(001)");
                else if (errMsg.Message.Trim() == "005")
                    throw new Exception("공급가액과 세액의 합계금액이 일치해야 합니다.(002)");
                else if (errMsg.Message.Trim() == "006")
                    throw new Exception("영세율 세금계산서는 세액이 존재할 수 없습니다.");
                else
                    throw new Exception("품목정보가 형식에 맞지 않습니다.");
            }

            //현금, 수표, 어음, 외상미수금 합계 체크
            //비워져있을 수도 있고, 
            //모두 채워져 있을수도 있고
            //2016년 07월 15일 추가 - 현금, 수표, 어음, 외상미수금에 대한 정보 없을수 있음.
            string sTmpCash = hMasterData.GetString("cash_amt").Trim();
            // The four payment amounts may all be absent. Each is trimmed text, and an empty one
            // counts as zero.
            string sTmpCheck = hMasterData.GetString("check_amt").Trim();
            string sTmpBill = hMasterData.GetString("bill_amt").Trim();
            string sTmpCredit = hMasterData.GetString("credit_amt").Trim();

            // When all four are empty, the payment split is not checked at all.
            if (sTmpCash != "" || sTmpCheck != "" || sTmpBill != "" || sTmpCredit != "")
            {
                long lTmpSum = 0;
                lTmpSum += long.Parse(sTmpCash == "" ? "0" : sTmpCash);
                lTmpSum += long.Parse(sTmpCheck == "" ? "0" : sTmpCheck);
                lTmpSum += long.Parse(sTmpBill == "" ? "0" : sTmpBill);
                lTmpSum += long.Parse(sTmpCredit == "" ? "0" : sTmpCredit);

                // The split must equal tot_amt only when its sum is positive. Cash 500 plus credit
                // 600 against a total of 1100 passes, and cash 500 alone against 1100 throws;
                // amounts summing to zero or less are not compared.
                if (lTmpSum > 0 && lTmp_TotSupVat != lTmpSum)
                    throw new Exception("현금, 수표, 어음, 외상미수금에 값이 있을 경우 합계가 총합계금액과 일치해야 합니다.");
            }

            //공급가액 + 세액 >= 0 체크
            long lSvcAmt2 = long.Parse(hMasterData.GetString("svc_amt").Trim() == "" ? "0" : hMasterData.GetString("svc_amt").Trim());
            long lTaxAmt2 = long.Parse(hMasterData.GetString("tax_amt").Trim() == "" ? "0" : hMasterData.GetString("tax_amt").Trim());
            // Supply amount and tax may not have opposite signs. -1000 with 100 throws, while
            // -1000 with 0 or -1000 with -100 passes, because zero counts with either sign.
            if ( (lSvcAmt2 < 0 && lTaxAmt2 > 0) || (lTaxAmt2 < 0 && lSvcAmt2 > 0) )
                throw new Exception("공급가액과 세액은 부호가 같아야 합니다.");

            //수정 세금계산서 관련 데이터 체크
            //일반에서 수정으로 바꾸는 경우 수정사유가 반드시 필요.
            //수정에서 일반으로 바꾸는 경우 수정사유가 존재해서는 안됨.
            switch (hMasterData.GetString("ntstax_doctype").Trim())
            {
                //일반
                case "": case "1":
                    // Type "" or "1" must not carry a correction reason, and type "2" or "3" must
                    // have one.
                    if (hMasterData.GetString("modcause_gubn").Trim() != "") //수정 세금계산서 관련 데이터 체크 
                        throw new Exception("수정세금계산서 관련 데이터가 올바르지 않습니다. 일반 세금계산서는 수정사유를 지정하지 않아야 합니다.");
                    break;
                //수정
                case "2": case "3":
                    if (hMasterData.GetString("modcause_gubn").Trim() == "") //수정 세금계산서 관련 데이터 체크 
                        throw new Exception("수정세금계산서 관련 데이터가 올바르지 않습니다. 수정세금계산서는 수정사유가 필수입니다.");
                    break;
                // Any document type value other than "", "1", "2" or "3" is rejected.
                default: //그외 문서에 대해서는 에러
                    throw new Exception("국세청 문서구분 관련 데이터가 올바르지 않습니다.");
            }

            //수정사유 체크
            if (hMasterData.GetString("modcause_gubn").Trim() != "") //하나라도 값이 들어가 있으면
            {
                // A non-empty correction reason must be one of 1 to 6, written with or without a
                // leading zero, so "4" and "04" both pass while "7" or "A" throws.
                switch (hMasterData.GetString("modcause_gubn").Trim()) //정확한 수정사유가 아니면 에러처리
                {
                    case "1": case "2": case "3": case "4": case "5": case "6": 
                    case "01": case "02": case "03": case "04": case "05": case "06":
                        break;
                    default:
                        throw new Exception("수정세금계산서 관련 데이터가 올바르지 않습니다. 알 수 없는 수정사유 입니다.");
                }
            }
            #endregion

            #region 문서 수정처리 

            //이미 전송처리 문서는 수정이 불가능 하도록 검증
            ProcReturnInfo cInfo = CheckNtsTaxDoc(sBuyGubn, sDocKey);

            // A false Result from CheckNtsTaxDoc ends the update without an exception. The
            // returned info carries IsError and the message, and nothing has been written yet.
            if (cInfo.Result == false) 
            {
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "이미 국세청에 전송처리된 문서는 수정할 수 없습니다.";
                return rtInfo;
            }

            // These scratch values are reused by every query below. sTmpSqlState holds the latest
            // statement, so a failure can report it in SqlQuery.
            DataSet dsTemp = new DataSet(); //임시 데이터를 가져오기 위한 Dataset
            string sTmpValue = "";
            int iTmpValue = -1;
            string sTmpSqlState = "";

            //문서의 정보(역발행 및 위수탁건인지)를 가져오기 위하여 문서 작성일 조회
            sTmpSqlState = " SELECT ISNULL(reverse_sinch_no,'') AS reverse_sinch_no, ISNULL(reverse_dockey,0) AS reverse_dockey, dp_date, " +
                                  " ISNULL(cnsgn_sinch_no,'') AS cnsgn_sinch_no, ISNULL(cnsgn_dockey,0) AS cnsgn_dockey " +
                                  " FROM " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                                  " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "'";
            // The lookup counts as successful only when fnGetDataSet returns "1" and exactly one
            // row matches the key. Otherwise the method returns an error with the query attached.
            sTmpValue = DbUtil.fnGetDataSet(ref sqlConn, sTmpSqlState, ref dsTemp);
            if (sTmpValue.Trim() != "1" || dsTemp.Tables[0].Rows.Count != 1)
            {
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "문서정보를 가져오는 도중 오류가 발생했습니다.";
                rtInfo.SqlQuery = sTmpSqlState;
                return rtInfo;
            }

            // ISNULL in the query gives empty strings for missing sinch numbers and "0" for
            // missing document keys, so none of these values is a DB null.
            string sTmpRevSinchNo = dsTemp.Tables[0].Rows[0]["reverse_sinch_no"].ToString();
            string sTmpRevDocKey = dsTemp.Tables[0].Rows[0]["reverse_dockey"].ToString();
            string sTmpDpDate = dsTemp.Tables[0].Rows[0]["dp_date"].ToString();
            string sTmpCnsgnSinchNo = dsTemp.Tables[0].Rows[0]["cnsgn_sinch_no"].ToString();
            string sTmpCnsgnDocKey = dsTemp.Tables[0].Rows[0]["cnsgn_dockey"].ToString();

            //만약 사용자가 작성일자를 변경 했다면 발급일값(issue_id)도 작성일자에 맞추어서 변경해준다.
            if (hMasterData.GetString("dp_date").Trim() != sTmpDpDate.Trim()) //작성일을 다르게 수정했을 경우
            {
                // The stored date is compared, trimmed, with the date as normalized above, since
                // hMasterData now holds the padded form.
                string sTmpIssueDate = "";
                // A new issue_id is generated only when doc_gubn is "1" or "2"; other values keep
                // the existing one even when the date changes. The value must be placed in
                // hMasterData before the master SET clause is built below, because that clause is
                // assembled from the hashtable's keys.
                if (hMasterData.GetString("doc_gubn").Trim() == "1" || hMasterData.GetString("doc_gubn").Trim() == "2") //정상작성된 문서에 대해서 발급일 재생성
                {
                    ProcReturnInfo cProcReturnIssueInfo = GetIssueId(hMasterData.GetString("dp_date").Trim());
                    // A failing GetIssueId throws. This happens before any transaction begins, so
                    // nothing needs to be rolled back.
                    if( cProcReturnIssueInfo.IsError )
                        throw new Exception(cProcReturnIssueInfo.ReturnMessage);

                    sTmpIssueDate = cProcReturnIssueInfo.ReturnValue.ToString();
                    hMasterData["issue_id"] = sTmpIssueDate;
                }
            }

            //작성일 할당 시 년월일은 입력이 되어있음을 확인했음.(정규식처리위에서 처리함.)
            //mast테이블에 대해서는 대소문자 구분해서 처리한다.
            StringBuilder sbQuery_Mast = new StringBuilder();                  //공급자용,발행자(공급자 or 대리인) 수정처리
            // Builds the SET list for the master table from every hashtable key except the state
            // and key columns and the consignor fields, which go to the consignment table instead.
            // Each pair becomes " [key] = 'value' ", with ']' in the name doubled and the value
            // passed through AddQuotation; an empty value becomes NULL. For example, dp_date
            // "2016.03.05" yields [dp_date] = '2016.03.05'.
            foreach (string sKey in hMasterData.Keys)
            {
                if (sKey == "doc_state" || sKey == "proc_state" || sKey == "read_state" || sKey == "gkey" 
                    || sKey == "pkey" || sKey == "consignor_firm_name" || sKey == "consignor_regist_no"
                    || sKey == "consignor_jong_mng_no" || sKey == "consignor_owner_name" || sKey == "consignor_zip_no"
                    || sKey == "consignor_addr" || sKey == "consignor_upte" || sKey == "consignor_jongmok"
                    || sKey == "consignor_mng_name1" || sKey == "consignor_mng_tel1" || sKey == "consignor_mng_htel1"
                    || sKey == "consignor_mng_name" || sKey == "consignor_mng_tel" || sKey == "consignor_mng_htel"
                    || sKey == "consignor_mng_email" || sKey == "consignor_mng_email1" || sKey == "consignor_mng_name2"
                    || sKey == "consignor_mng_tel2" || sKey == "consignor_mng_htel2" || sKey == "consignor_mng_email2"
                    || sKey == "consignor_rmk" || sKey == "consignor_mng_selgubn")   
                {

                }
                else
                {
                    // A comma is written before every pair except the first, so the list never
                    // starts with a separator.
                    if (sbQuery_Mast.Length > 0)
                        sbQuery_Mast.Append(",");

                    string sVal = hMasterData[sKey].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(hMasterData[sKey].ToString().Trim()) + "'";
                    sbQuery_Mast.Append(" [" + sKey.Trim().Replace("]", "]]") + "] = " + sVal + " ");
                }
            }

            //slav테이블 및 다른 테이블에 대해서는 일괄 소문자 처리가 된 상태이기 때문에 소문자처리하도록 한다.
            StringBuilder sbQuery_Slav = new StringBuilder();                 //공급자용,발행자 수정처리
            // Builds the SET list for the consignment table from the consignor fields only. Here
            // each column name is passed through AddQuotation and written without brackets.
            foreach (string sKey in hMasterData.Keys)
            {
                if (sKey == "consignor_firm_name" || sKey == "consignor_regist_no"
                    || sKey == "consignor_jong_mng_no" || sKey == "consignor_owner_name" || sKey == "consignor_zip_no"
                    || sKey == "consignor_addr" || sKey == "consignor_upte" || sKey == "consignor_jongmok"
                    || sKey == "consignor_mng_name" || sKey == "consignor_mng_tel" || sKey == "consignor_mng_htel"
                    || sKey == "consignor_mng_email" || sKey == "consignor_mng_name2"
                    || sKey == "consignor_mng_tel2" || sKey == "consignor_mng_htel2" || sKey == "consignor_mng_email2"
                    || sKey == "consignor_rmk" || sKey == "consignor_mng_selgubn")   
                {
                    if (sbQuery_Slav.Length > 0)
                        sbQuery_Slav.Append(",");

                    string sVal1 = hMasterData[sKey].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(hMasterData[sKey].ToString().Trim()) + "'";
                    sbQuery_Slav.Append(" " + StringLib.AddQuotation(sKey.Trim()) + " = " + sVal1 + " ");
                }
                else if (sKey == "consignor_mng_name1" || sKey == "consignor_mng_tel1" || sKey == "consignor_mng_htel1"
                      || sKey == "consignor_mng_email1")
                {
                    // Keys ending in "1" are written to the column without that digit, so
                    // "consignor_mng_tel1" sets consignor_mng_tel. Replace removes every "1", but
                    // only the four names listed reach this branch.
                    if (sbQuery_Slav.Length > 0)
                        sbQuery_Slav.Append(",");

                    string sVal2 = hMasterData[sKey].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(hMasterData[sKey].ToString().Trim()) + "'";
                    sbQuery_Slav.Append(" " + StringLib.AddQuotation(sKey.Trim().Replace("1","")) + " = " + sVal2 + " ");
                }
            } 

            //공급받는자 공급받는자측 대리인정보 및 수탁작정보 Mast 테이블 , Slav 테이블
            SqlConnection cn2Conn = null;
            SqlConnection cn3Conn = null;
            // The reverse-issue copy is followed only when the stored reverse sinch number is not
            // empty and GetDbInfoBySinchNo reports success. Otherwise cn2Conn stays null and every
            // reverse step below is skipped.
            if (sTmpRevSinchNo.Trim() != "")
            {
                ProcReturnInfo pInfo2 = service.GetDbInfoBySinchNo(sTmpRevSinchNo);
                if (pInfo2.Result == true)
                {
                    cn2Conn = pInfo2.ReturnValue as SqlConnection;
                    string sTaxSendType_Cn2 = pInfo2.ReturnMessage.Trim(); //1 : 정품, 2 : 테섭, 3 : 바로빌
                }
            }

            // The consignment copy is looked up when either stored consignment value is non-empty.
            // The "as" cast leaves cn3Conn null when ReturnValue is not a SqlConnection, and every
            // consignment step below checks for null.
            if (sTmpCnsgnSinchNo != "" || sTmpCnsgnDocKey != "") 
            {
                ProcReturnInfo pInfo3 = service.GetDbInfoBySinchNo(sTmpCnsgnSinchNo);
                cn3Conn = pInfo3.ReturnValue as SqlConnection;
                string sTaxSendType_Cn3 = pInfo3.ReturnMessage.Trim(); //1 : 정품, 2 : 테섭, 3 : 바로빌
            }


            // 데이터 수정처리 시작
            if (sqlConn.State == ConnectionState.Closed)
                sqlConn.Open();

            // Only closed connections are opened, so a connection that is already open is used as
            // it is.
            if (cn2Conn != null && cn2Conn.State == ConnectionState.Closed)
                cn2Conn.Open();

            if (cn3Conn != null && cn3Conn.State == ConnectionState.Closed)
                cn3Conn.Open();


            // Each connection gets its own transaction at ReadUncommitted. trConn2 and trConn3
            // stay null when their connection is null, which is why each rollback and commit below
            // is guarded by a null check.
            SqlTransaction trConn = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
            SqlTransaction trConn2 = null;
            if(cn2Conn != null)
                trConn2 = cn2Conn.BeginTransaction(IsolationLevel.ReadUncommitted);

            SqlTransaction trConn3 = null;
            if (cn3Conn != null)
                trConn3 = cn3Conn.BeginTransaction(IsolationLevel.ReadUncommitted);


            try
            {
                // All master and consignment updates are skipped when no master column was
                // collected, but the item and XML steps still run.
                if (sbQuery_Mast.Length > 0 )
                {

                    //mast table 데이터 수정
                    sTmpSqlState = "UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                                   " SET " + sbQuery_Mast.ToString() + 
                                   " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' ";
                    // Updates the document's own master row on the main connection, in the sales
                    // or purchase table chosen by sBuyGubn.
                    iTmpValue = DbUtil.fnTranExecuteCommand(ref sqlConn, ref trConn, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                    // Zero rows affected counts as failure: every open transaction is rolled back
                    // and the method returns with the failing query. The same pattern follows each
                    // statement below.
                    if (iTmpValue <= 0)
                    {
                        rtInfo.IsError = true;
                        rtInfo.ReturnMessage = "문서 내용을 업데이트하는 도중 오류가 발생하였습니다.(001)";
                        rtInfo.SqlQuery = sTmpSqlState;

                        DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                        if (cn2Conn != null)
                            DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                        if (cn3Conn != null)
                            DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                        return rtInfo;
                    }

                    if (cn3Conn != null)
                    {
                        //slave table 데이터 수정
                        sTmpSqlState = "UPDATE " + (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE) +
                                        " SET " + sbQuery_Slav.ToString() +
                                        " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' ";
                        // When a consignment copy is present, the consignment table row for this
                        // document is also updated, on the main connection and transaction.
                        iTmpValue = DbUtil.fnTranExecuteCommand(ref sqlConn, ref trConn, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iTmpValue <= 0)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 내용을 업데이트하는 도중 오류가 발생하였습니다.(001)";
                            rtInfo.SqlQuery = sTmpSqlState;

                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }
                    }

                    // The reverse copy lives in the opposite side's tables. A sales document
                    // (sBuyGubn "0") updates the purchase master table on the reverse database,
                    // keyed by the stored reverse document key, and a purchase document updates
                    // the sales master table.
                    if (cn2Conn != null)
                    {
                        //mast table 데이터 수정
                        sTmpSqlState = "UPDATE " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) +
                                        " SET " + sbQuery_Mast.ToString() +
                                        " WHERE dockey = '" + StringLib.AddQuotation(sTmpRevDocKey) + "' ";
                        iTmpValue = DbUtil.fnTranExecuteCommand(ref cn2Conn, ref trConn2, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iTmpValue <= 0)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 내용을 업데이트하는 도중 오류가 발생하였습니다.(002)";
                            rtInfo.SqlQuery = sTmpSqlState;

                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }
                    }
                    
                    // The reverse copy's consignment row is updated only when both the reverse and
                    // the consignment connections exist, again in the opposite side's table.
                    if (cn2Conn != null && cn3Conn != null)
                    {
                        //slave table 데이터 수정
                        sTmpSqlState = "UPDATE " + (sBuyGubn == "0" ? BUYCONSIGN_TABLE : CONSIGN_TABLE) +
                                        " SET " + sbQuery_Slav.ToString() +
                                        " WHERE dockey = '" + StringLib.AddQuotation(sTmpRevDocKey) + "' ";
                        iTmpValue = DbUtil.fnTranExecuteCommand(ref cn2Conn, ref trConn2, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iTmpValue <= 0)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 내용을 업데이트하는 도중 오류가 발생하였습니다.(002)";
                            rtInfo.SqlQuery = sTmpSqlState;

                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }
                    }

                    // The consignment copy uses the same side's tables as this document, on its
                    // own connection, keyed by the stored consignment document key.
                    if (cn3Conn != null)
                    {
                        //mast table 데이터 수정
                        sTmpSqlState = "UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                                        " SET " + sbQuery_Mast.ToString() +
                                        " WHERE dockey = '" + StringLib.AddQuotation(sTmpCnsgnDocKey) + "' ";
                        iTmpValue = DbUtil.fnTranExecuteCommand(ref cn3Conn, ref trConn3, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iTmpValue <= 0)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 내용을 업데이트하는 도중 오류가 발생하였습니다.(001)";
                            rtInfo.SqlQuery = sTmpSqlState;

                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }
                    }
                    
                    // The consignment copy's own consignment table row is then updated with the
                    // same consignor SET list.
                    if (cn3Conn != null)
                    {
                        //slave table 데이터 수정
                        sTmpSqlState = "UPDATE " + (sBuyGubn == "0" ? CONSIGN_TABLE : BUYCONSIGN_TABLE) +
                                        " SET " + sbQuery_Slav.ToString() +
                                        " WHERE dockey = '" + StringLib.AddQuotation(sTmpCnsgnDocKey) + "' ";
                        iTmpValue = DbUtil.fnTranExecuteCommand(ref cn3Conn, ref trConn3, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iTmpValue <= 0)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 내용을 업데이트하는 도중 오류가 발생하였습니다.(001)";
                            rtInfo.SqlQuery = sTmpSqlState;

                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }
                    }

                }
            

                //기존 품목데이터 초기화
                if (dtItemData.Rows.Count > 0)
                {
                    //품목 slave table initialize
                    sTmpSqlState = "DELETE " + (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE) +
                                    " WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' ";
                    // Items are replaced only when new item rows were supplied; with an empty item
                    // table the stored items remain. The delete does not check its row count,
                    // since a document may have had no items, so only an exception from it counts
                    // as failure, and its message is kept in SqlMessage.
                    iTmpValue = 0;
                    try
                    {
                        iTmpValue = DbUtil.fnTranExecuteCommand(ref sqlConn, ref trConn, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                    }
                    catch (Exception errMsg)
                    {
                        rtInfo.IsError = true;
                        rtInfo.ReturnMessage = "문서 품목 내용을 초기화 하는 도중 오류가 발생하였습니다.(001)";
                        rtInfo.SqlQuery = sTmpSqlState;
                        rtInfo.SqlMessage = errMsg.Message;
                        DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                        if (cn2Conn != null)
                            DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                        if (cn3Conn != null)
                            DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                        return rtInfo;
                    }

                    // The reverse copy's items are deleted from the opposite side's item table,
                    // keyed by the reverse document key.
                    if (cn2Conn != null)
                    {
                        //품목 slave table initialize
                        sTmpSqlState = "DELETE " + (sBuyGubn == "0" ? BUYDOC_SLAVE_TABLE : DOC_SLAVE_TABLE) +
                                        " WHERE dockey = '" + StringLib.AddQuotation(sTmpRevDocKey) + "' ";
                        iTmpValue = 0;
                        try
                        {
                            iTmpValue = DbUtil.fnTranExecuteCommand(ref cn2Conn, ref trConn2, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        }
                        catch (Exception errMsg)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 품목 내용을 초기화 하는 도중 오류가 발생하였습니다.(002)";
                            rtInfo.SqlQuery = sTmpSqlState;
                            rtInfo.SqlMessage = errMsg.Message;
                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }
                    }

                    // The consignment copy's items are deleted from the same side's item table,
                    // keyed by the consignment document key.
                    if (cn3Conn != null)
                    {
                        //품목 slave table initialize
                        sTmpSqlState = "DELETE " + (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE) +
                                        " WHERE dockey = '" + StringLib.AddQuotation(sTmpCnsgnDocKey) + "' ";
                        iTmpValue = 0;
                        try
                        {
                            iTmpValue = DbUtil.fnTranExecuteCommand(ref cn3Conn, ref trConn3, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        }
                        catch (Exception errMsg)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 품목 내용을 초기화 하는 도중 오류가 발생하였습니다.(001)";
                            rtInfo.SqlQuery = sTmpSqlState;
                            rtInfo.SqlMessage = errMsg.Message;
                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }
                    }


                    //품목 slave table 쿼리 생성
                    StringBuilder sbQuery_Slave = new StringBuilder();
                    // One INSERT statement per item row is appended, with placeholders for the
                    // table and the document key. The same batch text can then be pointed at each
                    // copy by string replacement. Empty cells become NULL, and the item name is
                    // read from the column named by ITEM_TABLE.
                    foreach (DataRow dr in dtItemData.Rows)
                    {
                        sbQuery_Slave.Append("INSERT INTO ####SLAVE_TABLE#### (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) VALUES (");
                        sbQuery_Slave.Append("'####DOC_KEY####', ");  //해당 업체의 문서키로 대체될 예정
                        sbQuery_Slave.Append((dr["month"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["month"].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr["day"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["day"].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr[ITEM_TABLE].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr[ITEM_TABLE].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr["detail"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["detail"].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr["quantity"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["quantity"].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr["price"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["price"].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr["svc_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["svc_amt"].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr["tax_amt"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["tax_amt"].ToString().Trim()) + "'") + ", ");
                        sbQuery_Slave.Append((dr["rmk"].ToString().Trim() == "" ? "NULL" : "'" + StringLib.AddQuotation(dr["rmk"].ToString().Trim()) + "'") + ") \n");
                    }

                    //품목 slave table INSERT
                    if (sbQuery_Slave.Length > 0)
                    {
                        // For this document, the placeholders become its own item table and its
                        // document key passed through AddQuotation. A non-positive result counts
                        // as failure.
                        sTmpSqlState = sbQuery_Slave.ToString();   //공급자(매출)
                        sTmpSqlState = sTmpSqlState.Replace("####SLAVE_TABLE####", (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE));
                        sTmpSqlState = sTmpSqlState.Replace("####DOC_KEY####", StringLib.AddQuotation(sDocKey));
                        iTmpValue = DbUtil.fnTranExecuteCommand(ref sqlConn, ref trConn, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iTmpValue <= 0)
                        {
                            rtInfo.IsError = true;
                            rtInfo.ReturnMessage = "문서 품목 내용을 업데이트하는 도중 오류가 발생하였습니다.(001)";
                            rtInfo.SqlQuery = sTmpSqlState;

                            DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                            if (cn2Conn != null)
                                DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                            if (cn3Conn != null)
                                DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                            return rtInfo;
                        }

                        if (cn2Conn != null)
                        {
                            // The reverse copy gets the opposite side's item table and the reverse
                            // document key.
                            sTmpSqlState = sbQuery_Slave.ToString();   //공급받는자(매입)
                            sTmpSqlState = sTmpSqlState.Replace("####SLAVE_TABLE####", (sBuyGubn == "0" ? BUYDOC_SLAVE_TABLE : DOC_SLAVE_TABLE));
                            sTmpSqlState = sTmpSqlState.Replace("####DOC_KEY####", sTmpRevDocKey);
                            iTmpValue = DbUtil.fnTranExecuteCommand(ref cn2Conn, ref trConn2, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iTmpValue <= 0)
                            {
                                rtInfo.IsError = true;
                                rtInfo.ReturnMessage = "문서 품목 내용을 업데이트하는 도중 오류가 발생하였습니다.(002)";
                                rtInfo.SqlQuery = sTmpSqlState;

                                DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                                if (cn2Conn != null)
                                    DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                                if (cn3Conn != null)
                                    DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                                return rtInfo;
                            }
                        }
                        
                        if (cn3Conn != null)
                        {
                            // The consignment copy gets the same side's item table and the
                            // consignment document key.
                            sTmpSqlState = sbQuery_Slave.ToString();   //공급자(매출)
                            sTmpSqlState = sTmpSqlState.Replace("####SLAVE_TABLE####", (sBuyGubn == "0" ? DOC_SLAVE_TABLE : BUYDOC_SLAVE_TABLE));
                            sTmpSqlState = sTmpSqlState.Replace("####DOC_KEY####", sTmpCnsgnDocKey);
                            iTmpValue = DbUtil.fnTranExecuteCommand(ref cn3Conn, ref trConn3, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iTmpValue <= 0)
                            {
                                rtInfo.IsError = true;
                                rtInfo.ReturnMessage = "문서 품목 내용을 업데이트하는 도중 오류가 발생하였습니다.(001)";
                                rtInfo.SqlQuery = sTmpSqlState;

                                DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                                if (cn2Conn != null)
                                    DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                                if (cn3Conn != null)
                                    DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                                return rtInfo;
                            }
                        }
                    }
                }

                #region XML 생성 및 DB 쓰기 부분

                // MakeXml takes an array of keys, and only this document's key is passed.
                string[] sDocKeys = { sDocKey };

                //국세청 참조필드(DB 정제용 Column)를 최신화.
                ProcReturnInfo pInfo = MakeXml(sSinchNo, sBuyGubn, sDocKeys, false, false, "UTF-8", trConn, cn2Conn, trConn2); //XML 생성
                // MakeXml receives the open main transaction and the reverse connection and
                // transaction. An error from it throws, and the outer catch turns that into a
                // rollback of every transaction and an "UPDATE_C>" message.
                if (pInfo.IsError)
                    throw new Exception("데이터 입력 도중 오류가 발생하였습니다.(101)");

                // The registration number comes from regist_no for a sales document and from
                // provider_regist_no otherwise, with hyphens removed, so "123-45-67890" becomes
                // "1234567890".
                string sTmpRegno_Tmp = sBuyGubn == "0" ? hMasterData["regist_no"].ToString().Trim() : hMasterData["provider_regist_no"].ToString().Trim();
                sTmpRegno_Tmp = sTmpRegno_Tmp.Replace("-", "");

                // The XML text returned by MakeXml and the registration number are both Base64
                // encoded with the "SYSTEMDEFAULT" encoding name, then stored in accountdata and
                // confirmkey.
                string sTmpBase64 = StringLib.Base64Encode(pInfo.ReturnValue.ToString(), "SYSTEMDEFAULT");
                string sTmpEncode = StringLib.Base64Encode(sTmpRegno_Tmp, "SYSTEMDEFAULT");

                sTmpSqlState = " UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                               " SET  accountdata = '" + StringLib.AddQuotation(sTmpBase64) +
                               "',  confirmkey = '" + StringLib.AddQuotation(sTmpEncode) + 
                               "'  WHERE dockey = '" + StringLib.AddQuotation(sDocKey) + "' \n";
                iTmpValue = DbUtil.fnTranExecuteCommand(ref sqlConn, ref trConn, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                if (iTmpValue <= 0)
                {
                    rtInfo.IsError = true;
                    rtInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(102)";
                    rtInfo.SqlQuery = sTmpSqlState.Trim();

                    DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                    if (cn2Conn != null)
                        DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                    if (cn3Conn != null)
                        DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                    return rtInfo;
                }

                // The same two values are written to the reverse copy's master row, in the
                // opposite side's table.
                if (cn2Conn != null)
                {
                    sTmpSqlState = " UPDATE " + (sBuyGubn == "0" ? BUYDOC_MASTER_TABLE : DOC_MASTER_TABLE) +
                                   " SET  accountdata = '" + StringLib.AddQuotation(sTmpBase64) +
                                   "',  confirmkey = '" + StringLib.AddQuotation(sTmpEncode) + 
                                   "'  WHERE dockey = " + sTmpRevDocKey + " \n";
                    iTmpValue = DbUtil.fnTranExecuteCommand(ref cn2Conn, ref trConn2, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (iTmpValue <= 0)
                    {
                        rtInfo.IsError = true;
                        rtInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(202)";
                        rtInfo.SqlQuery = sTmpSqlState.Trim();

                        DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                        if (cn2Conn != null)
                            DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                        if (cn3Conn != null)
                            DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                        return rtInfo;
                    }
                }
                
                // The same two values are also written to the consignment copy's master row, in
                // the same side's table.
                if (cn3Conn != null)
                {
                    sTmpSqlState = " UPDATE " + (sBuyGubn == "0" ? DOC_MASTER_TABLE : BUYDOC_MASTER_TABLE) +
                                   " SET  accountdata = '" + StringLib.AddQuotation(sTmpBase64) +
                                   "',  confirmkey = '" + StringLib.AddQuotation(sTmpEncode) + 
                                   "'  WHERE dockey = " + sTmpCnsgnDocKey + " \n";
                    iTmpValue = DbUtil.fnTranExecuteCommand(ref cn3Conn, ref trConn3, sTmpSqlState, m_IsWriteEventLog, m_DbCommandTimeout);
                    if (iTmpValue <= 0)
                    {
                        rtInfo.IsError = true;
                        rtInfo.ReturnMessage = "데이터 입력 도중 오류가 발생하였습니다.(102)";
                        rtInfo.SqlQuery = sTmpSqlState.Trim();

                        DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                        if (cn2Conn != null)
                            DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                        if (cn3Conn != null)
                            DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
                        return rtInfo;
                    }
                }

                // Commits run only after every statement has succeeded, in the order main,
                // reverse, consignment.
                DbUtil.fnTranCommit(ref sqlConn, ref trConn);
                if (cn2Conn != null)
                    DbUtil.fnTranCommit(ref cn2Conn, ref trConn2);
                if (cn3Conn != null)
                    DbUtil.fnTranCommit(ref cn3Conn, ref trConn3);

                // On success, Result is true and ReturnValue is the document key that was passed
                // in.
                rtInfo.Result = true;
                rtInfo.ReturnValue = sDocKey;
                #endregion

            }
            catch (System.Exception err) //에러메시지 그대로 리턴.
            {
                // Any exception inside the update region, including the one thrown after a MakeXml
                // error, is reported with the "UPDATE_C>" prefix and rolls back every open
                // transaction.
                rtInfo.IsError = true;
                rtInfo.ReturnMessage = "UPDATE_C>" + err.Message;

                DbUtil.fnTranRollback(ref sqlConn, ref trConn);
                if (cn2Conn != null)
                    DbUtil.fnTranRollback(ref cn2Conn, ref trConn2);
                if (cn3Conn != null)
                    DbUtil.fnTranRollback(ref cn3Conn, ref trConn3);
            }

            #endregion
            // This line is reached after a commit or after the catch. Failures found earlier
            // return before it.
            return rtInfo;

        }

    }
}
