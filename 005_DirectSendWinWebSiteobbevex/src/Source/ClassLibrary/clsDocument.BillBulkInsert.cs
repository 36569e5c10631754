/*
 * Turns an uploaded tab-separated bill sheet into one stored bill per data line, for the service
 * given by its application number. The upload is read whole and decoded to text. The header line
 * must match a fixed 54-column layout. The service's remaining allowance, business details and
 * stamp are fetched once before any row is processed. Each data row is then validated, mapped into
 * a field table plus a four-row item table, and passed to Insert. If any row fails, every bill
 * already inserted from this file is deleted again, so a file is stored either completely or not
 * at all, and the failure comes back as an error result rather than an exception.
 */
using System;
using System.Data;
using System.IO;
using System.Web;

using System.Data.SqlClient;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 계산서 관련 
    /// </summary>
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// Never throws for content problems: success sets Result and a count message, and every
        /// rejection or exception sets IsError with a message for the user. The sSinchNo value
        /// selects the allowance, the business record and the owner of every inserted bill.
        /// </summary>
        public ProcReturnInfo BillBulkInsert(string sSinchNo, HttpPostedFile fleExcelFile)
        {
            ProcReturnInfo procReturnInfo = new ProcReturnInfo();

            // A zero-length upload returns before the try block, so the finally that closes the
            // stream never runs for it and the stream is never opened.
            int intFileSize = fleExcelFile.ContentLength;

            if (intFileSize <= 0)
            {
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = "유효하지 않은 파일입니다.";
                return procReturnInfo;
            }

            Stream mystream = null;

            try
            {
                // Maps the two allowed 영수/청구 cell texts to the codes stored in ask_gubn; the
                // strict check on each row guarantees that only these two keys are ever looked up.
                drabetroHashtable billStateTable = new drabetroHashtable();
                billStateTable.Add("영수", "1");
                billStateTable.Add("청구", "2");

                // The buffer is sized from the declared content length and filled by a single
                // Read, so the whole file is held in memory before parsing.
                Byte[] byteArr = new Byte[intFileSize];

                mystream = fleExcelFile.InputStream;
                mystream.Read(byteArr, 0, intFileSize);

                // The bytes are decoded with the encoding named "SYSTEMDEFAULT" in the shared
                // string library; the Korean header captions must survive this decoding or the
                // header check below rejects the file.
                string strText = StringLib.ConvertByteArrayToString(byteArr, "SYSTEMDEFAULT");

                //줄단위로 자름
                string[] strRows = strText.Split('\n');

                //tab로 자름
                string[] strColumns = strRows[0].Replace("\r", "").Split('\t');

                // Only the first line is checked here, after its carriage return is removed so
                // that CRLF files pass; it must split into exactly as many tab-separated cells as
                // there are captions below.
                if (strColumns.Length != 54)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "서식의 열 개수가 올바르지 않습니다.";
                    return procReturnInfo;
                }

                // The caption order is the column contract for the whole method: index 0 to 53
                // here matches the fixed indexes read from each data row in the setVal region.
                string[] strArrCaption = { "책번호(권)", "책번호(호)", "일련번호", "상호(법인명)", "성명(대표자)",
                                         "사업자등록번호", "업태", "종목", "사업장주소", "작성일", "공급가액", "비고" 
                                         , "품목1 작성월", "품목1 작성일", "품목1", "규격1", "수량1", "단가1", "공급가액1", "비고1"
                                         , "품목2 작성월", "품목2 작성일", "품목2", "규격2", "수량2", "단가2", "공급가액2", "비고2"
                                         , "품목3 작성월", "품목3 작성일", "품목3", "규격3", "수량3", "단가3", "공급가액3", "비고3"
                                         , "품목4 작성월", "품목4 작성일", "품목4", "규격4", "수량4", "단가4", "공급가액4", "비고4"
                                         , "합계금액", "현금", "수표", "어음", "외상미수금", "영수/청구", "담당자", "이메일", "전화번호", "핸드폰번호" };

                // Each header cell is trimmed and compared with the caption at the same index, so
                // renamed or reordered columns are rejected while extra spaces around a caption
                // are tolerated.
                for (int i = 0; i < strColumns.Length; i++)
                {
                    if (strColumns[i].Trim() != strArrCaption[i].Trim())
                    {
                        procReturnInfo.IsError = true;
                        procReturnInfo.ReturnMessage = "서식의 열 순서가 올바르지 않습니다.";
                        return procReturnInfo;
                    }
                }

                //사용량체크 한다.
                string strSQL1 = "SELECT dbo.TaxBillRemandCnt('" + sSinchNo.AddQuotation() + "')";
                // The scalar function result is treated as the remaining allowance for this
                // service and is queried on the master connection before anything is inserted.
                string strRemand = DbUtil.fnGetScalarValue(ref sqlMstConn, strSQL1, m_IsWriteEventLog, m_DbCommandTimeout);

                // A non-numeric or empty result makes int.Parse throw, which the outer catch turns
                // into an error result carrying the parse message.
                int intRemandCount = int.Parse(strRemand);

                // The comparison uses the raw split line count, which includes the header and any
                // trailing empty line. For example, a header plus three data lines ending in a
                // newline splits into 5 entries, so at least 5 remaining is required even though
                // only 3 bills would be stored.
                if (intRemandCount < strRows.Length)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = "사용량을 초과하였습니다. 관리자에게 문의해 주세요.";
                    return procReturnInfo;
                }

                // The business record is loaded once; its fields fill the provider side of every
                // bill and its mng_id becomes last_id, so all rows of one file share the same
                // issuer data.
                ProcReturnInfo procReturnInfoBiz = function.GetBizInf(sSinchNo);

                if (procReturnInfoBiz.IsError == true)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = procReturnInfoBiz.ReturnMessage;
                    return procReturnInfo;
                }

                // The as cast yields null if ReturnValue is not a DataRow; the code then relies on
                // the lookups at the provider fields succeeding.
                DataRow dr = procReturnInfoBiz.ReturnValue as DataRow;

                // 도장 데이터 입력위해 Insert만 하는 클래스 선언
                clsStamp objStamp = new clsStamp(sqlConn,
                    m_IsWriteEventLog, m_DbCommandTimeout);

                // One stamp id is fetched through clsStamp on sqlConn and reused for every bill in
                // the file.
                ProcReturnInfo procReturnInfoStamp = objStamp.GetStampId();

                if (procReturnInfoStamp.IsError == true)
                {
                    procReturnInfo.IsError = true;
                    procReturnInfo.ReturnMessage = procReturnInfoStamp.ReturnMessage;
                    return procReturnInfo;
                }
                string stamp_id = procReturnInfoStamp.ReturnValue.ToString();


                // nrow counts only rows actually inserted, and lstDocKey keeps each inserted
                // document key so the catch below can undo them.
                int nrow = 0;
                System.Collections.Generic.List<string> lstDocKey = new System.Collections.Generic.List<string>();  // 등록된 문서키

                // This inner try exists only for rollback: any exception from validation or Insert
                // deletes the bills already stored from this file and is then passed on to the
                // outer catch.
                try
                {
                    // Index 0 is the header, so data starts at 1.
                    for (int i = 1; i < strRows.Length; i++) 
                    {
                        // Lines that are empty or only whitespace after removing the carriage
                        // return are skipped without counting, which absorbs the empty entry
                        // produced by a trailing newline.
                        if (strRows[i].Trim().Replace("\r", "") != "")
                        {
                            string[] strColumns1 = strRows[i].Replace("\r", "").Split('\t');
                            // A row one cell short is accepted by appending a tab and a space:
                            // with 53 cells the last column, 핸드폰번호, becomes " ", which the Trim
                            // below turns into an empty string.
                            if (strColumns1.Length == strArrCaption.Length - 1)
                            {
                                string istrColumns1 = strRows[i].Replace("\r", "") + "\t ";
                                strColumns1 = istrColumns1.Split('\t');
                            }

                            // After the padding step only rows with exactly 54 cells continue;
                            // anything else aborts the whole file and triggers the rollback.
                            if (strColumns1.Length != strArrCaption.Length)
                            {
                                // Row numbers in messages are i + 1 because i indexes the split
                                // lines from zero with the header at 0, so the first data line is
                                // reported as row 2, matching its position in the sheet.
                                throw new Exception((i + 1) + "번째 행의 열 개수가 올바르지 않습니다.");
                            }
                            else
                            {

                                #region setVal
                                // Each cell is read by its fixed index from the caption layout and
                                // trimmed, so surrounding spaces never reach validation or
                                // storage.
                                string 책번호1 = strColumns1[00].Trim();
                                string 책번호2 = strColumns1[01].Trim();
                                string 일련번호 = strColumns1[02].Trim();
                                string 상호 = strColumns1[03].Trim();
                                string 성명 = strColumns1[04].Trim();
                                string 사업자등록번호 = strColumns1[05].Trim();
                                string 업태 = strColumns1[06].Trim();
                                string 종목 = strColumns1[07].Trim();
                                string 사업장주소 = strColumns1[08].Trim();
                                string 작성일 = strColumns1[09].Trim();
                                string 공급가액 = strColumns1[10].Trim();
                                string 비고 = strColumns1[11].Trim();
                                
                                string 품목1작성월 = strColumns1[12].Trim();
                                string 품목1작성일 = strColumns1[13].Trim();
                                string 품목명1 = strColumns1[14].Trim();
                                string 규격1 = strColumns1[15].Trim();
                                string 수량1 = strColumns1[16].Trim();
                                string 단가1 = strColumns1[17].Trim();
                                string 공급가액1 = strColumns1[18].Trim();
                                string 비고1 = strColumns1[19].Trim();
                                
                                string 품목2작성월 = strColumns1[20].Trim();
                                string 품목2작성일 = strColumns1[21].Trim();
                                string 품목명2 = strColumns1[22].Trim();
                                string 규격2 = strColumns1[23].Trim();
                                string 수량2 = strColumns1[24].Trim();
                                string 단가2 = strColumns1[25].Trim();
                                string 공급가액2 = strColumns1[26].Trim();
                                string 비고2 = strColumns1[27].Trim();
                                
                                string 품목3작성월 = strColumns1[28].Trim();
                                string 품목3작성일 = strColumns1[29].Trim();
                                string 품목명3 = strColumns1[30].Trim();
                                string 규격3 = strColumns1[31].Trim();
                                string 수량3 = strColumns1[32].Trim();
                                string 단가3 = strColumns1[33].Trim();
                                string 공급가액3 = strColumns1[34].Trim();
                                string 비고3 = strColumns1[35].Trim();
                                
                                string 품목4작성월 = strColumns1[36].Trim();
                                string 품목4작성일 = strColumns1[37].Trim();
                                string 품목명4 = strColumns1[38].Trim();
                                string 규격4 = strColumns1[39].Trim();
                                string 수량4 = strColumns1[40].Trim();
                                string 단가4 = strColumns1[41].Trim();
                                string 공급가액4 = strColumns1[42].Trim();
                                string 비고4 = strColumns1[43].Trim();
                                
                                string 합계금액 = strColumns1[44].Trim();
                                string 현금 = strColumns1[45].Trim();
                                string 수표 = strColumns1[46].Trim();
                                string 어음 = strColumns1[47].Trim();
                                string 외상미수금 = strColumns1[48].Trim();
                                string 영수청구 = strColumns1[49].Trim();
                                string 담당자 = strColumns1[50].Trim();
                                string 이메일 = strColumns1[51].Trim();
                                string 전화번호 = strColumns1[52].Trim();
                                string 핸드폰번호 = strColumns1[53].Trim();

                                //숫자앞에 ","제거
                                공급가액 = 공급가액.Replace(",", "").Replace(@"""", "").Trim();
                                // Amount cells have thousands separators and double quotes
                                // stripped before validation. For example, a cell "\"1,234,000\""
                                // becomes 1234000.
                                합계금액 = 합계금액.Replace(",", "").Replace(@"""","").Trim();
                                현금 = 현금.Replace(",", "").Replace(@"""", "").Trim();
                                수표 = 수표.Replace(",", "").Replace(@"""", "").Trim();
                                어음 = 어음.Replace(",", "").Replace(@"""", "").Trim();
                                외상미수금 = 외상미수금.Replace(",", "").Replace(@"""", "").Trim();

                                //품목1~4 금액
                                수량1 = 수량1.Replace(",", "").Replace(@"""", "").Trim();
                                // The per-item quantity, unit price and supply amount cells get
                                // the same cleanup, so the numeric checks below see digits only.
                                단가1 = 단가1.Replace(",", "").Replace(@"""", "").Trim();
                                공급가액1 = 공급가액1.Replace(",", "").Replace(@"""", "").Trim();
                                수량2 = 수량2.Replace(",", "").Replace(@"""", "").Trim();
                                단가2 = 단가2.Replace(",", "").Replace(@"""", "").Trim();
                                공급가액2 = 공급가액2.Replace(",", "").Replace(@"""", "").Trim();
                                수량3 = 수량3.Replace(",", "").Replace(@"""", "").Trim();
                                단가3 = 단가3.Replace(",", "").Replace(@"""", "").Trim();
                                공급가액3 = 공급가액3.Replace(",", "").Replace(@"""", "").Trim();
                                수량4 = 수량4.Replace(",", "").Replace(@"""", "").Trim();
                                단가4 = 단가4.Replace(",", "").Replace(@"""", "").Trim();
                                공급가액4 = 공급가액4.Replace(",", "").Replace(@"""", "").Trim();
                                #endregion

                                //권호
                                if (책번호1 != "" && ValidCheckUtil.IsNumber(책번호1) == false)
                                {
                                    // The book volume and number are optional; when present,
                                    // ValidCheckUtil.IsNumber must accept them.
                                    throw new Exception((i + 1) + "번째 행의 책번호(권) 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");
                                }

                                if (책번호2 != "" && ValidCheckUtil.IsNumber(책번호2) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 책번호(호) 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");
                                }

                                //작성일자
                                if (작성일 == "")
                                {
                                    // The written date is the one mandatory date field; an empty
                                    // cell aborts the file before the format check runs.
                                    throw new Exception((i + 1) + "번째 행의 작성일 입력란이 비어있습니다.(YYYY.MM.DD)");
                                }

                                // The format itself is decided by ValidCheckUtil.ValidDate; the
                                // message hints at YYYY.MM.DD.
                                if (ValidCheckUtil.ValidDate(작성일) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 작성일 입력 형식이 올바르지 않습니다.(YYYY.MM.DD)");
                                }

                                // 합계금액
                                if (공급가액 != "" && ValidCheckUtil.IsNumber(공급가액) == false)
                                {
                                    // The supply amount and total are optional, and when filled
                                    // they must pass IsNumber after the comma and quote cleanup
                                    // above.
                                    throw new Exception((i + 1) + "번째 행의 공급가액 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");
                                }

                                if (합계금액 != "" && ValidCheckUtil.IsNumber(합계금액) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 합계금액 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");
                                }



                                //현금
                                if (현금 != "" && ValidCheckUtil.IsNumber(현금) == false)
                                {
                                    // The four payment-method amounts follow the same rule: empty
                                    // is allowed, otherwise IsNumber must accept the cleaned
                                    // value.
                                    throw new Exception((i + 1) + "번째 행의 현금 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");
                                }

                                //수표
                                if (수표 != "" && ValidCheckUtil.IsNumber(수표) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 수표 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");
                                }

                                //어음
                                if (어음 != "" && ValidCheckUtil.IsNumber(어음) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 어음 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");
                                }

                                //외상미수금
                                if (외상미수금 != "" && ValidCheckUtil.IsNumber(외상미수금) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 외상미수금 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");
                                }

                                //영수 청구
                                if (영수청구 == "")
                                {
                                    // The receipt/claim field is required and must be exactly one
                                    // of the two keys in billStateTable; this check is what makes
                                    // the lookup when filling ask_gubn safe to index.
                                    throw new Exception((i + 1) + "번째 행의 영수/청구란이 비어있습니다.(영수/청구 중 택1)");
                                }

                                if (영수청구 != "영수" && 영수청구 != "청구")
                                {
                                    throw new Exception((i + 1) + "번째 행의 영수/청구 입력 형식이 올바르지 않습니다.(영수/청구 중 택1)");
                                }

                                #region valCheck
                                //품목1 작성월
                                if (품목1작성월 != "")
                                {
                                    // The || chain short-circuits, so int.Parse runs only after
                                    // IsNumber accepts the text; the month must then lie in 1 to
                                    // 12, and an empty cell skips the check entirely.
                                    if (ValidCheckUtil.IsNumber(품목1작성월) == false || int.Parse(품목1작성월) <= 0 || int.Parse(품목1작성월) > 12)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목1 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                                    }
                                }

                                //품목1 작성일
                                if (품목1작성일 != "")
                                {
                                    // Item days are only range-checked against 1 to 31 and are not
                                    // compared with the item month, so a day of 31 passes with any
                                    // month.
                                    if (ValidCheckUtil.IsNumber(품목1작성일) == false || int.Parse(품목1작성일) <= 0 || int.Parse(품목1작성일) > 31)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목1 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                                    }
                                }

                                //품목2 작성월
                                if (품목2작성월 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(품목2작성월) == false || int.Parse(품목2작성월) <= 0 || int.Parse(품목2작성월) > 12)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목2 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                                    }
                                }

                                //품목2 작성일
                                if (품목2작성일 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(품목2작성일) == false || int.Parse(품목2작성일) <= 0 || int.Parse(품목2작성일) > 31)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목2 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                                    }
                                }

                                //품목3 작성월
                                if (품목3작성월 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(품목3작성월) == false || int.Parse(품목3작성월) <= 0 || int.Parse(품목3작성월) > 12)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목3 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                                    }
                                }

                                //품목3 작성일
                                if (품목3작성일 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(품목3작성일) == false || int.Parse(품목3작성일) <= 0 || int.Parse(품목3작성일) > 31)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목3 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                                    }
                                }

                                //품목4 작성월
                                if (품목4작성월 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(품목4작성월) == false || int.Parse(품목4작성월) <= 0 || int.Parse(품목4작성월) > 12)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목4 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                                    }
                                }

                                //품목4 작성일
                                if (품목4작성일 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(품목4작성일) == false || int.Parse(품목4작성일) <= 0 || int.Parse(품목4작성일) > 31)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 품목4 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                                    }
                                }

                                //수량
                                if (수량1 != "")
                                {
                                    // Quantities are optional, but a filled quantity must be a
                                    // number greater than zero; "0" is rejected while an empty
                                    // cell is stored as empty.
                                    if (ValidCheckUtil.IsNumber(수량1) == false || int.Parse(수량1) <= 0)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 수량1 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                                    }
                                }

                                if (수량2 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(수량2) == false || int.Parse(수량2) <= 0)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 수량2 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                                    }
                                }

                                if (수량3 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(수량3) == false || int.Parse(수량3) <= 0)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 수량3 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                                    }
                                }

                                if (수량4 != "")
                                {
                                    if (ValidCheckUtil.IsNumber(수량4) == false || int.Parse(수량4) <= 0)
                                    {
                                        throw new Exception((i + 1) + "번째 행의 수량4 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                                    }
                                }

                                //단가
                                if (단가1 != "" && ValidCheckUtil.IsNumber(단가1) == false)
                                {
                                    // Unit prices are only format-checked, so zero or any value
                                    // IsNumber accepts passes.
                                    throw new Exception((i + 1) + "번째 행의 단가1 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }

                                if (단가2 != "" && ValidCheckUtil.IsNumber(단가2) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 단가2 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }

                                if (단가3 != "" && ValidCheckUtil.IsNumber(단가3) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 단가3 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }

                                if (단가4 != "" && ValidCheckUtil.IsNumber(단가4) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 단가4 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }

                                //공급가액
                                if (공급가액1 != "" && ValidCheckUtil.IsNumber(공급가액1) == false)
                                {
                                    // Item supply amounts are format-checked in the same way; no
                                    // check ties them to quantity times unit price or to the
                                    // bill-level totals.
                                    throw new Exception((i + 1) + "번째 행의 공급가액1 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }

                                if (공급가액2 != "" && ValidCheckUtil.IsNumber(공급가액2) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 공급가액2 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }

                                if (공급가액3 != "" && ValidCheckUtil.IsNumber(공급가액3) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 공급가액3 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }                         

                                if (공급가액4 != "" && ValidCheckUtil.IsNumber(공급가액4) == false)
                                {
                                    throw new Exception((i + 1) + "번째 행의 공급가액4 입력 형식이 올바르지 않습니다.(정수만 가능)");
                                }
                                #endregion

                                // sData holds the bill header fields keyed by storage column name,
                                // combining fixed codes, the business record, the shared stamp and
                                // the validated row cells.
                                drabetroHashtable sData = new drabetroHashtable();
                                // doc_gubn, surtax_gubn and apireq_gubn are fixed literals here,
                                // so every bill created by this upload carries the same three
                                // codes.
                                sData.Add("doc_gubn", "2");
                                // The provider fields come from the business record, not from the
                                // sheet, so the sheet describes only the receiving party and the
                                // amounts.
                                sData.Add("provider_firm_name", dr["bupin_name"].ToString().Trim());
                                sData.Add("provider_regist_no", dr["saup_no"].ToString().Trim());
                                sData.Add("provider_owner_name", dr["owner_name"].ToString().Trim());
                                sData.Add("provider_zip_no", dr["zip_no"].ToString().Trim());
                                sData.Add("provider_addr", dr["zip_addr"].ToString().Trim());
                                sData.Add("provider_upte", dr["upte"].ToString().Trim());//업태
                                sData.Add("provider_jongmok", dr["jongmok"].ToString().Trim());//종목
                                // The same stamp id fetched before the loop is attached to every
                                // bill.
                                sData.Add("stamp_id", stamp_id);
                                sData.Add("kwon", 책번호1); //권
                                sData.Add("ho",  책번호2);//호

                                sData.Add("bill_no", 일련번호);//일련번호
                                sData.Add("firm_name", 상호);//상호(법인명)
                                sData.Add("owner_name", 성명);//성명(대표자)
                                sData.Add("regist_no", 사업자등록번호);//사업자등록번호
                                sData.Add("surtax_gubn", "3");
                                sData.Add("upte", 업태);//업태
                                sData.Add("jongmok", 종목);//종목
                                sData.Add("addr", 사업장주소);//사업장주소
                                sData.Add("dp_date", 작성일);//작성일

                                sData.Add("svc_amt", 공급가액);//공급가액
                                sData.Add("remark", 비고);//비고
                                
                                sData.Add("tot_amt", 합계금액);//합계금액

                                sData.Add("cash_amt", 현금);//현금
                                sData.Add("check_amt", 수표);//수표
                                sData.Add("bill_amt", 어음);//어음
                                sData.Add("credit_amt", 외상미수금);//외상미수금

                                // Stores the code mapped from 영수 or 청구 rather than the text
                                // itself.
                                sData.Add("ask_gubn", billStateTable[영수청구].ToString());//영수/청구

                                sData.Add("mng_name", 담당자);//담당자명
                                sData.Add("mng_email", 이메일);//담당자 이멜
                                sData.Add("mng_tel", 전화번호);//담당자 회신번호
                                sData.Add("mng_htel", 핸드폰번호);//담당자 핸드폰번호

                                // The last editor is taken from the business record's mng_id, and
                                // the last edit time is the current date only, formatted by the
                                // thread culture through ToShortDateString.
                                sData.Add("last_id", dr["mng_id"].ToString().Trim());
                                sData.Add("last_rtime", DateTime.Now.ToShortDateString());

                                sData.Add("apireq_gubn", "3");

                                // Builds the item table passed alongside sData; all columns are
                                // strings, so amounts travel as the cleaned text, not as numbers.
                                DataTable dt = new DataTable();
                                DataColumnCollection dtCol = dt.Columns;
                                dtCol.Add("month", typeof(string));
                                dtCol.Add("day", typeof(string));
                                // The item name column is named by the ITEM_TABLE constant, so the
                                // insert side must look the name up under that same key.
                                dtCol.Add(ITEM_TABLE, typeof(string));
                                dtCol.Add("detail", typeof(string));
                                dtCol.Add("quantity", typeof(string));
                                dtCol.Add("price", typeof(string));
                                dtCol.Add("svc_amt", typeof(string));
                                dtCol.Add("tax_amt", typeof(string));
                                dtCol.Add("rmk", typeof(string));

                                //품목1
                                DataRow dr1 = dt.NewRow();
                                // Months and days are zero-padded to two digits, for example 3
                                // becomes 03, while empty cells stay empty instead of becoming 00.
                                dr1["month"] = 품목1작성월 == "" ? "" : 품목1작성월.PadLeft(2, '0');
                                dr1["day"] = 품목1작성일 == "" ? "" : 품목1작성일.PadLeft(2, '0');
                                dr1[ITEM_TABLE] = 품목명1;
                                dr1["detail"] = 규격1;
                                dr1["quantity"] = 수량1;
                                dr1["price"] =  단가1;
                                dr1["svc_amt"] = 공급가액1;
                                // The item tax amount is always left empty in bulk uploads.
                                dr1["tax_amt"] = "";
                                dr1["rmk"] = 비고1;

                                // Exactly four item rows are added for every bill, including item
                                // slots whose cells are all empty.
                                dt.Rows.Add(dr1);

                                //품목2
                                DataRow dr2 = dt.NewRow();
                                dr2["month"] = 품목2작성월 == "" ? "" : 품목2작성월.PadLeft(2, '0');
                                dr2["day"] = 품목2작성일 == "" ? "" : 품목2작성일.PadLeft(2, '0');
                                dr2[ITEM_TABLE] = 품목명2;
                                dr2["detail"] = 규격2;
                                dr2["quantity"] = 수량2;
                                dr2["price"] = 단가2;
                                dr2["svc_amt"] = 공급가액2;
                                dr2["tax_amt"] = "";
                                dr2["rmk"] = 비고2;

                                dt.Rows.Add(dr2);

                                //품목3
                                DataRow dr3 = dt.NewRow();
                                dr3["month"] = 품목3작성월 == "" ? "" : 품목3작성월.PadLeft(2, '0');
                                dr3["day"] = 품목3작성일 == "" ? "" : 품목3작성일.PadLeft(2, '0');
                                dr3[ITEM_TABLE] = 품목명3;
                                dr3["detail"] = 규격3;
                                dr3["quantity"] = 수량3;
                                dr3["price"] = 단가3;
                                dr3["svc_amt"] = 공급가액3;
                                dr3["tax_amt"] = "";
                                dr3["rmk"] = 비고3;

                                dt.Rows.Add(dr3);

                                //품목4
                                DataRow dr4 = dt.NewRow();
                                dr4["month"] = 품목4작성월 == "" ? "" : 품목4작성월.PadLeft(2, '0');
                                dr4["day"] = 품목4작성일 == "" ? "" : 품목4작성일.PadLeft(2, '0');
                                dr4[ITEM_TABLE] = 품목명4;
                                dr4["detail"] = 규격4;
                                dr4["quantity"] = 수량4;
                                dr4["price"] = 단가4;
                                dr4["svc_amt"] = 공급가액4;
                                dr4["tax_amt"] = "";
                                dr4["rmk"] = 비고4;

                                dt.Rows.Add(dr4);

                                // Inserts one bill from the header fields and item table; an error
                                // result is turned into an exception so the catch below rolls back
                                // earlier rows.
                                ProcReturnInfo procReturnInfo1 = Insert(sSinchNo, "0", sData, dt);

                                if (procReturnInfo1.IsError == true)
                                {
                                    throw new Exception(procReturnInfo1.ReturnMessage);
                                }
                                // The new document key is recorded only after a successful insert,
                                // so a failed row is never passed to Delete.
                                lstDocKey.Add(procReturnInfo1.ReturnValue.ToString());

                                // nrow is incremented after a successful insert and feeds the
                                // final count message.
                                nrow++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // 앞서 등록된 계산서를 삭제해 파일 전체를 등록하지 않은 상태로 되돌린다.
                    foreach (string sDocKey in lstDocKey) Delete("0", sDocKey);
                    // After the rollback deletes, the exception goes on to the outer catch, which
                    // reports only its Message to the caller.
                    throw ex;
                }

                // Reached only when every non-blank data row was inserted; the count excludes
                // skipped blank lines.
                procReturnInfo.Result = true;
                procReturnInfo.ReturnMessage = "총 " + nrow + "건의 계산서 등록이 완료되었습니다.";
                return procReturnInfo;
            }
            catch (Exception ex)
            {
                // Every exception from the usage query onward, including row validation messages
                // and parse failures, becomes an error result with the exception message shown to
                // the user.
                procReturnInfo.IsError = true;
                procReturnInfo.ReturnMessage = ex.Message;
                return procReturnInfo;
            }
            finally
            {
                // Runs on every exit from the outer try, including early returns for a bad header
                // or an exceeded allowance, so the upload stream is closed in each of those cases.
                mystream.Close();
                mystream = null;
            }
        }
    }
}
