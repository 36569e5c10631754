using System;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// HTTP 관련 함수들을 모아놓은 클래스입니다.
    /// </summary>
    public static class HttpLib
    {
        #region 클래스 내에서 사용할 상수 정의 - 서브클래스 WebRequestContentTypes

        /// <summary>
        /// 웹 요청의 Content-Type 으로 사용할 수 있는 문자열 상수들을 정의한 서브클래스입니다.
        /// </summary>
        public static class WebRequestContentTypes
        {
            /// <summary>
            /// 요청의 Content-Type 을 application/x-www-form-urlencoded 로 사용할 때 쓰는 상수
            /// </summary>
            public const string WebFormUrlencoded = "application/x-www-form-urlencoded";
        }

        #endregion

        /// <summary>
        /// HTTP 로 웹 요청을 수행하는 함수입니다.
        /// </summary>
        /// <param name="requestUrl">요청할 URL</param>
        /// <param name="requestMethod">요청의 HTTP 메서드(POST/GET 등)</param>
        /// <param name="requestContentType">요청의 Content-Type(application/x-www-form-urlencoded 등)</param>
        /// <param name="credential">인증이 필요한 경우 인증 정보(보통 null)</param>
        /// <param name="requestParams">요청과 함께 전송할 정보. HTML 폼으로 보내려는 요청일 경우 Content-Type 이 application/x-www-form-urlencoded 이면서 요청을 POST 로 보내는 경우 이 매개변수 사용</param>
        /// <returns>요청의 응답</returns>
        public static WebResponse Request(Uri requestUrl, string requestMethod, string requestContentType, NetworkCredential credential, NameValueCollection requestParams)
        {
            // 요청할 URL 가 유효하지 않은 경우 예외 throw
            if (requestUrl == null)
            {
                throw new ArgumentNullException("requestUrl");
            }
            else if (!requestUrl.IsWellFormedOriginalString())
            {
                // The URL must be written in escaped form; for example, one that contains a raw
                // space fails this check.
                throw new ArgumentException("요청 URL 의 형식에 문제가 있습니다.");
            }
            else if (string.IsNullOrEmpty(requestMethod))
            {
                throw new ArgumentNullException("requestMethod");
            }
            else if (string.IsNullOrEmpty(requestContentType))
            {
                throw new ArgumentNullException("requestContentType");
            }

            // 요청과 함께 전송할 정보가 NULL 인 경우 초기화
            if (requestParams == null)
            {
                // A null collection is handled as an empty one, so the body is empty.
                requestParams = new NameValueCollection();
            }

            // 웹 응답 인스턴스를 초기화하고 반환을 문제가 없을 때 마지막에 수행하기 위해 블록 밖에서 초기화
            WebResponse response = null;

            try
            {
                // 인터넷 요청 객체
                WebRequest request = WebRequest.Create(requestUrl);

                // 방식 설정
                request.Method = requestMethod;
                request.ContentType = requestContentType;

                // 요청의 인증이 필요한 경우 인증 정보 기입
                if (credential != null)
                {
                    request.Credentials = credential;
                }

                // 파라미터를 "파라미터1=값1&파라미터=값2" 형식으로 string 변수에 저장
                string strParams;

                // For GET and HEAD the string built here is never sent: no body is written, and
                // the URL is not extended.
                if (requestParams.Count == 0)
                {
                    // 파라미터가 없을 경우 빈 문자열
                    strParams = string.Empty;
                }
                else
                {
                    // 정보 컬렉션의 각 요소를 순환하면서 필요한 파라미터 누적
                    List<string> tempList = new List<string>();

                    // Only values are URL-encoded; keys are sent as they are. A key with several
                    // values gets them joined by commas. For example, {a: "1 2", b: "x"} gives
                    // "a=1+2&b=x". The bytes come from Encoding.Default, so any non-ASCII key
                    // depends on the system code page.
                    foreach (string key in requestParams.Keys)
                    {
                        // 파라미터 항목과 UrlEncode 한 파라미터 값을 합침
                        tempList.Add(key + "=" + HttpUtility.UrlEncode(requestParams[key]));
                    }

                    // 지금까지 누적된 파라미터를 & 문자로 연결하여 String으로 반환
                    strParams = String.Join("&", tempList.ToArray());
                }

                // 요청을 보낼 파라미터 문자열 변경
                byte[] bufParams = Encoding.Default.GetBytes(strParams);

                // 본문을 보낼 수 없는 GET/HEAD 요청은 본문을 기입하지 않음
                if (!string.Equals(requestMethod, "GET", StringComparison.OrdinalIgnoreCase) && !string.Equals(requestMethod, "HEAD", StringComparison.OrdinalIgnoreCase))
                {
                    // 파라미터 길이 입력
                    request.ContentLength = bufParams.Length;

                    // ContentLength must be set before GetRequestStream, and the stream must be
                    // closed before GetResponse.
                    BinaryWriter streamData = new BinaryWriter(request.GetRequestStream());
                    streamData.Write(bufParams, 0, bufParams.Length);
                    streamData.Close();
                }

                // 최종적으로 요청에 대한 응답을 얻어서 반환함
                response = request.GetResponse();
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("HTTP 요청을 수행하고 그 응답을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            // The caller owns the response and must close it; GetStringFromResponse closes it
            // after reading.
            return response;
        }

        /// <summary>
        /// 웹 서버 응답으로부터 Html 응답 문서를 문자열로 가져옵니다.
        /// </summary>
        /// <param name="response">웹 응답</param>
        /// <returns>Html 응답 문서</returns>
        public static string GetStringFromResponse(WebResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            string rtnResponseString = null;

            try
            {
                // The body is read as UTF-8 (or as a BOM found in the stream), and the charset in
                // the response header is not used. After a successful read the response is closed
                // and cannot be read again.
                StreamReader reader = new StreamReader(response.GetResponseStream());
                rtnResponseString = reader.ReadToEnd();
                response.Close();
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("웹 응답으로부터 문자열을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return rtnResponseString;
        }

        /// <summary>
        /// 웹 서버 응답으로부터 XML 응답을 XML 문서 개체로 가져옵니다.
        /// </summary>
        /// <param name="response">웹 응답</param>
        /// <returns>XML 응답 문서 개체</returns>
        public static XDocument GetXmlFromResponse(WebResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // 메서드의 반환 값은 블록의 마지막에
            XDocument rtnDoc = null;

            try
            {
                // A CommonLibraryException from GetStringFromResponse is wrapped again here, the
                // same as a parse error from XDocument.Parse.
                string xmlString = GetStringFromResponse(response);

                rtnDoc = XDocument.Parse(xmlString);
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("웹 응답으로부터 XML 문서를 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return rtnDoc;
        }
    }
}
