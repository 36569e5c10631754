/*
 * Renders one tax invoice or bill as a PNG image. A blank form picture is chosen from surtax_gubn,
 * modcause_gubn and the colour suffix. A stamp and a status marker are layered onto a white
 * canvas, then header, party, amount, line-item and payment fields from the supplied dictionaries
 * are drawn into fixed pixel rectangles. The canvas is saved into the caller's stream, and its
 * pixel size is stored in img_width and img_height. The public MakeDetailImg overload only
 * forwards to a wider overload with an empty final argument.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.SessionState;
using System.IO.Compression;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Transactions;

using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {
        /// <summary>
        /// Builds the image from three inputs: dicDocInfo holds the header and party fields,
        /// lstItemList holds one dictionary per line item, and dicSenderInfo holds the contact
        /// people. Keys read through the dictionary indexer (the recv_, send_ and consignor_mng_
        /// keys, and month, day, detail, rmk and the ITEM_TABLE key on each item) must be present,
        /// or KeyNotFoundException is raised. sPrint equal to "1" limits the status overlay. The ms
        /// argument is replaced with a new stream rather than written into.
        /// </summary>
        private void _MakeTaxbillImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo,
                                     string sStamp, string sColor, string sPrint, ref MemoryStream ms)
        {
            // Every GDI+ object starts as null so the finally block can dispose only the ones
            // actually created before any exception.
            Bitmap bmp = null;
            Bitmap bmpStamp = null;
            Bitmap objImg = null;
            Bitmap objBill = null;

            Graphics gph = null;
            Graphics graph = null;

            try
            {
                // Holds the blank-form file name that is built from the type codes and the colour
                // below.
                string sImgName = string.Empty;

                // A blank or "0" modcause_gubn selects the plain form. Any other value selects the
                // "mod_" variant, including codes the reason switch further down does not
                // translate.
                string sModcauseGubn = StringLib.DicTryGetValue(ref dicDocInfo, "modcause_gubn");
                // surtax_gubn picks the form family: "2", "4", "5" and "3" each have their own
                // file, and every other value, blank included, falls to the taxbill form. For
                // example, surtax_gubn "4", modcause_gubn "2" and sColor "red" give
                // mod_zerotax_consign_red.png. The file is loaded with Server.MapPath, so
                // HttpContext.Current must exist, and the file must be present under
                // Images/BillImg.
                if (StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "2") //영세율
                {
                    if (sModcauseGubn == "" || sModcauseGubn == "0")
                    {
                        sImgName = "zerotaxbill_" + sColor + ".png";
                    }
                    else
                    {
                        sImgName = "mod_zerotaxbill_" + sColor + ".png";
                    }
                }
                else if (StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "4") //영세율대리
                {
                    if (sModcauseGubn == "" || sModcauseGubn == "0")
                    {
                        sImgName = "zerotax_consign_" + sColor + ".png";
                    }
                    else
                    {
                        sImgName = "mod_zerotax_consign_" + sColor + ".png";
                    }
                }
                else if (StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "5") //일반대리
                {
                    if (sModcauseGubn == "" || sModcauseGubn == "0")
                    {
                        sImgName = "consign_" + sColor + ".png";
                    }
                    else
                    {
                        sImgName = "mod_consign_" + sColor + ".png";
                    }
                }
                else if (StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "3") //계산서
                {
                    if (sModcauseGubn == "" || sModcauseGubn == "0")
                    {
                        sImgName = "bill_" + sColor + ".png";
                    }
                    else
                    {
                        sImgName = "mod_bill_" + sColor + ".png";
                    }
                }
                else
                {
                    if (sModcauseGubn == "" || sModcauseGubn == "0")
                    {
                        sImgName = "taxbill_" + sColor + ".png";
                    }
                    else
                    {
                        sImgName = "mod_taxbill_" + sColor + ".png";
                    }
                }

                //서류기본 이미지 객체 초기화
                bmp = new Bitmap(HttpContext.Current.Server.MapPath("Images/BillImg/" + sImgName));

                //스템프 이미지 객체 초기화
                if (sStamp.Trim() != "")
                {
                    // The stamp is only built when sStamp has non-blank text. Otherwise bmpStamp
                    // stays null and nothing is drawn for it.
                    bmpStamp = MakeStampImg(sStamp);
                }

                //서류상태 표시 이미지 초기화
                string sDispImg = string.Empty;

                // Both state codes are read here to pick at most one status marker. An empty
                // sDispImg means no marker is drawn.
                string sDocState = StringLib.DicTryGetValue(ref dicDocInfo, "doc_state");
                string sProcState = StringLib.DicTryGetValue(ref dicDocInfo, "proc_state");

                // When not printing, "D" in either state wins first, then proc_state "F", "S" and
                // "O" each map to their own gif. When printing ("1"), only the "D" marker is kept.
                // For example, doc_state "N" with proc_state "F" shows img_reject.gif on screen
                // but nothing when printed.
                if (sPrint != "1")
                {
                    if (sDocState == "D" || sProcState == "D")
                    {
                        sDispImg = "img_fall.gif";
                    }
                    else if (sProcState == "F")
                    {
                        sDispImg = "img_reject.gif";
                    }
                    else if (sProcState == "S")
                    {
                        sDispImg = "img_unrecognized.gif";
                    }
                    else if (sProcState == "O")
                    {
                        sDispImg = "img_recognized.gif";
                    }
                }
                else
                {
                    if (sDocState == "D" || sProcState == "D")
                    {
                        sDispImg = "img_fall.gif";
                    }
                }

                //출력할 이미지 Bitmap 객체 생성 및 이미지 그리기
                objImg = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);

                //최종 이미지에 서류이미지 그리기
                graph = Graphics.FromImage(objImg);

                // The output bitmap is 24-bit with no alpha channel. Painting it white first means
                // the form's transparent areas end up white instead of black.
                Brush brush = new SolidBrush(Color.White);
                graph.FillRectangle(brush, 1, 1, bmp.Width, bmp.Height);

                // The stamp is drawn before the form on purpose. The form's white is made
                // transparent and laid on top, so the stamp shows only through blank areas, and
                // the form's lines and text stay above it.
                if (bmpStamp != null)
                {
                    graph.DrawImage(bmpStamp, 275, 65);
                }

                gph = Graphics.FromImage(bmp);

                //서류기본 이미지에 상태 표시 이미지 그리기
                bmp.MakeTransparent(Color.White);
                // The form is drawn at the origin at its own size, which matches the canvas
                // because objImg was created from bmp's width and height.
                graph.DrawImage(bmp, 0, 0);

                // The status marker also has its white keyed out, so only its coloured strokes
                // overlay the form at pixel (180, 80).
                if (sDispImg.Trim() != "")
                {
                    objBill = new Bitmap(HttpContext.Current.Server.MapPath("Images/BillImg/" + sDispImg));
                    objBill.MakeTransparent(Color.White);
                    graph.DrawImage(objBill, 180, 80);
                }

                //################################################# 데이터 출력

                Brush brsStr = new SolidBrush(Color.Black);

                // The Korean font family must be installed on the server. The FontFamily
                // constructor throws ArgumentException when the name is not found.
                FontFamily myFontFamily = new FontFamily("돋움체");

                // Sizes are in pixels rather than points, so glyph size stays fixed regardless of
                // the graphics DPI. Size 12 is used for header and party fields, and 11 for item
                // rows and totals.
                Font myFont1 = new Font(myFontFamily, 10, FontStyle.Regular, GraphicsUnit.Pixel);
                Font myFont2 = new Font(myFontFamily, 11, FontStyle.Regular, GraphicsUnit.Pixel);
                Font myFont3 = new Font(myFontFamily, 12, FontStyle.Regular, GraphicsUnit.Pixel);

                // Centre, near and far formats all trim overlong text with an ellipsis. Far
                // alignment right-justifies the money columns against their cell edge.
                StringFormat sfCenter = new StringFormat();
                sfCenter.Alignment = StringAlignment.Center;
                sfCenter.LineAlignment = StringAlignment.Center;
                sfCenter.Trimming = StringTrimming.EllipsisCharacter;

                StringFormat sfNear = new StringFormat();
                sfNear.Alignment = StringAlignment.Near;
                sfNear.LineAlignment = StringAlignment.Center;
                sfNear.Trimming = StringTrimming.EllipsisCharacter;

                StringFormat sfFar = new StringFormat();
                sfFar.Alignment = StringAlignment.Far;
                sfFar.LineAlignment = StringAlignment.Center;
                sfFar.Trimming = StringTrimming.EllipsisCharacter;

                // The NoWrap variants keep short one-line cells such as business type, contact
                // name, phone and email on a single line. Long values are cut with an ellipsis
                // instead of wrapping onto a second line that would not fit the cell height.
                StringFormat sfCenterN = new StringFormat();
                sfCenterN.Alignment = StringAlignment.Center;
                sfCenterN.LineAlignment = StringAlignment.Center;
                sfCenterN.Trimming = StringTrimming.EllipsisCharacter;
                sfCenterN.FormatFlags = StringFormatFlags.NoWrap;

                StringFormat sfNearN = new StringFormat();
                sfNearN.Alignment = StringAlignment.Near;
                sfNearN.LineAlignment = StringAlignment.Center;
                sfNearN.Trimming = StringTrimming.EllipsisCharacter;
                sfNearN.FormatFlags = StringFormatFlags.NoWrap;


                // All rectangles are x, y, width and height in pixels of the blank form image.
                // They must match the printed grid of every PNG in Images/BillImg, or text lands
                // outside its box.
                RectangleF rectF01 = new RectangleF(426, 2, 235, 17);         // 승인번호
                RectangleF rectF02 = new RectangleF(426, 20, 235, 17);        // 관리번호

                //공급자
                RectangleF rectF61 = new RectangleF(84, 39, 95, 30);         // 공급자(등록번호)
                RectangleF rectF62 = new RectangleF(238, 39, 94, 30);        // 공급자(종사업장번호)
                RectangleF rectF63 = new RectangleF(84, 70, 95, 30);        // 공급자(상호)
                RectangleF rectF64 = new RectangleF(238, 70, 94, 30);        // 공급자(성명)
                RectangleF rectF65 = new RectangleF(84, 102, 248, 30);        // 공급자(사업장주소)
                RectangleF rectF66 = new RectangleF(84, 133, 95, 16);          // 공급자(업태)
                RectangleF rectF67 = new RectangleF(238, 133, 94, 16);          // 공급자(종목)
                RectangleF rectF68 = new RectangleF(84, 150, 95, 16);         // 공급자(담당자명)
                RectangleF rectF69 = new RectangleF(238, 150, 94, 16);         // 공급자(담당자전화)
                RectangleF rectF70 = new RectangleF(84, 167, 248, 15);         // 공급자(이메일)

                // For the consignment types "4" and "5", the supplier block moves to the
                // right-hand lower box (x 412, y 184 to 312), below the recipient block. The
                // consignor fields defined next take over the supplier's usual top-left position.
                if (StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "4" ||
                    StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "5")
                {
                    rectF61 = new RectangleF(412, 184, 95, 30);                          // 위수탁자(등록번호)
                    rectF62 = new RectangleF(566, 184, 95, 30);                          // 위수탁자(종사업장번호)
                    rectF63 = new RectangleF(412, 215, 95, 30);                         // 위수탁자(상호)
                    rectF64 = new RectangleF(566, 215, 95, 30);                         // 위수탁자(성명)
                    rectF65 = new RectangleF(412, 247, 249, 30);                         // 위수탁자(사업장주소)
                    rectF66 = new RectangleF(412, 278, 95, 16);                           // 위수탁자(업태)
                    rectF67 = new RectangleF(566, 278, 95, 16);                           // 위수탁자(종목)
                    rectF68 = new RectangleF(412, 295, 95, 16);                          // 위수탁자(담당자명)
                    rectF69 = new RectangleF(566, 295, 95, 16);                          // 위수탁자(담당자전화)
                    rectF70 = new RectangleF(412, 312, 249, 15);                          // 위수탁자(이메일)
                }

                // The recipient rectangles are the same for every form type. Only the supplier,
                // consignor, amount, item and total areas move.
                RectangleF rectF71 = new RectangleF(412, 39, 95, 30);         // 공급받는자(등록번호)
                RectangleF rectF72 = new RectangleF(566, 39, 95, 30);        // 공급받는자(종사업장번호)
                RectangleF rectF73 = new RectangleF(412, 70, 95, 30);        // 공급받는자(상호)
                RectangleF rectF74 = new RectangleF(566, 70, 95, 30);        // 공급받는자(성명)
                RectangleF rectF75 = new RectangleF(412, 102, 249, 30);        // 공급받는자(사업장주소)
                RectangleF rectF76 = new RectangleF(412, 133, 95, 16);          // 공급받는자(업태)
                RectangleF rectF77 = new RectangleF(566, 133, 95, 16);          // 공급받는자(종목)
                RectangleF rectF78 = new RectangleF(412, 150, 95, 16);         // 공급받는자(담당자명)
                RectangleF rectF79 = new RectangleF(566, 150, 95, 16);         // 공급받는자(담당자전화)
                RectangleF rectF80 = new RectangleF(412, 167, 249, 15);         // 공급받는자(이메일)

                //위수탁공급자
                RectangleF rectF56 = new RectangleF(84, 39, 95, 30);         // 위수탁공급자(등록번호)
                // These coordinates are identical to the standard supplier positions. They are
                // only drawn for types "4" and "5", when the supplier has been moved away.
                RectangleF rectF57 = new RectangleF(238, 39, 94, 30);        // 위수탁공급자(종사업장번호)
                RectangleF rectF58 = new RectangleF(84, 70, 95, 30);        // 위수탁공급자(상호)
                RectangleF rectF59 = new RectangleF(238, 70, 94, 30);        // 위수탁공급자(성명)
                RectangleF rectF60 = new RectangleF(84, 102, 248, 30);        // 위수탁공급자(사업장주소)
                RectangleF rectF81 = new RectangleF(84, 133, 95, 16);          // 위수탁공급자(업태)
                RectangleF rectF82 = new RectangleF(238, 133, 94, 16);          // 위수탁공급자(종목)
                RectangleF rectF83 = new RectangleF(84, 150, 95, 16);         // 위수탁공급자(담당자명)
                RectangleF rectF84 = new RectangleF(238, 150, 94, 16);         // 위수탁공급자(담당자전화)
                RectangleF rectF85 = new RectangleF(84, 167, 248, 15);         // 위수탁공급자(이메일)

                // Standard layout: the issue-date row sits at y 202, the item rows start at y 262,
                // and the totals row sits at y 406.
                RectangleF rectF30 = new RectangleF(2, 202, 81, 23);         // 발급일자
                RectangleF rectF31 = new RectangleF(84, 202, 124, 23);         // 공급가액
                RectangleF rectF32 = new RectangleF(209, 202, 124, 23);         // 세액
                RectangleF rectF33 = new RectangleF(334, 202, 327, 23);         // 수정사유
                RectangleF rectF34 = new RectangleF(84, 226, 577, 16);         // 비고

                RectangleF rectF35 = new RectangleF(2, 262, 22, 24);         // 월
                RectangleF rectF36 = new RectangleF(25, 262, 22, 24);         // 일
                RectangleF rectF37 = new RectangleF(48, 262, 174, 24);        // 품목
                RectangleF rectF38 = new RectangleF(223, 262, 83, 24);        // 규격
                RectangleF rectF39 = new RectangleF(307, 262, 50, 24);         // 수량
                RectangleF rectF40 = new RectangleF(358, 262, 77, 24);         // 단가
                RectangleF rectF41 = new RectangleF(436, 262, 83, 24);        // 공급가액
                RectangleF rectF42 = new RectangleF(520, 262, 77, 24);        // 세액
                RectangleF rectF43 = new RectangleF(598, 262, 63, 24);         // 비고

                RectangleF rectF44 = new RectangleF(2, 406, 98, 22);         // 합계금액
                RectangleF rectF45 = new RectangleF(101, 406, 98, 22);         // 현금
                RectangleF rectF46 = new RectangleF(200, 406, 98, 22);         // 수표
                RectangleF rectF47 = new RectangleF(299, 406, 98, 22);         // 어음
                RectangleF rectF48 = new RectangleF(398, 406, 98, 22);         // 외상미수금
                RectangleF rectF49 = new RectangleF(584, 403, 31, 14);         // 영수/청구 label

                // The consignment forms are taller, so the date row drops by 145 pixels (202 to
                // 347) and the item and total rows drop by 128 (262 to 390 and 406 to 534).
                if (StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "4" ||
                    StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "5")
                {
                    rectF30 = new RectangleF(2, 347, 81, 23);         // 발급일자
                    rectF31 = new RectangleF(84, 347, 124, 23);         // 공급가액
                    rectF32 = new RectangleF(209, 347, 124, 23);         // 세액
                    rectF33 = new RectangleF(334, 347, 327, 23);         // 수정사유
                    // In the consignment layout the remark becomes a tall 248x143 box in the lower
                    // left, beside the moved supplier block, instead of a single 16-pixel line.
                    rectF34 = new RectangleF(84, 184, 248, 143);         // 비고

                    rectF35 = new RectangleF(2, 390, 22, 24);         // 월
                    rectF36 = new RectangleF(25, 390, 22, 24);         // 일
                    rectF37 = new RectangleF(48, 390, 174, 24);        // 품목
                    rectF38 = new RectangleF(223, 390, 83, 24);        // 규격
                    rectF39 = new RectangleF(307, 390, 50, 24);         // 수량
                    rectF40 = new RectangleF(358, 390, 77, 24);         // 단가
                    rectF41 = new RectangleF(436, 390, 83, 24);        // 공급가액
                    rectF42 = new RectangleF(520, 390, 77, 24);        // 세액
                    rectF43 = new RectangleF(598, 390, 63, 24);         // 비고

                    rectF44 = new RectangleF(2, 534, 98, 23);         // 합계금액
                    rectF45 = new RectangleF(101, 534, 98, 23);         // 현금
                    rectF46 = new RectangleF(200, 534, 98, 23);         // 수표
                    rectF47 = new RectangleF(299, 534, 98, 23);         // 어음
                    rectF48 = new RectangleF(398, 534, 98, 23);         // 외상미수금
                    rectF49 = new RectangleF(584, 530, 31, 14);         // 영수/청구 label
                }

                //상단 위치 조정 좌표
                rectF01.Offset(0, 2);         // 승인번호
                // Every text rectangle except the receipt label rectF49 is nudged 2 pixels down to
                // sit lower in its form cell. This runs after the layout choice, so it applies
                // equally to both layouts.
                rectF02.Offset(0, 2);        // 관리번호
                rectF71.Offset(0, 2);      // 공급받는자[계산서](등록번호)
                rectF72.Offset(0, 2);     // 공급받는자[계산서](종사업장번호)
                rectF73.Offset(0, 2);     // 공급받는자[계산서](상호)
                rectF74.Offset(0, 2);     // 공급받는자[계산서](성명)
                rectF75.Offset(0, 2);     // 공급받는자[계산서](사업장주소)
                rectF76.Offset(0, 2);       // 공급받는자[계산서](업태)
                rectF77.Offset(0, 2);       // 공급받는자[계산서](종목)
                rectF78.Offset(0, 2);      // 공급받는자[계산서](담당자명)
                rectF79.Offset(0, 2);      // 공급받는자[계산서](담당자전화)
                rectF80.Offset(0, 2);      // 공급받는자[계산서](이메일)

                rectF61.Offset(0, 2);         // 공급자(등록번호)
                rectF62.Offset(0, 2);        // 공급자(종사업장번호)
                rectF63.Offset(0, 2);        // 공급자(상호)
                rectF64.Offset(0, 2);        // 공급자(성명)
                rectF65.Offset(0, 2);        // 공급자(사업장주소)
                rectF66.Offset(0, 2);          // 공급자(업태)
                rectF67.Offset(0, 2);          // 공급자(종목)
                rectF68.Offset(0, 2);         // 공급자(담당자명)
                rectF69.Offset(0, 2);         // 공급자(담당자전화)
                rectF70.Offset(0, 2);         // 공급자(이메일)

                rectF56.Offset(0, 2);         // 위수탁공급자(등록번호)
                rectF57.Offset(0, 2);        // 위수탁공급자(종사업장번호)
                rectF58.Offset(0, 2);        // 위수탁공급자(상호)
                rectF59.Offset(0, 2);        // 위수탁공급자(성명)
                rectF60.Offset(0, 2);        // 위수탁공급자(사업장주소)
                rectF81.Offset(0, 2);          // 위수탁공급자(업태)
                rectF82.Offset(0, 2);          // 위수탁공급자(종목)
                rectF83.Offset(0, 2);        // 위수탁공급자(담당자명)
                rectF84.Offset(0, 2);         // 위수탁공급자(담당자전화)
                rectF85.Offset(0, 2);         // 위수탁공급자(이메일)

                rectF30.Offset(0, 2);       // 발급일자
                rectF31.Offset(0, 2);       // 공급가액
                rectF32.Offset(0, 2);       // 세액
                rectF33.Offset(0, 2);      // 수정작성사유                               
                rectF34.Offset(0, 2);      // 비고

                rectF35.Offset(0, 2);       // 월
                rectF36.Offset(0, 2);       // 일
                rectF37.Offset(0, 2);       // 품목
                rectF38.Offset(0, 2);       // 규격
                rectF39.Offset(0, 2);       // 수량
                rectF40.Offset(0, 2);      // 단가
                rectF41.Offset(0, 2);     // 공급가액
                rectF42.Offset(0, 2);     // 세액
                rectF43.Offset(0, 2);    // 비고

                //하단 위치 조정 좌표
                rectF44.Offset(0, 2);      // 합계금액
                rectF45.Offset(0, 2);      // 현금
                rectF46.Offset(0, 2);      // 수표
                rectF47.Offset(0, 2);      // 어음
                rectF48.Offset(0, 2);      // 외상미수금

                //데이터(items) 간격  조정 좌표
                rectF35.Inflate(0, 1);  // 월
                // Inflate(0, 1) moves Y up by 1 and adds 2 to the height. With the earlier offset,
                // the first month cell goes from (2, 262, 22, 24) to (2, 263, 22, 26), and
                // vertical centring gains a pixel of room.
                rectF37.Inflate(0, 1);  // 품목
                rectF36.Inflate(0, 1);  // 일                
                rectF38.Inflate(0, 1);  // 규격
                rectF39.Inflate(0, 1);  // 수량
                rectF40.Inflate(0, 1);  // 단가
                rectF41.Inflate(0, 1);  // 공급가액
                rectF42.Inflate(0, 1);  // 세액
                rectF43.Inflate(0, 1);  // 비고

                // Total cells get the same treatment, so the standard totals row is drawn at y 407
                // with height 24.
                rectF44.Inflate(0, 1);  // 합계금액
                rectF45.Inflate(0, 1);  // 현금
                rectF46.Inflate(0, 1);  // 수표
                rectF47.Inflate(0, 1);  // 어음
                rectF48.Inflate(0, 1);  // 외상미수금

                //################################################### 공급자(일반 표준/수탁) 그리기

                //승인정보
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "issue_id"), myFont3, brsStr, rectF01, sfCenter);

                // 관리번호
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "bill_no"), myFont3, brsStr, rectF02, sfCenter);

                //사업자(일반) 공급받는자등록번호
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "regist_no"), myFont3, brsStr, rectF71, sfCenter);
                //사업자(일반) 공급받는자종사업장번호
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "jong_mng_no"), myFont3, brsStr, rectF72, sfCenter);
                //사업자(일반) 공급받는자상호(법인명)
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "firm_name"), myFont3, brsStr, rectF73, sfCenter);
                //사업자(일반) 공급받는자성명(대표자명)
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "owner_name"), myFont3, brsStr, rectF74, sfCenter);
                //사업자(일반) 공급받는자업태
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "upte"), myFont3, brsStr, rectF76, sfCenterN);
                //사업자(일반) 공급받는자종목
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "jongmok"), myFont3, brsStr, rectF77, sfCenterN);
                //사업자(일반) 공급받는자주소
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "addr"), myFont3, brsStr, rectF75, sfNear);

                //사업자(일반) 공급받는자담당자명
                graph.DrawString(dicSenderInfo["recv_name"], myFont3, brsStr, rectF78, sfCenterN);
                //사업자(일반) 공급받는자담당자전화번호
                graph.DrawString(dicSenderInfo["recv_tel"], myFont3, brsStr, rectF79, sfCenterN);
                //사업자(일반) 공급받는자이메일
                graph.DrawString(dicSenderInfo["recv_email"], myFont3, brsStr, rectF80, sfCenterN);

                //사업자(일반) 공급자등록번호
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_regist_no"), myFont3, brsStr, rectF61, sfCenter);
                // The supplier fields are drawn into rectF61 to rectF70 whichever layout set those
                // rectangles. In the consignment layout they therefore land in the right-hand
                // lower block.
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_jong_mng_no"), myFont3, brsStr, rectF62, sfCenter);
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_firm_name"), myFont3, brsStr, rectF63, sfCenter);
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_owner_name"), myFont3, brsStr, rectF64, sfCenter);
                //사업자(일반) 공급자업태
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_upte"), myFont3, brsStr, rectF66, sfCenterN);
                //사업자(일반) 공급자종목
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_jongmok"), myFont3, brsStr, rectF67, sfCenterN);
                //사업자(일반) 공급자주소
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_addr"), myFont3, brsStr, rectF65, sfNear);

                //사업자(일반) 공급자담당자명
                graph.DrawString(dicSenderInfo["send_name"], myFont3, brsStr, rectF68, sfCenterN);
                //사업자(일반) 공급자담당자전화번호
                graph.DrawString(dicSenderInfo["send_tel"], myFont3, brsStr, rectF69, sfCenterN);
                //사업자(일반) 공급자이메일
                graph.DrawString(dicSenderInfo["send_email"], myFont3, brsStr, rectF70, sfCenterN);

                //위수탁공급자
                if (StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "4" ||
                    StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "5")
                {
                    // The consignor block is drawn only for types "4" and "5". For other types
                    // rectF56 to rectF60 and rectF81 to rectF85 are built but never used.
                    graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_regist_no"), myFont3, brsStr, rectF56, sfCenter);
                    graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_jong_mng_no"), myFont3, brsStr, rectF57, sfCenter);
                    graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_firm_name"), myFont3, brsStr, rectF58, sfCenter);
                    graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_owner_name"), myFont3, brsStr, rectF59, sfCenter);
                    graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_upte"), myFont3, brsStr, rectF81, sfCenterN);
                    graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_jongmok"), myFont3, brsStr, rectF82, sfCenterN);
                    graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_addr"), myFont3, brsStr, rectF60, sfNear);

                    //위수탁공급자 담당자 선택 구분
                    if (dicDocInfo["consignor_mng_selgubn"].ToString().Trim() == "0" ||
                        dicDocInfo["consignor_mng_selgubn"].ToString().Trim() == "1" ||
                        dicDocInfo["consignor_mng_selgubn"].ToString().Trim() == "")
                    {
                        // consignor_mng_selgubn "0", "1" or blank picks the first contact set. Any
                        // other value picks the keys ending in 2. All three keys of the chosen set
                        // must exist in dicDocInfo.
                        graph.DrawString(dicDocInfo["consignor_mng_name"], myFont3, brsStr, rectF83, sfCenterN);
                        graph.DrawString(dicDocInfo["consignor_mng_tel"], myFont3, brsStr, rectF84, sfCenterN);
                        graph.DrawString(dicDocInfo["consignor_mng_email"], myFont3, brsStr, rectF85, sfCenterN);
                    }
                    else
                    {
                        graph.DrawString(dicDocInfo["consignor_mng_name2"], myFont3, brsStr, rectF83, sfCenterN);
                        graph.DrawString(dicDocInfo["consignor_mng_tel2"], myFont3, brsStr, rectF84, sfCenterN);
                        graph.DrawString(dicDocInfo["consignor_mng_email2"], myFont3, brsStr, rectF85, sfCenterN);
                    }
                }

                //################################################## 금액 태그 출력

                //발급일자
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "dp_date"), myFont3, brsStr, rectF30, sfCenter);

                // Reused scratch value for each header amount. Each amount is parsed as a whole
                // number before formatting.
                long lngTmp;

                // A blank supply amount is shown as "0" rather than left empty, unlike the total
                // and payment cells further down.
                string sSvcAmt = StringLib.DicTryGetValue(ref dicDocInfo, "svc_amt").Trim();

                if (sSvcAmt == "")
                {
                    lngTmp = 0;
                }
                else
                {
                    // Int64.Parse accepts only plain integer text. Values such as "1,000" or
                    // "12.5" raise FormatException, and values beyond the Int64 range raise
                    // OverflowException, which abort the whole image.
                    lngTmp = Int64.Parse(sSvcAmt);
                }

                //공급가액
                graph.DrawString(lngTmp.ToString("#,##0").Replace("-", "−"), myFont3, brsStr, rectF31, sfFar);

                // The tax amount follows the same rule: blank text draws "0", any other text must
                // parse as an integer.
                lngTmp = 0;

                string sTaxAmt = StringLib.DicTryGetValue(ref dicDocInfo, "tax_amt").Trim();

                if (sTaxAmt == "")
                {
                    lngTmp = 0;
                }
                else
                {
                    lngTmp = Int64.Parse(sTaxAmt);
                }

                //세액
                graph.DrawString(lngTmp.ToString("#,##0").Replace("-", "−"), myFont3, brsStr, rectF32, sfFar);

                //수정작성사유
                sModcauseGubn = StringLib.DicTryGetValue(ref dicDocInfo, "modcause_gubn");

                string sModcauseMsg = string.Empty;

                // Modification codes "1" to "6" each map to a fixed Korean reason text. Any other
                // code, blank and "0" included, leaves the reason cell empty.
                switch (sModcauseGubn)
                {
                    case "1":

                        sModcauseMsg = "기재사항착오";

                        break;
                    case "2":

                        sModcauseMsg = "공급가액변동";

                        break;
                    case "3":

                        sModcauseMsg = "환입";

                        break;
                    case "4":

                        sModcauseMsg = "계약의해제";

                        break;
                    case "5":

                        sModcauseMsg = "내국신용장사후개설";

                        break;
                    case "6":

                        sModcauseMsg = "이중발급정정";

                        break;
                    default:
                        break;
                }

                // The reason is centred in the wide reason cell whether or not it is empty.
                graph.DrawString(sModcauseMsg, myFont3, brsStr, rectF33, sfCenter);

                //비고
                graph.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "remark"), myFont3, brsStr, rectF34, sfNear);

                // Items are drawn in list order, each 25 pixels below the previous one, because
                // the shared row rectangles are moved down after every row. In the standard layout
                // the third row's cells start at y 263 + 2 × 25 = 313. An empty list leaves the
                // item grid blank.
                for (int i = 0; i < lstItemList.Count; i++)
                {
                    Dictionary<string, string> item = lstItemList[i];

                    string sItemSvcAmt = StringLib.DicTryGetValue(ref item, "svc_amt");
                    string sItemTaxAmt = StringLib.DicTryGetValue(ref item, "tax_amt");

                    // Blank item amounts become "0" before parsing, so they render as "0" instead
                    // of throwing.
                    if (sItemSvcAmt.Trim() == "")
                    {
                        sItemSvcAmt = "0";
                    }

                    if (sItemTaxAmt.Trim() == "")
                    {
                        sItemTaxAmt = "0";
                    }

                    // The format "#,##0" groups thousands and always shows at least one digit:
                    // 1234567 prints as "1,234,567" and 0 prints as "0".
                    long lngSvcAmt = Int64.Parse(sItemSvcAmt);
                    long lngTaxAmt = Int64.Parse(sItemTaxAmt);

                    string strPrice = StringLib.DicTryGetValue(ref item, "price");
                    string strQuantity = StringLib.DicTryGetValue(ref item, "quantity");

                    // If the comma-formatted price or quantity ends in ".00", the last three
                    // characters are removed, so "1,500.00" is shown as "1,500" while "2.50" is
                    // kept as it is.
                    strPrice = StringLib.InsertComma(strPrice);
                    strQuantity = StringLib.InsertComma(strQuantity);

                    if (strPrice.Trim().EndsWith(".00") == true)
                        strPrice = strPrice.Substring(0, strPrice.Length - 3);

                    if (strQuantity.Trim().EndsWith(".00") == true)
                        strQuantity = strQuantity.Substring(0, strQuantity.Length - 3);

                    //####### //####### //####### //#######   월,일,품목,규격,수량,단가,공급가액,세액,비고  
                    graph.DrawString(lstItemList[i]["month"].Trim(), myFont2, brsStr, rectF35, sfCenter);       //월

                    graph.DrawString(lstItemList[i]["day"].Trim(), myFont2, brsStr, rectF36, sfCenter);       //일

                    //품목
                    graph.DrawString(lstItemList[i][ITEM_TABLE].Trim(), myFont2, brsStr, rectF37, sfCenter); //품목

                    //규격
                    graph.DrawString(lstItemList[i]["detail"].Trim(), myFont2, brsStr, rectF38, sfCenter);      //규격

                    // Each ASCII hyphen is replaced with the Unicode minus sign, so a negative
                    // quantity such as "-3" is drawn as "−3".
                    graph.DrawString(strQuantity.Replace("-", "−"), myFont2, brsStr, rectF39, sfCenter);       //수량

                    graph.DrawString(strPrice.Replace("-", "−"), myFont2, brsStr, rectF40, sfFar);         //단가
                    // Negative line amounts from returns or corrections keep their sign: -25000
                    // prints as "−25,000".
                    graph.DrawString(lngSvcAmt.ToString("#,##0").Replace("-", "−"), myFont2, brsStr, rectF41, sfFar);           //공급가액
                    graph.DrawString(lngTaxAmt.ToString("#,##0").Replace("-", "−"), myFont2, brsStr, rectF42, sfFar);           //세액

                    graph.DrawString(lstItemList[i]["rmk"].Trim(), myFont2, brsStr, rectF43, sfCenter);       //비고

                    // The step of 25 is one pixel less than the inflated cell height of 26, so
                    // adjacent row cells overlap slightly. The step has to match the form's
                    // printed row pitch.
                    rectF35.Y += 25;        //월(행 간격 25 Pixel)
                    rectF36.Y += 25;        //일
                    rectF37.Y += 25;        //품목
                    rectF38.Y += 25;        //규격
                    rectF39.Y += 25;        //수량
                    rectF40.Y += 25;        //단가
                    rectF41.Y += 25;        //공급가액
                    rectF42.Y += 25;        //세액
                    rectF43.Y += 25;        //비고
                }

                //합계
                lngTmp = 0;

                // Unlike the supply and tax amounts, a blank total is drawn as an empty cell, not
                // "0". Non-blank text must still parse as an integer.
                string s_totAmt = StringLib.DicTryGetValue(ref dicDocInfo, "tot_amt").Trim();

                if (s_totAmt == "")
                {
                    lngTmp = 0;
                }
                else
                {
                    lngTmp = Int64.Parse(s_totAmt);
                }

                graph.DrawString((s_totAmt == "" ? "" : lngTmp.ToString("#,##0").Replace("-", "−")), myFont2, brsStr, rectF44, sfFar);

                string sCash = StringLib.DicTryGetValue(ref dicDocInfo, "cash_amt").Trim();
                string sCheck = StringLib.DicTryGetValue(ref dicDocInfo, "check_amt").Trim();
                string sBill = StringLib.DicTryGetValue(ref dicDocInfo, "bill_amt").Trim();
                string sCredit = StringLib.DicTryGetValue(ref dicDocInfo, "credit_amt").Trim();

                long lngCash = 0;
                long lngCheck = 0;
                long lngBill = 0;
                long lngCredit = 0;

                // Each payment field is parsed only when non-blank, so a blank field never reaches
                // Int64.Parse.
                if (sCash != string.Empty)
                    lngCash = Int64.Parse(sCash);
                if (sCheck != string.Empty)
                    lngCheck = Int64.Parse(sCheck);
                if (sBill != string.Empty)
                    lngBill = Int64.Parse(sBill);
                if (sCredit != string.Empty)
                    lngCredit = Int64.Parse(sCredit);


                //현금, 수표, 어음, 외상미수금
                graph.DrawString((sCash != string.Empty ? lngCash.ToString("#,##0").Replace("-", "−") : string.Empty), myFont2, brsStr, rectF45, sfFar);
                // Cash, cheque, note and credit cells stay empty when their source text is blank,
                // and show formatted figures otherwise: "0" is printed as "0".
                graph.DrawString((sCheck != string.Empty ? lngCheck.ToString("#,##0").Replace("-", "−") : string.Empty), myFont2, brsStr, rectF46, sfFar);
                graph.DrawString((sBill != string.Empty ? lngBill.ToString("#,##0").Replace("-", "−") : string.Empty), myFont2, brsStr, rectF47, sfFar);
                graph.DrawString((sCredit != string.Empty ? lngCredit.ToString("#,##0").Replace("-", "−") : string.Empty), myFont2, brsStr, rectF48, sfFar);

                //영수(1)/청구(2)
                string sAskGubn = StringLib.DicTryGetValue(ref dicDocInfo, "ask_gubn");

                // ask_gubn "1" draws the receipt label. Any other value, blank included, draws the
                // claim label.
                graph.DrawString((sAskGubn == "1" ? "영수" : "청구"), myFont2, brsStr, rectF49, sfCenter);

                // The PNG is encoded only after all drawing is complete. The stream's position is
                // left at the end of the written data, so a reader must rewind it first.
                ms = new MemoryStream();
                objImg.Save(ms, ImageFormat.Png);
                ms.Flush();
                // The dimensions come from the canvas, which matches the chosen form image, so the
                // recorded size follows whichever form file was loaded.
                this.img_width = objImg.Width.ToString();
                this.img_height = objImg.Height.ToString();
            }
            catch
            {
                // Exceptions propagate unchanged to the caller. The finally block still runs first
                // and releases every bitmap and graphics object.
                throw;
            }
            finally
            {
                // Disposing objImg here is safe for the output, because its encoded bytes already
                // live in ms.
                if (bmp != null)
                {
                    bmp.Dispose();
                }

                if (bmpStamp != null)
                {
                    bmpStamp.Dispose();
                }

                if (objImg != null)
                {
                    objImg.Dispose();
                }

                if (objBill != null)
                {
                    objBill.Dispose();
                }

                if (gph != null)
                {
                    gph.Dispose();
                }

                if (graph != null)
                {
                    graph.Dispose();
                }
            }
        }


        /// <summary>
        /// 상세영수증 출력을 위한 이미지 생성(표준영수증)
        /// </summary>
        public void MakeDetailImg(Dictionary<string, string> dicDocInfo, List<Dictionary<string, string>> lstItemList, Dictionary<string, string> dicSenderInfo,
                                  string sStamp, string sColor, string sPage)
        {
            // Supplies an empty string for the final parameter and otherwise passes every argument
            // through unchanged.
            MakeDetailImg(dicDocInfo, lstItemList, dicSenderInfo, sStamp, sColor, sPage, "");
        }


    }
}
