using System;
using System.Collections.Generic;
using System.Text;

namespace DRABETRO.CommonLibrary
{
    public static class StringLib
    {
        /// <summary>
        /// 정수 텍스트를 소수가 포함된 실수(decimal) 형식으로 간주할 때 소수점 이하 자릿수를 반환합니다.
        /// </summary>
        /// <param name="strDecimal">소수가 포함된 실수(decimal) 형식으로 간주할 텍스트</param>
        /// <returns>텍스트를 소수가 포함된 실수(decimal) 형식으로 간주할 때 소수점 이하 자릿수</returns>
        public static int GetDecimalPlaceCount(string strDecimal)
        {
            int decCnt;
            // A null input throws NullReferenceException here.
            strDecimal = strDecimal.Trim();

            // 현재 설정된 문화에 의한 소수점 기호 반환
            string sepChar = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            // The separator comes from the current culture. For example, "12.345" gives 3 where it
            // is ".", and 0 where it is ",". Every char after the separator is counted, digit or
            // not.
            int decIdx = strDecimal.IndexOf(sepChar);

            // 소수점 기호가 없으면 소수점 이하 자릿수는 0
            if (decIdx == -1)
            {
                decCnt = 0;
            }
            else
            {
                decCnt = strDecimal.Length - (decIdx + sepChar.Length);
            }

            return decCnt;
        }

        /// <summary>
        /// 공통으로 사용하는 인코딩 반환 메서드    
        /// </summary>
        /// <returns>기본 인코딩(UNICODE)</returns>
        public static System.Text.Encoding GetEncoding()
        {
            // An empty name falls to the default branch, which is UTF-16 little-endian.
            return GetEncoding("");
        }

        /// <summary>
        /// 지정한 인코딩 문자열 타입에 맞는 인코딩 반환 메서드
        /// </summary>
        /// <param name="encoding">인코딩 문자열</param>
        /// <returns>지정한 인코딩</returns>
        public static System.Text.Encoding GetEncoding(string encoding)
        {
            Encoding oEncoding;

            // switch 문의 값으로 문자열을 받는 경우 문자열은 상수로 정의한 것만 지원됨
            switch (encoding)
            {
                // Names must match exactly, including case. "utf-8", null and unknown names all
                // fall back to UTF-16 without an error.
                case "UNICODE":
                    oEncoding = new UnicodeEncoding();
                    break;
                case "ASCII":
                    oEncoding = new ASCIIEncoding();
                    break;
                case "UTF-7":
                    oEncoding = new UTF7Encoding();
                    break;
                case "UTF-8":
                    oEncoding = new UTF8Encoding();
                    break;
                // Encoding.Default is the system ANSI code page, so the result depends on the
                // machine.
                case "SYSTEMDEFAULT":
                    oEncoding = System.Text.Encoding.Default;
                    break;
                default:
                    oEncoding = new UnicodeEncoding();
                    break;
            }

            return oEncoding;
        }

        /// <summary>
        /// 문자열을 정수로 변환할 수 있는지 반환합니다.
        /// </summary>
        /// <param name="testString">정수형으로 변환 할 수 있는지 테스트 할 문자열</param>
        /// <returns>문자열을 정수로 변환 할 수 있는지 여부</returns>
        public static bool IsParsableToInt(this string testString)
        {
            int valInt;
            // Parsing uses the current culture and allows surrounding spaces and a sign. A null
            // input gives false.
            return Int32.TryParse(testString, out valInt);
        }

        /// <summary>
        /// 문자열을 불리언으로 변환할 수 있는지 반환합니다.
        /// </summary>
        /// <param name="testString">불리언으로 변환 할 수 있는지 테스트 할 문자열</param>
        /// <returns>문자열을 불리언으로 변환 할 수 있는지 여부</returns>
        public static bool IsParsableToBool(this string testString)
        {
            bool valBool;
            // Only "True" or "False" are accepted, in any case and with surrounding spaces; "1"
            // gives false.
            return Boolean.TryParse(testString, out valBool);
        }

