using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

using System.Collections.Specialized;

namespace DRABETRO.CommonLibrary.WebAppWrapper
{
    /// <summary>
    /// 웹 응용 프로그램에 접속할 때 이를 중계 하는 역할을 수행 합니다.
    /// </summary>
    public class WebAppWrapper
    {
        /// <summary>
        /// 웹 응용 프로그램의 URL 입니다. (get only)
        /// </summary>
        protected Uri WebAppUrl { get; private set; }

        /// <summary>
        /// 사용자 신원 확인을 위한 자격정보 입니다. (get only)
        /// </summary>
        protected NetworkCredential Credential { get; private set; }

        /// <summary>
        /// 클래스 인스턴스를 생성 합니다.
        /// </summary>
        /// <param name="webAppUrl">웹 응용 프로그램의 URL</param>
        public WebAppWrapper(String webAppUrl)
        {
            // An empty string is also reported as ArgumentNullException, not ArgumentException.
            if (String.IsNullOrEmpty(webAppUrl))
            {
                throw new ArgumentNullException("webAppUrl");
            }

            try
            {
                // A relative or malformed string fails here with UriFormatException, which is
                // rewrapped below.
                this.WebAppUrl = new Uri(webAppUrl);
            }
            catch (UriFormatException ex)
            {
                throw new CommonLibraryException("웹 응용프로그램 래퍼 인스턴스를 초기화 하는 도중 잘못 된 URI 값이 감지되는 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("웹 응용프로그램 래퍼 인스턴스를 초기화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
        }

        /// <summary>
        /// 클래스 인스턴스를 생성 합니다.
        /// </summary>
        /// <param name="webAppUrl">웹 응용 프로그램의 URL</param>
        /// <param name="credential">사용자 신원 확인을 위한 자격정보</param>
        public WebAppWrapper(String webAppUrl, NetworkCredential credential)
        {
            if (String.IsNullOrEmpty(webAppUrl))
            {
                throw new ArgumentNullException("webAppUrl");
            }

            // Both arguments are checked before the URL is parsed, so a missing argument is
            // reported ahead of a bad URL format.
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            try
            {
                this.WebAppUrl = new Uri(webAppUrl);
                this.Credential = credential;
            }
            catch (UriFormatException ex)
            {
                throw new CommonLibraryException("웹 응용프로그램 래퍼 인스턴스를 초기화 하는 도중 잘못 된 URI 값이 감지되는 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("웹 응용프로그램 래퍼 인스턴스를 초기화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
        }

        /// <summary>
        /// 웹 응용 프로그램의 지정된 웹 페이지로 HTTP Request 를 수행 하고, 그 응답을 WebResponse 로 리턴 합니다.
        /// </summary>
        /// <param name="reqPageName">웹 응용 프로그램 URL 이후부터 웹 페이지 이름까지 확장 URL</param>
        /// <param name="reqMethod">GET / POST</param>
        /// <param name="reqContentType">컨텐츠 타입</param>
        /// <param name="reqParams">POST 전송 파라미터</param>
        /// <returns>응답</returns>
        protected WebResponse RequestPage(String reqPageName, String reqMethod, String reqContentType, NameValueCollection reqParams)
        {
            WebResponse webResp = null;

            try
            {
                Uri reqUri = new Uri(this.WebAppUrl.ToString() + reqPageName);
                // Credential is null when the single-argument constructor was used.
                webResp = HttpLib.Request(reqUri, reqMethod, reqContentType, this.Credential, reqParams);
            }
            catch (ArgumentNullException ex)
            {
                // ArgumentNullException derives from ArgumentException, so this catch has to stay
                // before the next one. All three catches wrap the same way, so callers only ever
                // see CommonLibraryException with the original exception inside it.
                throw new CommonLibraryException("페이지를 지정해서 HTTP 요청을 하고 그 응답을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("페이지를 지정해서 HTTP 요청을 하고 그 응답을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("페이지를 지정해서 HTTP 요청을 하고 그 응답을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return webResp;
        }
    }
}
