/*
 * Imports a tab-separated tax invoice upload into the document store, one invoice per data row.
 * TaxBillBulkInsert reads the posted file as text and checks that the header row matches one of
 * two fixed layouts: 60 columns, or 61 with a trailing modification-reason column. It then checks
 * the caller's remaining allowance in the database and loads the supplier details and stamp id
 * once. For each row it validates and normalises the cells, builds a field table and a four-line
 * item table, and hands them to Insert. The keys Insert returns are collected so that a failing
 * row leads to Delete calls for every document this call already added, and errors are reported
 * through a ProcReturnInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.IO;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// 세금계산서 불러오기
        /// </summary>
        public ProcReturnInfo TaxBillBulkInsert(string sSinchNo, string sBuyGubn, HttpPostedFile fleExcelFile)
        {
            // The single result object for all exit paths. Early validation failures set IsError
            // and a message, success sets Result and a count message, and the outer catch turns a
            // thrown exception into IsError with that exception's message.
            ProcReturnInfo returnValue = new ProcReturnInfo();

            // ContentLength is the posted size in bytes and sizes the read buffer below, so an
            // empty upload (0) is turned away before any parsing or database call.
            int nFileLength = fleExcelFile.ContentLength;

            if (nFileLength <= 0)
            {
                // This early return comes before the try block, so the finally that closes the
                // stream does not run for it.
                returnValue.IsError = true;
                returnValue.ReturnMessage = "유효하지 않은 파일입니다.";

                return returnValue;
            }

            // Declared outside the try so the finally block can reach it on paths that enter the
            // try, including the early returns for a bad header or the usage limit.
            Stream stream = null;

            try
            {
                // Maps the Korean VAT-type labels accepted in column 6 to the codes stored as
                // surtax_gubn: 과세 to "1", 영세 to "2", 면세 to "3". Row validation restricts column 6
                // to exactly these three labels, so the later indexer lookup finds its key.
                drabetroHashtable drabetroTaxTypCode = new drabetroHashtable();
                drabetroTaxTypCode.Add("과세", "1");
                drabetroTaxTypCode.Add("영세", "2");
                drabetroTaxTypCode.Add("면세", "3");

                // Maps the receipt/claim labels in column 55 to ask_gubn codes, 영수 to "1" and 청구
                // to "2". Column 55 is validated against these two labels before the lookup.
                drabetroHashtable drabetroAskTypCode = new drabetroHashtable();
                drabetroAskTypCode.Add("영수", "1");
                drabetroAskTypCode.Add("청구", "2");

                // Maps the six modification-reason labels for index 60 of the 61-column layout to
                // codes "1" through "6". The table is used both to validate column 60 with
                // Contains and to produce modcause_gubn.
                drabetroHashtable drabetroModTypCode = new drabetroHashtable();
                drabetroModTypCode.Add("기재사항착오정정", "1");
                drabetroModTypCode.Add("공급가액변동", "2");
                drabetroModTypCode.Add("환입", "3");
                drabetroModTypCode.Add("계약의해제", "4");
                drabetroModTypCode.Add("내국신용장사후개설", "5");
                drabetroModTypCode.Add("이중발급정정", "6");

                // The buffer is exactly ContentLength bytes, and a single Read call fills it from
                // the posted stream.
                byte[] file = new byte[nFileLength];

                // InputStream belongs to the posted file and is closed in the finally block.
                stream = fleExcelFile.InputStream;

                stream.Read(file, 0, nFileLength);

                // Turns the raw bytes into text through StringLib, passing the "SYSTEMDEFAULT"
                // option. Everything after this step works on strings only.
                string strDataString = StringLib.ConvertByteArrayToString(file, "SYSTEMDEFAULT");

                // Splitting on '\n' alone handles both LF and CRLF files, because each line's
                // trailing '\r' is removed later with Replace. A file ending in a newline produces
                // a final empty element. The row loop skips that element, but it still counts in
                // strDataLines.Length for the usage check.
                string[] strDataLines = strDataString.Split('\n');
                // The first line is the header. It is trimmed, stripped of '\r' and split on tabs,
                // and its column count decides which layout the whole file is read with.
                string[] strHeaders = strDataLines[0].Trim().Replace("\r", "").Split('\t');

                // 61 is the layout with the extra modification-reason column at index 60, and the
                // plain layout has 60 columns. Later code tests strHeaders.Length against this
                // value before it reads index 60.
                int nModHeaderCnt = 61;

                // Any other column count stops the import here, with the count shown in the
                // message. A 59-column header, for example, reports "(59)".
                if (strHeaders.Length != 60 && strHeaders.Length != nModHeaderCnt)
                {
                    returnValue.IsError = true;
                    returnValue.ReturnMessage = "서식의 열 개수가 올바르지 않습니다.(" + strHeaders.Length.ToString() + ")";

                    return returnValue;
                }

                // Expected header texts, in order. The 61-column list is the 60-column list with
                // 수정사유 appended. Because the branch is chosen by strHeaders.Length, the chosen
                // array always has the same length as strHeaders, so the index loop below stays
                // within both arrays.
                string[] sHeaderInf = new string[]{};

                if (strHeaders.Length == 60)
                    sHeaderInf = new string[] { "책번호(권)",
                                            "책번호(호)",
                                            "일련번호",
                                            "상호(법인명)",
                                            "성명(대표자)",
                                            "사업자등록번호",
                                            "부가세유형",
                                            "업태",
                                            "종목",
                                            "사업장주소",
                                            "작성일",
                                            "공급가액",
                                            "세액",
                                            "비고",
                                            "품목1 작성월",
                                            "품목1 작성일",
                                            "품목1",
                                            "규격1",
                                            "수량1",
                                            "단가1",
                                            "공급가액1",
                                            "세액1",
                                            "비고1",
                                            "품목2 작성월",
                                            "품목2 작성일",
                                            "품목2",
                                            "규격2",
                                            "수량2",
                                            "단가2",
                                            "공급가액2",
                                            "세액2",
                                            "비고2",
                                            "품목3 작성월",
                                            "품목3 작성일",
                                            "품목3",
                                            "규격3",
                                            "수량3",
                                            "단가3",
                                            "공급가액3",
                                            "세액3",
                                            "비고3",
                                            "품목4 작성월",
                                            "품목4 작성일",
                                            "품목4",
                                            "규격4",
                                            "수량4",
                                            "단가4",
                                            "공급가액4",
                                            "세액4",
                                            "비고4",
                                            "합계금액",
                                            "현금",
                                            "수표",
                                            "어음",
                                            "외상미수금",
                                            "영수/청구",
                                            "담당자",
                                            "이메일",
                                            "전화번호",
                                            "핸드폰번호"
                                            };
                else if (strHeaders.Length == nModHeaderCnt)
                    sHeaderInf = new string[] { "책번호(권)",
                                            "책번호(호)",
                                            "일련번호",
                                            "상호(법인명)",
                                            "성명(대표자)",
                                            "사업자등록번호",
                                            "부가세유형",
                                            "업태",
                                            "종목",
                                            "사업장주소",
                                            "작성일",
                                            "공급가액",
                                            "세액",
                                            "비고",
                                            "품목1 작성월",
                                            "품목1 작성일",
                                            "품목1",
                                            "규격1",
                                            "수량1",
                                            "단가1",
                                            "공급가액1",
                                            "세액1",
                                            "비고1",
                                            "품목2 작성월",
                                            "품목2 작성일",
                                            "품목2",
                                            "규격2",
                                            "수량2",
                                            "단가2",
                                            "공급가액2",
                                            "세액2",
                                            "비고2",
                                            "품목3 작성월",
                                            "품목3 작성일",
                                            "품목3",
                                            "규격3",
                                            "수량3",
                                            "단가3",
                                            "공급가액3",
                                            "세액3",
                                            "비고3",
                                            "품목4 작성월",
                                            "품목4 작성일",
                                            "품목4",
                                            "규격4",
                                            "수량4",
                                            "단가4",
                                            "공급가액4",
                                            "세액4",
                                            "비고4",
                                            "합계금액",
                                            "현금",
                                            "수표",
                                            "어음",
                                            "외상미수금",
                                            "영수/청구",
                                            "담당자",
                                            "이메일",
                                            "전화번호",
                                            "핸드폰번호",
                                            "수정사유"
                                            };

                // Each header cell must equal the expected text at the same position after
                // trimming. A renamed or reordered column stops the import before any row is read.
                for (int i = 0; i < strHeaders.Length; i++)
                {
                    if (strHeaders[i].Trim() != sHeaderInf[i].Trim())
                    {
                        returnValue.IsError = true;
                        returnValue.ReturnMessage = "서식의 열 순서가 올바르지 않습니다.";

                        return returnValue;
                    }
                }

                // Asks the database function TaxBillRemandCnt for the remaining count for this
                // sSinchNo. The value goes through StringLib.AddQuotation before it is placed
                // inside the quoted SQL literal.
                string sSql = "SELECT dbo.TaxBillRemandCnt('" + StringLib.AddQuotation(sSinchNo) + "')";
                // The scalar query runs on sqlMstConn, passed by ref, while the stamp lookup
                // further down uses sqlConn.
                string sRemandCnt = DbUtil.fnGetScalarValue(ref sqlMstConn, sSql, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                // Starts at 0, and a result that Int32.Parse cannot read leaves it at 0. A count
                // of 0 always fails the check below, because strDataLines has at least one
                // element.
                int nRemandCnt = 0;

                try { nRemandCnt = Int32.Parse(sRemandCnt); }
                catch { }

                // The limit is compared with the total number of lines, including the header and
                // blank lines. For example, a header, three invoice rows and a trailing newline
                // split into five elements, so a remaining count of 4 is refused and 5 is
                // accepted.
                if (nRemandCnt < strDataLines.Length)
                {
                    returnValue.IsError = true;
                    returnValue.ReturnMessage = "사용량을 초과하였습니다. 관리자에게 문의해 주세요.";

                    return returnValue;
                }

                // 정산담당자 정보 조회
                ProcReturnInfo bizInfo = function.GetBizInf(sSinchNo);
                // Looks up the supplier details for sSinchNo, and an error from the lookup is
                // passed back to the caller unchanged.
                if (bizInfo.IsError)
                {
                    returnValue.IsError = true;
                    returnValue.ReturnMessage = bizInfo.ReturnMessage;

                    return returnValue;
                }

                // The supplier row supplies every provider_* field and the last_id of each
                // inserted document.
                DataRow drInfo = bizInfo.ReturnValue as DataRow;

                // 직인 속성 ID 값 조회

                clsStamp stampMg = new clsStamp(this.sqlConn, this.m_IsWriteEventLog, this.m_DbCommandTimeout);

                // The stamp id is fetched once, using the class's sqlConn and its logging and
                // timeout settings, and is attached to every document in this upload.
                ProcReturnInfo stampInfo = stampMg.GetStampId();

                if (stampInfo.IsError)
                {
                    returnValue.IsError = true;
                    returnValue.ReturnMessage = stampInfo.ReturnMessage;

                    return returnValue;
                }

                string sStampId = stampInfo.ReturnValue.ToString();
          
                // Counts the documents actually inserted. Blank lines are skipped without
                // counting, so the total can be smaller than the number of lines.
                int nRowCnt = 0;
                // Holds the keys of documents inserted so far by this call, in insert order. The
                // catch below uses them to delete those documents when a later row fails.
                System.Collections.Generic.List<string> lstDocKey = new System.Collections.Generic.List<string>();  // 등록된 문서키

                // Validation and insertion alternate row by row, so when row n fails, the rows
                // before it are already stored. This inner try exists to remove them before the
                // error is reported.
                try
                {
                    // Starts at 1 to skip the header. Messages report i + 1 so the number matches
                    // the spreadsheet row with the header as row 1. The first data line (i = 1),
                    // for example, is reported as row 2.
                    for (int i = 1; i < strDataLines.Length; i++)
                    {
                        // Lines that are empty or hold only whitespace are ignored and are not
                        // counted in nRowCnt.
                        if (strDataLines[i].Trim().Replace("\r", "") == "")
                            continue;

                        // The row is split without being trimmed as a whole, so each cell is
                        // trimmed on its own where it is used.
                        string[] sInfo = strDataLines[i].Replace("\r", "").Split('\t');

                        // A row exactly one cell short of the header gets a single-space cell
                        // appended, so a row whose last cell is missing entirely still loads. In a
                        // 61-column file, a 60-cell row gains a blank modification reason. In a
                        // 60-column file, a 59-cell row gains a blank mobile number.
                        if (sInfo.Length == strHeaders.Length - 1)
                        {
                            string s = strDataLines[i].Replace("\r", "") + "\t ";
                            sInfo = s.Split('\t');
                        }

                        // After padding, any other cell count aborts the whole import. The message
                        // passes through the inner catch, which rolls back, and then through the
                        // outer catch.
                        if (sInfo.Length != strHeaders.Length)
                            throw new Exception((i + 1).ToString() + "번째 행의 열 개수가 올바르지 않습니다.");

                        // Book volume (0) and book number (1) may be blank, but when filled they
                        // must pass ValidCheckUtil.IsNumber with no sign allowed.
                        if (sInfo[0].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[0].Trim()))
                            throw new Exception((i + 1).ToString() + "번째 행의 책번호(권) 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");

                        if (sInfo[1].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[1].Trim()))
                            throw new Exception((i + 1).ToString() + "번째 행의 책번호(호) 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");

                        // Buyer firm name (3), representative (4) and registration number (5) are
                        // all mandatory.
                        if (sInfo[3].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 상호(법인명) 항목이 입력되지 않았습니다.");

                        if (sInfo[4].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 성명(대표자) 항목이 입력되지 않았습니다.");

                        if (sInfo[5].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 사업자등록번호 항목이 입력되지 않았습니다.");

                        // The registration number is measured with hyphens removed. Ten digits
                        // pass as they are, thirteen digits get a further check, and any other
                        // length is refused. For example, 123-45-67890 becomes 10 digits and
                        // passes.
                        if (sInfo[5].Trim().Replace("-", "").Length != 10)
                        {
                            if (sInfo[5].Trim().Replace("-", "").Length != 13)
                                throw new Exception((i + 1).ToString() + "번째 행의 사업자등록번호 항목이 형식에 일치하지 않습니다.");
                            else
                            {
                                // For a 13-digit number, the seventh digit (index 6 once hyphens
                                // are removed) must be 1 to 4. The one exception is a number of
                                // thirteen nines, which the message tells users to enter for
                                // foreign registration numbers, with the real number written in
                                // the remark column.
                                string sLastCode = sInfo[5].Trim().Replace("-", "").Substring(6, 1);

                                if (sLastCode != "1" && sLastCode != "2" && sLastCode != "3" && sLastCode != "4" && sInfo[5].Trim().Replace("-", "") != "9999999999999")
                                    throw new Exception((i + 1).ToString() + "번째 행의 사업자등록번호 항목이 형식에 일치하지 않습니다. 외국인 등록번호를 넣을 때는 999999-9999999로 넣고, 비고란에 외국인 등록번호를 기재하셔야 합니다.");
                            }
                        }

                        // VAT type (column 6) is mandatory and must be one of the three labels
                        // that drabetroTaxTypCode maps. This keeps the later surtax_gubn lookup
                        // from missing.
                        if (sInfo[6].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 부가세유형 항목이 입력되지 않았습니다.");

                        if (sInfo[6].Trim() != "" && sInfo[6].Trim() != "과세" && sInfo[6].Trim() != "영세" && sInfo[6].Trim() != "면세")
                            throw new Exception((i + 1).ToString() + "번째 행의 부가세유형 입력 형식이 올바르지 않습니다.(과세/영세/면세 중 택1)");

                        // Business address (9) and issue date (10) are required. The date must
                        // also pass ValidCheckUtil.ValidDate, and the messages ask for the
                        // YYYY.MM.DD format.
                        if (sInfo[9].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 사업장주소 항목이 입력되지 않았습니다.");

                        if (sInfo[10].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 작성일 항목이 입력되지 않았습니다.(YYYY.MM.DD)");

                        if (ValidCheckUtil.ValidDate(sInfo[10].Trim()) == false)
                            throw new Exception((i + 1).ToString() + "번째 행의 작성일 입력 형식이 올바르지 않습니다.(YYYY.MM.DD)");

                        // Index 60 is read only in the 61-column layout. A blank reason is allowed
                        // and means no modification fields are added, while a non-blank reason
                        // must be one of the six mapped labels.
                        if (strHeaders.Length == nModHeaderCnt
                            && sInfo[60].Trim() != ""
                            && !drabetroModTypCode.Contains(sInfo[60].Trim()))
                            throw new Exception((i + 1).ToString() + "번째 행의 수정사유 입력 형식이 올바르지 않습니다.(기재사항착오정정/공급가액변동/환입/계약의해제/내국신용장사후개설/이중발급정정 중 택1)");

                        // Supply amount (11) is required. Amount cells are normalised before
                        // checking by removing commas and double quotes, so a quoted spreadsheet
                        // value like "1,234,000" becomes 1234000.
                        if (sInfo[11].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 공급가액 항목이 입력되지 않았습니다.");

                        sInfo[11] = sInfo[11].Trim().Replace(",", "").Replace("\"", "");

                        // A leading minus is trimmed before IsNumber, so -50000 passes. A decimal
                        // point is not trimmed, which is why the message says integers only.
                        if (sInfo[11].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[11].Trim().TrimStart(new char[1] { '-' })))
                            throw new Exception((i + 1).ToString() + "번째 행의 공급가액 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");

                        // For zero-rated invoices (영세), the tax cell must be blank or "0" and is
                        // then stored as "0". For other VAT types, the tax is required and
                        // normalised like the supply amount.
                        if (sInfo[6].Trim() == "영세")
                        {
                            if (sInfo[12].Trim() != "0" && sInfo[12].Trim() != "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액 항목은 영세일 경우 입력할 수 없습니다.");

                            // Forcing "0" means a blank tax cell on a zero-rated invoice is passed
                            // to Insert as 0 rather than as an empty value.
                            sInfo[12] = "0";
                        }
                        else
                        {
                            if (sInfo[12].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액 항목이 입력되지 않았습니다.");

                            sInfo[12] = sInfo[12].Trim().Replace(",", "").Replace("\"", "");

                            if (sInfo[12].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[12].Trim().TrimStart(new char[1] { '-' })))
                                throw new Exception((i + 1).ToString() + "번째 행의 세액 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");
                        }

                        // Total amount (50) is required. Cash (51), cheque (52), promissory note
                        // (53) and credit (54) may be blank, but when filled they go through the
                        // same comma and quote stripping and the same signed-integer rule.
                        if (sInfo[50].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 합계금액 항목이 입력되지 않았습니다.");

                        sInfo[50] = sInfo[50].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[50].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[50].Trim().TrimStart(new char[1] { '-' })))
                            throw new Exception((i + 1).ToString() + "번째 행의 합계금액 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");

                        sInfo[51] = sInfo[51].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[51].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[51].Trim().TrimStart(new char[1] { '-' })))
                            throw new Exception((i + 1).ToString() + "번째 행의 현금 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");

                        sInfo[52] = sInfo[52].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[52].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[52].Trim().TrimStart(new char[1] { '-' })))
                            throw new Exception((i + 1).ToString() + "번째 행의 수표 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");

                        sInfo[53] = sInfo[53].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[53].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[53].Trim().TrimStart(new char[1] { '-' })))
                            throw new Exception((i + 1).ToString() + "번째 행의 어음 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");

                        sInfo[54] = sInfo[54].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[54].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[54].Trim().TrimStart(new char[1] { '-' })))
                            throw new Exception((i + 1).ToString() + "번째 행의 외상미수금 입력 형식이 올바르지 않습니다.(정수만 입력 가능)");

                        // Receipt/claim (55) is required and must be 영수 or 청구, which are the keys
                        // of drabetroAskTypCode.
                        if (sInfo[55].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 영수/청구 항목이 입력되지 않았습니다.(영수/청구 중 택1)");

                        if (sInfo[55].Trim() != "" && sInfo[55].Trim() != "영수" && sInfo[55].Trim() != "청구")
                            throw new Exception((i + 1).ToString() + "번째 행의 영수/청구 입력 형식이 올바르지 않습니다.(영수/청구 중 택1)");

                        if (sInfo[14].Trim() != "" || sInfo[15].Trim() != "" || sInfo[17].Trim() != "" || sInfo[18].Trim() != "" || sInfo[19].Trim() != "" || sInfo[20].Trim() != "" || sInfo[21].Trim() != "" || sInfo[22].Trim() != "")
                        {
                            if (sInfo[16].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 품목1 항목이 입력되지 않았습니다.");
                        }

                        if (sInfo[23].Trim() != "" || sInfo[24].Trim() != "" || sInfo[26].Trim() != "" || sInfo[27].Trim() != "" || sInfo[28].Trim() != "" || sInfo[29].Trim() != "" || sInfo[30].Trim() != "" || sInfo[31].Trim() != "")
                        {
                            if (sInfo[25].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 품목2 항목이 입력되지 않았습니다.");
                        }

                        if (sInfo[32].Trim() != "" || sInfo[33].Trim() != "" || sInfo[35].Trim() != "" || sInfo[36].Trim() != "" || sInfo[37].Trim() != "" || sInfo[38].Trim() != "" || sInfo[39].Trim() != "" || sInfo[40].Trim() != "")
                        {
                            if (sInfo[34].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 품목3 항목이 입력되지 않았습니다.");
                        }

                        if (sInfo[41].Trim() != "" || sInfo[42].Trim() != "" || sInfo[44].Trim() != "" || sInfo[45].Trim() != "" || sInfo[46].Trim() != "" || sInfo[47].Trim() != "" || sInfo[48].Trim() != "" || sInfo[49].Trim() != "")
                        {
                            if (sInfo[43].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 품목4 항목이 입력되지 않았습니다.");
                        }

                        // Item month cells (14, 23, 32, 41), when filled, must be whole numbers
                        // from 1 to 12. IsNumber is checked first, so Int64.Parse only ever sees
                        // digits. "00" and "13" are refused, while "3" and "03" pass.
                        if (sInfo[14].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[14].Trim())
                                    || Int64.Parse(sInfo[14].Trim()) <= 0
                                    || Int64.Parse(sInfo[14].Trim()) > 12)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목1 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                        }

                        // Item day cells (15, 24, 33, 42), when filled, must be whole numbers from
                        // 1 to 31 and are checked the same way as the months.
                        if (sInfo[15].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[15].Trim())
                                    || Int64.Parse(sInfo[15].Trim()) <= 0
                                    || Int64.Parse(sInfo[15].Trim()) > 31)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목1 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                        }

                        if (sInfo[23].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[23].Trim())
                                    || Int64.Parse(sInfo[23].Trim()) <= 0
                                    || Int64.Parse(sInfo[23].Trim()) > 12)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목2 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                        }

                        if (sInfo[24].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[24].Trim())
                                    || Int64.Parse(sInfo[24].Trim()) <= 0
                                    || Int64.Parse(sInfo[24].Trim()) > 31)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목2 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                        }

                        if (sInfo[32].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[32].Trim())
                                    || Int64.Parse(sInfo[32].Trim()) <= 0
                                    || Int64.Parse(sInfo[32].Trim()) > 12)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목3 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                        }

                        if (sInfo[33].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[33].Trim())
                                    || Int64.Parse(sInfo[33].Trim()) <= 0
                                    || Int64.Parse(sInfo[33].Trim()) > 31)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목3 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                        }

                        if (sInfo[41].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[41].Trim())
                                    || Int64.Parse(sInfo[41].Trim()) <= 0
                                    || Int64.Parse(sInfo[41].Trim()) > 12)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목4 작성월 입력 형식이 올바르지 않습니다.(MM: 01 ~ 12)");
                        }

                        if (sInfo[42].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[42].Trim())
                                    || Int64.Parse(sInfo[42].Trim()) <= 0
                                    || Int64.Parse(sInfo[42].Trim()) > 31)
                                throw new Exception((i + 1).ToString() + "번째 행의 품목4 작성일 입력 형식이 올바르지 않습니다.(MM: 01 ~ 31)");
                        }

                        // Quantities (18, 27, 36, 45) are stripped of commas and quotes and must
                        // then be positive integers. No minus is trimmed here, so "-2" and "0" are
                        // both refused, while "1,500" becomes 1500 and passes.
                        sInfo[18] = sInfo[18].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[18].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[18].Trim())
                                    || Int64.Parse(sInfo[18].Trim()) <= 0)
                                throw new Exception((i + 1).ToString() + "번째 행의 수량1 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                        }

                        sInfo[27] = sInfo[27].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[27].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[27].Trim())
                                    || Int64.Parse(sInfo[27].Trim()) <= 0)
                                throw new Exception((i + 1).ToString() + "번째 행의 수량2 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                        }

                        sInfo[36] = sInfo[36].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[36].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[36].Trim())
                                    || Int64.Parse(sInfo[36].Trim()) <= 0)
                                throw new Exception((i + 1).ToString() + "번째 행의 수량3 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                        }

                        sInfo[45] = sInfo[45].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[45].Trim() != "")
                        {
                            if (!ValidCheckUtil.IsNumber(sInfo[45].Trim())
                                    || Int64.Parse(sInfo[45].Trim()) <= 0)
                                throw new Exception((i + 1).ToString() + "번째 행의 수량4 입력 형식이 올바르지 않습니다.(0보다 큰 숫자만 가능)");
                        }

                        // Unit prices (19, 28, 37, 46) may carry a sign and up to two decimals.
                        // With a dot, the part before it (minus trimmed) and the part after it
                        // must both pass IsNumber, and the fraction must have one or two digits.
                        // "-3.5" and "1200.25" pass, "12.345" fails, and "5." is refused by one of
                        // the two checks. Without a dot, the whole value must be a signed integer.
                        sInfo[19] = sInfo[19].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[19].Trim() != "")
                        {
                            if (sInfo[19].Trim().Contains("."))
                            {
                                string sPrice = sInfo[19].Trim().Split('.')[0];
                                string sPoint = sInfo[19].Trim().Split('.')[1];

                                if (!ValidCheckUtil.IsNumber(sPrice.TrimStart(new char[1] { '-' })) || !ValidCheckUtil.IsNumber(sPoint))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가1 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");

                                if (sPoint.Length < 1 || sPoint.Length > 2)
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가1 입력 형식이 올바르지 않습니다.(소수점 이하 두자리 까지 입력 가능)");
                            }
                            else
                            {
                                if (!ValidCheckUtil.IsNumber(sInfo[19].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가1 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");
                            }
                        }

                        sInfo[28] = sInfo[28].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[28].Trim() != "")
                        {
                            if (sInfo[28].Trim().Contains("."))
                            {
                                string sPrice = sInfo[28].Trim().Split('.')[0];
                                string sPoint = sInfo[28].Trim().Split('.')[1];

                                if (!ValidCheckUtil.IsNumber(sPrice.TrimStart(new char[1] { '-' })) || !ValidCheckUtil.IsNumber(sPoint))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가2 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");

                                if (sPoint.Length < 1 || sPoint.Length > 2)
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가2 입력 형식이 올바르지 않습니다.(소수점 이하 두자리 까지 입력 가능)");
                            }
                            else
                            {
                                if (!ValidCheckUtil.IsNumber(sInfo[28].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가2 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");
                            }
                        }

                        sInfo[37] = sInfo[37].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[37].Trim() != "")
                        {
                            if (sInfo[37].Trim().Contains("."))
                            {
                                string sPrice = sInfo[37].Trim().Split('.')[0];
                                string sPoint = sInfo[37].Trim().Split('.')[1];

                                if (!ValidCheckUtil.IsNumber(sPrice.TrimStart(new char[1] { '-' })) || !ValidCheckUtil.IsNumber(sPoint))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가3 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");

                                if (sPoint.Length < 1 || sPoint.Length > 2)
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가3 입력 형식이 올바르지 않습니다.(소수점 이하 두자리 까지 입력 가능)");
                            }
                            else
                            {
                                if (!ValidCheckUtil.IsNumber(sInfo[37].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가3 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");
                            }
                        }

                        sInfo[46] = sInfo[46].Trim().Replace(",", "").Replace("\"", "");

                        if (sInfo[46].Trim() != "")
                        {
                            if (sInfo[46].Trim().Contains("."))
                            {
                                string sPrice = sInfo[46].Trim().Split('.')[0];
                                string sPoint = sInfo[46].Trim().Split('.')[1];

                                if (!ValidCheckUtil.IsNumber(sPrice.TrimStart(new char[1] { '-' })) || !ValidCheckUtil.IsNumber(sPoint))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가4 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");

                                if (sPoint.Length < 1 || sPoint.Length > 2)
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가4 입력 형식이 올바르지 않습니다.(소수점 이하 두자리 까지 입력 가능)");
                            }
                            else
                            {
                                if (!ValidCheckUtil.IsNumber(sInfo[46].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 단가4 입력 형식이 올바르지 않습니다.(숫자만 입력 가능)");
                            }
                        }

                        if (sInfo[16].Trim() != "" && sInfo[20].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 공급가액1 항목이 입력되지 않았습니다.");

                        if (sInfo[16].Trim() != "")
                        {
                            sInfo[20] = sInfo[20].Trim().Replace(",", "").Replace("\"", "");

                            if (sInfo[20].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[20].Trim().TrimStart(new char[1] { '-' })))
                                throw new Exception((i + 1).ToString() + "번째 행의 공급가액1 입력 형식이 올바르지 않습니다.(정수만 가능)");
                        }
                        else { sInfo[20] = ""; }

                        if (sInfo[25].Trim() != "" && sInfo[29].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 공급가액2 항목이 입력되지 않았습니다.");

                        if (sInfo[25].Trim() != "")
                        {
                            sInfo[29] = sInfo[29].Trim().Replace(",", "").Replace("\"", "");

                            if (sInfo[29].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[29].Trim().TrimStart(new char[1] { '-' })))
                                throw new Exception((i + 1).ToString() + "번째 행의 공급가액2 입력 형식이 올바르지 않습니다.(정수만 가능)");
                        }
                        else { sInfo[29] = ""; }

                        if (sInfo[34].Trim() != "" && sInfo[38].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 공급가액3 항목이 입력되지 않았습니다.");

                        if (sInfo[34].Trim() != "")
                        {
                            sInfo[38] = sInfo[38].Trim().Replace(",", "").Replace("\"", "");

                            if (sInfo[38].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[38].Trim().TrimStart(new char[1] { '-' })))
                                throw new Exception((i + 1).ToString() + "번째 행의 공급가액3 입력 형식이 올바르지 않습니다.(정수만 가능)");
                        }
                        else { sInfo[38] = ""; }

                        if (sInfo[43].Trim() != "" && sInfo[47].Trim() == "")
                            throw new Exception((i + 1).ToString() + "번째 행의 공급가액4 항목이 입력되지 않았습니다.");

                        if (sInfo[43].Trim() != "")
                        {
                            sInfo[47] = sInfo[47].Trim().Replace(",", "").Replace("\"", "");

                            if (sInfo[47].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[47].Trim().TrimStart(new char[1] { '-' })))
                                throw new Exception((i + 1).ToString() + "번째 행의 공급가액4 입력 형식이 올바르지 않습니다.(정수만 가능)");
                        }
                        else { sInfo[47] = ""; }


                        if (sInfo[6].Trim() == "영세")
                        {
                            if (sInfo[21].Trim() != "0" && sInfo[21].Trim() != "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액1 항목은 영세일 경우 입력할 수 없습니다.");

                            if (sInfo[16].Trim() != "")
                                sInfo[21] = "0";
                            else
                                sInfo[21] = "";
                        }
                        else
                        {
                            if (sInfo[16].Trim() != "" && sInfo[21].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액1 항목이 입력되지 않았습니다.");

                            if (sInfo[16].Trim() != "")
                            {
                                sInfo[21] = sInfo[21].Trim().Replace(",", "").Replace("\"", "");

                                if (sInfo[21].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[21].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 세액1 입력 형식이 올바르지 않습니다.(정수만 가능)");
                            }
                            else
                            {
                                sInfo[21] = "";
                            }
                        }

                        if (sInfo[6].Trim() == "영세")
                        {
                            if (sInfo[30].Trim() != "0" && sInfo[30].Trim() != "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액2 항목은 영세일 경우 입력할 수 없습니다.");

                            if (sInfo[25].Trim() != "")
                                sInfo[30] = "0";
                            else
                                sInfo[30] = "";
                        }
                        else
                        {
                            if (sInfo[25].Trim() != "" && sInfo[30].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액2 항목이 입력되지 않았습니다.");

                            if (sInfo[25].Trim() != "")
                            {
                                sInfo[30] = sInfo[30].Trim().Replace(",", "").Replace("\"", "");

                                if (sInfo[30].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[30].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 세액2 입력 형식이 올바르지 않습니다.(정수만 가능)");
                            }
                            else
                            {
                                sInfo[30] = "";
                            }
                        }

                        if (sInfo[6].Trim() == "영세")
                        {
                            if (sInfo[39].Trim() != "0" && sInfo[39].Trim() != "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액3 항목은 영세일 경우 입력할 수 없습니다.");

                            if (sInfo[34].Trim() != "")
                                sInfo[39] = "0";
                            else
                                sInfo[39] = "";
                        }
                        else
                        {
                            if (sInfo[34].Trim() != "" && sInfo[39].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액3 항목이 입력되지 않았습니다.");

                            if (sInfo[34].Trim() != "")
                            {
                                sInfo[39] = sInfo[39].Trim().Replace(",", "").Replace("\"", "");

                                if (sInfo[39].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[39].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 세액3 입력 형식이 올바르지 않습니다.(정수만 가능)");
                            }
                            else
                            {
                                sInfo[39] = "";
                            }
                        }

                        if (sInfo[6].Trim() == "영세")
                        {
                            if (sInfo[48].Trim() != "0" && sInfo[48].Trim() != "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액4 항목은 영세일 경우 입력할 수 없습니다.");

                            if (sInfo[43].Trim() != "")
                                sInfo[48] = "0";
                            else
                                sInfo[48] = "";
                        }
                        else
                        {
                            if (sInfo[43].Trim() != "" && sInfo[48].Trim() == "")
                                throw new Exception((i + 1).ToString() + "번째 행의 세액4 항목이 입력되지 않았습니다.");

                            if (sInfo[43].Trim() != "")
                            {
                                sInfo[48] = sInfo[48].Trim().Replace(",", "").Replace("\"", "");

                                if (sInfo[48].Trim() != "" && !ValidCheckUtil.IsNumber(sInfo[48].Trim().TrimStart(new char[1] { '-' })))
                                    throw new Exception((i + 1).ToString() + "번째 행의 세액4 입력 형식이 올바르지 않습니다.(정수만 가능)");
                            }
                            else
                            {
                                sInfo[48] = "";
                            }
                        }


                        // Holds the field set for one document. Provider fields come from the
                        // supplier row, and buyer and amount fields come from this row's validated
                        // cells.
                        drabetroHashtable mailHashtable = new drabetroHashtable();
                        mailHashtable.Add("doc_gubn", "1");    // 문서 구분 코드(1.세금계산서, 2.계산서)
                        mailHashtable.Add("provider_firm_name", drInfo["bupin_name"].ToString().Trim());    // 공급자 상호
                        mailHashtable.Add("provider_regist_no", drInfo["saup_no"].ToString().Trim());    // 공급자 사업자번호
                        mailHashtable.Add("provider_owner_name", drInfo["owner_name"].ToString().Trim());    // 공급자 대표자
                        mailHashtable.Add("provider_zip_no", drInfo["zip_no"].ToString().Trim());    // 공급자 우편번호
                        mailHashtable.Add("provider_addr", drInfo["zip_addr"].ToString().Trim());    // 공급자 주소
                        mailHashtable.Add("provider_upte", drInfo["upte"].ToString().Trim());    // 공급자 업태
                        mailHashtable.Add("provider_jongmok", drInfo["jongmok"].ToString().Trim());    // 공급자 종목

                        mailHashtable.Add("stamp_id", sStampId);    // 직인 아이디

                        mailHashtable.Add("kwon", sInfo[0].Trim());    // 권
                        mailHashtable.Add("ho", sInfo[1].Trim());    // 호
                        mailHashtable.Add("bill_no", sInfo[2].Trim());    // 일련번호
                        mailHashtable.Add("firm_name", sInfo[3].Trim());    // 공급받는자 상호
                        mailHashtable.Add("owner_name", sInfo[4].Trim());    // 공급받는자 대표자
                        mailHashtable.Add("regist_no", sInfo[5].Trim());    // 공급받는자 사업자번호
                        // Indexing the code tables finds its key here, because columns 6 and 55
                        // were validated against the same labels.
                        mailHashtable.Add("surtax_gubn", drabetroTaxTypCode[sInfo[6].Trim()].ToString());    // 공급받는자 부가세유형
                        mailHashtable.Add("upte", sInfo[7].Trim());    // 공급받는자 업태
                        mailHashtable.Add("jongmok", sInfo[8].Trim());    // 공급받는자 종목
                        mailHashtable.Add("addr", sInfo[9].Trim());    // 공급받는자 주소
                        mailHashtable.Add("dp_date", sInfo[10].Trim());    // 작성일
                        mailHashtable.Add("svc_amt", sInfo[11].Trim());    // 공급가액
                        mailHashtable.Add("tax_amt", sInfo[12].Trim());    // 세액
                        mailHashtable.Add("remark", sInfo[13].Trim());    // 비고
                        mailHashtable.Add("tot_amt", sInfo[50].Trim());    // 총금액
                        mailHashtable.Add("cash_amt", sInfo[51].Trim());    // 현금
                        mailHashtable.Add("check_amt", sInfo[52].Trim());    // 수표
                        mailHashtable.Add("bill_amt", sInfo[53].Trim());    // 어음
                        mailHashtable.Add("credit_amt", sInfo[54].Trim());    // 외상미수금
                        mailHashtable.Add("ask_gubn", drabetroAskTypCode[sInfo[55].Trim()].ToString());    // 영수/청구
                        mailHashtable.Add("mng_name", sInfo[56].Trim());    // 담당자
                        mailHashtable.Add("mng_email", sInfo[57].Trim());    // 이메일
                        mailHashtable.Add("mng_tel", sInfo[58].Trim());    // 전화번호
                        mailHashtable.Add("mng_htel", sInfo[59].Trim());    // 핸드폰번호
                        // last_id comes from the supplier row's mng_id. last_rtime is today's date
                        // in the current culture's short date pattern.
                        mailHashtable.Add("last_id", drInfo["mng_id"].ToString().Trim());
                        mailHashtable.Add("last_rtime", DateTime.Now.ToShortDateString());

                        // Only rows in the 61-column layout with a reason filled get modcause_gubn
                        // and, with it, ntstax_doctype "3". The value passed the Contains check,
                        // so the code lookup finds it.
                        if (strHeaders.Length == nModHeaderCnt
                            && sInfo[60].Trim() != "")
                        {
                            mailHashtable.Add("modcause_gubn", drabetroModTypCode[sInfo[60].Trim()].ToString());    // 수정사유                            
                            mailHashtable.Add("ntstax_doctype", "3");   // 수정세금계산서 작성일자 유형
                        }

                        // apireq_gubn is "3" for every document this import inserts.
                        mailHashtable.Add("apireq_gubn", "3");    // 홈텍스 연동 구분값

                        // DataTable 컬럼 정의
                        DataTable dtTemp = new DataTable();
                        // The item table is built fresh for each row with nine string columns. The
                        // item-name column takes its name from the ITEM_TABLE constant.
                        DataColumnCollection dtCols = dtTemp.Columns;

                        dtCols.Add("month", typeof(string));
                        dtCols.Add("day", typeof(string));
                        dtCols.Add(ITEM_TABLE, typeof(string));
                        dtCols.Add("detail", typeof(string));
                        dtCols.Add("quantity", typeof(string));
                        dtCols.Add("price", typeof(string));
                        dtCols.Add("svc_amt", typeof(string));
                        dtCols.Add("tax_amt", typeof(string));
                        dtCols.Add("rmk", typeof(string));

                        // Four item rows are added in line order 1 to 4, even when a line is
                        // entirely blank, so Insert receives four rows for every invoice.
                        DataRow drNew = dtTemp.NewRow();

                        // Month and day are left-padded to two digits, so "3" becomes "03", and
                        // blank cells stay "".
                        drNew["month"] = sInfo[14].Trim() == "" ? "" : sInfo[14].Trim().PadLeft(2, '0');
                        drNew["day"] = sInfo[15].Trim() == "" ? "" : sInfo[15].Trim().PadLeft(2, '0');
                        drNew[ITEM_TABLE] = sInfo[16].Trim();
                        drNew["detail"] = sInfo[17].Trim();
                        drNew["quantity"] = sInfo[18].Trim();
                        drNew["price"] = sInfo[19].Trim();
                        drNew["svc_amt"] = sInfo[20].Trim();
                        drNew["tax_amt"] = sInfo[21].Trim();
                        drNew["rmk"] = sInfo[22].Trim();

                        dtTemp.Rows.Add(drNew);

                        DataRow drNew2 = dtTemp.NewRow();

                        drNew2["month"] = sInfo[23].Trim() == "" ? "" : sInfo[23].Trim().PadLeft(2, '0');
                        drNew2["day"] = sInfo[24].Trim() == "" ? "" : sInfo[24].Trim().PadLeft(2, '0');
                        drNew2[ITEM_TABLE] = sInfo[25].Trim();
                        drNew2["detail"] = sInfo[26].Trim();
                        drNew2["quantity"] = sInfo[27].Trim();
                        drNew2["price"] = sInfo[28].Trim();
                        drNew2["svc_amt"] = sInfo[29].Trim();
                        drNew2["tax_amt"] = sInfo[30].Trim();
                        drNew2["rmk"] = sInfo[31].Trim();

                        dtTemp.Rows.Add(drNew2);

                        DataRow drNew3 = dtTemp.NewRow();

                        drNew3["month"] = sInfo[32].Trim() == "" ? "" : sInfo[32].Trim().PadLeft(2, '0');
                        drNew3["day"] = sInfo[33].Trim() == "" ? "" : sInfo[33].Trim().PadLeft(2, '0');
                        drNew3[ITEM_TABLE] = sInfo[34].Trim();
                        drNew3["detail"] = sInfo[35].Trim();
                        drNew3["quantity"] = sInfo[36].Trim();
                        drNew3["price"] = sInfo[37].Trim();
                        drNew3["svc_amt"] = sInfo[38].Trim();
                        drNew3["tax_amt"] = sInfo[39].Trim();
                        drNew3["rmk"] = sInfo[40].Trim();

                        dtTemp.Rows.Add(drNew3);

                        DataRow drNew4 = dtTemp.NewRow();

                        drNew4["month"] = sInfo[41].Trim() == "" ? "" : sInfo[41].Trim().PadLeft(2, '0');
                        drNew4["day"] = sInfo[42].Trim() == "" ? "" : sInfo[42].Trim().PadLeft(2, '0');
                        drNew4[ITEM_TABLE] = sInfo[43].Trim();
                        drNew4["detail"] = sInfo[44].Trim();
                        drNew4["quantity"] = sInfo[45].Trim();
                        drNew4["price"] = sInfo[46].Trim();
                        drNew4["svc_amt"] = sInfo[47].Trim();
                        drNew4["tax_amt"] = sInfo[48].Trim();
                        drNew4["rmk"] = sInfo[49].Trim();

                        dtTemp.Rows.Add(drNew4);

                        // Insert stores the document and its item table under sSinchNo and
                        // sBuyGubn. An error result is rethrown so the catch below rolls back
                        // earlier rows. On success, its ReturnValue is kept as the document key.
                        ProcReturnInfo rtnMsg = Insert(sSinchNo, sBuyGubn, mailHashtable, dtTemp);
                        if (rtnMsg.IsError) throw new Exception(rtnMsg.ReturnMessage);
                        lstDocKey.Add(rtnMsg.ReturnValue.ToString());

                        // Incremented only after a successful Insert, so the final count equals
                        // lstDocKey.Count.
                        nRowCnt = nRowCnt + 1;
                    }
                }
                catch (Exception exError)
                {
                    // 앞서 등록된 문서를 삭제해 파일 전체를 등록하지 않은 상태로 되돌린다.
                    foreach (string sDocKey in lstDocKey) Delete(sBuyGubn, sDocKey);
                    // After the deletes, the original exception goes on to the outer catch, which
                    // reports its message. Delete is called for each stored key with sBuyGubn, and
                    // its results are not examined here.
                    throw exError;
                }

                // Reached only when every non-blank row was validated and inserted. The message
                // reports nRowCnt, for example 총 3건 for three rows.
                returnValue.Result = true;
                returnValue.ReturnMessage = "총 " + nRowCnt.ToString() + "건의 세금계산서 등록이 완료되었습니다.";

                return returnValue;
            }
            catch (Exception exError)
            {
                // Any exception from parsing, the database calls or a row ends up here, including
                // the row-numbered messages. It is reported through IsError and ReturnMessage
                // instead of being propagated.
                returnValue.IsError = true;
                returnValue.ReturnMessage = exError.Message;

                return returnValue;
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns for header
                // errors, the usage limit and lookup failures.
                stream.Close();
                stream = null;
            }
        }
    }
}