        /// <summary>
        /// 문자열을 바이트 배열으로 변환하여 반환합니다.
        /// </summary>
        /// <param name="inputString">바이트 배열으로 변환할 문자열</param>
        /// <param name="encoding">인코딩할 인코딩</param>
        /// <returns>문자열을 변환한 바이트 배열</returns>
        public static byte[] ConvertStringToByteArray(string inputString, System.Text.Encoding encoding)
        {
            // 입력 문자열이 없으면 예외 throw
            if (string.IsNullOrEmpty(inputString))
            {
                // This overload rejects an empty string. The string-named overloads below accept
                // "" (returning an empty array) and do not wrap exceptions.
                throw new ArgumentNullException("inputString");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // 메서드의 반환 값은 블록의 마지막에
            byte[] rtnByteArray = null;

            try
            {
                rtnByteArray = encoding.GetBytes(inputString);
            }
            catch (ArgumentNullException ex)
            {
                // 인수가 유효하지 않을 경우 예외 throw
                throw new CommonLibraryException("문자열을 바이트 배열로 변환하는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 오류가 발생 했습니다.", ex);
            }
            catch (EncoderFallbackException ex)
            {
                // 인코더 대체(fallback) 작업에 실패할 경우 예외 throw 합니다.
                throw new CommonLibraryException("문자열을 바이트 배열로 변환하는 도중 인코더 대체(fallback) 작업이 실패하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                // 이 외 알 수 없는 모든 예외 발생 시 예외 throw
                throw new CommonLibraryException("문자열을 바이트 배열로 변환하는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            return rtnByteArray;
        }
        /// <summary>
        /// Uses UTF-16, so "A" becomes the bytes 65, 0; Base64Encode(string) therefore turns "A"
        /// into "QQA=".
        /// </summary>
        public static byte[] ConvertStringToByteArray(string s)
        {
            return ConvertStringToByteArray(s, "UNICODE");
        }
        /// <summary>
        /// The encoding is looked up by name through GetEncoding, so an unknown name silently gives
        /// UTF-16.
        /// </summary>
        public static byte[] ConvertStringToByteArray(string s, string encoding)
        {
            Encoding oEncoding = GetEncoding(encoding);

            return oEncoding.GetBytes(s);
        }

        /// <summary>
        /// 바이트 배열을 문자열로 변환하여 반환합니다.
        /// </summary>
        /// <param name="strByte">문자열로 변환할 바이트 배열</param>
        /// <returns>바이트 배열을 변환한 문자열</returns>
        public static string ConvertByteArrayToString(byte[] strByte)
        {
            return ConvertByteArrayToString(strByte, "UNICODE");
        }
        /// <summary>
        /// 바이트 배열을 문자열로 변환하여 반환합니다.
        /// </summary>
        /// <param name="strByte">문자열로 변환할 바이트 배열</param>
        /// <param name="encoding">변환에 사용할 인코딩 문자열</param>
        /// <returns>바이트 배열을 변환한 문자열</returns>
        public static string ConvertByteArrayToString(byte[] strByte, string encoding)
        {
            Encoding oEncoding = GetEncoding(encoding);

            return oEncoding.GetString(strByte);
        }

        /// <summary>
        /// 지정한 문자열을 Base64 방식으로 인코딩 하여 반환합니다.
        /// </summary>
        /// <param name="s">인코딩할 문자열</param>
        /// <returns>Base64 방식으로 인코딩 한 문자열</returns>
        public static string Base64Encode(string s)
        {
            return Base64Encode(ConvertStringToByteArray(s));
        }
        /// <summary>
        /// 지정한 문자열을 지정한 인코딩으로 Base64 방식으로 인코딩 하여 반환합니다.
        /// </summary>
        /// <param name="s">인코딩할 문자열</param>
        /// <param name="encoding">인코딩</param>
        /// <returns>Base64 방식으로 인코딩 한 문자열</returns>
        public static string Base64Encode(string s, string encoding)
        {
            return Base64Encode(ConvertStringToByteArray(s, encoding));
        }
        /// <summary>
        /// 지정한 바이트 배열을 Base64 방식으로 인코딩 하여 반환합니다.
        /// </summary>
        /// <param name="strByte">인코딩할 바이트 배열</param>
        /// <returns>Base64 방식으로 인코딩 한 문자열</returns>
        public static string Base64Encode(byte[] strByte)
        {
            return Convert.ToBase64String(strByte);
        }

        /// <summary>
        /// 지정한 문자열을 Base64 형식으로 디코딩 하여 반환합니다(지원되지 않는 인코딩이나 문자는 기본 인코딩인 UNICODE 방식으로 변환됩니다)
        /// </summary>
        /// <param name="s">디코딩할 문자열</param>
        /// <returns>Base64 형식으로 디코딩 한 문자열</returns>
        public static string Base64Decode(string s)
        {
            byte[] buffData = Convert.FromBase64String(s);

            // Text must be decoded with the same encoding used to encode it; decoding UTF-8 bytes
            // as UTF-16 garbles the text.
            return Base64Decode(buffData, "");
        }
        /// <summary>
        /// 지정한 문자열을 지정한 인코딩 형식으로  Base64 형식으로 디코딩 하여 반환합니다.
        /// </summary>
        /// <param name="s">디코딩할 문자열</param>
        /// <param name="encoding">인코딩</param>
        /// <returns>Base64 형식으로 디코딩 한 문자열</returns>
        public static string Base64Decode(string s, string encoding)
        {
            byte[] buffData = Convert.FromBase64String(s);

            return Base64Decode(buffData, encoding);
        }
        /// <summary>
        /// 지정한 바이트 배열을 Base64 형식으로 디코딩 하여 반환합니다(지원되지 않는 인코딩이나 문자는 기본 인코딩인 UNICODE 방식으로 변환됩니다)
        /// </summary>
        /// <param name="strByte">디코딩할 바이트 배열</param>
        /// <returns>Base64 형식으로 디코딩 한 문자열</returns>
        public static string Base64Decode(byte[] strByte)
        {
            return Base64Decode(strByte, "");
        }
        /// <summary>
        /// 지정한 바이트 배열을 지정한 인코딩 형식으로 Base64 형식으로 디코딩 하여 반환합니다.
        /// </summary>
        /// <param name="strByte">디코딩할 바이트 배열</param>
        /// <param name="encoding">인코딩</param>
        /// <returns>Base64 형식으로 디코딩 한 문자열</returns>
        public static string Base64Decode(byte[] strByte, string encoding)
        {
            // The bytes are taken as already decoded from Base64; this only turns them into text
            // with the named encoding.
            return ConvertByteArrayToString(strByte, encoding);
        }

        /// <summary>
        /// Base64 에서 디코딩하여 바이트 배열을 반환합니다.
        /// </summary>
        /// <param name="s">Base64 형식의 디코딩할 문자열</param>
        /// <returns>디코딩한 바이트 배열</returns>
        public static byte[] Base64DecodeToByteArray(string s)
        {
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// 문자열 중 HTML 인식에 문제가 되는 문자(쿼테이션, &amp;, A 태그 등)를 체크하여 반환 함(대상 문자열: '&amp;', '&lt;', '&gt;')
        /// </summary>
        /// <param name="sInput">대상 문자열</param>
        /// <returns>문제될 수 있는 문자를 replace 한 문자열</returns>
        public static string HtmlSpecialChars(string sInput)
        {
            // & must be replaced first; otherwise the & in "&lt;" would be escaped again to
            // "&amp;lt;". Quotes are not escaped.
            string rtnString = sInput.Replace("&", "&amp;");
            rtnString = rtnString.Replace("<", "&lt;");
            rtnString = rtnString.Replace(">", "&gt;");

            return rtnString;
        }
        public static string HtmlSpecialChars2(string sInput)
        {
            // &amp; is decoded first, so "&amp;lt;" ends as "<" and not as "&lt;".
            string rtnString = sInput.Replace("&amp;", "&");
            rtnString = rtnString.Replace("&lt;", "<");
            rtnString = rtnString.Replace("&gt;", ">");

            return rtnString;
        }
        /// <summary>
        /// 문자열 중 `'`를 `''`로 처리하여 반환함
        /// </summary>
        /// <param name="sInput">대상 문자열</param>
        /// <returns>replace한 문자열</returns>
        public static string AddQuotation(this string sInput)
        {
            // Null is handled as an empty string.
            if (sInput == null)
                sInput = "";

            // Doubling each single quote keeps it literal inside a SQL string literal; for
            // example, O'Neil becomes O''Neil.
            string rtnString = sInput.Replace("'", "''");

            return rtnString;
        }
        /// <summary>
        /// 통화 문자열(3자리마다 콤마를 추가)을 반환합니다.
        /// </summary>
        /// <param name="sStr">대상 문자열</param>
        /// <returns>대상 문자열을 통화 문자열 형식으로 replace 한 문자열</returns>
        public static string InsertComma(string sStr)
        {
            string rtnString = "";
            string rtnDecimalPart = "";
            string rtnInterPart = "";

            // Only "." is treated as the decimal point, whatever the culture.
            if (sStr.IndexOf(".") >= 0)
            {
                rtnDecimalPart = sStr.Substring(sStr.IndexOf(".") + 1);
                rtnInterPart = sStr.Substring(0, sStr.IndexOf("."));
            }
            else
            {
                rtnInterPart = sStr;
            }

            if (rtnInterPart.Trim() == string.Empty)
            {
                rtnString = string.Empty;
            }
            else
            {
                // long.Parse allows a sign but throws FormatException for other non-digits;
                // "-1234" gives "-1,234". The group separator comes from the current culture.
                rtnString = (long.Parse(rtnInterPart.Trim())).ToString("#,##0");
            }

            // A fraction of exactly "00" is dropped: "1000.00" gives "1,000", but "1000.0" keeps
            // ".0". The fraction is kept as written and is never rounded.
            if (rtnDecimalPart.Trim() != "" && rtnDecimalPart.Trim() != "00")
            {
                rtnString = rtnString + "." + rtnDecimalPart;
            }

            return rtnString;
        }

        /// <summary>
        /// Dictionary 개체에서 키 값 할당 시 키가 없으면 "" 반환, 있으면 구해서 반환(오류 발생 문제 해결)
        /// </summary>
        /// <param name="dic">문자열 Dictionary 개체</param>
        /// <param name="key">Dictionary 키 값</param>
        /// <returns>Dictionary 값</returns>
        public static string DicTryGetValue(ref Dictionary<string, string> dic, string key)
        {
            string rtnVal = string.Empty;

            // A missing key gives ""; a key stored with a null value gives null. A null dictionary
            // throws NullReferenceException.
            if (dic.ContainsKey(key))
            {
                dic.TryGetValue(key, out rtnVal);
            }

            return rtnVal;
        }
    }
}
