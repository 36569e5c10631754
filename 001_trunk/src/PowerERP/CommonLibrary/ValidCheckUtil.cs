/*
 * Format checks for strings; each builds a Regex and returns whether the input matches, and the
 * citizen-number check adds a weighted checksum. The methods share no state and do not call each
 * other. Several wrap unexpected exceptions in CommonLibraryException, and the IP check rejects
 * null or empty input with ArgumentNullException before matching.
 */
using System;
using System.Text.RegularExpressions;

namespace DRABETRO.CommonLibrary
{
    public class ValidCheckUtil
    {
        public static bool ValidEmail(string sEmail)
        {
            Regex re = new Regex(@"^[_a-z0-9-]+(.[_a-z0-9-]+)*@[a-z0-9-]+([.][a-z0-9]+)+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            return (re.IsMatch(sEmail));
        }

        public static bool ValidHomepage(string sHomepage)
        {
            Regex re = new Regex(@"(http|https|ftp|telnet|news)://([a-z0-9_-]+.[][a-z0-9:;&#@=_~%?/.,+-]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            return (re.IsMatch(sHomepage));
        }

        /// <summary>
        /// Needs exactly one dash separating six digits from seven. The first twelve digits are
        /// weighted 2 to 9 and then 2 to 5, and the last digit must equal (11 - sum mod 11) mod 10.
        /// For 123456-123456x the sum is 206; 206 mod 11 is 8 and 11 - 8 is 3, so only a final 3
        /// passes. The mod 10 maps results of 10 and 11 to 0 and 1.
        /// </summary>
        public static bool ValidCitizenNo(string sCitizenNo)
        {
            Regex reSep = new Regex(@"-");
            string[] arrStr = reSep.Split(sCitizenNo);

            if (arrStr.Length != 2)
            {
                return false;
            }

            if (arrStr[0].Length != 6 || arrStr[1].Length != 7)
            {
                return false;
            }

            // \D matches any non-digit, so a part passes only when it is all digits.
            Regex reInt = new Regex(@"\D");
            if (reInt.IsMatch(arrStr[0]) || reInt.IsMatch(arrStr[1]))
            {
                return false;
            }

            char[] a = arrStr[0].ToCharArray();
            char[] b = arrStr[1].ToCharArray();

            int a0 = int.Parse(a.GetValue(0).ToString());
            int a1 = int.Parse(a.GetValue(1).ToString());
            int a2 = int.Parse(a.GetValue(2).ToString());
            int a3 = int.Parse(a.GetValue(3).ToString());
            int a4 = int.Parse(a.GetValue(4).ToString());
            int a5 = int.Parse(a.GetValue(5).ToString());

            int b0 = int.Parse(b.GetValue(0).ToString());
            int b1 = int.Parse(b.GetValue(1).ToString());
            int b2 = int.Parse(b.GetValue(2).ToString());
            int b3 = int.Parse(b.GetValue(3).ToString());
            int b4 = int.Parse(b.GetValue(4).ToString());
            int b5 = int.Parse(b.GetValue(5).ToString());
            int b6 = int.Parse(b.GetValue(6).ToString());

            int iSum = a0 * 2 + a1 * 3 + a2 * 4 + a3 * 5 + a4 * 6 + a5 * 7 + b0 * 8 + b1 * 9 + b2 * 2 + b3 * 3 + b4 * 4 + b5 * 5;

            int iCheckDigit = 11 - (iSum % 11);
            int iCheckDigit10 = iCheckDigit % 10;

            if (b6 != iCheckDigit10)
            {
                return false;
            }
            else
            { return true; }
        }

        public static bool ValidDate(string sInput)
        {
            // Only the layout is matched: four digits, a dot, two digits, a dot, two digits.
            Regex re = new Regex(@"^[0-9]{4,4}\.[0-9]{1,1}[0-9]{1,1}\.[0-9]{1,1}[0-9]{1,1}$");
            return re.IsMatch(sInput);
        }

        public static bool IsNumber(string sInput)
        {
            // The quantifier is the input length, so a match needs every character to be a digit
            // even without an end anchor: "123" gives ^[0-9]{3}. Empty input gives {1}, which
            // cannot match, so it returns false.
            Regex re = new Regex(@"^[0-9]{" + (sInput.Length == 0 ? 1 : sInput.Length) + "}");
            return re.IsMatch(sInput);
        }

        /// <summary>
        /// IP 의 형식이 올바른지 여부를 판단합니다.
        /// </summary>
        /// <param name="ipAddress">IP 주소</param>
        /// <returns>IP 주소 형식이 올바른 형식일경우 true 그렇지 않을경우 false</returns>
        public static bool IsValidIPAddress(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                throw new ArgumentNullException("ipAddress");
            }

            bool bResult = false;
            try
            {
                // Each octet is 0 to 255 with no leading zeros, except the first, which must be 1
                // to 255.
                Regex re = new Regex(@"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$");
                bResult = re.IsMatch(ipAddress);
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("IP 주소의 형식이 올바른지 검증하는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return bResult;
        }

        /// <summary>
        /// 지정한 전화번호가 유효한 휴대폰번호 포맷인지 여부를 리턴한다.
        /// </summary>
        /// <param name="cellPhoneNumber">휴대폰번호</param>
        /// <returns>휴대폰번호의 포맷이 올바른 경우는 true, 그 밖의 경우 false.</returns>
        public static bool IsValidCellPhoneNumber(string cellPhoneNumber)
        {
            bool bResult = false;

            try
            {
                  // Accepts 01 plus one of 0, 1, 6, 7, 8 or 9, then dash-separated groups of 2 to
                  // 4 and 3 to 4 digits; the dashes are required.
                  Regex re = new Regex(@"^01[016789]\-\d{2,4}\-\d{3,4}$");
                  bResult = re.IsMatch(cellPhoneNumber);
            }
            catch(Exception e)
            {
                throw new CommonLibraryException("휴대폰번호의 형식이 올바른지 여부를 검증하는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return bResult;
        }

        /// <summary>
        /// 지정한 문자열이 알파벳과 숫자로만 이루어져 있는지 리턴한다.
        /// </summary>
        /// <param name="testString">검사하고자 하는 문자열</param>
        /// <returns>지정한 문자열이 알파벳과 숫자로만 이루어져 있으면 true, 알파벳과 숫자로만 이루어져 있지 않으면 false.</returns>
        public static bool IsOnlyAlphabetAndNumber(string testString)
        {
            bool bResult = false;
            try
            {
                // The + needs at least one character, so an empty string returns false.
                Regex re = new Regex(@"^[0-9,a-z,A-Z]+$");
                bResult = re.IsMatch(testString);
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("지정한 문자열이 알파벳과 숫자로만 이루어져 있는지를 확인 하는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return bResult;
        }
    }
}
