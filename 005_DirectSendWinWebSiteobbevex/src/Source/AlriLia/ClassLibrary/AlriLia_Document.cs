/*
 * Renders two kinds of document image with GDI+ and returns them as PNG data. The private worker
 * methods load a background form from Images/BillImg, paint an optional stamp and a status
 * overlay, then write the document's fields into fixed pixel rectangles. Each worker writes the
 * PNG into the MemoryStream passed by ref and stores the bitmap size in img_width and img_height.
 * MakeSlipImg sets no-cache image/png response headers, calls _MakeSlipImg, and writes the bytes
 * to the current HTTP response. Both workers need a live HttpContext, because file paths go
 * through Server.MapPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Security;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {
        #region 직인 생성

        /// <summary>
        /// Builds the multi-item document image into ms. The stamp goes onto a white canvas first,
        /// then the background form with its white made transparent, then the status overlay, then
        /// all text. On success ms is replaced by a new stream holding the PNG, with its position
        /// left at the end. Any exception, such as a non-numeric amount, a missing sender or item
        /// key, or a missing image file, is caught and discarded. In that case ms may still be the
        /// caller's stream, and img_width and img_height are not updated.
        /// </summary>
        private void _MakeBillImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPrint, ref MemoryStream ms)
        {
            //오류 처리
            Bitmap _bim = null;
            Bitmap _ctlBim = null;
            Bitmap _stampBim = null;
            Bitmap _stateBim = null;
            Graphics _gr = null;//background img
            Graphics _gr1 = null;//grpstamp bitmap img
            try
            {
                // 원본 백그라운드 이미지 선택
                string sBimFileName = "bill_" + sColor + ".png";

                // 수정세금 이미지 추가
                string sModCause = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.modcause_gubn);
                // The "mod_bill_" background is used only when surtax_gubn is "3" and
                // modcause_gubn is neither empty nor "0". For example, surtax "3", modcause "2"
                // and sColor "red" give "mod_bill_red.png". Any other surtax value keeps
                // "bill_red.png", whatever the modcause.
                if (StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.surtax_gubn) == "3")
                {
                    if (sModCause == "" || sModCause == "0")
                    {
                        sBimFileName = "bill_" + sColor + ".png";
                    }
                    else
                    {
                        sBimFileName = "mod_bill_" + sColor + ".png";
                    }
                }

                //상태 이미지 선택
                string sGubnFileName = string.Empty;
                string sDocStat = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.doc_state);
                string sProcState = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.proc_state);
                // The overlay depends on sPrint. Any value other than "1", including the empty
                // string sent by the short overload, can show any of the four overlays. With "1",
                // only the deleted overlay can appear.
                if (sPrint != "1")
                {
                    // The "D" test comes first, so a doc_state of "D" wins over any proc_state.
                    // For example, doc_state "D" with proc_state "O" still gives img_fall.gif.
                    // Proc states other than D, F, S and O leave the name empty, and no overlay is
                    // drawn.
                    if (sDocStat == "D" || sProcState == "D")
                    {
                        sGubnFileName = "img_fall.gif";
                    }
                    else if (sProcState == "F")
                    {
                        sGubnFileName = "img_reject.gif";
                    }
                    else if (sProcState == "S")
                    {
                        sGubnFileName = "img_unrecognized.gif";
                    }
                    else if (sProcState == "O")
                    {
                        sGubnFileName = "img_recognized.gif";
                    }
                }
                else
                {
                    if (sDocStat == "D" || sProcState == "D")
                    {
                        sGubnFileName = "img_fall.gif";
                    }

                }


                // Server.MapPath resolves this relative path against the current request's
                // directory. A missing file makes the Bitmap constructor throw, which ends in the
                // catch with no image produced.
                _bim = new Bitmap(System.Web.HttpContext.Current.Server.MapPath("Images/BillImg/" + sBimFileName));

                // A null sStamp throws here, since Trim is called on it. Whitespace-only text
                // skips the stamp, and _ctlBim stays null.
                if (sStamp.Trim() != "")
                {
                    _ctlBim = MakeStampImg(sStamp);
                }

                // The output canvas has the background's size but is 24-bit RGB with no alpha.
                // Transparency is therefore only used while compositing, and the saved PNG is
                // opaque.
                _stampBim = new Bitmap(_bim.Width, _bim.Height, PixelFormat.Format24bppRgb);

                _gr1 = Graphics.FromImage(_stampBim); // 인감찍기
                Brush wBrush = new SolidBrush(Color.White);
                // The fill starts at (1,1), so row 0 and column 0 of the canvas are left out of
                // the white fill. The drawn background at (0,0) is the only thing that can paint
                // them.
                _gr1.FillRectangle(wBrush, 1, 1, _bim.Width, _bim.Height);

                if (_ctlBim != null)
                {
                    // The stamp is painted before the form. After white is made transparent, the
                    // form's lines and labels land on top of the stamp, and the stamp shows
                    // through the form's white areas.
                    _gr1.DrawImage(_ctlBim, 315, 65);// x,y,크기
                }
                _gr = Graphics.FromImage(_bim);

                // This must run before the DrawImage below, so that white pixels of the form do
                // not cover the stamp. Graphics _gr is created on _bim first and is only disposed
                // in finally.
                _bim.MakeTransparent(Color.White); // 흰색 제외 하기	

                _gr1.DrawImage(_bim, 0, 0);//계산서 종류 출력

                if (sGubnFileName.Trim() != "")
                {
                    // The overlay bitmap also has its white removed, so only its marks cover the
                    // form. It is drawn at (180,80) here, while the slip uses (140,80).
                    _stateBim = new Bitmap(System.Web.HttpContext.Current.Server.MapPath("Images/BillImg/" + sGubnFileName));
                    _stateBim.MakeTransparent(Color.White); // 흰색 제외 하기	
                    _gr1.DrawImage(_stateBim, 180, 80);
                }
                Brush bBrush = new SolidBrush(Color.Black);

                // If this font family is not installed, the FontFamily constructor throws
                // ArgumentException and no image is produced. Sizes are in pixels, so they do not
                // change with the device DPI.
                FontFamily fName = new FontFamily("굴림"); // 글꼴
                Font font1 = new Font(fName, 10, FontStyle.Regular, GraphicsUnit.Pixel); // 크기 10
                Font font2 = new Font(fName, 11, FontStyle.Regular, GraphicsUnit.Pixel); // 크기 11
                Font font3 = new Font(fName, 12, FontStyle.Regular, GraphicsUnit.Pixel); // 크기 12
                StringFormat sf1 = new StringFormat();
                sf1.Alignment = StringAlignment.Center;
                sf1.LineAlignment = StringAlignment.Center;
                sf1.Trimming = StringTrimming.EllipsisCharacter;

                // near left
                StringFormat stfL = new StringFormat();
                stfL.Alignment = StringAlignment.Near;
                stfL.LineAlignment = StringAlignment.Center;
                stfL.Trimming = StringTrimming.EllipsisCharacter;

                StringFormat stfR = new StringFormat();
                stfR.Alignment = StringAlignment.Far;
                stfR.LineAlignment = StringAlignment.Center;
                stfR.Trimming = StringTrimming.EllipsisCharacter;

                StringFormat sf2 = new StringFormat();
                sf2.Alignment = StringAlignment.Center;
                sf2.LineAlignment = StringAlignment.Center;
                sf2.Trimming = StringTrimming.EllipsisCharacter;
                // NoWrap keeps the text on one line, and EllipsisCharacter cuts text that
                // overflows the rectangle's width with an ellipsis. Formats without NoWrap may
                // wrap within taller rectangles, such as the 30-pixel address boxes.
                sf2.FormatFlags = StringFormatFlags.NoWrap;


                StringFormat sf3 = new StringFormat();
                sf3.Alignment = StringAlignment.Near;
                sf3.LineAlignment = StringAlignment.Center;
                sf3.Trimming = StringTrimming.EllipsisCharacter;
                sf3.FormatFlags = StringFormatFlags.NoWrap;

                // Each rectangle is an (x, y, width, height) box in canvas pixels, matched to the
                // fixed layout of the background image. Moving the background art means changing
                // these coordinates.
                RectangleF rectKwonNum = new RectangleF(426F, 4F, 235F, 17F); //승인번호
                RectangleF rectNum = new RectangleF(426F, 22F, 235F, 17F); //일련번호

                RectangleF rectRegistNo1 = new RectangleF(84, 40, 92, 30); //사업자등록번호 공급자
                RectangleF rectRegistNo2 = new RectangleF(238, 41, 94, 30); //사업자등록번호 공급자
                RectangleF rectFirmName1 = new RectangleF(84, 72, 92, 30); //상호 공급자
                RectangleF rectFirmName2 = new RectangleF(238, 72, 94, 30); //성명 공급자

                RectangleF rectAddr = new RectangleF(85, 104, 214, 30); //사업장주소

                RectangleF rectUpte1 = new RectangleF(85, 135, 92, 16); //업태 공급자
                RectangleF rectUpte2 = new RectangleF(238, 135, 94, 16); //업태 공급자

                RectangleF rectJongMok1 = new RectangleF(85, 152, 92, 16); //종목 공급자
                RectangleF rectJongMok2 = new RectangleF(238, 152, 94, 16); //종목 공급자

                RectangleF rectEmail = new RectangleF(85, 169, 214, 15); //이메일



                RectangleF rectRegistNo3 = new RectangleF(412, 40, 92, 30); //공급받는자
                RectangleF rectRegistNo4 = new RectangleF(566, 41, 74, 30); //사업자등록번호 공급받는자
                RectangleF rectFirmName3 = new RectangleF(412, 72, 92, 30); //상호 공급받는자
                RectangleF rectFirmName4 = new RectangleF(566, 72, 74, 30); //성명 성명 공급받는자

                RectangleF rectAddr2 = new RectangleF(412, 104, 214, 30); //사업장주소 공급받는자

                RectangleF rectUpte3 = new RectangleF(412, 135, 92, 16); //업태 공급받는자
                RectangleF rectUpte4 = new RectangleF(566, 135, 73, 16); //업태 공급받는자

                RectangleF rectJongMok3 = new RectangleF(412, 152, 92, 16); //종목 공급받는자
                RectangleF rectJongMok4 = new RectangleF(566, 152, 103, 16); //종목 공급받는자

                RectangleF rectEmail2 = new RectangleF(412, 169, 214, 15); //이메일

                RectangleF rectDate = new RectangleF(4, 204, 80, 16); //발급일자
                RectangleF rectCash = new RectangleF(85, 204, 117, 16); //현금 합계

                RectangleF rectCheck = new RectangleF(209, 204, 124, 16); //현금 합계


                RectangleF rectModGubn = new RectangleF(334, 204, 327, 16); //수정 

                RectangleF rectNote = new RectangleF(85, 228, 508, 16); //비고

                // These are the first item row's cells. The loop below shifts them down 25 pixels
                // per item.
                RectangleF rectMonth = new RectangleF(2, 263, 22, 25);
                RectangleF rectDay = new RectangleF(25, 263, 22, 25);
                RectangleF rectGoods = new RectangleF(48, 263, 174, 25);
                RectangleF rectStandard = new RectangleF(223, 263, 83, 25);
                RectangleF rectCount = new RectangleF(307, 263, 50, 25);
                RectangleF rectPrice = new RectangleF(358, 263, 73, 25);
                RectangleF rectAmount = new RectangleF(436, 263, 79, 25);
                RectangleF rectTax = new RectangleF(520, 263, 73, 25);
                RectangleF rectRemark = new RectangleF(598, 263, 63, 25);


                // The totals row sits at y=406. With the first item row at 263 and a 25-pixel
                // step, rows start at 263, 288, 313, 338, 363 and 388 before reaching it.
                RectangleF rectAmt = new RectangleF(2, 406, 94, 22); //공급가액
                RectangleF rectTot1 = new RectangleF(101, 406, 94, 22); //현금
                RectangleF rectTot2 = new RectangleF(200, 406, 94, 22); //수표
                RectangleF rectTot3 = new RectangleF(299, 406, 94, 22); //어음
                RectangleF rectTot4 = new RectangleF(398, 406, 94, 22); //외상미수금
                RectangleF rectAskInfo = new RectangleF(584, 403, 31, 14); //영수/청구

                // An empty or whitespace svc_amt is parsed as "0", so the amount prints as "0"
                // rather than blank. Text that is not a plain integer, for example "1,000", makes
                // long.Parse throw, and the whole image is abandoned.
                string sSvcAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.svc_amt);
                string sSvcText = sSvcAmt;
                if (sSvcAmt.Trim() == "")
                {
                    sSvcText = "0";
                }

                long lSvc_amt = long.Parse(sSvcText);

                // 필요한 문자열을 써서 계산서 이미지 만들기

                #region 상단 정보
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.issue_id), font3, bBrush, rectKwonNum, sf1); // 승인번호
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.bill_no), font3, bBrush, rectNum, sf1); // 일련번호

                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_regist_no), font3, bBrush, rectRegistNo1, sf1); //사업자등록번호 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_jong_mng_no), font3, bBrush, rectRegistNo2, sf1); //종사업장번호 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_firm_name), font3, bBrush, rectFirmName1, sf1); //상호 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_owner_name), font3, bBrush, rectFirmName2, sf1); //성명 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_upte), font3, bBrush, rectUpte1, sf2); //업태 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_jongmok), font3, bBrush, rectUpte2, sf2); //종목 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_addr), font3, bBrush, rectAddr, stfL); //사업장주소 공급자
                // Sender values use the dictionary indexer directly, so a missing key throws
                // KeyNotFoundException and ends in the catch. The rectangles chosen here differ
                // from the field names: the sender's name, phone and email go into the two
                // rectJongMok boxes and rectEmail.
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.send_name], font3, bBrush, rectJongMok1, sf2); //담당자 성명 공급자
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.send_tel], font3, bBrush, rectJongMok2, sf2); //담당자 연락처 공급자
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.send_email], font3, bBrush, rectEmail, sf2); //이메일 공급자


                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.regist_no), font3, bBrush, rectRegistNo3, sf1); //사업자등록번호 수요자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.jong_mng_no), font3, bBrush, rectRegistNo4, sf1); //종사업장번호 수요자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.firm_name), font3, bBrush, rectFirmName3, sf1); //상호 수요자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.owner_name), font3, bBrush, rectFirmName4, sf1); //성명 수요자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.upte), font3, bBrush, rectUpte3, sf2); //업태 수요자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.jongmok), font3, bBrush, rectUpte4, sf2); //종목 수요자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.addr), font3, bBrush, rectAddr2, stfL); //사업장주소 수요자

                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.recv_name], font3, bBrush, rectJongMok3, sf2); //담당자 성명 수요자
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.recv_tel], font3, bBrush, rectJongMok4, sf2); //담당자 연락처 수요자
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.recv_email], font3, bBrush, rectEmail2, sf2); //이메일 수요자


                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.dp_date), font3, bBrush, rectDate, sf1); // 달력 작성일
                // Format "#,##0" adds thousands separators, and the ASCII hyphen is swapped for
                // the Unicode minus sign. For example, -1500 becomes "−1,500". This same pattern
                // is used for every amount in the file.
                _gr1.DrawString(lSvc_amt.ToString("#,##0").Replace("-", "−"), font3, bBrush, rectCash, stfR); // 공급가            
                #endregion 상단 정보

                #region 하단 정보

                string sModGubn = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.modcause_gubn);
                string sModGubnText = string.Empty;
                // Modcause codes "1" to "6" map to fixed labels. Any other value, including empty,
                // leaves the label empty, so nothing visible is drawn in rectModGubn.
                switch (sModGubn)
                {
                    case "1":
                        sModGubnText = "기재사항착오";
                        break;
                    case "2":
                        sModGubnText = "공급가액변동";
                        break;
                    case "3":
                        sModGubnText = "환입";
                        break;
                    case "4":
                        sModGubnText = "계약의해제";
                        break;
                    case "5":
                        sModGubnText = "내국신용장사후개설";
                        break;
                    case "6":
                        sModGubnText = "이중발급정정";
                        break;
                }

                _gr1.DrawString(sModGubnText, font3, bBrush, rectModGubn, sf1); //수정구분
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.remark), font3, bBrush, rectNote, stfL); //비고

                // Items are drawn in list order with no row limit. Each item i lands at y = 263 +
                // 25*i, so the sixth item (i=5) starts at 388. An empty list draws no rows.
                for (int i = 0; i < lstItemList.Count; i++)
                {
                    Dictionary<string, string> _dic = lstItemList[i];

                    string _lSvc_amt = StringLib.DicTryGetValue(ref _dic, G_FLD_ALRILIA_INFO.svc_amt);
                    string _lTax_amt = StringLib.DicTryGetValue(ref _dic, G_FLD_ALRILIA_INFO.tax_amt);

                    // 빈값에서는 0으로 변경
                    if (_lSvc_amt.Trim() == "")
                    {
                        _lSvc_amt = "0";
                    }

                    if (_lTax_amt.Trim() == "")
                    {
                        _lTax_amt = "0";
                    }

                    // Blank item amounts were turned into "0" above, so they print as "0". Any
                    // other non-integer text throws and abandons the image.
                    long item_lSvc_amt = long.Parse(_lSvc_amt);
                    long item_lTax_amt = long.Parse(_lTax_amt);


                    string _sPrice = StringLib.DicTryGetValue(ref _dic, G_FLD_ALRILIA_INFO.price);
                    // Price and quantity are passed as text through InsertComma and are not
                    // parsed, so non-numeric text does not throw here. The hyphen swap below still
                    // applies to them.
                    _sPrice = StringLib.InsertComma(_sPrice);
                    string _sCount = StringLib.DicTryGetValue(ref _dic, G_FLD_ALRILIA_INFO.quantity);
                    _sCount = StringLib.InsertComma(_sCount);

                    // Month, day, item name, detail and remark are read with the indexer, and each
                    // is trimmed. A missing key or a null value throws and ends the rendering.
                    _gr1.DrawString(lstItemList[i][G_FLD_ALRILIA_ITEM.month].Trim(), font2, bBrush, rectMonth, sf1); // 월                
                    _gr1.DrawString(lstItemList[i][G_FLD_ALRILIA_ITEM.day].Trim(), font2, bBrush, rectDay, sf1); // 일
                    _gr1.DrawString(lstItemList[i][ITEM_TABLE].Trim(), font2, bBrush, rectGoods, sf1); // 품목
                    _gr1.DrawString(lstItemList[i][G_FLD_ALRILIA_ITEM.detail].Trim(), font2, bBrush, rectStandard, sf1); // 규격
                    _gr1.DrawString(_sCount.Replace("-", "−"), font2, bBrush, rectCount, sf1); // 수량
                    _gr1.DrawString(_sPrice.Replace("-", "−"), font2, bBrush, rectPrice, stfR); // 단가
                    // The item amount uses the same number format as the header amounts. A value
                    // of 0 prints "0", because the last digit of "#,##0" is mandatory.
                    _gr1.DrawString(item_lSvc_amt.ToString("#,##0").Replace("-", "−"), font2, bBrush, rectAmount, stfR); // 공급가
                    _gr1.DrawString(lstItemList[i][G_FLD_ALRILIA_ITEM.rmk].Trim(), font2, bBrush, rectRemark, sf1); // 비고

                    // y축 25씩 계산서 양식 수정으로 변경
                    rectMonth.Y += 25;
                    rectDay.Y += 25;
                    rectGoods.Y += 25;
                    rectStandard.Y += 25;
                    rectCount.Y += 25;
                    rectPrice.Y += 25;
                    rectAmount.Y += 25;
                    rectRemark.Y += 25;
                }

                // The header value lSvc_amt is repeated in the totals row. It is not a sum of the
                // items' amounts.
                _gr1.DrawString(lSvc_amt.ToString("#,##0").Replace("-", "−"), font3, bBrush, rectAmt, stfR); // 공급가액

                // 금액 정보
                string sCashAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.cash_amt).Trim();
                string sCheckAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.check_amt).Trim();
                string sBillAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.bill_amt).Trim();
                string sCreditAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.credit_amt).Trim();

                long lCashAmt = 0;
                long lCheckAmt = 0;
                long lBillAmt = 0;
                long lCreditAmt = 0;

                // A blank payment field stays 0 and is printed as an empty cell, not "0". Only
                // non-blank text is parsed, and it must be a plain integer.
                if (sCashAmt != string.Empty)
                    lCashAmt = long.Parse(sCashAmt);
                if (sCheckAmt != string.Empty)
                    lCheckAmt = long.Parse(sCheckAmt);
                if (sBillAmt != string.Empty)
                    lBillAmt = long.Parse(sBillAmt);
                if (sCreditAmt != string.Empty)
                    lCreditAmt = long.Parse(sCreditAmt);

                _gr1.DrawString(sCashAmt != string.Empty ? lCashAmt.ToString("#,##0").Replace("-", "−") : string.Empty, font3, bBrush, rectTot1, stfR); // 현금
                _gr1.DrawString(sCheckAmt != string.Empty ? lCheckAmt.ToString("#,##0").Replace("-", "−") : string.Empty, font3, bBrush, rectTot2, stfR); // 수표
                _gr1.DrawString(sBillAmt != string.Empty ? lBillAmt.ToString("#,##0").Replace("-", "−") : string.Empty, font3, bBrush, rectTot3, stfR); // 어음
                _gr1.DrawString(sCreditAmt != string.Empty ? lCreditAmt.ToString("#,##0").Replace("-", "−") : string.Empty, font3, bBrush, rectTot4, stfR); // 외상미수금

                string sAskGubn = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.ask_gubn);
                // Only ask_gubn "1" selects the first label. Every other value, including empty,
                // prints the second label.
                _gr1.DrawString((sAskGubn == "1" ? "영수" : "청구"), font3, bBrush, rectAskInfo, sf1); // 영수/청구 구분
                #endregion 하단 정보

                // 결과 리턴				
                ms = new MemoryStream();

                // The canvas is saved as PNG into a fresh stream that replaces the caller's
                // reference. The caller's original stream object is not written to.
                _stampBim.Save(ms, ImageFormat.Png);
                ms.Flush();

                // The size is stored as strings on the instance, so a later call overwrites the
                // values from an earlier one.
                img_width = _stampBim.Width.ToString();
                img_height = _stampBim.Height.ToString();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Disposal runs on success and failure alike. The PNG bytes already live in ms, so
                // releasing the bitmaps and Graphics objects here does not affect the result.
                if (_bim != null)
                {
                    _bim.Dispose();
                }

                if (_ctlBim != null)
                {
                    _ctlBim.Dispose();
                }

                if (_stampBim != null)
                {
                    _stampBim.Dispose();
                }

                if (_stateBim != null)
                {
                    _stateBim.Dispose();
                }


                if (_gr != null)
                {
                    _gr.Dispose();
                }

                if (_gr1 != null)
                {
                    _gr1.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes an empty sPrint, so the slip gets the full set of status overlays.
        /// </summary>
        public void MakeSlipImg(Dictionary<string, string> dicDocInfo, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor)
        {
            MakeSlipImg(dicDocInfo, dicSenderInfo, sStamp, sColor, "");
        }

        /// <summary>
        /// Writes the slip PNG to the current HTTP response. Cache headers stop clients and proxies
        /// from storing it, and the expiry is set to the current time.
        /// </summary>
        public void MakeSlipImg(Dictionary<string, string> dicDocInfo, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPrint)
        {
            System.Web.HttpContext.Current.Response.ContentType = "image/png";
            System.Web.HttpContext.Current.Response.Cache.SetNoStore();
            System.Web.HttpContext.Current.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            System.Web.HttpContext.Current.Response.Cache.SetExpires(DateTime.Now);
            System.Web.HttpContext.Current.Response.Cache.SetValidUntilExpires(false);

            System.Web.HttpContext.Current.Response.ContentType = "image/png";

            // This stream is only a placeholder. _MakeSlipImg replaces it by ref on success, and
            // the reference is rebound to the new stream.
            MemoryStream ms = new MemoryStream();

            try
            {
                _MakeSlipImg(dicDocInfo, dicSenderInfo, sStamp, sColor, sPrint, ref ms);
                // ToArray copies the whole buffer whatever the stream position, so the Flush and
                // the end position left by Save do not matter. If rendering failed before the
                // stream was replaced, an empty array is written with the image/png type.
                System.Web.HttpContext.Current.Response.BinaryWrite(ms.ToArray());
            }
            catch (Exception)
            {
            }
            finally
            {
                // This closes whichever stream ms refers to after the call, which is the rendered
                // one on success.
                ms.Close();
                ms.Dispose();
            }
        }

        /// <summary>
        /// Builds the single-amount slip image into ms, following the same compositing order and
        /// error handling as _MakeBillImg. It differs in its background file name, stamp and
        /// overlay positions, font and field layout. Blank amount fields print as empty cells
        /// rather than "0".
        /// </summary>
        private void _MakeSlipImg(Dictionary<string, string> dicDocInfo, Dictionary<string, string> dicSenderInfo, string sStamp, string sColor, string sPrint, ref MemoryStream ms)
        {
            //오류 처리
            Bitmap _bim = null;
            Bitmap _ctlBim = null;
            Bitmap _stampBim = null;
            Bitmap _stateBim = null;
            Graphics _gr = null; //background img
            Graphics _gr1 = null; //grpstamp bitmap img

            try
            {
                // 원본 백그라운드 이미지 선택
                string sBimFileName = "slip_" + sColor + ".png";


                //상태 이미지 선택
                string sGubnFileName = string.Empty;
                string sDocStat = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.doc_state);
                string sProcState = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.proc_state);
                if (sPrint != "1")
                {
                    if (sDocStat == "D" || sProcState == "D")
                    {
                        sGubnFileName = "img_fall.gif";
                    }
                    else if (sProcState == "F")
                    {
                        sGubnFileName = "img_reject.gif";
                    }
                    else if (sProcState == "S")
                    {
                        sGubnFileName = "img_unrecognized.gif";
                    }
                    else if (sProcState == "O")
                    {
                        sGubnFileName = "img_recognized.gif";
                    }
                }
                else
                {
                    if (sDocStat == "D" || sProcState == "D")
                    {
                        sGubnFileName = "img_fall.gif";
                    }

                }

                // The slip background is always "slip_" + sColor + ".png", with no variant chosen
                // from the document's fields.
                _bim = new Bitmap(System.Web.HttpContext.Current.Server.MapPath("Images/BillImg/" + sBimFileName));

                if (sStamp.Trim() != "")
                {
                    _ctlBim = MakeStampImg(sStamp);
                }

                _stampBim = new Bitmap(_bim.Width, _bim.Height, PixelFormat.Format24bppRgb);
                _gr1 = Graphics.FromImage(_stampBim); // 인감찍기
                Brush wBrush = new SolidBrush(Color.White);
                _gr1.FillRectangle(wBrush, 1, 1, _bim.Width, _bim.Height);

                if (_ctlBim != null)
                {
                    // The stamp goes at (275,65), before the form is overlaid, for the same
                    // see-through effect as in the other image.
                    _gr1.DrawImage(_ctlBim, 275, 65);// x,y,크기
                }

                _gr = Graphics.FromImage(_bim);

                _bim.MakeTransparent(Color.White); // 흰색 제외 하기	
                _gr1.DrawImage(_bim, 0, 0);//계산서 종류 출력

                if (sGubnFileName.Trim() != "")
                {
                    _stateBim = new Bitmap(System.Web.HttpContext.Current.Server.MapPath("Images/BillImg/" + sGubnFileName));
                    _stateBim.MakeTransparent(Color.White); // 흰색 제외 하기	
                    _gr1.DrawImage(_stateBim, 140, 80);
                }

                Brush bBrush = new SolidBrush(Color.Black);
                // A different font family from the other image is used here. If it is not
                // installed, the constructor throws and no image is made.
                FontFamily fName = new FontFamily("돋움체"); // 글꼴
                Font font1 = new Font(fName, 11, FontStyle.Regular, GraphicsUnit.Pixel); // 크기 11
                Font font2 = new Font(fName, 12, FontStyle.Regular, GraphicsUnit.Pixel); // 크기 12

                StringFormat sf1 = new StringFormat();
                sf1.Alignment = StringAlignment.Center;
                sf1.LineAlignment = StringAlignment.Center;
                sf1.Trimming = StringTrimming.EllipsisCharacter;

                // near left
                StringFormat stfL = new StringFormat();
                stfL.Alignment = StringAlignment.Near;
                stfL.LineAlignment = StringAlignment.Center;
                stfL.Trimming = StringTrimming.EllipsisCharacter;

                // far right
                StringFormat stfR = new StringFormat();
                stfR.Alignment = StringAlignment.Far;
                stfR.LineAlignment = StringAlignment.Center;
                stfR.Trimming = StringTrimming.EllipsisCharacter;

                StringFormat sf2 = new StringFormat();
                sf2.Alignment = StringAlignment.Center;
                sf2.LineAlignment = StringAlignment.Center;
                sf2.Trimming = StringTrimming.EllipsisCharacter;
                sf2.FormatFlags = StringFormatFlags.NoWrap;

                StringFormat sf3 = new StringFormat();
                sf3.Alignment = StringAlignment.Near;
                sf3.LineAlignment = StringAlignment.Center;
                sf3.Trimming = StringTrimming.EllipsisCharacter;
                sf3.FormatFlags = StringFormatFlags.NoWrap;

                // These rectangles start 2 pixels higher than where text is finally drawn. The
                // block below moves every one down by 2, except rectAskInfo.
                RectangleF rectRegistNo1 = new RectangleF(83, 39, 214, 17); //사업자등록번호 공급자
                RectangleF rectRegistNo2 = new RectangleF(299, 39, 214, 17); //사업자등록번호 공급자
                RectangleF rectFirmName1 = new RectangleF(83, 58, 214, 30); //상호 공급자
                RectangleF rectFirmName2 = new RectangleF(357, 58, 234, 30); //성명 공급자

                RectangleF rectAddr = new RectangleF(83, 89, 214, 30); //사업장주소
                RectangleF rectAddr2 = new RectangleF(357, 89, 234, 30); //사업장주소

                RectangleF rectUpte1 = new RectangleF(83, 121, 508, 30); //업태 공급자

                RectangleF rectJongMok1 = new RectangleF(83, 152, 215, 16); //종목 공급자
                RectangleF rectJongMok2 = new RectangleF(357, 152, 234, 16); //종목 공급자

                RectangleF rectRecvName = new RectangleF(83, 169, 215, 16); //수요자 성명
                RectangleF rectRecvTel = new RectangleF(357, 169, 234, 16); //수요자 연락처

                RectangleF rectEmail = new RectangleF(83, 186, 508, 15); //이메일

                RectangleF rectDate = new RectangleF(2, 221, 80, 16); //발급일자
                RectangleF rectSvcAmt = new RectangleF(83, 221, 273, 16); //공급가액
                RectangleF rectTaxAmt = new RectangleF(357, 221, 234, 16); //세액

                RectangleF rectNote = new RectangleF(83, 238, 508, 16); //비고
                RectangleF rectTotAmt = new RectangleF(188, 256, 403, 30); //총합계금액
                RectangleF rectAskInfo = new RectangleF(304, 298, 29, 13); //영수/청구

                // 기준 y 축 조정
                rectRegistNo1.Y += 2;
                rectRegistNo2.Y += 2;

                rectFirmName1.Y += 2;
                rectFirmName2.Y += 2;

                rectAddr.Y += 2;
                rectAddr2.Y += 2;

                rectUpte1.Y += 2;

                rectJongMok1.Y += 2;
                rectJongMok2.Y += 2;

                rectRecvName.Y += 2;
                rectRecvTel.Y += 2;

                rectEmail.Y += 2;

                rectDate.Y += 2;
                rectSvcAmt.Y += 2;
                rectTaxAmt.Y += 2;

                rectNote.Y += 2;

                rectTotAmt.Y += 2;

                // Inflate(0,1) moves Y up by 1 and adds 2 to the height. For example, rectTotAmt
                // goes from y=256 to 258 after the shift, then to y=257 with height 32.
                rectTotAmt.Inflate(0, 1);

                // All three amounts are parsed, using "0" when blank. Whether each one is printed
                // is decided later from the original text, so a blank field still prints nothing.
                string sSvcAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.svc_amt);
                string sSvcText = sSvcAmt;
                if (sSvcAmt.Trim() == "")
                {
                    sSvcText = "0";
                }

                string sTaxAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.tax_amt);
                string sTaxText = sTaxAmt;
                if (sTaxAmt.Trim() == "")
                {
                    sTaxText = "0";
                }

                string sTotAmt = StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.tot_amt);
                string sTotText = sTotAmt;
                if (sTotAmt.Trim() == "")
                {
                    sTotText = "0";
                }

                long lSvc_amt = long.Parse(sSvcText);
                long lTax_amt = long.Parse(sTaxText);
                long lTot_amt = long.Parse(sTotText);

                // 필요한 문자열을 써서 계산서 이미지 만들기
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.bill_no), font2, bBrush, rectRegistNo1, sf1); // 일련번호
                // Fields are not drawn into the rectangles of the same name. For example, bill_no
                // goes into rectRegistNo1, provider_regist_no into rectFirmName1, and the
                // provider's address into the full-width rectUpte1. Follow these calls, not the
                // rectangle names, when moving a field.
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_regist_no), font2, bBrush, rectFirmName1, sf1); //사업자등록번호 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_jong_mng_no), font2, bBrush, rectFirmName2, sf1); //종사업장번호 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_firm_name), font2, bBrush, rectAddr, sf1); //상호 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_owner_name), font2, bBrush, rectAddr2, sf1); //성명 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_upte), font2, bBrush, rectJongMok1, sf2); //업태 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_jongmok), font2, bBrush, rectJongMok2, sf2); //종목 공급자
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.provider_addr), font2, bBrush, rectUpte1, stfL); //사업장주소 공급자
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.send_name], font2, bBrush, rectRecvName, sf2); // 발송자 성명
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.send_tel], font2, bBrush, rectRecvTel, sf2); // 발송자 연락처
                _gr1.DrawString(dicSenderInfo[DIC_SENDER_INFO.send_email], font2, bBrush, rectEmail, sf2); //이메일

                // The receiver's firm name is right-aligned in the box at x=299, which overlaps
                // the box at x=83.
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.firm_name), font2, bBrush, rectRegistNo2, stfR); // 공급받는자 상호
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.dp_date), font2, bBrush, rectDate, sf1); // 달력 작성일
                // An empty or whitespace source prints an empty cell. Otherwise the parsed value
                // is printed with separators and a Unicode minus, for example -20000 becomes
                // "−20,000".
                _gr1.DrawString(sSvcAmt.Trim() != "" ? lSvc_amt.ToString("#,##0").Replace("-", "−") : "", font2, bBrush, rectSvcAmt, stfR); // 공급가            
                _gr1.DrawString(sTaxAmt.Trim() != "" ? lTax_amt.ToString("#,##0").Replace("-", "−") : "", font2, bBrush, rectTaxAmt, stfR); // 세액            
                // The remark uses the smaller 11-pixel font with near alignment and NoWrap, so
                // long remarks are cut with an ellipsis on one line.
                _gr1.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, G_FLD_ALRILIA_INFO.remark), font1, bBrush, rectNote, sf3); // 비고
                _gr1.DrawString(sTotAmt.Trim() != "" ? lTot_amt.ToString("#,##0").Replace("-", "−") : "", font2, bBrush, rectTotAmt, stfR); // 총합계

                // 현재 영수로 고정
                _gr1.DrawString("영수", font1, bBrush, rectAskInfo, sf1); // 영수/청구 구분

                // 결과 리턴				
                ms = new MemoryStream();

                // The slip's PNG replaces ms just as in the other image. MakeSlipImg reads it back
                // with ToArray.
                _stampBim.Save(ms, ImageFormat.Png);
                ms.Flush();

                img_width = _stampBim.Width.ToString();
                img_height = _stampBim.Height.ToString();
            }
            catch (Exception)
            {
            }
            finally
            {
                // This cleanup mirrors the other method and runs whether or not rendering
                // succeeded.
                if (_bim != null)
                {
                    _bim.Dispose();
                }

                if (_ctlBim != null)
                {
                    _ctlBim.Dispose();
                }

                if (_stampBim != null)
                {
                    _stampBim.Dispose();
                }

                if (_stateBim != null)
                {
                    _stateBim.Dispose();
                }


                if (_gr != null)
                {
                    _gr.Dispose();
                }

                if (_gr1 != null)
                {
                    _gr1.Dispose();
                }
            }
        }
        #endregion 직인 생성
    }
}
