/*
 * Creates the documents for a modified tax invoice from an existing one. Insert_NTS checks usage,
 * the date, the cause code and the amounts, then loads the referenced master row and its items.
 * Depending on the cause code it writes a negated copy of the reference, a new document built from
 * the input amounts, or both. Each document goes into its own database through sqlConn and is
 * copied into a target database (buydoclstmst) and a consignor database when lookups by
 * registration number return connections. After usage is deducted, one finally block commits or
 * rolls back the three transactions, and base64 account data is then written outside them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Security.Cryptography;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// hMasterData carries the input header fields (date, amounts, manager and consignor
        /// fields), and dtItemData carries the input item rows. sModRefKey must be a digit string
        /// that names exactly one doclstmst row. After normalisation, sModCauseGubn picks the
        /// branches: causes 1 and 5 write both a negated copy and a new document, causes 4 and 6
        /// write only the negated copy, and causes 2 and 3 write only the new document. Failures
        /// come back as IsError with ReturnMessage set, because the outer catch turns exceptions
        /// into a result. On success, ReturnValue holds a dictionary of the created keys.
        /// </summary>
        public ProcReturnInfo Insert_NTS
        (
            string                              sSinchNo,               // 신청서번호
            string                              sModRefKey,             // 수정대상 데이터 문서번호
            string                              sModCauseGubn,          // 수정사유 데이터 1~4=일반 수정세금계산서, 5=내국신용장 전용
            DRABETRO.CommonLibrary.drabetroHashtable      hMasterData,            // 마스터 데이터
            DataTable                           dtItemData              // 품목 데이터
        )
        {
            // riReturnInfo is the one result object of the method. The early error branches fill
            // it and return it, the outer catch marks it as an error, and the success path sets
            // Result and ReturnValue on it near the end.
            ProcReturnInfo riReturnInfo = InitProcReturnInfo();

            // The outer try catches every exception raised below, including the deliberate
            // validation throws, and turns it into an error result in the catch at the end.
            // Callers therefore read ReturnMessage instead of catching exceptions.
            try
            {
                // 사용량 체크 (0 이하이면 예외)
                int[] aryLimit = new int[2];
                // CheckRemainCnt is only a pre-check. Its ReturnValue is read as an int array, and
                // only element 0 is compared with zero. The usage count itself is reduced later by
                // spDiscountTaxVolume, after the inserts. If ReturnValue is not an int array, the
                // as cast yields null and indexing it throws, which also ends in the outer catch.
                ProcReturnInfo prLimitInfo = CheckRemainCnt(sSinchNo);
                if(prLimitInfo.IsError) throw new Exception(prLimitInfo.ReturnMessage);
                aryLimit = prLimitInfo.ReturnValue as int[];
                // A remaining count of zero or less stops the call before any database write. The
                // message is the same one that a failed deduction raises at the end of the
                // transaction block.
                if(aryLimit[0] <= 0) throw new Exception("사용량을 초과하였습니다. 관리자에게 문의해 주세요.");  
                
                
                #region 전표일자 체크 및 수정사유 체크

                // dp_date is trimmed and split on dots and must have exactly three parts. A value
                // with no dot, or with four parts, is rejected with code (001) before any padding
                // happens.
                string[] saDpDate = hMasterData["dp_date"].ToString().Trim().Split('.');
                if (saDpDate.Length != 3)
                {
                    throw new Exception("작성일을 YYYY.MM.DD 형식으로 입력해 주세요.(001)");
                }
                else
                {
                    // Only month and day are trimmed and left-padded to two digits, so a month of
                    // 3 becomes 03 and a day of 7 becomes 07. The year passes through untouched,
                    // so a two-digit year still fails the pattern check below.
                    saDpDate[1] = saDpDate[1].Trim().PadLeft(2, '0');
                    saDpDate[2] = saDpDate[2].Trim().PadLeft(2, '0');
                }
                string sDpDate = saDpDate[0] + "." + saDpDate[1] + "." + saDpDate[2];

                // After padding, the pattern requires four digits, a dot, two digits, a dot and
                // two digits. PadLeft does not shorten a part that is longer than two digits, so
                // such a part fails here with (002). Only the shape is checked: a month of 13
                // passes.
                string sPatternDpDate = @"^[\d]{4}[.][\d]{2}[.][\d]{2}$";
                Regex riRegexDpDate = new Regex(sPatternDpDate);
                Match maDpDate = riRegexDpDate.Match(sDpDate);
                
                if (!maDpDate.Success) throw new Exception("작성일을 YYYY.MM.DD 형식으로 입력해 주세요.(002)");

                // The normalised date is written back into the caller's hashtable. Later reads of
                // dp_date in this method, such as the cause 4 date, the date of the new document
                // and the argument to GetIssueId, see the padded form, and so does the caller,
                // which holds the same object.
                hMasterData["dp_date"] = sDpDate;

                // An empty cause code is rejected before any lookup, because every branch below is
                // chosen by comparing this value with single-character codes.
                if (sModCauseGubn == "") throw new Exception("수정세금계산서 관련 데이터가 올바르지 않습니다.");

                // A two-character code keeps only its second character, so 01 becomes 1 and 05
                // becomes 5. The comparisons below use single characters from 1 to 6. The length
                // test uses the trimmed value, but Substring works on the untrimmed one, so " 05"
                // becomes "05" and then matches no branch.
                if (sModCauseGubn.Trim().Length == 2) sModCauseGubn = sModCauseGubn.Substring(1);

                #endregion

                #region 수정대상 문서의 데이터 확인

                // 수정대상 데이터가져오기
                string sSqlGetModRef = (new StringBuilder()).Append(" SELECT * FROM doclstmst WHERE dockey = ").Append(sModRefKey).Append(" "+
                                                                    " SELECT * FROM doclstslv WHERE dockey = ").Append(sModRefKey).Append(" ").ToString();
                // The two SELECTs run as one batch. The DataSet therefore receives Tables[0] with
                // the reference master row and Tables[1] with its item rows, both for the same
                // dockey.
                DataSet dsModRefData = new DataSet();
                // The key is concatenated into the SQL text, so the regular expression lets only a
                // digit string, optionally surrounded by whitespace, reach the query. Any other
                // value, including null through the ?? fallback, skips the query. In that case "0"
                // stands in for the return code, and the next check treats it as a failure.
                string sReturnGetModRef = Regex.IsMatch(sModRefKey ?? "", @"^\s*[\d]+\s*$") ? DbUtil.fnGetDataSet(ref sqlConn, sSqlGetModRef, ref dsModRefData) : "0";
                // fnGetDataSet signals success with "1". Because || short-circuits, the row count
                // is read only after a "1" result, so a failed or skipped query never touches
                // Tables[0] of an empty DataSet. Exactly one master row is required: a missing
                // dockey and a duplicated one both take this branch.
                if (sReturnGetModRef.Trim() != "1" || dsModRefData.Tables[0].Rows.Count != 1)
                {
                    // This branch returns the error directly instead of throwing, so SqlQuery
                    // carries the failed SELECT for the caller. No transaction exists yet, so
                    // nothing has to be rolled back.
                    riReturnInfo.IsError = true;
                    riReturnInfo.ReturnMessage = "수정세금계산서 참조문서 정보를 가져오는 도중 오류가 발생했습니다.";
                    riReturnInfo.SqlQuery = sSqlGetModRef.Trim();
                    // Event log writes happen only when m_IsWriteEventLog is exactly "1"; null or
                    // any other value skips logging. Entries use the source name AlriLiaApi and
                    // carry the message and the SQL text. The error branches below repeat this
                    // same gate.
                    if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                    {
                        string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                        EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                    }
                    return riReturnInfo;
                }
                
                // At this point Tables[0] has exactly one row. That row is the source for the
                // negated copies and for most header columns of the new document. Tables[1]
                // supplies the item rows that get negated.
                DataTable dtModRefData = dsModRefData.Tables[0];
                DataTable dtModRefItemData = dsModRefData.Tables[1];

                #endregion                

                #region 금액 체크

                // The payment cross-check is skipped for cause 4. Every other cause compares the
                // sum of the four payment fields with a total.
                if (sModCauseGubn != "4")
                {
                    // Values are trimmed before the emptiness test, so a field that holds only
                    // spaces counts as empty and is treated as zero below.
                    string sCashAmt = hMasterData.GetString("cash_amt").Trim();
                    string sCheckAmt = hMasterData.GetString("check_amt").Trim();
                    string sBillAmt = hMasterData.GetString("bill_amt").Trim();
                    string sCreditAmt = hMasterData.GetString("credit_amt").Trim();
                    // The check runs only when at least one payment field is filled. Empty fields
                    // count as zero: cash 600 and credit 400 with a total of 1000 pass, while the
                    // same payments with a total of 1100 throw.
                    if (sCashAmt != "" || sCheckAmt != "" || sBillAmt != "" || sCreditAmt != "")
                    {
                        // long.Parse accepts whole numbers only. A value such as 100.5 or 1,000
                        // throws a FormatException, which reaches the outer catch and is returned
                        // with the framework's message instead of a custom one.
                        long lCashAmt = long.Parse(sCashAmt == "" ? "0" : sCashAmt);
                        long lCheckAmt = long.Parse(sCheckAmt == "" ? "0" : sCheckAmt);
                        long lBillAmt = long.Parse(sBillAmt == "" ? "0" : sBillAmt);
                        long lCreditAmt = long.Parse(sCreditAmt == "" ? "0" : sCreditAmt);
                        long lTotalPayment = lCashAmt + lCheckAmt + lBillAmt + lCreditAmt;
                        // For cause 5, the payments are compared with the reference document's
                        // supply amount. The new document of cause 5 later uses that amount as
                        // both supply and total, with zero tax. Other causes compare with the
                        // input tot_amt, which must then parse as an integer.
                        string sTotalAmt = sModCauseGubn == "5" ? dtModRefData.Rows[0]["svc_amt"].ToString() : hMasterData.GetString("tot_amt");
                        long lTotalAmt = long.Parse(sTotalAmt);
                        // The comparison applies only when lTotalPayment is positive. Payments
                        // that are all zero, or that cancel out such as 500 and -500, pass
                        // whatever the total is.
                        if (lTotalPayment > 0 && lTotalPayment != lTotalAmt)
                        {
                            throw new Exception("입력하신 현금, 수표, 어음, 외상미수금의 합계금액이 실제 합계금액과 일치하지 않습니다.");
                        }
                    }
                }

                // 수정세액감면 문서에 그대로 입력되는 금액, 수량 형식 확인
                Regex riRegexNumber = new Regex(@"^[-]?([\d]+([.][\d]*)?|[.][\d]+)$");
                // The number pattern accepts an optional leading minus and digits with an optional
                // fraction, such as -12, 3., .5 or 1.25. It rejects 1,000, +5 and a lone minus.
                // Header amounts are checked only for causes 1, 2 and 3. These are the causes
                // whose new document takes svc_amt, tax_amt and tot_amt from the input and writes
                // them unquoted into SQL.
                if (sModCauseGubn != "4" && sModCauseGubn != "5" && sModCauseGubn != "6")
                {
                    // Only these three header keys go through the pattern here. When any payment
                    // field is filled, the payment fields were already parsed by long.Parse above
                    // for these causes.
                    string[] saAmtKey = new string[] { "svc_amt", "tax_amt", "tot_amt" };
                    for (int iKey = 0; iKey < saAmtKey.Length; iKey++)
                    {
                        // An empty value passes this check; the insert of the new document
                        // replaces it with 0.
                        string sAmtValue = hMasterData.GetString(saAmtKey[iKey]).Trim();
                        if (sAmtValue != "" && !riRegexNumber.IsMatch(sAmtValue)) throw new Exception("금액 또는 수량 형식이 올바르지 않습니다.");
                    }
                }
                // Item values are checked for causes 1, 2, 3 and 5. These are the causes whose new
                // document inserts dtItemData rows with these values unquoted. Empty values pass
                // here and become 0 at insert time.
                if (sModCauseGubn == "3" || sModCauseGubn == "2" || sModCauseGubn == "5" || sModCauseGubn == "1")
                {
                    string[] saItemKey = new string[] { "price", "svc_amt", "tax_amt", "quantity" };
                    foreach (DataRow drItem in dtItemData.Rows)
                    {
                        for (int iKey = 0; iKey < saItemKey.Length; iKey++)
                        {
                            // Indexing a DataRow by a column name that its table lacks throws.
                            // dtItemData must therefore contain price, svc_amt, tax_amt and
                            // quantity columns, even when their values are empty.
                            string sItemValue = drItem[saItemKey[iKey]].ToString().Trim();
                            if (sItemValue != "" && !riRegexNumber.IsMatch(sItemValue)) throw new Exception("금액 또는 수량 형식이 올바르지 않습니다.");
                        }
                    }
                }

                #endregion

                #region 발행사업자 DB 확인

                // 발행처의 DB 정보 획득
                string sDataSetSaupNo = "";
                // Cause 1 takes the registration number from the input and the other causes take
                // it from the reference row. The same rule later fills the regist_no columns of
                // the new document and builds the confirmkey of both documents.
                if (sModCauseGubn == "1") sDataSetSaupNo = hMasterData.GetString("regist_no");
                else sDataSetSaupNo = dtModRefData.Rows[0]["regist_no"].ToString();
                // GetDbInfoBySaupNo decides whether a target database is used, and only a true
                // Result is acted on. Its ReturnValue becomes sqlConnTarget, and its trimmed
                // ReturnMessage becomes sDockeyTarget, which is later written into
                // reverse_sinch_no columns. With a false Result both stay null and empty, and
                // every block guarded by sqlConnTarget is skipped.
                ProcReturnInfo riSaupNoReturnInfo = service.GetDbInfoBySaupNo(sDataSetSaupNo);
                SqlConnection sqlConnTarget = null;
                // Despite its name, sDockeyTarget holds the lookup's ReturnMessage, not a document
                // key. The mirror links write it as reverse_sinch_no.
                string sDockeyTarget = "";
                if (riSaupNoReturnInfo.Result)
                {
                    // ReturnValue goes through an as cast. A value that is not a SqlConnection
                    // gives null here, and the target blocks are then skipped even though Result
                    // was true.
                    sqlConnTarget = riSaupNoReturnInfo.ReturnValue as SqlConnection;
                    sDockeyTarget = riSaupNoReturnInfo.ReturnMessage.Trim();
                }

                // 위수탁자의 DB정보 획득
                SqlConnection sqlConnConsignor = null;
                string sDockeyConsignor = "";
                // The consignor database is looked up only when the reference surtax_gubn is 4 or
                // 5, using consignor_regist_no from the input. An as cast turns a non-connection
                // ReturnValue into null, which skips the consignor blocks. ReturnMessage is kept
                // either way; it is later compared with 사업자정보가 없습니다. before being written to
                // cnsgn_sinch_no.
                if (dtModRefData.Rows[0]["surtax_gubn"].ToString() == "4" || dtModRefData.Rows[0]["surtax_gubn"].ToString() == "5")
                {
                    ProcReturnInfo riConsinnorReturnInfo = service.GetDbInfoBySaupNo(hMasterData.GetString("consignor_regist_no").Trim());
                    sqlConnConsignor = riConsinnorReturnInfo.ReturnValue as SqlConnection;
                    sDockeyConsignor = riConsinnorReturnInfo.ReturnMessage.Trim();
                }

                #endregion

                #region 기본값 및 파라미터 세팅

                // These constants fill status columns. sCancleYN goes into doc_state of the
                // documents in the own database. sCancleConfirmNum goes into read_state of every
                // master insert, the target and consignor copies included.
                string sCancleYN = "N";         // 당초 취소발행일 경우 Y (NTS 로 전송될 경우는 'N')
                string sCancleConfirmNum = "0";     // 당초 취소발행 승인번호 ( NTS 로 전송될 경우는 0 )
                
                // 진행상태 검증
                string sProcState = "";
                // A missing proc_state defaults to W and is stored back into hMasterData.
                // sProcState holds the value after StringLib.AddQuotation, and that value is
                // written into proc_state of the documents in the own database.
                if (hMasterData.GetString("proc_state") == "") hMasterData["proc_state"] = "W";
                sProcState = CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("proc_state").Trim());

                string sCancleCancleYN = "N";     // 당초 취소발행에 대하여 취소를 하였는지여부 체크. '0' 당초 발행분 상태, 'Y' 취소한 상태
                string sCancleProcState = "";     // 취소 발행일 경우의 진행 여부
                // sCancleProcState feeds proc_state of the target and consignor copies. When the
                // issuer state is W, the copies get an empty string; otherwise they carry the same
                // state as the issuer document. sCancleCancleYN likewise gives the copies N as
                // doc_state.
                if (sProcState != "W")
                {
                    
                    sCancleProcState = sProcState;
                }


                // ntstax_pairkey 획득 (신청함)
                string sIssueId = "";                // 원거래 문서 승인번호.
                // sNtsTaxPairKey stays "0" unless a new pair number is drawn below. It is written
                // unquoted into ntstax_pairkey of both documents in the own database.
                string sNtsTaxPairKey = "0";        // 수정 세금계산서의 임의의 PairKey
                // Only causes 1 and 5 draw a fresh pair number. These are the causes that produce
                // both a negated copy and a new document, and the two documents then share the
                // number.
                if (sModCauseGubn == "5" || sModCauseGubn == "1")
                {
                    // The next pair number is one above the highest pair number in the reference
                    // document's group. With existing pair keys 1 and 2 the result is 3. With no
                    // rows in the group, ISNULL turns the missing maximum into 0, giving 1. The
                    // group key is concatenated unquoted, so it has to be numeric text.
                    sSqlGetModRef = "SELECT ISNULL(MAX(ntstax_pairkey),0) + 1 FROM doclstmst WHERE ntstax_groupkey = " + dtModRefData.Rows[0]["ntstax_groupkey"].ToString();
                    // The query runs on sqlConn before the transactions below begin. The scalar
                    // comes back as text and is placed unquoted into the pair-key column later.
                    sNtsTaxPairKey = DbUtil.fnGetScalarValue(ref sqlConn, sSqlGetModRef, m_IsWriteEventLog, m_DbCommandTimeout);
                }

                #endregion

                
                #region 접속 체크

                // BeginTransaction needs an open connection, so each connection that exists and is
                // closed is opened here. The target and consignor connections exist only when
                // their lookups returned one.
                if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
                if (sqlConnTarget != null && sqlConnTarget.State == ConnectionState.Closed) sqlConnTarget.Open();
                if (sqlConnConsignor != null && sqlConnConsignor.State == ConnectionState.Closed) sqlConnConsignor.Open();

                #endregion

                #region 트랜잭션 객체 생성

                // Each database gets its own transaction at ReadUncommitted isolation. These are
                // three separate transactions, not one distributed transaction. Every command
                // below passes the transaction that belongs to its connection, and the finally
                // block commits or rolls them back one after another.
                SqlTransaction strMyTrans = sqlConn.BeginTransaction(IsolationLevel.ReadUncommitted);
                SqlTransaction strTargetTrans = null;
                // strTargetTrans and strConsignorTrans stay null when their connections are
                // missing. Every later use of them is guarded by a check on the matching
                // connection.
                if (sqlConnTarget != null) strTargetTrans = sqlConnTarget.BeginTransaction(IsolationLevel.ReadUncommitted);
                SqlTransaction strConsignorTrans = null;
                if (sqlConnConsignor != null) strConsignorTrans = sqlConnConsignor.BeginTransaction(IsolationLevel.ReadUncommitted);

                #endregion

                #region DB 트랜잭션 처리

                // These hold the keys of the rows created below, as strings. sDockey is the
                // negated copy in the own database, and sDockeyMinus is the document built from
                // the input amounts. The Target and Consignor variants are the matching rows in
                // the other two databases. A key stays empty when its branch does not run, and
                // later steps test for empty to decide what to link, deduct and encode.
                string sDockey = "";
                string sDockeyMinus = "";
                string sTargetDockey = "";
                string sTargetDockeyMinus = "";
                string sConsignorDockey = "";
                string sConsignorDockeyMinus = "";

                // bResult turns true only after the usage deduction succeeds. Every early return
                // and every exception inside this try leaves it false, so in those cases the
                // finally block rolls back the open transactions.
                bool bResult = false;
                try
                {
                    #region 데이터 세팅

                    // The manager contact fields are read once from the input and written
                    // unchanged into each master insert, the target and consignor copies included.
                    string sEmpName = hMasterData.GetString("mng_name").Trim();
                    string sEmpTel = hMasterData.GetString("mng_tel").Trim();
                    string sEmpHTel = hMasterData.GetString("mng_htel").Trim();
                    string sEmpEmail = hMasterData.GetString("mng_email").Trim();
                    string sEmpName2 = hMasterData.GetString("mng_name2").Trim();
                    string sEmpTel2 = hMasterData.GetString("mng_tel2").Trim();
                    string sEmpHTel2 = hMasterData.GetString("mng_htel2").Trim();
                    string sEmpEmail2 = hMasterData.GetString("mng_email2").Trim();
                    string sEmpSendGubn = hMasterData.GetString("mng_selgubn").Trim();
                    if (sEmpSendGubn.Trim() == "") sEmpSendGubn = "1";    // 미입력시 "이메일, SMS 발송" 으로 보낸다.
                    string sEmpRmk = hMasterData.GetString("mng_memo").Trim();
                    // bill_no 에 진행번호와 승인번호가 "~|~" 로 구분되어 들어오면
                    // 배열로 하여, 첫번째 요소는 진행번호, 두번째 요소는 승인번호가 된다.
                    string sBillNum = "";
                    string sConfirmNum = "";
                    // A value without the ~|~ separator goes entirely into sBillNum and leaves
                    // sConfirmNum empty. A third part is ignored, so P1~|~C2~|~X gives P1 and C2.
                    // The negated copies of causes 1 and 5 store sConfirmNum in bill_no; every
                    // other master insert stores sBillNum.
                    if (!string.IsNullOrEmpty(hMasterData.GetString("bill_no")))
                    {
                        // The escaped pattern splits on the literal three-character sequence ~|~,
                        // so a lone ~ or | inside the value does not split it.
                        string[] saBillNum = Regex.Split(hMasterData.GetString("bill_no").Trim(), @"\~\|\~");
                        if (saBillNum.Length >= 2)
                        {
                            sBillNum = saBillNum[0];
                            sConfirmNum = saBillNum[1];
                        }
                        else
                        {
                            sBillNum = saBillNum[0];
                        }
                    }

                    // drModRef is the single reference master row, and nearly every header column
                    // of the negated copies is taken from it.
                    DataRow drModRef = dtModRefData.Rows[0];

                    #region 발행할 문서의 각 금액 등.. 세팅

                    // 수정분 세팅
                    
                    string sModSvcAmt = null;
                    // Each reference amount is turned into its negation as SQL text. An empty
                    // value, which is what a DBNull prints as, becomes the literal null, and 0
                    // stays 0. 1500 becomes -1500, and -1500 becomes --1500, which the Replace
                    // turns into 1500. Tax, total and the four payment fields below follow the
                    // same scheme.
                    if (drModRef["svc_amt"].ToString() == "") sModSvcAmt = "null";
                    else if (drModRef["svc_amt"].ToString() == "0") sModSvcAmt = "0";
                    else if(drModRef["svc_amt"] != "" && drModRef["svc_amt"] != null) sModSvcAmt = ("-" + drModRef["svc_amt"].ToString()).Replace("--", "");
                    
                    string sModTaxAmt = null;
                    if (drModRef["tax_amt"].ToString() == "") sModTaxAmt = "null";
                    else if (drModRef["tax_amt"].ToString() == "0") sModTaxAmt = "0";
                    else if (drModRef["tax_amt"] != "" && drModRef["tax_amt"] != null) sModTaxAmt = ("-" + drModRef["tax_amt"].ToString()).Replace("--", "");
                    
                    // For the total and the payment fields, the last branch has no extra
                    // condition, so any value other than empty or 0 is negated.
                    string sModTotAmt = null;
                    if (drModRef["tot_amt"].ToString() == "") sModTotAmt = "null";
                    else if (drModRef["tot_amt"].ToString() == "0") sModTotAmt = "0";
                    else sModTotAmt = ("-" + drModRef["tot_amt"].ToString()).Replace("--", "");

                    // The payment fields follow the same rule, so a NULL payment in the reference
                    // stays NULL in the negated copy instead of becoming 0. The new document
                    // treats empty payment fields the same way but writes 0 for empty supply, tax
                    // and total.
                    string sModCashAmt = null;
                    if (drModRef["cash_amt"].ToString() == "") sModCashAmt = "null";
                    else if (drModRef["cash_amt"].ToString() == "0") sModCashAmt = "0";
                    else sModCashAmt = ("-" + drModRef["cash_amt"].ToString()).Replace("--", "");

                    string sModCheckAmt = null;
                    if (drModRef["check_amt"].ToString() == "") sModCheckAmt = "null";
                    else if (drModRef["check_amt"].ToString() == "0") sModCheckAmt = "0";
                    else sModCheckAmt = ("-" + drModRef["check_amt"].ToString()).Replace("--", "");

                    string sModBillAmt = null;
                    if (drModRef["bill_amt"].ToString() == "") sModBillAmt = "null";
                    else if (drModRef["bill_amt"].ToString() == "0") sModBillAmt = "0";
                    else sModBillAmt = ("-" + drModRef["bill_amt"].ToString()).Replace("--", "");

                    string sModCreditAmt = null;
                    if (drModRef["credit_amt"].ToString() == "") sModCreditAmt = "null";
                    else if (drModRef["credit_amt"].ToString() == "0") sModCreditAmt = "0";
                    else sModCreditAmt = ("-" + drModRef["credit_amt"].ToString()).Replace("--", "");

                    #endregion

                    #region 비고(remark) 처리

                    string sRemark = "";
                    // The remark of the negated copy depends on the cause. Cause 4 prefixes the
                    // input remark with the reference date in brackets. Cause 5 writes only a
                    // bracket holding the current server date. Cause 6 copies the input remark.
                    // Causes 1, 2 and 3 get an empty remark.
                    switch (sModCauseGubn)
                    {
                        case "1":
                            sRemark = "";
                            break;
                        case "4":
                            // For cause 4 the remark keeps the reference date, while dp_date of
                            // the copy takes the normalised input date. The same document
                            // therefore shows both dates.
                            sRemark = "[당초 작성일자: " + drModRef["dp_date"].ToString() + "] " + hMasterData.GetString("remark").Trim();
                            break;
                        case "5":
                            // DateTime.Now reads the server clock at the time of the call, so the
                            // bracket holds the day the copy is written, formatted yyyy.MM.dd, not
                            // a date from the input.
                            sRemark = "[내국 신용장 개설일자: " + System.DateTime.Now.ToString(@"yyyy.MM.dd") + "]";
                            break;
                        case "6":
                            sRemark = hMasterData.GetString("remark").Trim();
                            break;
                        default:
                            sRemark = "";
                            break;
                    }

                    // riSqlQuery is reused for every statement below and cleared in between.
                    // iReturnQuery receives the count that each execution reports, and zero or
                    // less is treated as failure.
                    StringBuilder riSqlQuery = new StringBuilder();
                    int iReturnQuery;
                    // This brace opens the negated-copy block, which runs for causes 1, 4, 5 and 6
                    // and closes just before the tax-reduction region. For causes 2 and 3 nothing
                    // inside runs, so sDockey, sTargetDockey and sConsignorDockey stay empty and
                    // no reference data is negated.
                    if (sModCauseGubn == "4" || sModCauseGubn == "5" || sModCauseGubn == "1" || sModCauseGubn == "6")
                    {
                        // An issue id is requested only when the reference doc_gubn is 1 or 2;
                        // otherwise sIssueId stays empty. Cause 4 passes the normalised input
                        // date, and the other causes pass the reference date. An error result is
                        // turned into an exception, which the inner catch rethrows, so the finally
                        // block rolls everything back.
                        if (drModRef["doc_gubn"].ToString().Trim() == "1" || drModRef["doc_gubn"].ToString().Trim() == "2")
                        {
                            ProcReturnInfo prResultInfo = GetIssueId(sModCauseGubn == "4" ? hMasterData.GetString("dp_date").Trim() : drModRef["dp_date"].ToString().Trim());
                            if (prResultInfo.IsError) throw new Exception(prResultInfo.ReturnMessage);
                            // ReturnValue is converted with ToString, so a result that is not an
                            // error but has a null ReturnValue throws here and also rolls back.
                            sIssueId = prResultInfo.ReturnValue.ToString();
                        }


                    #endregion
                    
                    #endregion

                    #region 공급자 데이터 처리

                    #region docmst 입력

                    // The negated copy goes into the own database as an INSERT ... SELECT of
                    // literal values, producing one row. Header columns come from the reference
                    // row and amounts from the negation above; dp_date comes from the input only
                    // for cause 4. ntstax_doctype is fixed at 3 and cnsgn_gubn at 2.
                    // ntstax_groupkey and the pair key are written unquoted, so both must be
                    // numeric text.
                    riSqlQuery = new StringBuilder();
                    riSqlQuery.Append("INSERT INTO doclstmst ( ");
                    // The column list and the SELECT values are matched by position, so a column
                    // added to this list needs a value at the same position in the SELECT below.
                    riSqlQuery.Append(" wtime, doc_gubn, ask_gubn, surtax_gubn, doc_state, "+
                                        " proc_state, read_state, dp_date, kwon, ho, bill_no, "+
                                        " regist_no, firm_name, owner_name, zip_no, addr, upte, jongmok, jong_mng_no, "+
                                        " provider_regist_no, provider_firm_name, provider_owner_name, provider_zip_no, provider_addr, provider_upte, provider_jongmok, provider_jong_mng_no, "+
                                        " svc_amt, tax_amt, tot_amt, "+
                                        " cash_amt, check_amt, bill_amt, credit_amt, "+
                                        " detail, remark, "+
                                        " mng_name, mng_tel, mng_htel, mng_email, "+
                                        " mng_name2, mng_tel2, mng_htel2, mng_email2, "+
                                        " mng_selgubn, mng_memo, taxasp_email, "+
                                        " ntstax_groupkey, ntstax_pairkey, ntstax_doctype, modcause_gubn, apireq_gubn, issue_id, cnsgn_gubn, org_issue_id ) " +
                            " SELECT  GETDATE(), '" + CommonLibrary.StringLib.AddQuotation(drModRef["doc_gubn"].ToString()) + "', "+
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["ask_gubn"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["surtax_gubn"].ToString()) + "', " +
                                    "  '" + sCancleYN + "', " +
                                    "  '" + sProcState + "', " +
                                    "  '" + sCancleConfirmNum + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? hMasterData.GetString("dp_date").Trim() : drModRef["dp_date"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["kwon"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["ho"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation((sModCauseGubn == "1" || sModCauseGubn == "5") ? sConfirmNum : sBillNum) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["regist_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["firm_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["owner_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["zip_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["addr"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["upte"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["jongmok"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["jong_mng_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_regist_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_firm_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_owner_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_zip_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_addr"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_upte"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_jongmok"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_jong_mng_no"].ToString()) + "', " +
                                    "  " + sModSvcAmt + ", " +
                                    "  " + sModTaxAmt + ", " +
                                    "  " + sModTotAmt + ", " +
                                    "  " + sModCashAmt + ", " +
                                    "  " + sModCheckAmt + ", " +
                                    "  " + sModBillAmt + ", " +
                                    "  " + sModCreditAmt + ", " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["detail"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sRemark) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpSendGubn) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpRmk) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["taxasp_email"].ToString()) + "', " +
                                    "  "+ CommonLibrary.StringLib.AddQuotation(drModRef["ntstax_groupkey"].ToString()) +", " +
                                    "  "+ sNtsTaxPairKey +", " +
                                    "  '3', " +    // NTS 수정분 (2 NTS정상분, 3 NTS수정분)
                                    "  '"+ CommonLibrary.StringLib.AddQuotation(sModCauseGubn) +"', "+
                                    "  '"+ CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("apireq_gubn").Trim()) +"', "+
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sIssueId) + "', " +
                                    "  '2' , '" + CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("org_issue_id").Trim()) + "'" +
                                            " ");

                    // This is the first write in the own transaction. An affected count of zero or
                    // less returns error (001) with the INSERT text in SqlQuery.
                    iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                    if (iReturnQuery <= 0)
                    {
                        // The error returns inside the transaction follow one pattern: mark the
                        // result, keep the SQL, roll back the three transactions through DbUtil,
                        // log if enabled, and return. Because the return leaves the try, the
                        // finally block below still runs, with bResult false.
                        riReturnInfo.IsError = true;
                        riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                        riReturnInfo.SqlQuery = riSqlQuery.ToString();
                        // 실패일 경우 롤백
                        DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                        // The target and consignor rollbacks are skipped when those connections
                        // were never obtained, because their transactions are null in that case.
                        if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                        if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                        if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                        {
                            string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                    + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                    + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                            EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                        }
                        return riReturnInfo;
                    }


                    // 원천 문서번호에 해당하는 문서번호 가져오기
                    riSqlQuery.Clear();
                    // @@IDENTITY is read on the same connection and transaction right after the
                    // INSERT, so it yields the dockey just created. ISNULL maps a missing value to
                    // -1, which is the failure signal checked next. The key is reused as the
                    // dockey of the consignorinfo and doclstslv rows and in the links set later.
                    riSqlQuery.Append("SELECT ISNULL(@@IDENTITY,-1) AS dockey");
                    // fnTranGetScalarValue returns the value as a string, so the -1 test below is
                    // a string comparison.
                    sDockey = DbUtil.fnTranGetScalarValue(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_DbCommandTimeout);
                    if (sDockey == "-1")
                    {
                        // The failure text differs from the insert failure's, so a missing
                        // identity can be told apart from a failed insert even though both carry
                        // (001).
                        riReturnInfo.IsError = true;
                        riReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(001)";
                        riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                        // 실패일 경우 롤백
                        DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                        if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                        if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                        if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                        {
                            string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                    + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                    + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                            EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                        }
                        return riReturnInfo;
                    }

                    // 위수탁자 입력 (문서당 1건으로 변경 되었으나, 일단은 기존으로 입력한다.)
                    if (dtModRefData.Rows[0]["surtax_gubn"].ToString() == "4" || dtModRefData.Rows[0]["surtax_gubn"].ToString() == "5")
                    {
                        // When the reference surtax_gubn is 4 or 5, one consignorinfo row is
                        // attached to the new key. Its values come from the consignor_* fields of
                        // the input, not from the reference, so the negated copy also records the
                        // consignor given in the input.
                        riSqlQuery.Clear();
                        riSqlQuery.Append("INSERT INTO consignorinfo (dockey, consignor_regist_no, consignor_jong_mng_no, consignor_firm_name,");
                        riSqlQuery.Append(" consignor_owner_name, consignor_zip_no, consignor_addr, consignor_upte,"+
                                            " consignor_jongmok, consignor_mng_name, consignor_mng_tel,"+
                                            " consignor_mng_htel, consignor_mng_email, consignor_mng_name2,"+
                                            " consignor_mng_tel2, consignor_mng_htel2, consignor_mng_email2,"+
                                            " consignor_mng_selgubn, consignor_rmk) VALUES (");
                        // The key is written as a bare number. The remaining values are each
                        // placed between quotes after passing through StringLib.AddQuotation.
                        riSqlQuery.Append(sDockey);
                        riSqlQuery.Append(", '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_regist_no").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jong_mng_no").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_firm_name").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_owner_name").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_zip_no").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_addr").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_upte").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jongmok").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name2").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel2").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel2").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email2").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_selgubn").Trim()));
                        riSqlQuery.Append("', '");
                        riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_rmk").Trim()));
                        riSqlQuery.Append("')");

                        // On failure, this path rolls back and returns like the others but writes
                        // no event log entry, and it reuses the (001) text of the master insert.
                        int iQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            return riReturnInfo;
                        }
                    }

                    // 마스터 입력 후 gkey 를 자신의 문서번호로 설정
                    if (sDockey.Trim() != "")
                    {
                        // gkey is set to the document's own key only after the insert, because the
                        // key is known only once the identity has been read. Zero affected rows
                        // returns (005).
                        riSqlQuery.Clear();
                        riSqlQuery.Append("UPDATE doclstmst SET ");
                        riSqlQuery.Append(" gkey = " + sDockey + " ");
                        riSqlQuery.Append(" WHERE dockey = " + sDockey + " ");
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(005)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }
                    }

                    // 슬레이브 부분 처리
                    if (dtModRefItemData.Rows.Count > 0)
                    {
                        // All reference item rows go in as one INSERT ... SELECT joined with UNION
                        // ALL, so one execution and one count check cover every row. With no
                        // reference items this part is skipped, and the negated copy has no item
                        // rows.
                        riSqlQuery.Clear();
                        // The columns are matched by position with the SELECT values built in the
                        // loop: key, month, day, the ITEM_TABLE column (stored in item), detail,
                        // quantity, price, svc_amt, tax_amt and rmk.
                        riSqlQuery.Append(" INSERT INTO doclstslv (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) \n");

                        // The loop index addresses the reference items and, for cause 4, the input
                        // items at the same position. The two tables are therefore paired by
                        // order, not by any key.
                        for (int iLoop = 0; iLoop < dtModRefItemData.Rows.Count; iLoop++)
                        {
                            // UNION ALL goes before every SELECT except the first, and it keeps
                            // identical rows that a plain UNION would merge.
                            if (iLoop > 0) riSqlQuery.Append(" UNION ALL\n");

                            // Empty numeric values become 0 so that the unquoted SQL stays valid.
                            // Quantity, supply and tax then have their sign flipped; price does
                            // not.
                            string sPrice = dtModRefItemData.Rows[iLoop]["price"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["price"].ToString().Trim();
                            string sSvcAmt = dtModRefItemData.Rows[iLoop]["svc_amt"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["svc_amt"].ToString().Trim();
                            string sTaxAmt = dtModRefItemData.Rows[iLoop]["tax_amt"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["tax_amt"].ToString().Trim();
                            string sQuantity = dtModRefItemData.Rows[iLoop]["quantity"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["quantity"].ToString().Trim();

                            // The sign flip is done on the text. 0 stays 0, 5 becomes -5, and -3
                            // becomes 3 by dropping the leading minus; 0.0 does not equal "0", so
                            // it becomes -0.0. For cause 4, month and day come from the input item
                            // at the same index. dtItemData then needs at least as many rows as
                            // the reference has items, or the indexer throws and everything is
                            // rolled back.
                            riSqlQuery.Append("SELECT " + sDockey + ", " +
                                    " '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? dtItemData.Rows[iLoop]["month"].ToString() : dtModRefItemData.Rows[iLoop]["month"].ToString()) + "', "+
                                    " '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? dtItemData.Rows[iLoop]["day"].ToString() : dtModRefItemData.Rows[iLoop]["day"].ToString()) + "', "+
                                    " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop][ITEM_TABLE].ToString()) + "', " +
                                    " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop]["detail"].ToString()) + "', " +
                                    " " + (sQuantity == "0" ? "0" : sQuantity.Substring(0, 1) != "-" ? "-" + sQuantity : sQuantity.Remove(0, 1)) + ", " +
                                    " " + sPrice + ", " +
                                    " " + (sSvcAmt == "0" ? "0" : sSvcAmt.Substring(0, 1) != "-" ? "-" + sSvcAmt : sSvcAmt.Remove(0, 1)) + ", " +
                                    " " + (sTaxAmt == "0" ? "0" : sTaxAmt.Substring(0, 1) != "-" ? "-" + sTaxAmt : sTaxAmt.Remove(0, 1)) + ", " +
                                    " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop]["rmk"].ToString()) + "' \n");
                        }

                        // One count check covers the whole item batch, and zero or less returns
                        // (002).
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(002)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }
                    }

                    #endregion

                    #region buydoc 부분에 해당 데이터 입력

                    // When the registration-number lookup found a target database, the negated
                    // copy is mirrored into its buydoclstmst. The mirror takes doc_state and
                    // proc_state from the copy variables set earlier and has no group, pair or
                    // cnsgn_gubn columns. It points back to the own document through
                    // reverse_dockey, set to sDockey, and reverse_sinch_no, set to sSinchNo.
                    if (sqlConnTarget != null)
                    {
                        riSqlQuery.Clear();
                        // The same positional matching applies here: the column list ends with
                        // reverse_dockey and reverse_sinch_no, which take the last two values of
                        // the SELECT.
                        riSqlQuery.Append("INSERT INTO buydoclstmst ( ");
                        riSqlQuery.Append(" wtime, doc_gubn, ask_gubn, surtax_gubn, doc_state, "+
                                            " proc_state, read_state, dp_date, kwon, ho, bill_no, "+
                                            " regist_no, firm_name, owner_name, zip_no, addr, upte, jongmok, jong_mng_no, "+
                                            " provider_regist_no, provider_firm_name, provider_owner_name, provider_zip_no, provider_addr, provider_upte, provider_jongmok, provider_jong_mng_no, "+
                                            " svc_amt, tax_amt, tot_amt, "+
                                            " cash_amt, check_amt, bill_amt, credit_amt, "+
                                            " detail, remark, "+
                                            " mng_name, mng_tel, mng_htel, mng_email, "+
                                            " mng_name2, mng_tel2, mng_htel2, mng_email2, "+
                                            " mng_selgubn, mng_memo, taxasp_email, "+
                                            " ntstax_doctype, modcause_gubn, apireq_gubn, issue_id, "+
                                            " reverse_dockey, reverse_sinch_no ) " +
                            " SELECT  GETDATE(), '" + CommonLibrary.StringLib.AddQuotation(drModRef["doc_gubn"].ToString()) + "', "+
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["ask_gubn"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["surtax_gubn"].ToString()) + "', " +
                                    "  '" + sCancleCancleYN + "', " +
                                    "  '" + sCancleProcState + "', " +
                                    "  '" + sCancleConfirmNum + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? hMasterData.GetString("dp_date").Trim() : drModRef["dp_date"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["kwon"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["ho"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation((sModCauseGubn == "1" || sModCauseGubn == "5") ? sConfirmNum : sBillNum) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["regist_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["firm_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["owner_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["zip_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["addr"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["upte"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["jongmok"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["jong_mng_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_regist_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_firm_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_owner_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_zip_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_addr"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_upte"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_jongmok"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_jong_mng_no"].ToString()) + "', " +
                                    "  " + sModSvcAmt + ", " +
                                    "  " + sModTaxAmt + ", " +
                                    "  " + sModTotAmt + ", " +
                                    "  " + sModCashAmt + ", " +
                                    "  " + sModCheckAmt + ", " +
                                    "  " + sModBillAmt + ", " +
                                    "  " + sModCreditAmt + ", " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["detail"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sRemark) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpSendGubn) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpRmk) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["taxasp_email"].ToString()) + "', " +
                                    "  '3', " +    // NTS 수정분 (2 NTS정상분, 3 NTS수정분)
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("apireq_gubn").Trim()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sIssueId) + "', " +
                                    "  " + sDockey + ", " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sSinchNo) + "'" +
                            " ");

                        // Mirror writes run on the target connection and its transaction. A
                        // failure here still rolls back all three transactions, so the rows
                        // written in the own database above are undone too. Target-side codes
                        // start with 1, such as 101, 102 and 105.
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(101)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }

                        // 원천 문서번호에 해당하는 문서번호 가져오기
                        riSqlQuery.Clear();
                        // The identity is read on the target connection, so it returns the
                        // buydoclstmst key in that database, which is independent of the own
                        // database's numbering. The result becomes sTargetDockey.
                        riSqlQuery.Append("SELECT ISNULL(@@IDENTITY,-1) AS dockey");
                        sTargetDockey = DbUtil.fnTranGetScalarValue(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_DbCommandTimeout);
                        if (sTargetDockey == "-1")
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(101)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }

                        // 위수탁자 입력 (문서당 1건으로 변경 되었으나, 일단은 기존으로 입력한다.)
                        if (dtModRefData.Rows[0]["surtax_gubn"].ToString() == "4" || dtModRefData.Rows[0]["surtax_gubn"].ToString() == "5")
                        {
                            // In the target database, the consignor details go into
                            // buyconsignorinfo. The row is keyed by the mirror's key and filled
                            // from the same input fields as the consignorinfo row in the own
                            // database.
                            riSqlQuery.Clear();
                            riSqlQuery.Append("INSERT INTO buyconsignorinfo (dockey, consignor_regist_no, consignor_jong_mng_no, consignor_firm_name,");
                            riSqlQuery.Append(" consignor_owner_name, consignor_zip_no, consignor_addr, consignor_upte,"+
                                                " consignor_jongmok, consignor_mng_name, consignor_mng_tel,"+
                                                " consignor_mng_htel, consignor_mng_email, consignor_mng_name2,"+
                                                " consignor_mng_tel2, consignor_mng_htel2, consignor_mng_email2,"+
                                                " consignor_mng_selgubn, consignor_rmk) VALUES (");
                            // sTargetDockey is placed as a bare number at the start of the VALUES
                            // list.
                            riSqlQuery.Append(sTargetDockey);
                            riSqlQuery.Append(", '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_regist_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jong_mng_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_firm_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_owner_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_zip_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_addr").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_upte").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jongmok").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_selgubn").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_rmk").Trim()));
                            riSqlQuery.Append("')");

                            // Like the consignor insert in the own database, this failure path
                            // writes no event log entry and reuses the (001) text.
                            int iQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                return riReturnInfo;
                            }
                        }

                        // 마스터 입력 후 gkey 를 자신의 문서번호로 설정
                        if (sTargetDockey.Trim() != "")
                        {
                            // The mirror's gkey is set to its own key, as in the own database, and
                            // a failure returns (105).
                            riSqlQuery.Clear();
                            riSqlQuery.Append("UPDATE buydoclstmst SET ");
                            riSqlQuery.Append(" gkey = " + sTargetDockey + " ");
                            riSqlQuery.Append(" WHERE dockey = " + sTargetDockey + " ");
                            // The UPDATE runs on the target connection and transaction, so it
                            // reaches buydoclstmst in the target database.
                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(105)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }

                        // 슬레이브 부분 처리
                        if (dtModRefItemData.Rows.Count > 0)
                        {
                            // The mirror's item rows repeat the negated reference items, with the
                            // same sign flips and the same cause 4 rule for month and day. They
                            // are keyed by sTargetDockey in buydoclstslv.
                            riSqlQuery.Clear();
                            riSqlQuery.Append(" INSERT INTO buydoclstslv (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) \n");

                            for (int iLoop = 0; iLoop < dtModRefItemData.Rows.Count; iLoop++)
                            {
                                if (iLoop > 0) riSqlQuery.Append(" UNION ALL \n");

                                string sPrice = dtModRefItemData.Rows[iLoop]["price"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["price"].ToString().Trim();
                                string sSvcAmt = dtModRefItemData.Rows[iLoop]["svc_amt"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["svc_amt"].ToString().Trim();
                                string sTaxAmt = dtModRefItemData.Rows[iLoop]["tax_amt"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["tax_amt"].ToString().Trim();
                                string sQuantity = dtModRefItemData.Rows[iLoop]["quantity"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["quantity"].ToString().Trim();

                                riSqlQuery.Append("SELECT " + sTargetDockey + ", " +
                                        " '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? dtItemData.Rows[iLoop]["month"].ToString() : dtModRefItemData.Rows[iLoop]["month"].ToString()) + "', "+
                                        " '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? dtItemData.Rows[iLoop]["day"].ToString() : dtModRefItemData.Rows[iLoop]["day"].ToString()) + "', "+
                                        " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop][ITEM_TABLE].ToString()) + "', " +
                                        " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop]["detail"].ToString()) + "', " +
                                        " " + (sQuantity == "0" ? "0" : sQuantity.Substring(0, 1) != "-" ? "-" + sQuantity : sQuantity.Remove(0, 1)) + ", " +
                                        " " + sPrice + ", " +
                                        " " + (sSvcAmt == "0" ? "0" : sSvcAmt.Substring(0, 1) != "-" ? "-" + sSvcAmt : sSvcAmt.Remove(0, 1)) + ", " +
                                        " " + (sTaxAmt == "0" ? "0" : sTaxAmt.Substring(0, 1) != "-" ? "-" + sTaxAmt : sTaxAmt.Remove(0, 1)) + ", " +
                                        " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop]["rmk"].ToString()) + "' \n");
                            }

                            // A failure of the mirror's item batch returns (102).
                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(102)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }
                    }
                    #endregion

                    #region 수탁그룹 처리

                    // For the consignor database, the negated copy goes into doclstmst, not into a
                    // buy table, with cnsgn_gubn 1 where the issuer copy has 2. reverse_dockey
                    // holds the quoted target key, which is empty when no target database was
                    // found, and reverse_sinch_no holds sDockeyTarget. cnsgn_sinch_no and
                    // cnsgn_dockey hold the caller's sSinchNo and the own key, which link the copy
                    // back to the issuer document.
                    if (sqlConnConsignor != null)
                    {
                        riSqlQuery.Clear();
                        // The table name is doclstmst, as in the own database, but the statement
                        // reaches it through sqlConnConsignor.
                        riSqlQuery.Append("INSERT INTO doclstmst ( ");
                        riSqlQuery.Append(" wtime, doc_gubn, ask_gubn, surtax_gubn, doc_state, "+
                                            " proc_state, read_state, dp_date, kwon, ho, bill_no, "+
                                            " regist_no, firm_name, owner_name, zip_no, addr, upte, jongmok, jong_mng_no, "+
                                            " provider_regist_no, provider_firm_name, provider_owner_name, provider_zip_no, provider_addr, provider_upte, provider_jongmok, provider_jong_mng_no, "+
                                            " svc_amt, tax_amt, tot_amt, "+
                                            " cash_amt, check_amt, bill_amt, credit_amt, "+
                                            " detail, remark, "+
                                            " mng_name, mng_tel, mng_htel, mng_email, "+
                                            " mng_name2, mng_tel2, mng_htel2, mng_email2, "+
                                            " mng_selgubn, mng_memo, taxasp_email, "+
                                            " ntstax_doctype, modcause_gubn, apireq_gubn, issue_id, "+
                                            " reverse_dockey, reverse_sinch_no, cnsgn_sinch_no, cnsgn_dockey, cnsgn_gubn ) " +
                            " SELECT  GETDATE(), '" + CommonLibrary.StringLib.AddQuotation(drModRef["doc_gubn"].ToString()) + "', "+
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["ask_gubn"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["surtax_gubn"].ToString()) + "', " +
                                    "  '" + sCancleCancleYN + "', " +
                                    "  '" + sCancleProcState + "', " +
                                    "  '" + sCancleConfirmNum + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? hMasterData.GetString("dp_date").Trim() : drModRef["dp_date"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["kwon"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["ho"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation((sModCauseGubn == "1" || sModCauseGubn == "5") ? sConfirmNum : sBillNum) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["regist_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["firm_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["owner_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["zip_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["addr"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["upte"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["jongmok"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["jong_mng_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_regist_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_firm_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_owner_name"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_zip_no"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_addr"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_upte"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_jongmok"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["provider_jong_mng_no"].ToString()) + "', " +
                                    "  " + sModSvcAmt + ", " +
                                    "  " + sModTaxAmt + ", " +
                                    "  " + sModTotAmt + ", " +
                                    "  " + sModCashAmt + ", " +
                                    "  " + sModCheckAmt + ", " +
                                    "  " + sModBillAmt + ", " +
                                    "  " + sModCreditAmt + ", " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["detail"].ToString()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sRemark) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail2) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpSendGubn) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sEmpRmk) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(drModRef["taxasp_email"].ToString()) + "', " +
                                    "  '3', " +    // NTS 수정분 (2 NTS정상분, 3 NTS수정분)
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("apireq_gubn").Trim()) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sIssueId) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sTargetDockey) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sDockeyTarget) + "', " +
                                    "  '" + CommonLibrary.StringLib.AddQuotation(sSinchNo) + "', " +
                                    "  " + sDockey + ", " +
                                    "  '1'" +
                            " ");

                        // Failures on the consignor connection reuse the target-side codes (101,
                        // 102, 105), so the SqlQuery text is what shows which database failed.
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(101)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }

                        // 원천 문서번호에 해당하는 문서번호 가져오기
                        riSqlQuery.Clear();
                        // The identity is read on the consignor connection. The result becomes
                        // sConsignorDockey, which is later written into cnsgn_dockey of the own
                        // document and of the target mirror.
                        riSqlQuery.Append("SELECT ISNULL(@@IDENTITY,-1) AS dockey");
                        sConsignorDockey = DbUtil.fnTranGetScalarValue(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_DbCommandTimeout);
                        if (sConsignorDockey == "-1")
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(101)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }

                        // 위수탁자 입력 (문서당 1건으로 변경 되었으나, 일단은 기존으로 입력한다.)
                        if (dtModRefData.Rows[0]["surtax_gubn"].ToString() == "4" || dtModRefData.Rows[0]["surtax_gubn"].ToString() == "5")
                        {
                            // The consignor database receives its own consignorinfo row, keyed by
                            // sConsignorDockey, with the same input values as the other consignor
                            // rows.
                            riSqlQuery.Clear();
                            riSqlQuery.Append("INSERT INTO consignorinfo (dockey, consignor_regist_no, consignor_jong_mng_no, consignor_firm_name,");
                            riSqlQuery.Append(" consignor_owner_name, consignor_zip_no, consignor_addr, consignor_upte,"+
                                                " consignor_jongmok, consignor_mng_name, consignor_mng_tel,"+
                                                " consignor_mng_htel, consignor_mng_email, consignor_mng_name2,"+
                                                " consignor_mng_tel2, consignor_mng_htel2, consignor_mng_email2,"+
                                                " consignor_mng_selgubn, consignor_rmk) VALUES (");
                            riSqlQuery.Append(sConsignorDockey);
                            riSqlQuery.Append(", '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_regist_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jong_mng_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_firm_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_owner_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_zip_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_addr").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_upte").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jongmok").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_selgubn").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_rmk").Trim()));
                            riSqlQuery.Append("')");

                            int iQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                return riReturnInfo;
                            }
                        }

                        // 마스터 입력 후 gkey 를 자신의 문서번호로 설정
                        if (sConsignorDockey.Trim() != "")
                        {
                            // gkey of the consignor copy is set to its own key, and a failure
                            // returns (105).
                            riSqlQuery.Clear();
                            riSqlQuery.Append("UPDATE doclstmst SET ");
                            riSqlQuery.Append(" gkey = " + sConsignorDockey + " ");
                            riSqlQuery.Append(" WHERE dockey = " + sConsignorDockey + " ");
                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(105)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }

                        // 슬레이브 부분 처리
                        if (dtModRefItemData.Rows.Count > 0)
                        {
                            // A fresh builder does the same job as Clear here. The item rows that
                            // follow are the negated reference items keyed by sConsignorDockey.
                            riSqlQuery = new StringBuilder();
                            riSqlQuery.Append(" INSERT INTO doclstslv (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) \n");

                            for (int iLoop = 0; iLoop < dtModRefItemData.Rows.Count; iLoop++)
                            {
                                if (iLoop > 0) riSqlQuery.Append(" UNION ALL \n");

                                string sPrice = dtModRefItemData.Rows[iLoop]["price"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["price"].ToString().Trim();
                                string sSvcAmt = dtModRefItemData.Rows[iLoop]["svc_amt"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["svc_amt"].ToString().Trim();
                                string sTaxAmt = dtModRefItemData.Rows[iLoop]["tax_amt"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["tax_amt"].ToString().Trim();
                                string sQuantity = dtModRefItemData.Rows[iLoop]["quantity"].ToString().Trim() == "" ? "0" : dtModRefItemData.Rows[iLoop]["quantity"].ToString().Trim();

                                riSqlQuery.Append("SELECT " + sConsignorDockey + ", " +
                                        " '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? dtItemData.Rows[iLoop]["month"].ToString() : dtModRefItemData.Rows[iLoop]["month"].ToString()) + "', "+
                                        " '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn == "4" ? dtItemData.Rows[iLoop]["day"].ToString() : dtModRefItemData.Rows[iLoop]["day"].ToString()) + "', "+
                                        " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop][ITEM_TABLE].ToString()) + "', " +
                                        " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop]["detail"].ToString()) + "', " +
                                        " " + (sQuantity == "0" ? "0" : sQuantity.Substring(0, 1) != "-" ? "-" + sQuantity : sQuantity.Remove(0, 1)) + ", " +
                                        " " + sPrice + ", " +
                                        " " + (sSvcAmt == "0" ? "0" : sSvcAmt.Substring(0, 1) != "-" ? "-" + sSvcAmt : sSvcAmt.Remove(0, 1)) + ", " +
                                        " " + (sTaxAmt == "0" ? "0" : sTaxAmt.Substring(0, 1) != "-" ? "-" + sTaxAmt : sTaxAmt.Remove(0, 1)) + ", " +
                                        " '" + CommonLibrary.StringLib.AddQuotation(dtModRefItemData.Rows[iLoop]["rmk"].ToString()) + "' \n");
                            }

                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(102)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }
                    }

                    #endregion

                    #region 타사 미러 차감

                    // Once the mirror exists, the negated copy in the own database is linked to
                    // it. reverse_dockey gets the mirror key, reverse_sinch_no gets sDockeyTarget,
                    // and the consignor key and the lookup message fill the cnsgn columns. Without
                    // a target database, none of these links is written, not even the consignor
                    // ones.
                    if (sTargetDockey != "")
                    {
                        riSqlQuery.Clear();
                        riSqlQuery.Append(" UPDATE doclstmst SET ");
                        // reverse_dockey is numeric and unquoted. reverse_sinch_no, cnsgn_dockey
                        // and cnsgn_sinch_no are quoted strings, so an empty consignor key is
                        // stored as ''.
                        riSqlQuery.Append(" reverse_dockey = " + sTargetDockey + ", ");
                        riSqlQuery.Append(" reverse_sinch_no = '" + sDockeyTarget + "', ");
                        riSqlQuery.Append(" cnsgn_dockey = '" + sConsignorDockey + "', ");
                        // When the trimmed message equals 사업자정보가 없습니다., the conditional yields
                        // null. String concatenation turns null into an empty string, so the
                        // column receives ''. Without a consignor lookup, sDockeyConsignor is
                        // empty and gives the same result.
                        riSqlQuery.Append(" cnsgn_sinch_no = '" + (sDockeyConsignor.Trim() == "사업자정보가 없습니다." ? null : sDockeyConsignor) + "' ");
                        riSqlQuery.Append(" WHERE dockey = " + sDockey + " ");
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(003)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }
                    }

                    // The target mirror receives the consignor key and the same cnsgn_sinch_no
                    // value. Its reverse links were set when it was inserted, so only the cnsgn
                    // columns change here.
                    if (sTargetDockey != "")
                    {
                        riSqlQuery.Clear();
                        riSqlQuery.Append(" UPDATE buydoclstmst SET ");
                        riSqlQuery.Append(" cnsgn_dockey = '" + sConsignorDockey + "', ");
                        riSqlQuery.Append(" cnsgn_sinch_no = '" + (sDockeyConsignor.Trim() == "사업자정보가 없습니다." ? null : sDockeyConsignor) + "' ");
                        riSqlQuery.Append(" WHERE dockey = " + sTargetDockey + " ");
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(003)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }
                    }

                    #endregion

                    #endregion
                    }

                    #region 수정세액감면 처리

                    // 계약해제(4), 6 을 제외한 수정건은 수정세액감면용 문서를 입력한다.
                    if (sModCauseGubn != "4" && sModCauseGubn != "6")
                    {
                        // This block writes the new document built from the input and runs for
                        // causes 1, 2, 3 and 5. It repeats the steps of the negated-copy block:
                        // the own doclstmst row (sDockeyMinus), consignorinfo, gkey and items,
                        // then the target and consignor copies, then the links. The variables
                        // below hold the company fields, date, amounts and remark shared by all
                        // three master inserts.
                        string sGHCompName = "";        // 공급받는자 상호
                        string sGHCompOwner = "";       // 공급받는자 대표
                        string sGHCompSaupNo = "";      // 공급받는자 사업자번호
                        string sGHCompZip = "";         // 공급받는자 우편번호
                        string sGHCompAddr = "";        // 공급받는자 주소
                        string sGHCompUpte = "";        // 공급받는자 업태
                        string sGHCompJongmok = "";     // 공급받는자 종목
                        string sGHCompJongMngNo = "";   // 공급받는자 종사업자번호
                        string sSuDate = "";            // 전표일자
                        string sSuSvcAmt = "";          // 공급가액
                        string sSuTaxAmt = "";          // 세액
                        string sSuTotAmt = "";          // 합계
                        string sSuCashAmt = "";         // 현금
                        string sSuCheckAmt = "";        // 수표
                        string sSuBillAmt = "";         // 어음
                        string sSuCreditAmt = "";       // 외상
                        string sSuRmk = "";             // 비고

                        // The company fields chosen here fill regist_no through jong_mng_no in the
                        // three master inserts of the new document. The provider fields are copied
                        // from the reference row for every cause.
                        if (sModCauseGubn == "1")
                        {
                            // 기명정정의 경우만 입력받은 사업자번호를 가져오고, 나머지는 원본 데이터를 사용
                            sGHCompSaupNo = hMasterData.GetString("regist_no").Trim();
                            sGHCompName = hMasterData.GetString("firm_name").Trim();
                            sGHCompOwner = hMasterData.GetString("owner_name").Trim();
                            sGHCompZip = hMasterData.GetString("zip_no").Trim();
                            sGHCompAddr = hMasterData.GetString("addr").Trim();
                            sGHCompUpte = hMasterData.GetString("upte").Trim();
                            sGHCompJongmok = hMasterData.GetString("jongmok").Trim();
                            sGHCompJongMngNo = hMasterData.GetString("jong_mng_no").Trim();
                        }
                        else
                        {
                            // 나머지는 원본 데이터 사용
                            sGHCompSaupNo = dtModRefData.Rows[0]["regist_no"].ToString().Trim();
                            sGHCompName = dtModRefData.Rows[0]["firm_name"].ToString().Trim();
                            sGHCompOwner = dtModRefData.Rows[0]["owner_name"].ToString().Trim();
                            sGHCompZip = dtModRefData.Rows[0]["zip_no"].ToString().Trim();
                            sGHCompAddr = dtModRefData.Rows[0]["addr"].ToString().Trim();
                            sGHCompUpte = dtModRefData.Rows[0]["upte"].ToString().Trim();
                            sGHCompJongmok = dtModRefData.Rows[0]["jongmok"].ToString().Trim();
                            sGHCompJongMngNo = dtModRefData.Rows[0]["jong_mng_no"].ToString().Trim();
                        }

                        // Causes 2 and 3 date the new document with the normalised input date, and
                        // cause 5 with the reference date. Cause 1 uses the input date when it is
                        // present. This date also goes to GetIssueId below.
                        switch (sModCauseGubn)
                        {
                            case "1":
                                sSuDate = hMasterData.GetString("dp_date").Trim() != "" ? hMasterData.GetString("dp_date").Trim() : dtModRefData.Rows[0]["dp_date"].ToString().Trim();
                                break;
                            case "2":
                                sSuDate = hMasterData.GetString("dp_date").Trim();
                                break;
                            case "3":
                                sSuDate = hMasterData.GetString("dp_date").Trim();
                                break;
                            case "4":
                                sSuDate = dtModRefData.Rows[0]["dp_date"].ToString().Trim();    // 계약해지 발행건은 원천 작성일자 입력.
                                break;
                            case "5":
                                sSuDate = dtModRefData.Rows[0]["dp_date"].ToString().Trim();
                                break;
                            default:
                                sSuDate = "";
                                break;
                        }

                        // Causes 1 to 3 take supply, tax and total from the input. Cause 5 uses
                        // the reference supply amount as both supply and total with a tax of 0, so
                        // a reference supply of 1000 gives 1000, 0 and 1000.
                        if (sModCauseGubn != "4")   // 계약해지 발행건은 원천 세금계산서에 입력
                        {
                            if(sModCauseGubn != "5")    // 내국신용장건은 금액 다른 방법으로 입력
                            {
                                sSuSvcAmt = hMasterData.GetString("svc_amt").Trim();    // 공급가액
                                sSuTaxAmt = hMasterData.GetString("tax_amt").Trim();    // 세액
                                sSuTotAmt = hMasterData.GetString("tot_amt").Trim();    // 합계
                            }
                            else
                            {
                                sSuSvcAmt = dtModRefData.Rows[0]["svc_amt"].ToString().Trim();
                                sSuTaxAmt = "0";
                                sSuTotAmt = dtModRefData.Rows[0]["svc_amt"].ToString().Trim();
                            }
                            // The payment fields come from the input for causes 1, 2, 3 and 5
                            // alike, including cause 5, whose supply amount comes from the
                            // reference. Empty values become NULL at insert time.
                            sSuCashAmt = hMasterData.GetString("cash_amt").Trim();  // 현금
                            sSuCheckAmt = hMasterData.GetString("check_amt").Trim();// 수표
                            sSuBillAmt = hMasterData.GetString("bill_amt").Trim();  // 어음
                            sSuCreditAmt = hMasterData.GetString("credit_amt").Trim();// 외상
                        }
                        else
                        {
                            sSuCashAmt = sModCashAmt;  // 현금
                            sSuCheckAmt = sModCheckAmt;// 수표
                            sSuBillAmt = sModBillAmt;  // 어음
                            sSuCreditAmt = sModCreditAmt;// 외상
                        }

                        // Causes 2 and 3 prefix the input remark with the reference date in
                        // brackets, and cause 5 prefixes it with the current server date. Cause 1
                        // takes the input remark alone.
                        switch (sModCauseGubn)
                        {
                            case "1":
                                sSuRmk = hMasterData.GetString("remark").Trim();
                                break;
                            case "2":
                                sSuRmk = "[당초 작성일자: " + dtModRefData.Rows[0]["dp_date"].ToString() + "] " + hMasterData.GetString("remark").Trim();
                                break;
                            case "3":
                                sSuRmk = "[당초 작성일자: " + dtModRefData.Rows[0]["dp_date"].ToString() + "] " + hMasterData.GetString("remark").Trim();
                                break;
                            case "5":
                                sSuRmk = "[내국 신용장 개설일자: " + System.DateTime.Now.ToString(@"yyyy.MM.dd") + "] " + hMasterData.GetString("remark").Trim();
                                break;
                            default:
                                sSuRmk = "";
                                break;
                        }

                        // ask_gubn comes from the reference. Only cause 1 may override it, and
                        // only with a non-empty input value.
                        string sSuAskGubn = dtModRefData.Rows[0]["ask_gubn"].ToString();
                        if(sModCauseGubn == "1" && hMasterData.GetString("ask_gubn").Trim() != "")
                            sSuAskGubn = hMasterData.GetString("ask_gubn").Trim();

                        // surtax_gubn starts from the reference and is replaced by the input value
                        // whenever the hashtable returns non-null. Any exception from the indexer
                        // is swallowed, which keeps the reference value. For cause 5, the code
                        // below then replaces both with 2.
                        string sSuSurTaxGubun = dtModRefData.Rows[0]["surtax_gubn"].ToString();
                        try
                        {
                            if (hMasterData["surtax_gubn"] != null)
                            {
                                sSuSurTaxGubun = hMasterData["surtax_gubn"].ToString();
                            }
                        }
                        catch
                        {
                        }
                        if (sModCauseGubn == "5")
                        {
                            // 내국신용장건은 무조건 위탁매출로 보낸다!
                            sSuSurTaxGubun = "2";
                        }
                        // 원천 문서의 승인번호 획득 문서번호
                        if (dtModRefData.Rows[0]["doc_gubn"].ToString().Trim() == "1" || dtModRefData.Rows[0]["doc_gubn"].ToString().Trim() == "2")
                        {
                            // A second issue id is requested with the date of the new document,
                            // and it overwrites sIssueId. The negated copies were already written
                            // with the earlier value, so for causes 1 and 5 the two documents can
                            // carry different issue ids.
                            ProcReturnInfo prResultInfo = GetIssueId(sSuDate.Trim());
                            if (prResultInfo.IsError) throw new Exception(prResultInfo.ReturnMessage);
                            sIssueId = prResultInfo.ReturnValue.ToString();
                        }


                        #region 수정세액감면용 발행사업자 문서 입력

                        // This is the new document's master row in the own database. Amounts are
                        // written as given, without any sign change; empty supply, tax and total
                        // become 0, and empty payment fields become NULL. bill_no is sBillNum for
                        // every cause. ntstax_groupkey and sNtsTaxPairKey are the same values the
                        // negated copy received, so for causes 1 and 5 both documents share a pair
                        // number.
                        riSqlQuery.Clear();
                        // The column order is the same as in the negated copy's insert. The
                        // company fields come from the variables above, while provider fields,
                        // kwon, ho, detail and taxasp_email come from the reference row.
                        riSqlQuery.Append("INSERT INTO doclstmst ( ");
                        riSqlQuery.Append(" wtime, doc_gubn, ask_gubn, surtax_gubn, doc_state, "+
                                            " proc_state, read_state, dp_date, kwon, ho, bill_no, "+
                                            " regist_no, firm_name, owner_name, zip_no, addr, upte, jongmok, jong_mng_no, "+
                                            " provider_regist_no, provider_firm_name, provider_owner_name, provider_zip_no, provider_addr, provider_upte, provider_jongmok, provider_jong_mng_no, "+
                                            " svc_amt, tax_amt, tot_amt, "+
                                            " cash_amt, check_amt, bill_amt, credit_amt, "+
                                            " detail, remark, "+
                                            " mng_name, mng_tel, mng_htel, mng_email, "+
                                            " mng_name2, mng_tel2, mng_htel2, mng_email2, "+
                                            " mng_selgubn, mng_memo, taxasp_email, "+
                                            " ntstax_groupkey, ntstax_pairkey, ntstax_doctype, modcause_gubn, apireq_gubn, issue_id, cnsgn_gubn, org_issue_id ) " +
                                " SELECT  GETDATE(), '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["doc_gubn"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sSuAskGubn) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sSuSurTaxGubun) + "', " +
                                        "  '" + sCancleYN + "', " +
                                        "  '" + sProcState + "', " +
                                        "  '" + sCancleConfirmNum + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sSuDate) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["kwon"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["ho"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sBillNum) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompSaupNo) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompName) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompOwner) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompZip) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompAddr) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompUpte) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompJongmok) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompJongMngNo) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_regist_no"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_firm_name"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_owner_name"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_zip_no"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_addr"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_upte"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_jongmok"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_jong_mng_no"].ToString()) + "', " +
                                        "  " + (sSuSvcAmt == "" ? "0" : sSuSvcAmt) + ", " +
                                        "  " + (sSuTaxAmt == "" ? "0" : sSuTaxAmt) + ", " +
                                        "  " + (sSuTotAmt == "" ? "0" : sSuTotAmt) + ", " +
                                        "  " + (sSuCashAmt == "" ? "NULL" : sSuCashAmt) + ", " +
                                        "  " + (sSuCheckAmt == "" ? "NULL" : sSuCheckAmt) + ", " +
                                        "  " + (sSuBillAmt == "" ? "NULL" : sSuBillAmt) + ", " +
                                        "  " + (sSuCreditAmt == "" ? "NULL" : sSuCreditAmt) + ", " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["detail"].ToString()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sSuRmk) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName2) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel2) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel2) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail2) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpSendGubn) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sEmpRmk) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["taxasp_email"].ToString()) + "', " +
                                        "  " + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["ntstax_groupkey"].ToString()) + ", " +
                                        "  " + sNtsTaxPairKey + ", " +
                                        "  '3', " +    // NTS 수정분 (2 NTS정상분, 3 NTS수정분)
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("apireq_gubn").Trim()) + "', " +
                                        "  '" + CommonLibrary.StringLib.AddQuotation(sIssueId) + "', " +
                                        "  '2' , '" + CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("org_issue_id")) + "'" + 
                                    " ");


                        // The own-database codes for the new document are in the 010s: 011, 012
                        // and 015.
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(011)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }

                        // 원천 문서번호에 해당하는 문서번호 가져오기
                        riSqlQuery.Clear();
                        // The identity read here yields sDockeyMinus, the key of the new document.
                        // It keys the consignorinfo and item rows of the new document and is
                        // passed as the dockey part of the usage deduction.
                        riSqlQuery.Append("SELECT ISNULL(@@IDENTITY,-1) AS dockey");
                        sDockeyMinus = DbUtil.fnTranGetScalarValue(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_DbCommandTimeout);
                        if (sDockeyMinus == "-1")
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(011)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }

                        // 위수탁자 입력 (문서당 1건으로 변경 되었으나, 일단은 기존으로 입력한다.)
                        if (dtModRefData.Rows[0]["surtax_gubn"].ToString() == "4" || dtModRefData.Rows[0]["surtax_gubn"].ToString() == "5")
                        {
                            // When the reference surtax_gubn is 4 or 5, the new document also gets
                            // a consignorinfo row with the same input values as the negated copy's
                            // row. A failure reuses (001) and writes no log entry.
                            riSqlQuery.Clear();
                            riSqlQuery.Append("INSERT INTO consignorinfo (dockey, consignor_regist_no, consignor_jong_mng_no, consignor_firm_name,");
                            riSqlQuery.Append(" consignor_owner_name, consignor_zip_no, consignor_addr, consignor_upte,"+
                                                " consignor_jongmok, consignor_mng_name, consignor_mng_tel,"+
                                                " consignor_mng_htel, consignor_mng_email, consignor_mng_name2,"+
                                                " consignor_mng_tel2, consignor_mng_htel2, consignor_mng_email2,"+
                                                " consignor_mng_selgubn, consignor_rmk) VALUES (");
                            // The new document's key goes in unquoted, so this row and the negated
                            // copy's consignorinfo row differ only in dockey.
                            riSqlQuery.Append(sDockeyMinus);
                            riSqlQuery.Append(", '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_regist_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jong_mng_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_firm_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_owner_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_zip_no").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_addr").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_upte").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jongmok").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email2").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_selgubn").Trim()));
                            riSqlQuery.Append("', '");
                            riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_rmk").Trim()));
                            riSqlQuery.Append("')");

                            int iQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                return riReturnInfo;
                            }
                        }

                        // 마스터 입력 후 gkey 를 자신의 문서번호로 설정
                        if (sDockeyMinus.Trim() != "")
                        {
                            // gkey of the new document is set to its own key, and a failure
                            // returns (015).
                            riSqlQuery.Clear();
                            riSqlQuery.Append("UPDATE doclstmst SET ");
                            riSqlQuery.Append(" gkey = " + sDockeyMinus + " ");
                            riSqlQuery.Append(" WHERE dockey = " + sDockeyMinus + " ");
                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(015)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }

                        // 슬레이브 부분 처리
                        riSqlQuery.Clear();
                        // The input item rows go in under sDockeyMinus as one UNION ALL batch,
                        // without the sign flip used for the negated copy. With no rows in
                        // dtItemData, the statement is sent with only its column list.
                        riSqlQuery.Append(" INSERT INTO doclstslv (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) \n");
                        if (sModCauseGubn == "3" || sModCauseGubn == "2" || sModCauseGubn == "5" || sModCauseGubn == "1")   // 완전히 수정할 때는 금액으로 무조건 증감품목 입력.
                        {
                            // The count of dtItemData rows decides how many SELECTs are joined.
                            // Rows are read in table order.
                            for (int iLoop = 0; iLoop < dtItemData.Rows.Count; iLoop++)
                            {
                                if (iLoop > 0) riSqlQuery.Append(" UNION ALL\n");

                                // Empty input values become 0 so that the unquoted SQL stays
                                // valid. Non-empty values already passed the number pattern near
                                // the top.
                                string sPrice = dtItemData.Rows[iLoop]["price"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["price"].ToString().Trim();
                                string sSvcAmt = dtItemData.Rows[iLoop]["svc_amt"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["svc_amt"].ToString().Trim();
                                string sTaxAmt = dtItemData.Rows[iLoop]["tax_amt"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["tax_amt"].ToString().Trim();
                                string sQuantity = dtItemData.Rows[iLoop]["quantity"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["quantity"].ToString().Trim();

                                // month, day and the ITEM_TABLE column come from the input row
                                // here, unlike the negated items, which take them from the
                                // reference.
                                riSqlQuery.Append("SELECT " + sDockeyMinus + ", " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["month"].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["day"].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop][ITEM_TABLE].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["detail"].ToString()) + "', " +
                                            " " + sQuantity + ", "+
                                            " " + sPrice + ", " +
                                            " " + sSvcAmt + " , " +
                                            " " + sTaxAmt + " , " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["rmk"].ToString()) + "' \n");
                            }
                        }

                        // A failure of the new document's item batch returns (012) and rolls back
                        // all three transactions.
                        iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                        if (iReturnQuery <= 0)
                        {
                            riReturnInfo.IsError = true;
                            riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(012)";
                            riReturnInfo.SqlQuery = riSqlQuery.ToString();
                            // 실패일 경우 롤백
                            DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                            if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                            if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                        + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                        + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                            return riReturnInfo;
                        }

                        #endregion

                        #region (타사일경우) 수정세액감면용 수탁사업자 문서 입력

                        // When a target database exists, the new document is mirrored into
                        // buydoclstmst with the same values. The mirror points back through
                        // reverse_dockey, set to sDockeyMinus, and reverse_sinch_no, set to
                        // sSinchNo. Target-side codes for the new document are in the 110s.
                        if (sqlConnTarget != null)
                        {
                            riSqlQuery.Clear();
                            riSqlQuery.Append("INSERT INTO buydoclstmst ( ");
                            riSqlQuery.Append(" wtime, doc_gubn, ask_gubn, surtax_gubn, doc_state, "+
                                                " proc_state, read_state, dp_date, kwon, ho, bill_no, "+
                                                " regist_no, firm_name, owner_name, zip_no, addr, upte, jongmok, jong_mng_no, "+
                                                " provider_regist_no, provider_firm_name, provider_owner_name, provider_zip_no, provider_addr, provider_upte, provider_jongmok, provider_jong_mng_no, "+
                                                " svc_amt, tax_amt, tot_amt, "+
                                                " cash_amt, check_amt, bill_amt, credit_amt, "+
                                                " detail, remark, "+
                                                " mng_name, mng_tel, mng_htel, mng_email, "+
                                                " mng_name2, mng_tel2, mng_htel2, mng_email2, "+
                                                " mng_selgubn, mng_memo, taxasp_email, "+
                                                " ntstax_doctype, modcause_gubn, apireq_gubn, issue_id, "+
                                                " reverse_dockey, reverse_sinch_no ) " +
                                    " SELECT  GETDATE(), '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["doc_gubn"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuAskGubn) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuSurTaxGubun) + "', " +
                                            "  '" + sCancleCancleYN + "', " +
                                            "  '" + sCancleProcState + "', " +
                                            "  '" + sCancleConfirmNum + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuDate) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["kwon"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["ho"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sBillNum) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompSaupNo) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompName) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompOwner) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompZip) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompAddr) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompUpte) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompJongmok) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompJongMngNo) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_regist_no"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_firm_name"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_owner_name"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_zip_no"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_addr"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_upte"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_jongmok"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_jong_mng_no"].ToString()) + "', " +
                                            "  " + (sSuSvcAmt == "" ? "0" : sSuSvcAmt) + ", " +
                                            "  " + (sSuTaxAmt == "" ? "0" : sSuTaxAmt) + ", " +
                                            "  " + (sSuTotAmt == "" ? "0" : sSuTotAmt) + ", " +
                                            "  " + (sSuCashAmt == "" ? "NULL" : sSuCashAmt) + ", " +
                                            "  " + (sSuCheckAmt == "" ? "NULL" : sSuCheckAmt) + ", " +
                                            "  " + (sSuBillAmt == "" ? "NULL" : sSuBillAmt) + ", " +
                                            "  " + (sSuCreditAmt == "" ? "NULL" : sSuCreditAmt) + ", " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["detail"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuRmk) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpSendGubn) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpRmk) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["taxasp_email"].ToString()) + "', " +
                                            "  '3', " +    // NTS 수정분 (2 NTS정상분, 3 NTS수정분)
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("apireq_gubn").Trim()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sIssueId) + "', " +
                                            "  " + sDockeyMinus + ", " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSinchNo) + "'" +
                                    " ");

                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(111)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }

                            // 원천 문서번호에 해당하는 문서번호 가져오기
                            riSqlQuery.Clear();
                            riSqlQuery.Append("SELECT ISNULL(@@IDENTITY,-1) AS dockey");
                            // The identity on the target connection gives sTargetDockeyMinus,
                            // which the caller receives as dockey_1.
                            sTargetDockeyMinus = DbUtil.fnTranGetScalarValue(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_DbCommandTimeout);
                            if (sTargetDockeyMinus == "-1")
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(111)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }

                            // 위수탁자 입력 (문서당 1건으로 변경 되었으나, 일단은 기존으로 입력한다.)
                            if (dtModRefData.Rows[0]["surtax_gubn"].ToString() == "4" || dtModRefData.Rows[0]["surtax_gubn"].ToString() == "5")
                            {
                                riSqlQuery.Clear();
                                riSqlQuery.Append("INSERT INTO buyconsignorinfo (dockey, consignor_regist_no, consignor_jong_mng_no, consignor_firm_name,");
                                riSqlQuery.Append(" consignor_owner_name, consignor_zip_no, consignor_addr, consignor_upte,"+
                                                    " consignor_jongmok, consignor_mng_name, consignor_mng_tel,"+
                                                    " consignor_mng_htel, consignor_mng_email, consignor_mng_name2,"+
                                                    " consignor_mng_tel2, consignor_mng_htel2, consignor_mng_email2,"+
                                                    " consignor_mng_selgubn, consignor_rmk) VALUES (");
                                // sTargetDockeyMinus keys the buyconsignorinfo row of the new
                                // mirror.
                                riSqlQuery.Append(sTargetDockeyMinus);
                                riSqlQuery.Append(", '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_regist_no").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jong_mng_no").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_firm_name").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_owner_name").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_zip_no").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_addr").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_upte").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jongmok").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_selgubn").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_rmk").Trim()));
                                riSqlQuery.Append("')");

                                int iQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                                if (iQuery <= 0)
                                {
                                    riReturnInfo.IsError = true;
                                    riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                                    riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                                    // 실패일 경우 롤백
                                    DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                    if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                    if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                    return riReturnInfo;
                                }
                            }

                            // 마스터 입력 후 gkey 를 자신의 문서번호로 설정
                            if (sTargetDockeyMinus.Trim() != "")
                            {
                                // (115) marks a failed gkey update on the mirror of the new
                                // document.
                                riSqlQuery.Clear();
                                riSqlQuery.Append("UPDATE buydoclstmst SET ");
                                riSqlQuery.Append(" gkey = " + sTargetDockeyMinus + " ");
                                riSqlQuery.Append(" WHERE dockey = " + sTargetDockeyMinus + " ");
                                iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                                if (iReturnQuery <= 0)
                                {
                                    riReturnInfo.IsError = true;
                                    riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(115)";
                                    riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                    // 실패일 경우 롤백
                                    DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                    if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                    if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                    if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                    {
                                        string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                                + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                                + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                        EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                    }
                                    return riReturnInfo;
                                }
                            }

                            // 슬레이브 부분 처리
                            riSqlQuery.Clear();
                            riSqlQuery.Append(" INSERT INTO buydoclstslv (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) \n");
                            if (sModCauseGubn == "3" || sModCauseGubn == "2" || sModCauseGubn == "5" || sModCauseGubn == "1")   // 완전히 수정할 때는 금액으로 무조건 증감품목 입력.
                            {
                                for (int iLoop = 0; iLoop < dtItemData.Rows.Count; iLoop++)
                                {
                                    if (iLoop > 0) riSqlQuery.Append(" UNION ALL \n");

                                    string sPrice = dtItemData.Rows[iLoop]["price"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["price"].ToString().Trim();
                                    string sSvcAmt = dtItemData.Rows[iLoop]["svc_amt"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["svc_amt"].ToString().Trim();
                                    string sTaxAmt = dtItemData.Rows[iLoop]["tax_amt"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["tax_amt"].ToString().Trim();
                                    string sQuantity = dtItemData.Rows[iLoop]["quantity"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["quantity"].ToString().Trim();

                                    // sTargetDockeyMinus keys these rows in buydoclstslv.
                                    // Quantity, supply and tax keep the signs given in the input.
                                    riSqlQuery.Append("SELECT " + sTargetDockeyMinus + ", " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["month"].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["day"].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop][ITEM_TABLE].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["detail"].ToString()) + "', " +
                                            " " + sQuantity + ", " +
                                            " " + sPrice + ", " +
                                            " " + sSvcAmt + " , " +
                                            " " + sTaxAmt + " , " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["rmk"].ToString()) + "' \n");
                                }
                            }

                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(112)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }

                        #endregion

                        #region (수탁사업자) 수정세액감면용 위수탁 문서 입력

                        // The consignor copy of the new document goes into doclstmst of the
                        // consignor database with cnsgn_gubn 1. reverse_dockey holds the new
                        // mirror key and reverse_sinch_no holds sDockeyTarget. cnsgn_dockey holds
                        // sDockeyMinus, which links the copy to the new document in the own
                        // database.
                        if (sqlConnConsignor != null)
                        {
                            riSqlQuery.Clear();
                            riSqlQuery.Append("INSERT INTO doclstmst ( ");
                            riSqlQuery.Append(" wtime, doc_gubn, ask_gubn, surtax_gubn, doc_state, "+
                                                    " proc_state, read_state, dp_date, kwon, ho, bill_no, "+
                                                    " regist_no, firm_name, owner_name, zip_no, addr, upte, jongmok, jong_mng_no, "+
                                                    " provider_regist_no, provider_firm_name, provider_owner_name, provider_zip_no, provider_addr, provider_upte, provider_jongmok, provider_jong_mng_no, "+
                                                    " svc_amt, tax_amt, tot_amt, "+
                                                    " cash_amt, check_amt, bill_amt, credit_amt, "+
                                                    " detail, remark, "+
                                                    " mng_name, mng_tel, mng_htel, mng_email, "+
                                                    " mng_name2, mng_tel2, mng_htel2, mng_email2, "+
                                                    " mng_selgubn, mng_memo, taxasp_email, "+
                                                    " ntstax_doctype, modcause_gubn, apireq_gubn, issue_id, "+
                                                    " reverse_dockey, reverse_sinch_no, cnsgn_sinch_no, cnsgn_dockey, cnsgn_gubn) " +
                                    " SELECT  GETDATE(), '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["doc_gubn"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuAskGubn) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuSurTaxGubun) + "', " +
                                            "  '" + sCancleCancleYN + "', " +
                                            "  '" + sCancleProcState + "', " +
                                            "  '" + sCancleConfirmNum + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuDate) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["kwon"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["ho"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sBillNum) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompSaupNo) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompName) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompOwner) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompZip) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompAddr) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompUpte) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompJongmok) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sGHCompJongMngNo) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_regist_no"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_firm_name"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_owner_name"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_zip_no"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_addr"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_upte"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_jongmok"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["provider_jong_mng_no"].ToString()) + "', " +
                                            "  " + (sSuSvcAmt == "" ? "0" : sSuSvcAmt) + ", " +
                                            "  " + (sSuTaxAmt == "" ? "0" : sSuTaxAmt) + ", " +
                                            "  " + (sSuTotAmt == "" ? "0" : sSuTotAmt) + ", " +
                                            "  " + (sSuCashAmt == "" ? "NULL" : sSuCashAmt) + ", " +
                                            "  " + (sSuCheckAmt == "" ? "NULL" : sSuCheckAmt) + ", " +
                                            "  " + (sSuBillAmt == "" ? "NULL" : sSuBillAmt) + ", " +
                                            "  " + (sSuCreditAmt == "" ? "NULL" : sSuCreditAmt) + ", " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["detail"].ToString()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSuRmk) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpName2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpTel2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpHTel2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpEmail2) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpSendGubn) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sEmpRmk) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(dtModRefData.Rows[0]["taxasp_email"].ToString()) + "', " +
                                            "  '3', " +    // NTS 수정분 (2 NTS정상분, 3 NTS수정분)
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sModCauseGubn) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("apireq_gubn").Trim()) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sIssueId) + "', " +
                                            "  " + sTargetDockeyMinus + ", " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sDockeyTarget) + "', " +
                                            "  '" + CommonLibrary.StringLib.AddQuotation(sSinchNo) + "', " +
                                            "  " + sDockeyMinus + ", " +
                                            "  '1'" +
                                    " ");

                            // Consignor-side failures for the new document reuse the 110s codes of
                            // the target side.
                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(111)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }

                            // 원천 문서번호에 해당하는 문서번호 가져오기
                            riSqlQuery.Clear();
                            riSqlQuery.Append("SELECT ISNULL(@@IDENTITY,-1) AS dockey");
                            // sConsignorDockeyMinus is the key of the new consignor copy. The
                            // links below write it into cnsgn_dockey of the new document in the
                            // own database and of its target mirror.
                            sConsignorDockeyMinus = DbUtil.fnTranGetScalarValue(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_DbCommandTimeout);
                            if (sConsignorDockeyMinus == "-1")
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서의 고유키를 획득하는데 실패하였습니다.(111)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }

                            // 위수탁자 입력 (문서당 1건으로 변경 되었으나, 일단은 기존으로 입력한다.)
                            if (dtModRefData.Rows[0]["surtax_gubn"].ToString() == "4" || dtModRefData.Rows[0]["surtax_gubn"].ToString() == "5")
                            {
                                riSqlQuery.Clear();
                                riSqlQuery.Append("INSERT INTO consignorinfo (dockey, consignor_regist_no, consignor_jong_mng_no, consignor_firm_name,");
                                riSqlQuery.Append(" consignor_owner_name, consignor_zip_no, consignor_addr, consignor_upte,"+
                                                    " consignor_jongmok, consignor_mng_name, consignor_mng_tel,"+
                                                    " consignor_mng_htel, consignor_mng_email, consignor_mng_name2,"+
                                                    " consignor_mng_tel2, consignor_mng_htel2, consignor_mng_email2,"+
                                                    " consignor_mng_selgubn, consignor_rmk) VALUES (");
                                // sConsignorDockeyMinus keys this consignorinfo row in the
                                // consignor database.
                                riSqlQuery.Append(sConsignorDockeyMinus);
                                riSqlQuery.Append(", '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_regist_no").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jong_mng_no").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_firm_name").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_owner_name").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_zip_no").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_addr").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_upte").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_jongmok").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_name2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_tel2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_htel2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_email2").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_mng_selgubn").Trim()));
                                riSqlQuery.Append("', '");
                                riSqlQuery.Append(CommonLibrary.StringLib.AddQuotation(hMasterData.GetString("consignor_rmk").Trim()));
                                riSqlQuery.Append("')");

                                int iQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                                if (iQuery <= 0)
                                {
                                    riReturnInfo.IsError = true;
                                    riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(001)";
                                    riReturnInfo.SqlQuery = riSqlQuery.ToString().Trim();
                                    // 실패일 경우 롤백
                                    DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                    if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                    if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                    return riReturnInfo;
                                }
                            }

                            // 마스터 입력 후 gkey 를 자신의 문서번호로 설정
                            if (sConsignorDockeyMinus.Trim() != "")
                            {
                                riSqlQuery.Clear();
                                riSqlQuery.Append("UPDATE doclstmst SET ");
                                riSqlQuery.Append(" gkey = " + sConsignorDockeyMinus + " ");
                                riSqlQuery.Append(" WHERE dockey = " + sConsignorDockeyMinus + " ");
                                // The gkey update runs on the consignor connection, and a failure
                                // returns (115).
                                iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                                if (iReturnQuery <= 0)
                                {
                                    riReturnInfo.IsError = true;
                                    riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(115)";
                                    riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                    // 실패일 경우 롤백
                                    DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                    if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                    if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                    if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                    {
                                        string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                                + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                                + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                        EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                    }
                                    return riReturnInfo;
                                }
                            }

                            // 슬레이브 부분 처리
                            riSqlQuery.Clear();
                            riSqlQuery.Append(" INSERT INTO doclstslv (dockey, month, day, item, detail, quantity, price, svc_amt, tax_amt, rmk) \n");
                            if (sModCauseGubn == "3" || sModCauseGubn == "2" || sModCauseGubn == "5" || sModCauseGubn == "1")   // 완전히 수정할 때는 금액으로 무조건 증감품목 입력.
                            {
                                for (int iLoop = 0; iLoop < dtItemData.Rows.Count; iLoop++)
                                {
                                    if (iLoop > 0) riSqlQuery.Append(" UNION ALL \n");

                                    string sPrice = dtItemData.Rows[iLoop]["price"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["price"].ToString().Trim();
                                    string sSvcAmt = dtItemData.Rows[iLoop]["svc_amt"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["svc_amt"].ToString().Trim();
                                    string sTaxAmt = dtItemData.Rows[iLoop]["tax_amt"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["tax_amt"].ToString().Trim();
                                    string sQuantity = dtItemData.Rows[iLoop]["quantity"].ToString().Trim() == "" ? "0" : dtItemData.Rows[iLoop]["quantity"].ToString().Trim();

                                    // sConsignorDockeyMinus keys the item rows of the consignor
                                    // copy, and the values are the input rows unchanged.
                                    riSqlQuery.Append("SELECT " + sConsignorDockeyMinus + ", " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["month"].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["day"].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop][ITEM_TABLE].ToString()) + "', " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["detail"].ToString()) + "', " +
                                            " " + sQuantity + ", " +
                                            " " + sPrice + ", " +
                                            " " + sSvcAmt + " , " +
                                            " " + sTaxAmt + " , " +
                                            " '" + CommonLibrary.StringLib.AddQuotation(dtItemData.Rows[iLoop]["rmk"].ToString()) + "' \n");
                                }
                            }

                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnConsignor, ref strConsignorTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(112)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }

                        #endregion

                        #region (수정세액감면) 타사 미러 차감

                        // The new document in the own database is linked to its mirror and
                        // consignor copy in the same way as the negated copy. With no target
                        // database, nothing is linked. Failures here return (103).
                        if (sTargetDockeyMinus != "")
                        {
                            riSqlQuery.Clear();
                            riSqlQuery.Append(" UPDATE doclstmst SET ");
                            // The numeric reverse_dockey takes the new mirror key. The quoted
                            // cnsgn_dockey takes the new consignor key, or '' when there is no
                            // consignor database.
                            riSqlQuery.Append(" reverse_dockey = " + sTargetDockeyMinus + ", ");
                            riSqlQuery.Append(" reverse_sinch_no = '" + sDockeyTarget + "', ");
                            riSqlQuery.Append(" cnsgn_dockey = '" + sConsignorDockeyMinus + "', ");
                            // The null-to-empty rule of the negated copy applies here as well when
                            // the lookup message equals 사업자정보가 없습니다.
                            riSqlQuery.Append(" cnsgn_sinch_no = '" + (sDockeyConsignor.Trim() == "사업자정보가 없습니다." ? null : sDockeyConsignor) + "' ");
                            riSqlQuery.Append(" WHERE dockey = " + sDockeyMinus + " ");
                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConn, ref strMyTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(103)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }

                        // The target mirror of the new document receives the consignor key and the
                        // consignor lookup value.
                        if (sTargetDockeyMinus != "")
                        {
                            riSqlQuery.Clear();
                            riSqlQuery.Append(" UPDATE buydoclstmst SET ");
                            riSqlQuery.Append(" cnsgn_dockey = '" + sConsignorDockeyMinus + "', ");
                            riSqlQuery.Append(" cnsgn_sinch_no = '" + (sDockeyConsignor.Trim() == "사업자정보가 없습니다." ? null : sDockeyConsignor) + "' ");
                            riSqlQuery.Append(" WHERE dockey = " + sTargetDockeyMinus + " ");
                            // This runs on the target connection, and a failure returns (103), the
                            // same code as the update in the own database.
                            iReturnQuery = DbUtil.fnTranExecuteCommand(ref sqlConnTarget, ref strTargetTrans, riSqlQuery.ToString(), m_IsWriteEventLog, m_DbCommandTimeout);
                            if (iReturnQuery <= 0)
                            {
                                riReturnInfo.IsError = true;
                                riReturnInfo.ReturnMessage = "문서 저장 도중 오류가 발생하였습니다.(103)";
                                riReturnInfo.SqlQuery = riSqlQuery.ToString();
                                // 실패일 경우 롤백
                                DbUtil.fnTranRollback(ref sqlConn, ref strMyTrans);
                                if (sqlConnTarget != null) DbUtil.fnTranRollback(ref sqlConnTarget, ref strTargetTrans);
                                if (sqlConnConsignor != null) DbUtil.fnTranRollback(ref sqlConnConsignor, ref strConsignorTrans);
                                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                                {
                                    string sEventLogMessage = "clsDocument>InsertNTS_Error : \n"
                                                            + "ReturnMessage : " + riReturnInfo.ReturnMessage + "\n"
                                                            + "SqlQuery : " + riReturnInfo.SqlQuery + "\n";
                                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                                }
                                return riReturnInfo;
                            }
                        }

                        #endregion
                    }

                    #endregion

                    #region 건수 차감 처리

                    // sHalfCommit becomes 2 when the own database holds both a new document and a
                    // negated copy, which happens for causes 1 and 5. Causes 2 and 3 (new document
                    // only) and causes 4 and 6 (negated copy only) pass 1.
                    string sHalfCommit = "1"; // 1 정상처리, 2 부분처리
                    if (sDockeyMinus.Trim() != "" && sDockey.Trim() != "")
                    {
                        sHalfCommit = "2";
                    }

                    // The deduction batch calls spDiscountTaxVolume with the request number, the
                    // flag above and a key string. With a new document 501 and a negated copy 500,
                    // the string reads dockey:501,minuskey:500; for cause 4 it reads
                    // dockey:,minuskey:500. The batch runs on sqlMstConn, outside the three
                    // transactions, so the rollback in the finally block does not cover it.
                    StringBuilder riSqlDiscount = new StringBuilder();
                    riSqlDiscount.Append(" DECLARE @sResult VARCHAR \n");
                    // sSinchNo passes through AddQuotation and is quoted, while sHalfCommit is
                    // appended unquoted as a number.
                    riSqlDiscount.Append(" EXEC spDiscountTaxVolume '" + StringLib.AddQuotation(sSinchNo) + "', " + sHalfCommit + ",");
                    riSqlDiscount.Append("'dockey:" + sDockeyMinus);
                    riSqlDiscount.Append(",minuskey:" + sDockey);
                    riSqlDiscount.Append("'\n SELECT @sResult");

                    string sSqlQuery = riSqlDiscount.ToString();
                    // The scalar returned by the batch is trimmed, and the checks below compare it
                    // without regard to case.
                    string sLimitCheckResult = DbUtil.fnGetScalarValue(ref this.sqlMstConn, sSqlQuery, this.m_IsWriteEventLog, this.m_DbCommandTimeout).Trim();

                    // The results empty and deficient throw the usage message. bResult then stays
                    // false, and all three transactions are rolled back. Any other result,
                    // including an empty string, counts as success.
                    if (sLimitCheckResult.ToLower() == "empty" || sLimitCheckResult.ToLower() == "deficient")
                    {
                        throw new Exception("사용량을 초과하였습니다. 관리자에게 문의해 주세요.");  
                    }
                    else
                    {
                        // This is the only assignment that lets the finally block commit instead
                        // of roll back.
                        bResult = true;
                    }

                    #endregion


                }
                catch (Exception exError)
                {
                    // The exception is rethrown with the same message and with the original as
                    // inner exception. The finally block runs as it leaves, and the outer catch
                    // then reports the message.
                    throw new Exception(exError.Message, exError);
                }
                finally
                {
                    // 처리결과에 따라서 커밋 및 롤백
                    if (bResult)
                    {
                        // Commits run in the order own, target, consignor. Each is a separate
                        // transaction, so if a later Commit throws, the earlier databases stay
                        // committed and the exception reaches the outer catch.
                        strMyTrans.Commit();
                        strMyTrans.Dispose();
                        if (sqlConnTarget != null)
                        {
                            // strTargetTrans is non-null whenever sqlConnTarget is, because both
                            // were set together before the try.
                            strTargetTrans.Commit();
                            strTargetTrans.Dispose();
                        }
                        if (sqlConnConsignor != null)
                        {
                            strConsignorTrans.Commit();
                            strConsignorTrans.Dispose();
                        }
                    }
                    else
                    {
                        // This path rolls back through each transaction's own Rollback. It also
                        // runs after an early return that has already called fnTranRollback for
                        // the same transactions.
                        strMyTrans.Rollback();
                        strMyTrans.Dispose();
                        if (sqlConnTarget != null)
                        {
                            strTargetTrans.Rollback();
                            strTargetTrans.Dispose();
                        }
                        if (sqlConnConsignor != null)
                        {
                            strConsignorTrans.Rollback();
                            strConsignorTrans.Dispose();
                        }
                    }
                }

                #endregion

                #region base64 데이터 입력

                // The account data is written after the commit as plain commands without a
                // transaction. A failed update is only logged and does not change the result.
                StringBuilder riSqlBase64 = new StringBuilder();

                // 수정세액감면
                if (sDockeyMinus.Trim() != "" && sDockeyMinus.Trim() != "0")
                {
                    // The new document gets its account data when sDockeyMinus is neither empty
                    // nor 0, which is the case for causes 1, 2, 3 and 5.
                    string[] saEdocKey = new string[1];
                    saEdocKey[0] = sDockeyMinus;
                    // MakeXml is called with a one-element key array. An error result throws, and
                    // the outer catch then returns IsError, although the documents above are
                    // already committed.
                    ProcReturnInfo riResult = MakeXml(sSinchNo, "0", saEdocKey, false, false, "UTF-8");
                    if (riResult.IsError)
                    {
                        throw new Exception("데이터 입력 도중 오류가 발생하였습니다.(101)");
                    }
                    // The confirm key uses the same registration-number rule as the company
                    // fields: the input for cause 1 and the reference otherwise. Dashes are
                    // removed, so 111-22-33333 becomes 1112233333.
                    string sRegistNo = sModCauseGubn == "1" ? hMasterData["regist_no"].ToString().Trim() : dtModRefData.Rows[0]["regist_no"].ToString().Trim();
                    sRegistNo = sRegistNo.Replace("-", "");
                    // Both values are encoded with StringLib.Base64Encode using the SYSTEMDEFAULT
                    // option, then passed through AddQuotation for the UPDATE text.
                    string sAccDataBase64Data = CommonLibrary.StringLib.Base64Encode(riResult.ReturnValue.ToString(), "SYSTEMDEFAULT");
                    string sConfirmKeyBase64Data = CommonLibrary.StringLib.Base64Encode(sRegistNo, "SYSTEMDEFAULT");
                    riSqlBase64.Clear();
                    riSqlBase64.Append(" UPDATE doclstmst SET ");
                    riSqlBase64.Append(" accountdata = '" + CommonLibrary.StringLib.AddQuotation(sAccDataBase64Data) + "', ");
                    riSqlBase64.Append(" confirmkey = '" + CommonLibrary.StringLib.AddQuotation(sConfirmKeyBase64Data) + "' ");
                    // sDockeyMinus goes in unquoted. The surrounding check already ensured it is
                    // neither empty nor 0.
                    riSqlBase64.Append(" WHERE dockey = " + sDockeyMinus + " \n");
                    string sSqlBase64Query = riSqlBase64.ToString();
                    // fnExecuteCommand runs on the own connection without a transaction, and its
                    // count only decides whether a log entry is written.
                    int iReturnBase64Query = DbUtil.fnExecuteCommand(ref sqlConn, sSqlBase64Query, m_DbCommandTimeout);

                    #region 실패 무시 처리
                    // From here on, failures do not stop the method. The log entry is the only
                    // trace, and Result is still set to true at the end.
                    if (iReturnBase64Query <= 0)
                    {
                        if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                        {
                            string sEventLogMessage = "clsDocument>InsertNTS_Base64_Error : \n"
                                                    + "ReturnMessage : 데이터 입력 도중 오류가 발생하였습니다.(102)\n"
                                                    + "SqlQuery : " + sSqlBase64Query + "\n";
                            EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                        }
                    }
                    // The target mirror of the new document receives the same encoded values under
                    // sTargetDockeyMinus.
                    if (sqlConnTarget != null)
                    {
                        riSqlBase64.Clear();
                        riSqlBase64.Append(" UPDATE buydoclstmst SET ");
                        riSqlBase64.Append(" accountdata = '" + CommonLibrary.StringLib.AddQuotation(sAccDataBase64Data) + "', ");
                        riSqlBase64.Append(" confirmkey = '" + CommonLibrary.StringLib.AddQuotation(sConfirmKeyBase64Data) + "' ");
                        riSqlBase64.Append(" WHERE dockey = " + sTargetDockeyMinus + " \n");
                        sSqlBase64Query = riSqlBase64.ToString();
                        iReturnBase64Query = DbUtil.fnExecuteCommand(ref sqlConnTarget, sSqlBase64Query, m_DbCommandTimeout);

                        if (iReturnBase64Query <= 0)
                        {
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Base64_Error : \n"
                                                        + "ReturnMessage : 데이터 입력 도중 오류가 발생하였습니다.(202)\n"
                                                        + "SqlQuery : " + sSqlBase64Query + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                        }
                    }
                    // The consignor copy of the new document receives the same values under
                    // sConsignorDockeyMinus.
                    if (sqlConnConsignor != null)
                    {
                        riSqlBase64.Clear();
                        riSqlBase64.Append(" UPDATE doclstmst SET ");
                        riSqlBase64.Append(" accountdata = '" + CommonLibrary.StringLib.AddQuotation(sAccDataBase64Data) + "', ");
                        riSqlBase64.Append(" confirmkey = '" + CommonLibrary.StringLib.AddQuotation(sConfirmKeyBase64Data) + "' ");
                        riSqlBase64.Append(" WHERE dockey = " + sConsignorDockeyMinus + " \n");
                        sSqlBase64Query = riSqlBase64.ToString();
                        iReturnBase64Query = DbUtil.fnExecuteCommand(ref sqlConnConsignor, sSqlBase64Query, m_DbCommandTimeout);
                        if (iReturnBase64Query <= 0)
                        {
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Base64_Error : \n"
                                                            + "ReturnMessage : 데이터 입력 도중 오류가 발생하였습니다.(202)\n"
                                                            + "SqlQuery : " + sSqlBase64Query + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                        }
                    }
                    #endregion
                }

                // 발행
                if (sDockey.Trim() != "" && sDockey.Trim() != "0")
                {
                    // The negated copy gets its own MakeXml call from sDockey when that key is
                    // neither empty nor 0, which is the case for causes 1, 4, 5 and 6. Its log
                    // messages end in an underscore, which sets them apart from those of the new
                    // document.
                    string[] saEdocKey = new string[1];
                    saEdocKey[0] = sDockey;
                    ProcReturnInfo riResult = MakeXml(sSinchNo, "0", saEdocKey, false, false, "UTF-8");
                    if (riResult.IsError)
                    {
                        throw new Exception("데이터 입력 도중 오류가 발생하였습니다.(101)");
                    }
                    // The registration-number rule is the same as for the new document, so both
                    // documents of causes 1 and 5 get the same confirm key.
                    string sRegistNo = sModCauseGubn == "1" ? hMasterData["regist_no"].ToString().Trim() : dtModRefData.Rows[0]["regist_no"].ToString().Trim();
                    sRegistNo = sRegistNo.Replace("-","");
                    string sAccDataBase64Data = CommonLibrary.StringLib.Base64Encode(riResult.ReturnValue.ToString(), "SYSTEMDEFAULT");
                    string sConfirmKeyBase64Data = CommonLibrary.StringLib.Base64Encode(sRegistNo, "SYSTEMDEFAULT");
                    riSqlBase64.Clear();
                    riSqlBase64.Append(" UPDATE doclstmst SET ");
                    riSqlBase64.Append(" accountdata = '" + CommonLibrary.StringLib.AddQuotation(sAccDataBase64Data) + "', ");
                    riSqlBase64.Append(" confirmkey = '" + CommonLibrary.StringLib.AddQuotation(sConfirmKeyBase64Data) + "' ");
                    riSqlBase64.Append(" WHERE dockey = " + sDockey + " \n");
                    string sSqlBase64Query = riSqlBase64.ToString();
                    int iReturnBase64Query = DbUtil.fnExecuteCommand(ref sqlConn, sSqlBase64Query, m_DbCommandTimeout);

                    #region 실패 무시 처리
                    if (iReturnBase64Query <= 0)
                    {
                        if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                        {
                            string sEventLogMessage = "clsDocument>InsertNTS_Base64_Error : \n"
                                                    + "ReturnMessage : 데이터 입력 도중 오류가 발생하였습니다.(102)_\n"
                                                    + "SqlQuery : " + sSqlBase64Query + "\n";
                            EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                        }
                    }
                    // The target mirror of the negated copy is updated under sTargetDockey.
                    if (sqlConnTarget != null)
                    {
                        riSqlBase64.Clear();
                        riSqlBase64.Append(" UPDATE buydoclstmst SET ");
                        riSqlBase64.Append(" accountdata = '" + CommonLibrary.StringLib.AddQuotation(sAccDataBase64Data) + "', ");
                        riSqlBase64.Append(" confirmkey = '" + CommonLibrary.StringLib.AddQuotation(sConfirmKeyBase64Data) + "' ");
                        riSqlBase64.Append(" WHERE dockey = " + sTargetDockey + " \n");
                        sSqlBase64Query = riSqlBase64.ToString();
                        iReturnBase64Query = DbUtil.fnExecuteCommand(ref sqlConnTarget, sSqlBase64Query, m_DbCommandTimeout);

                        if (iReturnBase64Query <= 0)
                        {
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Base64_Error : \n"
                                                        + "ReturnMessage : 데이터 입력 도중 오류가 발생하였습니다.(202)_\n"
                                                        + "SqlQuery : " + sSqlBase64Query + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                        }
                    }
                    // The consignor copy of the negated document is updated under
                    // sConsignorDockey.
                    if (sqlConnConsignor != null)
                    {
                        riSqlBase64.Clear();
                        riSqlBase64.Append(" UPDATE doclstmst SET ");
                        riSqlBase64.Append(" accountdata = '" + CommonLibrary.StringLib.AddQuotation(sAccDataBase64Data) + "', ");
                        riSqlBase64.Append(" confirmkey = '" + CommonLibrary.StringLib.AddQuotation(sConfirmKeyBase64Data) + "' ");
                        riSqlBase64.Append(" WHERE dockey = " + sConsignorDockey + " \n");
                        sSqlBase64Query = riSqlBase64.ToString();
                        iReturnBase64Query = DbUtil.fnExecuteCommand(ref sqlConnConsignor, sSqlBase64Query, m_DbCommandTimeout);
                        if (iReturnBase64Query <= 0)
                        {
                            if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                            {
                                string sEventLogMessage = "clsDocument>InsertNTS_Base64_Error : \n"
                                                            + "ReturnMessage : 데이터 입력 도중 오류가 발생하였습니다.(202)_\n"
                                                            + "SqlQuery : " + sSqlBase64Query + "\n";
                                EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                            }
                        }
                    }
                    #endregion
                }

                #endregion

                #region 반환값 처리

                // dockey_0 and dockey_1 map to the new document in the own and target databases.
                // minus_dockey_0 and minus_dockey_1 map to the negated copy in the same two
                // databases. Keys that were not created are empty strings, and the consignor keys
                // are not returned.
                Dictionary<string, string> dicReturnVal = new Dictionary<string, string>();
                dicReturnVal.Add("dockey_0", sDockeyMinus);
                dicReturnVal.Add("dockey_1", sTargetDockeyMinus);
                dicReturnVal.Add("minus_dockey_0", sDockey);
                dicReturnVal.Add("minus_dockey_1", sTargetDockey);

                // return 정상
                riReturnInfo.Result = true;
                // ReturnValue is the dictionary object itself, so callers cast it back to read the
                // four keys.
                riReturnInfo.ReturnValue = dicReturnVal;
                #endregion
            }
            catch (Exception e)
            {
                // return 에러
                riReturnInfo.IsError = true;
                // Validation messages reach the caller word for word, and exceptions wrapped by
                // the inner catch keep their original message.
                riReturnInfo.ReturnMessage = e.Message;

                // This log entry adds Source and StackTrace, unlike the per-step error logs, which
                // carry the SQL text instead.
                if (this.m_IsWriteEventLog != null && this.m_IsWriteEventLog == "1")
                {
                    string sEventLogMessage = "clsDocument>InsertNTS_Exception : \n"
                                            + "ExceptionMessage : " + e.Message + "\n"
                                            + "Source : " + e.Source + "\n"
                                            + "StackTrace : " + e.StackTrace + "\n";
                    EventLog.WriteEntry("AlriLiaApi", sEventLogMessage);
                }
            }

            // Every path that reaches this line returns the same object, whether it holds an error
            // or a success.
            return riReturnInfo;
        }




    }
}
