/*
 * Checks the server's document images, stamp handling and the recipient's PDF view end to end over
 * HTTP. A tax-bill form posted to _document.aspx either issues a document (INSERT), whose access
 * key then drives DocImg.aspx and ViewDocument1.aspx, or renders a temporary image (GETIMG) that
 * DELIMG later removes. Rendered PNGs are downloaded into Bitmaps and judged by their size and by
 * scanning pixels for dark ink or strong red. A stamp must be uploaded through UploadStamp before
 * the bill that shows it is issued, because the id read back by GETSTAMPID is what the issue step
 * passes on. The PDF check parses the first page with iTextSharp and turns glyph codes back into
 * text through each font's ToUnicode table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// 문서 이미지(DocImg), 미리보기 임시 이미지(GETIMG/DELIMG), 인감(_stamp, e-stamp), 수신자 보기 PDF(ViewDocument1).
    /// </summary>
    public class ImageTests
    {
        // 공급받는자 상호 등 세금계산서 한 장 (doc__* / item__*)
        private static string[] TaxBill(Contract c, string mode)
        {
            // Returns a flat name, value, name, value array for Site.Post. The supply amount 10000
            // plus tax 1000 gives the total 11000, and the single item row repeats those amounts.
            // Because the fields stay in pairs, a caller can change a value by finding its name
            // and writing the slot after it.
            return new[] { "mode", mode, "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "mng_id", "admin" + c.SinchNo,
                "doc__doc_gubn", "1", "doc__surtax_gubn", "1", "doc__ask_gubn", "1", "doc__stamp_id", "0", "doc__dp_date", "2024.05.01",
                "doc__firm_name", "받는상사", "doc__regist_no", "2208162517", "doc__owner_name", "이사장",
                "doc__provider_firm_name", "보내는상사", "doc__provider_regist_no", c.SaupNo,
                "doc__mng_selgubn", "1", "doc__mng_name", "박담당", "doc__mng_tel", "02-123-4567", "doc__mng_email", "r@example.com",
                "doc__svc_amt", "10000", "doc__tax_amt", "1000", "doc__tot_amt", "11000",
                "item__month[]", "05", "item__day[]", "01", "item__item[]", "사과", "item__detail[]", "box", "item__quantity[]", "1",
                "item__price[]", "10000", "item__svc_amt[]", "10000", "item__tax_amt[]", "1000", "item__rmk[]", "" };
        }

        private static string IssueTaxBill(Contract c, string stampId = "0")
        {
            // Every name sits at an even index and its value at the next one, so overwriting the
            // slot after doc__stamp_id swaps in the stamp id without disturbing the pairs.
            string[] fields = TaxBill(c, "INSERT");
            fields[Array.IndexOf(fields, "doc__stamp_id") + 1] = stampId;
            // Expect throws unless RET is OK, so a rejected INSERT fails here rather than later at
            // the image request.
            string dockey = Site.Post("_document.aspx", fields).Expect("OK").Column("dockey");
            // The key built from the contract number, a fixed "0" and the dockey is what the image
            // and viewer pages take as acckey.
            return DRABETRO.AlriLia.ClassLibrary.clsDocument.MakeDocAccKey(c.SinchNo, "0", dockey);
        }

        private static Bitmap GetPng(string url)
        {
            // The whole response is read into memory and decoded by GDI+, so a reply that is not
            // an image makes the Bitmap constructor throw and fails the test.
            using (WebClient client = new WebClient())
                return new Bitmap(new MemoryStream(client.DownloadData(url)));
        }

        /// <summary>rowStep 줄마다 훑어 match 에 맞는 화소가 하나라도 있는지.</summary>
        private static bool AnyPixel(Bitmap bmp, int rowStep, Func<Color, bool> match)
        {
            // Scans every pixel of every rowStep-th row starting at row 0 and stops at the first
            // match; with rowStep 2 on a 100-row image, rows 0, 2, …, 98 are checked. An image
            // with no rows or columns returns false.
            for (int y = 0; y < bmp.Height; y += rowStep)
                for (int x = 0; x < bmp.Width; x++)
                    if (match(bmp.GetPixel(x, y))) return true;
            return false;
        }

        private static bool HasInk(Bitmap bmp)
        {
            // Ink is any pixel whose HSL brightness is below 0.5, so dark text counts and a white
            // background does not. Only every second row is checked.
            return AnyPixel(bmp, 2, p => p.GetBrightness() < 0.5f);
        }

        /// <summary>인감(빨간 GIF)의 화소가 있는지.</summary>
        private static bool HasRed(Bitmap bmp)
        {
            // Pure red (255, 0, 0) passes, while dark or grey pixels fail on R, and white fails on
            // G and B. Unlike HasInk, every row is scanned.
            return AnyPixel(bmp, 1, p => p.R > 200 && p.G < 60 && p.B < 60);
        }

        [Fact]
        public void DocImg_IssuedTaxInvoice_IsFormSizedPngWithTextAndSeal()
        {
            // Each test makes its own contract, so stamps and documents from other tests cannot
            // affect the checks.
            Contract c = Site.NewContract();
            byte[] seal;
            // A 40 by 40 bitmap cleared to red and saved as GIF gives a seal whose pixels pass
            // HasRed once it is drawn on the bill.
            using (Bitmap red = new Bitmap(40, 40))
            using (MemoryStream gif = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                red.Save(gif, System.Drawing.Imaging.ImageFormat.Gif);
                seal = gif.ToArray();
            }
            // Redirects are turned off so that the 302 Found the upload answers with is seen
            // directly instead of being followed.
            using (HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                Assert.Equal(HttpStatusCode.Found, UploadStamp(http, c, seal, "image/gif").StatusCode);
            // GETSTAMPID returns the id of the stamp just uploaded; passing it as doc__stamp_id
            // asks for the seal on the issued bill.
            string acckey = IssueTaxBill(c, Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Expect("OK").Column("stamp_id"));

            // The blank red form is the size reference: the rendered document must keep the form's
            // dimensions, carry dark text and contain red seal pixels.
            using (Bitmap form = GetPng(Site.Url + "Images/BillImg/taxbill_red.png"))
            using (Bitmap bmp = GetPng(Site.Url + "DocImg.aspx?color=red&acckey=" + acckey))
            {
                Assert.Equal(form.Size, bmp.Size);
                Assert.True(HasInk(bmp));
                Assert.True(HasRed(bmp));
            }
        }

        [Fact]
        public void GetImg_WritesServedTempImages_AndDelImgRemovesThem()
        {
            Contract c = Site.NewContract();
            // GETIMG reuses the INSERT field set under another mode, plus an image colour.
            List<string> fields = TaxBill(c, "GETIMG").ToList();
            fields.AddRange(new[] { "doc__img_color", "blue" });
            XmlDocument doc = Site.Post("_document.aspx", fields.ToArray()).Expect("OK");

            // The reply has a ROWS element whose COLUMN children give the file name, the served
            // URL and the pixel size.
            XmlNode row = doc.SelectSingleNode("/ALRILIA/ROWS");
            string name = row.SelectSingleNode("COLUMN[@NAME='img_Name']").InnerText;
            string url = row.SelectSingleNode("COLUMN[@NAME='img_url']").InnerText;
            // The served URL must be the TaxTempImg folder under the site plus the reported file
            // name.
            Assert.Equal(Site.Url + "TaxTempImg/" + name, url);
            using (Bitmap bmp = GetPng(url))
            {
                // Width and height are compared as strings, the server's text against the decoded
                // bitmap's numbers.
                Assert.Equal(row.SelectSingleNode("COLUMN[@NAME='img_width']").InnerText, bmp.Width.ToString());
                Assert.Equal(row.SelectSingleNode("COLUMN[@NAME='img_height']").InnerText, bmp.Height.ToString());
                Assert.True(HasInk(bmp));
            }

            // DELIMG deletes by file_name, so the URL that served the image just now must answer
            // 404 afterwards.
            Site.Post("_document.aspx", "mode", "DELIMG", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "file_name", name).Expect("OK");
            WebException gone = Assert.Throws<WebException>(() => new WebClient().DownloadData(url));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)gone.Response).StatusCode);

            // Without file_name, DELIMG answers FAIL.
            Assert.Equal("FAIL", Site.Post("_document.aspx", "mode", "DELIMG", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Ret());
        }

        private static HttpResponseMessage UploadStamp(HttpClient http, Contract c, byte[] file, string type)
        {
            // Sends the contract's credentials, a gourl and the file part in one multipart form.
            // The server redirects to gourl after a successful upload, which callers check through
            // the 302 Location.
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(c.SinchNo), "sinch_no");
            form.Add(new StringContent(c.SvcKey), "svc_key");
            form.Add(new StringContent(Site.Url + "UploadTest.aspx"), "gourl");
            ByteArrayContent part = new ByteArrayContent(file);
            // The content type is set per call so a non-GIF type can be sent for the refusal case;
            // the part's file name is always stamp.gif.
            part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(type);
            form.Add(part, "stamp", "stamp.gif");
            // .Result blocks until the response arrives; with redirects disabled the caller gets
            // the 302 itself.
            return http.PostAsync(Site.Url + "_stamp.aspx", form).Result;
        }

        [Fact]
        public void Stamp_GifUploadComesBackFromEStamp_NonGifIsRefused_DelStampEmpties()
        {
            Contract c = Site.NewContract();
            // These inline bytes are uploaded as image/gif and must come back byte for byte.
            byte[] gif = Convert.FromBase64String("R0lGODlhAgACAIABAAAAAP///yH5BAEAAAEALAAAAAACAAIAAAICRAoAOw==");
            using (HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage up = UploadStamp(http, c, gif, "image/gif");
                Assert.Equal(HttpStatusCode.Found, up.StatusCode);
                // The Location header must be exactly the gourl sent with the upload.
                Assert.Equal(Site.Url + "UploadTest.aspx", up.Headers.Location.ToString());

                string id = Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Expect("OK").Column("stamp_id");
                // e-stamp.aspx serves the stored stamp by contract number and stamp id, unchanged.
                Assert.Equal(gif, http.GetByteArrayAsync(Site.Url + "e-stamp.aspx?sinch_no=" + c.SinchNo + "&stamp_id=" + id).Result);
                // GETSTAMP returns the same bytes as base64 inside the XML reply.
                Assert.Equal(Convert.ToBase64String(gif), Site.Post("_stamp.aspx", "mode", "GETSTAMP", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "stamp_id", id).Column("stamp_base64"));

                // The refused upload's reply body carries the GIF-only message rather than a
                // redirect.
                HttpResponseMessage refused = UploadStamp(http, c, Encoding.ASCII.GetBytes("not a gif"), "image/png");
                Assert.Contains("GIF 포맷 이미지만 등록 가능합니다.", refused.Content.ReadAsStringAsync().Result);
                // The stamp id is unchanged after the refusal, so a failed upload does not replace
                // the stored stamp.
                Assert.Equal(id, Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Column("stamp_id"));

                Site.Post("_stamp.aspx", "mode", "DELSTAMP", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Expect("OK");
                // After DELSTAMP the stamp_id column is present but empty.
                Assert.Equal("", Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Column("stamp_id"));
            }
        }

        [Fact]
        public void ViewDocument1_PdfButton_PostsBackPdfWithStatusText()
        {
            Contract c = Site.NewContract();
            // Issued with stamp id "0".
            string acckey = IssueTaxBill(c);
            string url = Site.Url + "ViewDocument1.aspx?acckey=" + acckey;

            // The viewer page must reference DocImg.aspx for the document picture.
            string page = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(url);
            Assert.Contains("DocImg.aspx?", page);
            // Collects every hidden input whose name attribute comes before its value, wherever
            // type="hidden" appears in the tag. HtmlDecode undoes entity encoding so the postback
            // sends the page's own values.
            List<KeyValuePair<string, string>> form = Regex.Matches(page, "<input (?=[^>]*type=\"hidden\")[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value))).ToList();
            // Single throws if print_msg1 is missing or appears twice.
            string msg = form.Single(f => f.Key == "print_msg1").Value;
            // This is the status line for a bill that has not yet been filed with the tax service.
            Assert.Equal("* 이 전자세금계산서는 아직 국세청 발행되지 않은 임시 세금계산서 입니다.", msg);
            // Adding btnPlaceHolder=PDF to the hidden fields imitates pressing the PDF button.
            form.Add(new KeyValuePair<string, string>("btnPlaceHolder", "PDF"));

            using (HttpClient http = new HttpClient())
            {
                // The form goes back to the same URL with its acckey query, as a postback would.
                HttpResponseMessage res = http.PostAsync(url, new FormUrlEncodedContent(form)).Result;
                Assert.Equal("application/pdf", res.Content.Headers.ContentType.MediaType);
                byte[] pdf = res.Content.ReadAsByteArrayAsync().Result;
                // The first five bytes must be the PDF header "%PDF-".
                Assert.Equal("%PDF-", Encoding.ASCII.GetString(pdf, 0, 5));
                // 글은 상태 문구(print_msg1)뿐이다: 상호 등 문서 내용은 DocImg 이미지 안에만 그려진다.
                Assert.Equal(msg, PdfText(pdf));
            }
        }

        /// <summary>PDF 첫 쪽의 글 (Identity-H 글꼴의 ToUnicode 로 풀어서).</summary>
        private static string PdfText(byte[] pdf)
        {
            // Builds a glyph-code-to-character map from every font on page 1, then reads page 1's
            // string tokens as two-byte codes through that map.
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdf);
            Dictionary<int, char> map = new Dictionary<int, char>();
            // The page's Resources/Font dictionary lists every font the page uses.
            iTextSharp.text.pdf.PdfDictionary fonts = reader.GetPageN(1).GetAsDict(iTextSharp.text.pdf.PdfName.Resources).GetAsDict(iTextSharp.text.pdf.PdfName.Font);
            foreach (iTextSharp.text.pdf.PdfName key in fonts.Keys)
            {
                iTextSharp.text.pdf.PdfDictionary font = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(fonts.Get(key));
                iTextSharp.text.pdf.PrStream cmap = (iTextSharp.text.pdf.PrStream)iTextSharp.text.pdf.PdfReader.GetPdfObject(font.Get(iTextSharp.text.pdf.PdfName.Tounicode));
                // Only bfrange entries of three four-digit hex codes are read; each code from
                // start to end maps to dest plus its offset. For example, <0003><0005><0041> maps
                // 3 to 'A', 4 to 'B' and 5 to 'C'.
                foreach (Match m in Regex.Matches(Encoding.ASCII.GetString(iTextSharp.text.pdf.PdfReader.GetStreamBytes(cmap)), "<([0-9a-fA-F]{4})><([0-9a-fA-F]{4})><([0-9a-fA-F]{4})>"))
                    for (int g = Convert.ToInt32(m.Groups[1].Value, 16); g <= Convert.ToInt32(m.Groups[2].Value, 16); g++)
                        map[g] = (char)(Convert.ToInt32(m.Groups[3].Value, 16) + g - Convert.ToInt32(m.Groups[1].Value, 16));
            }

            StringBuilder text = new StringBuilder();
            // The tokeniser walks the raw content stream of page 1, and only string operands are
            // used.
            iTextSharp.text.pdf.PrTokeniser tokens = new iTextSharp.text.pdf.PrTokeniser(reader.GetPageContent(1));
            while (tokens.NextToken())
                if (tokens.TokenType == iTextSharp.text.pdf.PrTokeniser.TK_STRING)
                {
                    // Code page 28591 (Latin-1) turns each character of the token back into
                    // exactly one byte, recovering the raw code bytes.
                    byte[] b = Encoding.GetEncoding(28591).GetBytes(tokens.StringValue);
                    // Bytes are paired big-endian: 0x00 then 0x03 gives code 3. An odd trailing
                    // byte is ignored.
                    for (int i = 0; i + 1 < b.Length; i += 2)
                        text.Append(map[(b[i] << 8) | b[i + 1]]);
                }
            return text.ToString();
        }
    }
}
