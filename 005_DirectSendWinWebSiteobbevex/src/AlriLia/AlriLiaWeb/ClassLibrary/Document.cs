/*
 * Renders one page of a form image as a PNG and writes it straight into the current HTTP response,
 * with caching turned off. MakeDetailImg picks a blank template by item count, colour and
 * requested page, stacks a stamp, the template and a status overlay on a white canvas, then draws
 * the header fields, that page's item rows and the totals at fixed pixel positions. MakeBillImg
 * sets up the response the same way and hands the work to _MakeBillImg. Each public method passes
 * its MemoryStream by ref to a private renderer, writes out whichever stream the renderer leaves
 * in it, and then closes and disposes that stream. The renderer also stores the canvas size in
 * img_width and img_height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public partial class clsDocument : clsBaseClass
    {

		/// <summary>
		/// Public entry for one page of the item-detail image. sPage is the 1-based page number as
		/// text, sColor is appended to template file names, and sPrint "1" limits the overlays to
		/// the deletion mark. Any exception from rendering or writing is caught and ignored, so the
		/// response then holds no image bytes.
		/// </summary>
		public void MakeDetailImg(
			Dictionary<string, string> dicDocInfo,
			List<Dictionary<string, string>> lstItemList,
			Dictionary<string, string> dicSenderInfo,
			string sStamp,
			string sColor,
			string sPage,
			string sPrint
			)
		{
			// These cache calls (no-store, no-cache, expiry set to now,
			// SetValidUntilExpires(false)) keep browsers and proxies from reusing an earlier
			// image. Each request for a page is therefore rendered again.
			HttpContext.Current.Response.ContentType = "image/png";
			HttpContext.Current.Response.Cache.SetNoStore();
			HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			HttpContext.Current.Response.Cache.SetExpires(DateTime.Now);
			HttpContext.Current.Response.Cache.SetValidUntilExpires(false);
			HttpContext.Current.Response.ContentType = "image/png";

			// This stream is passed by ref and _MakeDetailImg assigns a new stream to it before
			// saving. The write and the dispose below therefore act on whatever stream the
			// renderer left in ms.
			MemoryStream ms = new MemoryStream();

			try
			{
				// 이미지 만들기
				this._MakeDetailImg(dicDocInfo, lstItemList, dicSenderInfo, sStamp, sColor, sPage, sPrint, ref ms);

				// 이미지 클라이언트에 보여주기
				HttpContext.Current.Response.BinaryWrite(ms.GetBuffer());
			}
			catch { }
			finally
			{
				// Runs after a failed render too, so the stream held in ms is closed even when
				// nothing was written.
				ms.Close();
				ms.Dispose();
			}
		}

      
        /// <summary>
        /// Does the work for MakeDetailImg. It computes which slice of lstItemList belongs on the
        /// requested page, builds the image in memory and saves it as PNG into a new stream
        /// returned through ms. Any exception ends the method silently, and ms then still holds the
        /// caller's stream.
        /// </summary>
        private void _MakeDetailImg(
			Dictionary<string, string> dicDocInfo,
			List<Dictionary<string, string>> lstItemList,
			Dictionary<string, string> dicSenderInfo,
			string sStamp,
			string sColor,
			string sPage,
			string sPrint,
			ref MemoryStream ms
			)
        {
			// Declared outside the try and set to null so the finally block can dispose whichever
			// of these were created before an exception.
			Bitmap imgForm = null;
			Bitmap imgStamp = null;
			Bitmap imgAddBg = null;
			Bitmap imgAdd = null;
			Graphics gfxForm = null;
			Graphics gfxAddBg = null;
			
			try
			{
				//************************************ form image
				String sImgFile = String.Empty;

				// 1. detail_색깔.png
				// 2. detail1_색깔.png
				// 3. detail2_색깔.png
				// 4. detail3_색깔.png

				if (sPage.Trim() == "")
				{
					// A blank page number means page 1. A null sPage throws in Trim, and the catch
					// below absorbs that.
					sPage = "1";
				}

				// 토탈 카운트
				int nItemCount = lstItemList.Count;
				// A non-numeric page throws FormatException here, and the catch ends rendering
				// without saving an image.
				int nCurPage = int.Parse(sPage);
				int nTotalPage = 1;

				int nCurPageItemCount = 0;
				int nCurPageItemStartIndex = 0;
				int nCurPageItemEndIndex = 0;

				// Up to 9 items fit on a single "detail_" page and 10 to 25 items on a single
				// "detail1_" page. With an empty list the end index is -1, so the item loop does
				// not run.
				if (nItemCount <= 9)
				{
					sImgFile = "detail_" + sColor + ".png";

					nCurPageItemStartIndex = 0;
					nCurPageItemEndIndex = nItemCount - 1;
				}
				else if (nItemCount > 9 && nItemCount < 26)
				{
					sImgFile = "detail1_" + sColor + ".png";

					nCurPageItemStartIndex = 0;
					nCurPageItemEndIndex = nItemCount - 1;
				}
				else
				{
					// 총 페이지 카운트
					int nQuotient = (nItemCount - 25) / 31;
					// Beyond 25 items, page 1 holds 25 and each later page holds 31. Example: 60
					// items gives (60-25)/31 = 1 and a remainder of 4, so nTotalPage = 1 + 1 + 1 =
					// 3.
					int nRemainder = (nItemCount - 25) % 31;

					nTotalPage = nTotalPage + nQuotient;

					// A remainder adds a partial last page whose count equals the remainder. For
					// 60 items that is 60 - (25 + 1*31) = 4.
					if (nRemainder > 0)
					{
						nTotalPage++;

						// 마지막 페이지에 있을 아이템 개수
						nCurPageItemCount = nItemCount - (25 + (nTotalPage - 2) * 31);
					}
					else
					{
						// With no remainder the last page is full. Example: 56 items gives a
						// quotient of 1 and remainder 0, so there are 2 pages and page 2 holds 31
						// items.
						nCurPageItemCount = 31;
					}
					
					if (nCurPage == 1)
					{
						// 현재 요청한 페이지가 1페이지면, detail1 출력
						sImgFile = "detail1_" + sColor + ".png";
						// Page 1 of a multi-page document shows items 0 to 24 inclusive.
						nCurPageItemStartIndex = 0;
						nCurPageItemEndIndex = 24;
					}
					else if (nCurPage == nTotalPage) // 마지막 페이지
					{
						// A last page with at most 14 items uses the "detail3_" template. The sum
						// positions chosen later depend on this same threshold.
						if (nCurPageItemCount <= 14)
						{
							sImgFile = "detail3_" + sColor + ".png";
						}
						else
						{
							sImgFile = "detail2_" + sColor + ".png";
						}

						nCurPageItemEndIndex = nItemCount - 1;
						// The last page counts back from the final item. For 60 items, end = 59
						// and start = 59 - 4 + 1 = 56.
						nCurPageItemStartIndex = nCurPageItemEndIndex - nCurPageItemCount + 1;
					}
					else
					{
						// 중간 페이지
						sImgFile = "detail2_" + sColor + ".png";
						// Middle page p ends at index 25 + (p-1)*31 - 1 and spans 31 items. Page 2
						// of 60 items covers 25 to 55. A page number below 1 or above nTotalPage
						// also lands here, its indices fall outside the list, and the indexer
						// throws before the image is saved.
						nCurPageItemEndIndex = 25 + (nCurPage - 1) * 31 - 1;
						nCurPageItemStartIndex = nCurPageItemEndIndex - 30;
					}
				}

				// For single-page documents any requested page number becomes 1. Page-1 positions,
				// header fields and the stamp are then used.
				if (nTotalPage == 1)
				{
					nCurPage = 1;
				}

				// 폼에 들어가는 문구(예시, 반려... 문구)

				string sImgAddFile = string.Empty;
				// Both states come from dicDocInfo. A "D" in either one selects the deletion
				// overlay, whatever the other holds.
				string sDocState = StringLib.DicTryGetValue(ref dicDocInfo, "doc_state");
				string sProcState = StringLib.DicTryGetValue(ref dicDocInfo, "proc_state");
				// When sPrint is not "1", proc_state "F", "S" or "O" selects its own overlay
				// image. When sPrint is "1", only the deletion overlay can appear.
				if (sPrint != "1")
				{
					// 삭제일 경우
					if (sDocState == "D" || sProcState == "D")
					{
						sImgAddFile = "img_fall.gif";
					}
					// 반려일 경우
					else if (sProcState == "F")
					{
						sImgAddFile = "img_reject.gif";
					}
					// 미확인일 경우
					else if (sProcState == "S")
					{
						sImgAddFile = "img_unrecognized.gif";
					}
					// 접수확인일 경우
					else if (sProcState == "O")
					{
						sImgAddFile = "img_recognized.gif";
					}
				}
				else
				{
					// 삭제일 경우
					if (sDocState == "D" || sProcState == "D")
					{
						sImgAddFile = "img_fall.gif";
					}
				}

				// The template path is resolved through MapPath relative to the current request. A
				// missing file throws, and the catch absorbs it.
				imgForm = new Bitmap(HttpContext.Current.Server.MapPath("Images/BillImg/" + sImgFile));

				// The stamp appears only on page 1 and only when sStamp is not blank.
				if (nCurPage == 1
					&& sStamp.Trim() != "")
				{
					imgStamp = this.MakeStampImg(sStamp);
				}

				// 디테일 그림 그릴 빈 캔버스
				imgAddBg = new Bitmap(imgForm.Width, imgForm.Height + 5, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				gfxAddBg = Graphics.FromImage(imgAddBg);
				Brush brushAddBg = new SolidBrush(Color.White);
				// The canvas is the template size plus 5 extra rows and is filled white first.
				// Areas left transparent in the template then show white.
				gfxAddBg.FillRectangle(brushAddBg, 0, 0, imgForm.Width, imgForm.Height + 5);

				// 캔버스에 도장 이미지 그리기
				if (imgStamp != null)
				{
					// The stamp is drawn before the template. The template's white is made
					// transparent below, so its lines and text sit on top of the stamp.
					gfxAddBg.DrawImage(imgStamp, 275, 65);
				}

				// form 그림
				gfxForm = Graphics.FromImage(imgForm);
				// 폼 그림의 흰색 배경을 투명 처리한다.
				imgForm.MakeTransparent(Color.White);

				// 캔버스 왼쪽 위쪽에 포맷 그림 그리기
				gfxAddBg.DrawImage(imgForm, 0, 0);

				// 마지막에 문구 그리기(예시, 정정 등등)
				if (sImgAddFile.Trim() != "")
				{
					// form 그림
					imgAdd = new Bitmap(HttpContext.Current.Server.MapPath("Images/BillImg/" + sImgAddFile));
					// Making white transparent lets only the overlay's coloured marks cover what
					// is already on the canvas at (180, 80).
					imgAdd.MakeTransparent(Color.White);
					gfxAddBg.DrawImage(imgAdd, 180, 80);
				}

				///////////////////////////////// draw String

				// 폰트 및 폼 그리기 위치설정
				// 색...
				Brush stringColor = new SolidBrush(Color.Black);

				// 폰트...
				FontFamily strFontFamily = new FontFamily("돋움체");

				// Sizes are in pixels, matching the fixed pixel layout. The 11px font is used for
				// item rows and column sums, the 12px font for header fields, the page label and
				// the document total.
				Font detailTitleFont = new Font(strFontFamily, 11, FontStyle.Regular, GraphicsUnit.Pixel);
				Font detailItemFont = new Font(strFontFamily, 12, FontStyle.Regular, GraphicsUnit.Pixel);

				// 위치...
				StringFormat strFormatCenter = new StringFormat();
				strFormatCenter.Alignment = StringAlignment.Center;
				strFormatCenter.LineAlignment = StringAlignment.Center;
				// Text longer than its box is cut with an ellipsis rather than spilling into the
				// next cell.
				strFormatCenter.Trimming = StringTrimming.EllipsisCharacter;

				StringFormat strFormatLeft = new StringFormat();
				strFormatLeft.Alignment = StringAlignment.Near;
				strFormatLeft.LineAlignment = StringAlignment.Center;
				strFormatLeft.Trimming = StringTrimming.EllipsisCharacter;

				StringFormat strFormatRight = new StringFormat();
				strFormatRight.Alignment = StringAlignment.Far;
				strFormatRight.LineAlignment = StringAlignment.Center;
				strFormatRight.Trimming = StringTrimming.EllipsisCharacter;

				StringFormat strFormatCenterTotalDate = new StringFormat();
				strFormatCenterTotalDate.Alignment = StringAlignment.Center;
				strFormatCenterTotalDate.LineAlignment = StringAlignment.Center;
				strFormatCenterTotalDate.Trimming = StringTrimming.EllipsisCharacter;
				// NoWrap keeps one-line fields such as contact name, phone and e-mail on a single
				// line.
				strFormatCenterTotalDate.FormatFlags = StringFormatFlags.NoWrap;

				StringFormat strFormatCenterLeft = new StringFormat();
				strFormatCenterLeft.Alignment = StringAlignment.Near;
				strFormatCenterLeft.LineAlignment = StringAlignment.Center;
				strFormatCenterLeft.Trimming = StringTrimming.EllipsisCharacter;
				strFormatCenterLeft.FormatFlags = StringFormatFlags.NoWrap;

				StringFormat strFormatCalcTax = new StringFormat();
				strFormatCalcTax.Alignment = StringAlignment.Far;
				// Right aligned but top aligned, so the sums sit at the top of their enlarged
				// boxes.
				strFormatCalcTax.LineAlignment = StringAlignment.Near;
				strFormatCalcTax.Trimming = StringTrimming.EllipsisCharacter;

				// 페이지
				RectangleF recPageFormat = new RectangleF(264f, 15f, 35f, 13f); 

				// 세금계산서 우측 상단 문서번호
				RectangleF recKwonHo = new RectangleF(426f, 2f, 235f, 17f); // 1Page 위치
				// All rectangles are pixel positions on the template. The document number boxes
				// are drawn on every page at these coordinates, while the party boxes are drawn
				// only on page 1.
				RectangleF recBillNo = new RectangleF(426f, 22f, 235f, 17f); // 1Page 위치

				// 공급자
				RectangleF recProviderRegistNo = new RectangleF(84f, 39f, 248f, 30f);
				RectangleF recProviderFirmName = new RectangleF(84f, 70f, 95f, 30f);
				RectangleF recProviderOwnerName = new RectangleF(238f, 70f, 94f, 30f);
				RectangleF recProviderAddr = new RectangleF(84f, 102f, 248f, 30f);
				RectangleF recProviderUpte = new RectangleF(84f, 133f, 95f, 16f);
				RectangleF recProviderJongMok = new RectangleF(238f, 133f, 94f, 16f);
				RectangleF recProviderName = new RectangleF(84f, 150f, 95f, 16f);
				RectangleF recProviderTel = new RectangleF(238f, 150f, 94f, 16f);
				RectangleF recProviderEmail = new RectangleF(84f, 167f, 248f, 15f);

				// 공급받는자
				RectangleF recRegistNo = new RectangleF(412f, 39f, 249f, 30f);
				RectangleF recFirmName = new RectangleF(412f, 70f, 95f, 30f);
				RectangleF recOwnerName = new RectangleF(566f, 70f, 95f, 30f);
				RectangleF recAddr = new RectangleF(412f, 102f, 249f, 30f);
				RectangleF recUpte = new RectangleF(412f, 133f, 95f, 16f);
				RectangleF recJongMok = new RectangleF(566f, 133f, 95f, 16f);
				RectangleF recName = new RectangleF(412f, 150f, 95f, 16f);
				RectangleF recTel = new RectangleF(566f, 150f, 95f, 16f);
				RectangleF recEmail = new RectangleF(412f, 167f, 249f, 15f);

				// 상세 항목
				RectangleF recMonth = new RectangleF();
				RectangleF recDay = new RectangleF();
				RectangleF recItemName = new RectangleF();
				RectangleF recItemDetail = new RectangleF();
				RectangleF recCnt = new RectangleF();
				RectangleF recPrice = new RectangleF();
				RectangleF recCalcTax = new RectangleF();
				RectangleF recTax = new RectangleF();
				RectangleF recETC = new RectangleF();
				// Item rows start lower on page 1 (y 202) because the party blocks occupy the top,
				// and at y 106 on later pages.
				if (nCurPage == 1)
				{
					recMonth = new RectangleF(2f, 202f, 22f, 24f);
					recDay = new RectangleF(25f, 202f, 22f, 24f);
					recItemName = new RectangleF(48f, 202f, 174f, 24f);
					recItemDetail = new RectangleF(223f, 202f, 83f, 24f);
					recCnt = new RectangleF(307f, 202f, 50f, 24f);
					recPrice = new RectangleF(358f, 202f, 77f, 24f);
					recCalcTax = new RectangleF(436f, 202f, 83f, 24f);
					recTax = new RectangleF(520f, 202f, 77f, 24f);
					recETC = new RectangleF(598f, 202f, 63f, 24f);
				}
				else
				{
					recMonth = new RectangleF(2f, 106f, 22f, 24f);
					recDay = new RectangleF(25f, 106f, 22f, 24f);
					recItemName = new RectangleF(48f, 106f, 174f, 24f);
					recItemDetail = new RectangleF(223f, 106f, 83f, 24f);
					recCnt = new RectangleF(307f, 106f, 50f, 24f);
					recPrice = new RectangleF(358f, 106f, 77f, 24f);
					recCalcTax = new RectangleF(436f, 106f, 83f, 24f);
					recTax = new RectangleF(520f, 106f, 77f, 24f);
					recETC = new RectangleF(598f, 106f, 63f, 24f);
				}

				// 합계
				RectangleF recAmtSum = new RectangleF();
				RectangleF recAmtTaxableOfPrev = new RectangleF();
				RectangleF recAmtPaidOfPrev = new RectangleF();
				RectangleF recAmtPaidBalance = new RectangleF();
				RectangleF recAmtCalcTaxSum = new RectangleF();
				RectangleF recAmtTaxSum = new RectangleF();
				// On page 1 the sums row position depends on the template: y 427/461 for the short
				// one (up to 9 items), y 827/861 for the tall one.
				if (nCurPage == 1)
				{
					if (nItemCount <= 9)
					{
						recAmtTaxableOfPrev = new RectangleF(2f, 461f, 164f, 16f);
						recAmtPaidOfPrev = new RectangleF(167f, 461f, 164f, 16f);
						recAmtPaidBalance = new RectangleF(332f, 461f, 164f, 16f);
						recAmtSum = new RectangleF(497f, 461f, 164f, 16f);

						recAmtCalcTaxSum = new RectangleF(436f, 427f, 83f, 16f);
						recAmtTaxSum = new RectangleF(520f, 427f, 77f, 16f);
					}
					else
					{
						recAmtTaxableOfPrev = new RectangleF(2f, 861f, 164f, 17f);
						recAmtPaidOfPrev = new RectangleF(167f, 861f, 164f, 17f);
						recAmtPaidBalance = new RectangleF(332f, 861f, 164f, 17f);
						recAmtSum = new RectangleF(497f, 861f, 164f, 17f);

						recAmtCalcTaxSum = new RectangleF(436f, 827f, 83f, 16f);
						recAmtTaxSum = new RectangleF(520f, 827f, 77f, 16f);
					}
				}
				else
				{
					// Later pages show the document total in a wide box near the top. The column
					// sums sit low unless the page is a short "detail3_" last page.
					recAmtSum = new RectangleF(201f, 57f, 386f, 30f);

					if (nCurPage == nTotalPage)
					{
						if (nCurPageItemCount <= 14)
						{
							recAmtCalcTaxSum = new RectangleF(436f, 457f, 83f, 18f);
							recAmtTaxSum = new RectangleF(520f, 457f, 77f, 18f);
						}
						else
						{
							recAmtCalcTaxSum = new RectangleF(436f, 882f, 83f, 18f);
							recAmtTaxSum = new RectangleF(520f, 882f, 77f, 18f);
						}
					}
					else
					{
						recAmtCalcTaxSum = new RectangleF(436f, 882f, 83f, 18f);
						recAmtTaxSum = new RectangleF(520f, 882f, 77f, 18f);
					}
					// Zero-sized boxes on later pages. The previous-balance figures are drawn only
					// on page 1.
					recAmtPaidBalance = new RectangleF(0f, 0f, 0f, 0f);
					recAmtPaidOfPrev = new RectangleF(0f, 0f, 0f, 0f);
					recAmtTaxableOfPrev = new RectangleF(0f, 0f, 0f, 0f);
				}

				// 1페이지에 출력한 값들 Y값 +2
				recKwonHo.Offset(0f, 2f);
				recBillNo.Offset(0f, 2f);
				recProviderRegistNo.Offset(0f, 2f);
				recProviderFirmName.Offset(0f, 2f);
				recProviderOwnerName.Offset(0f, 2f);
				recProviderAddr.Offset(0f, 2f);
				recProviderUpte.Offset(0f, 2f);
				recProviderJongMok.Offset(0f, 2f);
				recProviderName.Offset(0f, 2f);
				recProviderTel.Offset(0f, 2f);
				recProviderEmail.Offset(0f, 2f);
				recRegistNo.Offset(0f, 2f);
				recFirmName.Offset(0f, 2f);
				recOwnerName.Offset(0f, 2f);
				recAddr.Offset(0f, 2f);
				recUpte.Offset(0f, 2f);
				recJongMok.Offset(0f, 2f);
				recName.Offset(0f, 2f);
				recTel.Offset(0f, 2f);
				recEmail.Offset(0f, 2f);

				// 1페이지, 2,3,4페이지에 출력된 Y 값 + 2
				recMonth.Offset(0f, 2f);
				recDay.Offset(0f, 2f);
				recItemName.Offset(0f, 2f);
				recItemDetail.Offset(0f, 2f);
				recCnt.Offset(0f, 2f);
				recPrice.Offset(0f, 2f);
				recCalcTax.Offset(0f, 2f);
				recTax.Offset(0f, 2f);
				recETC.Offset(0f, 2f);

				// 1페이지, 2,3,4 페이지에 출력된 박스 Y 길이 +1
				recMonth.Inflate(0f, 1f);
				recItemName.Inflate(0f, 1f);
				recDay.Inflate(0f, 1f);
				recItemDetail.Inflate(0f, 1f);
				recCnt.Inflate(0f, 1f);
				recPrice.Inflate(0f, 1f);
				recCalcTax.Inflate(0f, 1f);
				recTax.Inflate(0f, 1f);
				recETC.Inflate(0f, 1f);

				// Inflate(0,10) raises Y by 10 and adds 20 to the height, then Offset moves it
				// down 11. Example: 427/16 becomes 428/36.
				recAmtCalcTaxSum.Inflate(0f, 10f);
				recAmtCalcTaxSum.Offset(0f, 11f);
				recAmtTaxSum.Inflate(0f, 10f);
				recAmtTaxSum.Offset(0f, 11f);

				// 합계
				string sTotSvcAmt = StringLib.DicTryGetValue(ref dicDocInfo, "svc_amt");
				string sTotTaxAmt = StringLib.DicTryGetValue(ref dicDocInfo, "tax_amt");
				string sTotTotAmt = StringLib.DicTryGetValue(ref dicDocInfo, "tot_amt");
				bool bItemSvcAmt = false;

				// The document total is shown only if the supply amount or the tax amount is
				// present. The figure shown is tot_amt.
				if (sTotSvcAmt.Trim() != ""
					|| sTotTaxAmt.Trim() != "")
				{
					bItemSvcAmt = true;
				}

				string s_sTotSvcAmt = "";
				string s_sTotTaxAmt = "";
				string s_sTotTotAmt = "";
				if (sTotSvcAmt.Trim() == "")
				{
					s_sTotSvcAmt = "0";
				}
				else
				{
					s_sTotSvcAmt = sTotSvcAmt;
				}
				if (sTotTaxAmt.Trim() == "")
				{
					s_sTotTaxAmt = "0";
				}
				else
				{
					s_sTotTaxAmt = sTotTaxAmt;
				}
				if (sTotTotAmt.Trim() == "")
				{
					s_sTotTotAmt = "0";
				}
				else
				{
					s_sTotTotAmt = sTotTotAmt;
				}

				// Blank values were replaced with "0" above, but non-numeric text still throws
				// FormatException and ends rendering.
				long nTotSvcAmt = long.Parse(s_sTotSvcAmt);
				long nTotTaxAmt = long.Parse(s_sTotTaxAmt);
				long nTotTotAmt = long.Parse(s_sTotTotAmt);

				//********************************************** draw string

				// 페이지...
				if (nCurPage > 1)
				{
					// The page label appears only from page 2 on, for example "2/3".
					gfxAddBg.DrawString(nCurPage.ToString() + "/" + nTotalPage.ToString(), detailItemFont, stringColor, recPageFormat, strFormatCenter);
				}

				// 문서 번호(권/호) + 일련번호
				string strKwon = StringLib.DicTryGetValue(ref dicDocInfo, "kwon");
				// A kwon or ho of "0" counts as absent.
				if (strKwon.Trim() == "0")
				{
					strKwon = "";
				}
				string strHo = StringLib.DicTryGetValue(ref dicDocInfo, "ho");
				if (strHo.Trim() == "0")
				{
					strHo = "";
				}
				// Example: kwon "3" and ho "0" give "3권 ". Both blank give an empty string.
				string strKwonHo = (
					(strKwon.Trim() != "" ? (strKwon + "권 ") : "")
					+ (strHo.Trim() != "" ? (strHo + "호") : "")
					);
				gfxAddBg.DrawString(strKwonHo, detailItemFont, stringColor, recKwonHo, strFormatCenter);
				// The bill number is drawn on every page, unlike the party details below.
				gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "bill_no"), detailItemFont, stringColor, recBillNo, strFormatCenter);

				// 1 페이지에만 출력하는 항목
				if (nCurPage == 1)
				{
					// 공급자/청구서발행자 +
					if (
						StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "4"
						|| StringLib.DicTryGetValue(ref dicDocInfo, "surtax_gubn") == "5"
						)
					{
						// 4,5=공급받는자가 발행, 나머지=공급자가 발행
						// 공급자(공급받는자가 발행) 기본정보
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_regist_no"), detailItemFont, stringColor, recProviderRegistNo, strFormatCenter);
						// For surtax_gubn "4" or "5" the supplier block takes the consignor_
						// fields. Any other value uses the provider_ fields and the sender's
						// contact.
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_firm_name"), detailItemFont, stringColor, recProviderFirmName, strFormatCenter);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_owner_name"), detailItemFont, stringColor, recProviderOwnerName, strFormatCenter);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_upte"), detailItemFont, stringColor, recProviderUpte, strFormatCenterTotalDate);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_jongmok"), detailItemFont, stringColor, recProviderJongMok, strFormatCenterTotalDate);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "consignor_addr"), detailItemFont, stringColor, recProviderAddr, strFormatLeft);

						// 담당자 정보
						if (dicDocInfo["consignor_mng_selgubn"].ToString().Trim() == "0"
							|| dicDocInfo["consignor_mng_selgubn"].ToString().Trim() == "1"
							|| dicDocInfo["consignor_mng_selgubn"].ToString().Trim() == ""
							)
						{
							// Reached when consignor_mng_selgubn is "0", "1" or blank. These lines
							// use the dictionary indexer directly, so each key must be present or
							// KeyNotFoundException ends rendering.
							gfxAddBg.DrawString(dicDocInfo["consignor_mng_name"], detailItemFont, stringColor, recProviderName, strFormatCenterTotalDate);
							gfxAddBg.DrawString(dicDocInfo["consignor_mng_tel"], detailItemFont, stringColor, recProviderTel, strFormatCenterTotalDate);
							gfxAddBg.DrawString(dicDocInfo["consignor_mng_email"], detailItemFont, stringColor, recProviderEmail, strFormatCenterTotalDate);
						}
						else
						{
							// Any other consignor_mng_selgubn value selects the second contact set
							// (the keys ending in 2).
							gfxAddBg.DrawString(dicDocInfo["consignor_mng_name2"], detailItemFont, stringColor, recProviderName, strFormatCenterTotalDate);
							gfxAddBg.DrawString(dicDocInfo["consignor_mng_tel2"], detailItemFont, stringColor, recProviderTel, strFormatCenterTotalDate);
							gfxAddBg.DrawString(dicDocInfo["consignor_mng_email2"], detailItemFont, stringColor, recProviderEmail, strFormatCenterTotalDate);
						}
					}
					else
					{
						// 공급자(공급자가 발행)
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_regist_no"), detailItemFont, stringColor, recProviderRegistNo, strFormatCenter);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_firm_name"), detailItemFont, stringColor, recProviderFirmName, strFormatCenter);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_owner_name"), detailItemFont, stringColor, recProviderOwnerName, strFormatCenter);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_upte"), detailItemFont, stringColor, recProviderUpte, strFormatCenterTotalDate);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_jongmok"), detailItemFont, stringColor, recProviderJongMok, strFormatCenterTotalDate);
						gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "provider_addr"), detailItemFont, stringColor, recProviderAddr, strFormatLeft);
						// In this branch the supplier contact comes from dicSenderInfo, and the
						// send_ keys must exist.
						gfxAddBg.DrawString(dicSenderInfo["send_name"], detailItemFont, stringColor, recProviderName, strFormatCenterTotalDate);
						gfxAddBg.DrawString(dicSenderInfo["send_tel"], detailItemFont, stringColor, recProviderTel, strFormatCenterTotalDate);
						gfxAddBg.DrawString(dicSenderInfo["send_email"], detailItemFont, stringColor, recProviderEmail, strFormatCenterTotalDate);
					}

					// 공급받는자 기본정보
					gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "regist_no"), detailItemFont, stringColor, recRegistNo, strFormatCenter);
					gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "firm_name"), detailItemFont, stringColor, recFirmName, strFormatCenter);
					gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "owner_name"), detailItemFont, stringColor, recOwnerName, strFormatCenter);
					gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "upte"), detailItemFont, stringColor, recUpte, strFormatCenterTotalDate);
					gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "jongmok"), detailItemFont, stringColor, recJongMok, strFormatCenterTotalDate);
					gfxAddBg.DrawString(StringLib.DicTryGetValue(ref dicDocInfo, "addr"), detailItemFont, stringColor, recAddr, strFormatLeft);
					// The recipient contact is taken from dicSenderInfo on page 1 in both
					// branches.
					gfxAddBg.DrawString(dicSenderInfo["recv_name"], detailItemFont, stringColor, recName, strFormatCenterTotalDate);
					gfxAddBg.DrawString(dicSenderInfo["recv_tel"], detailItemFont, stringColor, recTel, strFormatCenterTotalDate);
					gfxAddBg.DrawString(dicSenderInfo["recv_email"], detailItemFont, stringColor, recEmail, strFormatCenterTotalDate);
				}

				// 상세항목들...

				bool bBuyerItemSvcCalcAmt = false;
				// The sums and flags cover only the items on the current page, not the whole
				// document.
				bool bBuyerItemTax = false;
				long nBuyerItemSvcCalcAmt = 0;
				long nBuyerItemTax = 0;

				// Inclusive bounds, so end = start - 1 draws nothing.
				for (int i = nCurPageItemStartIndex; i <= nCurPageItemEndIndex; i++)
				{
					Dictionary<string, string> item = lstItemList[i];

					// 계산에 필요한 변수
					string strCurItemSvcCalcAmt = StringLib.DicTryGetValue(ref item, "svc_amt");
					string strCurItemTax = StringLib.DicTryGetValue(ref item, "tax_amt");

					// A column sum is shown only if at least one item on this page has a value in
					// that column. Otherwise the sum box stays empty rather than showing 0.
					if (strCurItemSvcCalcAmt.Trim() != "")
					{
						bBuyerItemSvcCalcAmt = true;
					}
					if (strCurItemTax.Trim() != "")
					{
						bBuyerItemTax = true;
					}

					string s_strCurItemSvcCalcAmt = "";
					string s_strCurItemTax = "";
					if (strCurItemSvcCalcAmt.Trim() == "")
					{
						s_strCurItemSvcCalcAmt = "0";
					}
					else
					{
						s_strCurItemSvcCalcAmt = strCurItemSvcCalcAmt;
					}
					if (strCurItemTax.Trim() == "")
					{
						s_strCurItemTax = "0";
					}
					else
					{
						s_strCurItemTax = strCurItemTax;
					}

					// A blank amount counts as 0 in the page sum but is drawn as an empty cell.
					long nCurItemSvcCalcAmt = long.Parse(s_strCurItemSvcCalcAmt);
					long nCurItemTax = long.Parse(s_strCurItemTax);

					string sCurItemPrice = StringLib.DicTryGetValue(ref item, "price");
					if (sCurItemPrice.Trim() != "")
					{
						// Only non-blank price and quantity go through InsertComma. Blank ones
						// stay empty.
						sCurItemPrice = StringLib.InsertComma(sCurItemPrice);
					}

					string sCurQuantity = StringLib.DicTryGetValue(ref item, "quantity");
					if (sCurQuantity.Trim() != "")
					{
						sCurQuantity = StringLib.InsertComma(sCurQuantity);
					}

					// Example: page amounts 1000, blank and 2500 give a page sum of 3500, with the
					// flag set.
					nBuyerItemSvcCalcAmt = nBuyerItemSvcCalcAmt + nCurItemSvcCalcAmt;
					nBuyerItemTax = nBuyerItemTax + nCurItemTax;

					// 월, 일, 품목, 규격, 수량, 단가, 공급가액, 세액
					gfxAddBg.DrawString(lstItemList[i]["month"].Trim(), detailTitleFont, stringColor, recMonth, strFormatCenter);
					gfxAddBg.DrawString(lstItemList[i]["day"].Trim(), detailTitleFont, stringColor, recDay, strFormatCenter);
					// The item-name column is read with the key held in ITEM_TABLE. Each of these
					// indexers throws if its key is missing.
					gfxAddBg.DrawString(lstItemList[i][ITEM_TABLE].Trim(), detailTitleFont, stringColor, recItemName, strFormatCenter);
					gfxAddBg.DrawString(lstItemList[i]["detail"].Trim(), detailTitleFont, stringColor, recItemDetail, strFormatCenter);
					// ASCII hyphens are replaced with the Unicode minus sign before drawing.
					gfxAddBg.DrawString(sCurQuantity.Replace("-", "−"), detailTitleFont, stringColor, recCnt, strFormatCenter);
					gfxAddBg.DrawString(sCurItemPrice.Replace("-", "−"), detailTitleFont, stringColor, recPrice, strFormatRight);
					// "#,##0" groups thousands. Example: -12345 becomes "-12,345" and then
					// "−12,345".
					gfxAddBg.DrawString(strCurItemSvcCalcAmt.Trim() == "" ? "" : nCurItemSvcCalcAmt.ToString("#,##0").Replace("-", "−"), detailTitleFont, stringColor, recCalcTax, strFormatRight);
					gfxAddBg.DrawString(strCurItemTax.Trim() == "" ? "" : nCurItemTax.ToString("#,##0").Replace("-", "−"), detailTitleFont, stringColor, recTax, strFormatRight);
					gfxAddBg.DrawString(lstItemList[i]["rmk"].Trim(), detailTitleFont, stringColor, recETC, strFormatCenter);

					// Each row is 25px below the previous one, so the row boxes (height 26)
					// overlap by 1px.
					recMonth.Y = recMonth.Y + 25;
					recDay.Y = recDay.Y + 25;
					recItemName.Y = recItemName.Y + 25;
					recItemDetail.Y = recItemDetail.Y + 25;
					recCnt.Y = recCnt.Y + 25;
					recPrice.Y = recPrice.Y + 25;
					recCalcTax.Y = recCalcTax.Y + 25;
					recTax.Y = recTax.Y + 25;
					recETC.Y = recETC.Y + 25;
				}

				// 합계에 대한 항목...
				gfxAddBg.DrawString(bItemSvcAmt ? nTotTotAmt.ToString("#,##0").Replace("-", "−") : "", detailItemFont, stringColor, recAmtSum, strFormatRight);
				gfxAddBg.DrawString(bBuyerItemSvcCalcAmt ? nBuyerItemSvcCalcAmt.ToString("#,##0").Replace("-", "−") : "", detailTitleFont, stringColor, recAmtCalcTaxSum, strFormatCalcTax);
				gfxAddBg.DrawString(bBuyerItemTax ? nBuyerItemTax.ToString("#,##0").Replace("-", "−") : "", detailTitleFont, stringColor, recAmtTaxSum, strFormatCalcTax);

				// 1 페이지에만 출력하는 항목
				if (nCurPage == 1)
				{
					// 통계 정보
					string sPayableAmt = StringLib.DicTryGetValue(ref dicDocInfo, "payable_amt").Trim();
					// The payable, paid and unpaid amounts are trimmed text. Each is parsed only
					// if non-blank, so a blank one is drawn as an empty box.
					string sPaidAmt = StringLib.DicTryGetValue(ref dicDocInfo, "paid_amt").Trim();
					string sUnpaidAmt = StringLib.DicTryGetValue(ref dicDocInfo, "unpaid_amt").Trim();

					long nPayableAmt = 0;
					long nPaidAmt = 0;
					long nUnpaidAmt = 0;

					if (sPayableAmt != String.Empty)
					{
						nPayableAmt = long.Parse(sPayableAmt);
					}
					if (sPaidAmt != String.Empty)
					{
						nPaidAmt = long.Parse(sPaidAmt);
					}
					if (sUnpaidAmt != String.Empty)
					{
						nUnpaidAmt = long.Parse(sUnpaidAmt);
					}

					// Non-blank values are reformatted with grouping and the minus sign.
					// Non-numeric text would have thrown in long.Parse above.
					gfxAddBg.DrawString(sPayableAmt != String.Empty ? nPayableAmt.ToString("#,##0").Replace("-", "−") : sPayableAmt, detailItemFont, stringColor, recAmtTaxableOfPrev, strFormatRight);
					gfxAddBg.DrawString(sPaidAmt != String.Empty ? nPaidAmt.ToString("#,##0").Replace("-", "−") : sPaidAmt, detailItemFont, stringColor, recAmtPaidOfPrev, strFormatRight);
					gfxAddBg.DrawString(sUnpaidAmt != String.Empty ? nUnpaidAmt.ToString("#,##0").Replace("-", "−") : sUnpaidAmt, detailItemFont, stringColor, recAmtPaidBalance, strFormatRight);
				}

				// Save the stream
				ms = new MemoryStream();
				// A fresh stream replaces the caller's through ref, and the finished canvas is
				// encoded as PNG. An exception earlier in the method leaves ms untouched.
				imgAddBg.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				ms.Flush();

				// Stores the canvas size as text. The height is the template height plus 5.
				img_width = imgAddBg.Width.ToString();
				img_height = imgAddBg.Height.ToString();
			}
			catch { }
			finally
			{
				// Disposes every bitmap and graphics object that got created, on both the success
				// and the failure path.
				if (imgForm != null)
				{
					imgForm.Dispose();
				}
				if (imgStamp != null)
				{
					imgStamp.Dispose();
				}
				if (imgAddBg != null)
				{
					imgAddBg.Dispose();
				}
				if (imgAdd != null)
				{
					imgAdd.Dispose();
				}
				if (gfxForm != null)
				{
					gfxForm.Dispose();
				}
				if (gfxAddBg != null)
				{
					gfxAddBg.Dispose();
				}
			}
      }

	  /// <summary>
	  /// Overload without sPrint. It forwards an empty string, so every status overlay can still be
	  /// chosen.
	  /// </summary>
	  public void MakeBillImg(
			Dictionary<string, string> dicDocInfo,
			List<Dictionary<string, string>> lstItemList,
			Dictionary<string, string> dicSenderInfo,
			string sStamp,
			string sColor
			)
	  {
		  this.MakeBillImg(
			dicDocInfo
			, lstItemList
			, dicSenderInfo
			, sStamp
			, sColor
			, ""
		  );
	  }
	  public void MakeBillImg(
			Dictionary<string, string> dicDocInfo,
			List<Dictionary<string, string>> lstItemList,
			Dictionary<string, string> dicSenderInfo,
			string sStamp,
			string sColor, // B/W : 흑백
			string sPrint // 1: 거래명세서 버튼일 경우 이미지에 [반려][접수] 등을 나타내는 스탬프같은 이미지를 출력할 지 안할지 결정함
			)
	  {
		  // Same response setup as MakeDetailImg, with caching disabled so a new image is produced
		  // on each request.
		  HttpContext.Current.Response.ContentType = "image/png";

		  // 2012.08 이후 bill window 팝업으로 이미지 사라짐
		  HttpContext.Current.Response.Cache.SetNoStore();
		  HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
		  HttpContext.Current.Response.Cache.SetExpires(DateTime.Now);
		  HttpContext.Current.Response.Cache.SetValidUntilExpires(false);

		  HttpContext.Current.Response.ContentType = "image/png";
		  
		  MemoryStream ms = new MemoryStream();
		  
		  try
		  {
				// _MakeBillImg receives the stream by ref, so the write and dispose below act on
				// whatever stream it leaves in ms.
				this._MakeBillImg(
					dicDocInfo
					, lstItemList
					, dicSenderInfo
					, sStamp
					, sColor
					, sPrint
					, ref ms 
				);

				// Writes the stream's buffer as the response body. An exception here or in
				// rendering is caught and ignored.
				HttpContext.Current.Response.BinaryWrite(ms.GetBuffer());

		  }
		  catch { }
		  finally
		  {
				// Closes and disposes the stream currently held in ms, also after a failure.
				ms.Close();
				ms.Dispose();
		  }
	  }
	}
}
