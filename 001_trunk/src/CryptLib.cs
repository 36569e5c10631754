using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// 암호화 관련 라이브러리 함수들을 모아놓은 클래스 입니다.
    /// </summary>
    public static class CryptLib
    {
        /// <summary>
        /// 문자열을 MD5 방식으로 암호화 하여 반환하는 함수입니다.
        /// </summary>
        /// <param name="inputString">MD5 방식으로 암호화할 문자열</param>
        /// <returns>문자열을 MD5 방식으로 암호화 하여 얻은 문자열</returns>
        public static string MD5Encrypt(string inputString)
        {
            // 인코딩 설정은 유니코드로 사용
            return MD5Encrypt(inputString, System.Text.Encoding.Unicode);
        }

        /// <summary>
        /// 인코딩 방식을 지정하여 문자열을 MD5 방식으로 암호화 하여 반환하는 함수입니다.
        /// </summary>
        /// <param name="inputString">MD5 방식으로 암호화할 문자열</param>
        /// <param name="encoding">인코딩 방식</param>
        /// <returns>문자열을 MD5 방식으로 암호화 하여 얻은 문자열</returns>
        public static string MD5Encrypt(string inputString, System.Text.Encoding encoding)
        {
            // An empty string is rejected as well, with ArgumentNullException, so an empty input
            // cannot be hashed. The one-argument overload hashes the UTF-16 bytes, so the same
            // text hashed with another encoding gives a different value.
            if (string.IsNullOrEmpty(inputString))
            {
                throw new ArgumentNullException("inputString");
            }
            else if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            string encryptedString = null;

            // Every failure leaves as CommonLibraryException with the cause inside.
            // ArgumentNullException is caught before ArgumentException, and
            // ObjectDisposedException before InvalidOperationException, because each derives from
            // the later one. Errors from StringLib arrive already wrapped and get wrapped again.
            try
            {
                // 입력문자열을 바이트배열로 변환
                byte[] bufData = StringLib.ConvertStringToByteArray(inputString, encoding);

                // MD5 알고리즘 해시 클래스 생성
                System.Security.Cryptography.MD5CryptoServiceProvider md5Hash= new System.Security.Cryptography.MD5CryptoServiceProvider();
                
                // 바이트배열 md5 해시 값 계산
                byte[] bufHashData = md5Hash.ComputeHash(bufData);

                // 해시 값을 바이트배열에서 문자열로 변환하고 - 문자 삭제
                encryptedString = BitConverter.ToString(bufHashData).Replace("-", "");
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("문자열은 MD5 암호화 해서 가져오는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 오류가 발생 했습니다.", ex);
            }
            catch (ArgumentException ex)
            {
                throw new CommonLibraryException("문자열은 MD5 암호화 해서 가져오는 도중 메서드에 제공된 인수 중 하나가 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new CommonLibraryException("문자열은 MD5 암호화 해서 가져오는 도중 삭제된 개체에서 연산이 수행되는 오류가 발생 했습니다.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("문자열은 MD5 암호화 해서 가져오는 도중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 오류가 발생 했습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("문자열은 MD5 암호화 해서 가져오는 도중 공용 라이브러리에서 내부 오류가 발생 하는 오류가 발생 했습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("문자열은 MD5 암호화 해서 가져오는 도중 알 수 없는 오류가 발생 했습니다.", ex);
            }

            // The 16 hash bytes give 32 uppercase hex characters once the dashes from BitConverter
            // are removed.
            return encryptedString;
        }

        /// <summary>
        /// Xml 문서의 모든 최상위 요소들을 암호화하여 반환하는 함수입니다.
        /// </summary>
        /// <param name="toEncryptXml">암호화할 문자열이 포함된 Xml 문서</param>
        /// <param name="keyString32Bytes">암호화에 사용할 키 문자열(총 32 바이트)</param>
        /// <returns></returns>
        public static XmlDocument EncryptXml(XmlDocument toEncryptXml, string keyString32Bytes)
        {
            if (toEncryptXml == null)
            {
                throw new ArgumentNullException("toEncryptXml");
            }
            else if (keyString32Bytes == null)
            {
                throw new ArgumentNullException("keyString32Bytes");
            }
            else if (keyString32Bytes.Length != 32)
            {
                // The length counts chars. GetKeyFromString encodes them as ASCII, one byte per
                // char, so 32 chars always give a 32-byte (256-bit) key.
                throw new ArgumentException("암호화용 키 문자열의 길이가 32 가 아닙니다.", "keyString32Bytes");
            }

            // The caller's document is changed in place, and the same instance is returned.
            XmlDocument encdoc = toEncryptXml;

            try
            {
                // DecryptXml sets the same key derivation and the same fixed IV, so both must stay
                // in step.
                RijndaelManaged encAlg = new RijndaelManaged();
                encAlg.Key = GetKeyFromString(keyString32Bytes);
                encAlg.IV = GetIV();

                string cypherAlgorithm = null;
                // With the 32-byte key, KeySize is 256, so the aes256-cbc URI is the one written.
                switch (encAlg.KeySize)
                {
                    case 128:
                        cypherAlgorithm = @"http://www.w3.org/2001/04/xmlenc#aes128-cbc";
                        break;
                    case 192:
                        cypherAlgorithm = @"http://www.w3.org/2001/04/xmlenc#aes192-cbc";
                        break;
                    case 256:
                        cypherAlgorithm = @"http://www.w3.org/2001/04/xmlenc#aes256-cbc";
                        break;
                }

                // ToList takes a snapshot because ReplaceElement changes the child list during the
                // loop. Only direct children of the root are encrypted; the root stays plain, and
                // an empty root is returned unchanged. A child that is not an element (text or
                // comment) fails the cast and ends as CommonLibraryException.
                foreach (XmlElement element in encdoc.DocumentElement.ChildNodes.Cast<XmlNode>().ToList())
                {
                    EncryptedXml exml = new EncryptedXml();
                    // false encrypts the whole element, tag included, which matches the Element
                    // type and ReplaceElement(..., false).
                    byte[] encBytes = exml.EncryptData(element, encAlg, false);
                    EncryptedData ed = new EncryptedData();
                    ed.Type = @"http://www.w3.org/2001/04/xmlenc#Element";
                    ed.EncryptionMethod = new System.Security.Cryptography.Xml.EncryptionMethod(cypherAlgorithm);
                    ed.CipherData.CipherValue = encBytes;
                    EncryptedXml.ReplaceElement(element, ed, false);
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("Xml문서를 암호화 하는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 예외가 throw 되었습니다.", ex);
            }
            catch (CryptographicException ex)
            {
                throw new CommonLibraryException("Xml문서를 암호화 하는 도중 암호화 작업 중 오류가 발생하는 예외가 throw 되었습니다.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("Xml문서를 암호화 하는 도중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 예외가 throw 되었습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("Xml문서를 암호화 하는 도중 공용 라이브러리에서 내부 오류가 발생하는 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("Xml문서를 암호화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return encdoc;
        }

        /// <summary>
        /// Xml 문서에 포함된 모든 요소들을 복호화하여 반환하는 함수입니다.
        /// </summary>
        /// <param name="encryptedXml">복호화할 문자열이 포함된 Xml 문서</param>
        /// <param name="keyString32Bytes">복호화에 사용할 키 문자열(총 32 바이트)</param>
        /// <returns></returns>
        public static XmlDocument DecryptXml(XmlDocument encryptedXml, string keyString32Bytes)
        {
            if (encryptedXml == null)
            {
                throw new ArgumentNullException("encryptedXml");
            }
            else if (keyString32Bytes == null)
            {
                throw new ArgumentNullException("keyString32Bytes");
            }
            else if (keyString32Bytes.Length != 32)
            {
                throw new ArgumentException("암호화용 키 문자열의 길이가 32 가 아닙니다.", "keyString32Bytes");
            }

            // As in EncryptXml, the input document is decrypted in place and returned.
            XmlDocument rtndoc = encryptedXml;

            try
            {
                RijndaelManaged encAlg = new RijndaelManaged();
                encAlg.Key = GetKeyFromString(keyString32Bytes);
                encAlg.IV = GetIV();

                // Each root child must be an EncryptedData element as EncryptXml writes it;
                // anything else fails in LoadXml and ends as CommonLibraryException.
                foreach (XmlElement element in rtndoc.DocumentElement.ChildNodes.Cast<XmlNode>().ToList())
                {
                    EncryptedData ed = new EncryptedData();
                    ed.LoadXml(element);

                    // 암호화 된 문서를 복호화하여 평문 저장
                    EncryptedXml exml = new EncryptedXml();
                    byte[] decBytes = exml.DecryptData(ed, encAlg);
                    // The decrypted element replaces the EncryptedData element at the same
                    // position.
                    exml.ReplaceData(element, decBytes);
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("암호화 된 Xml 문서를 복호화 하는 도중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 예외가 throw 되었습니다.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("암호화 된 Xml 문서를 복호화 하는 도중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 예외가 throw 되었습니다.", ex);
            }
            catch (CryptographicException ex)
            {
                throw new CommonLibraryException("암호화 된 Xml 문서를 복호화 하는 도중 암호화 작업 중 오류가 발생하는 예외가 throw 되었습니다.", ex);
            }
            catch (CommonLibraryException ex)
            {
                throw new CommonLibraryException("암호화 된 Xml 문서를 복호화 하는 도중 공용 라이브러리에서 내부 오류가 발생하는 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("암호화 된 Xml 문서를 복호화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return rtndoc;
        }

        /// <summary>
        /// 문자열을 AES 방식으로 길이가 256bit 인 패스워드로 암호화 합니다.
        /// </summary>
        /// <param name="inputText">암호화할 문자열</param>
        /// <param name="password">암호화에 사용할 패스워드</param>
        /// <returns>암호화 된 문자열</returns>
        public static string EncryptAES(string inputText, string password)
        {
            // ECB mode does not use an IV, so the IV set below has no effect on the output. The
            // password's UTF-8 bytes become the key directly, so their count must be a valid AES
            // key size (16, 24 or 32 bytes); a Korean character counts as 3 bytes. Exceptions from
            // this method are not wrapped.
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.KeySize = 256;
            rijndaelCipher.BlockSize = 128;
            rijndaelCipher.Mode = CipherMode.ECB;
            // With no padding from the cipher, the input to TransformFinalBlock must be a whole
            // number of 16-byte blocks; addPadding provides that.
            rijndaelCipher.Padding = PaddingMode.None;

            // IV 값 할당
            rijndaelCipher.IV = GetIV();

            // KEY 값 할당, UTF-8 로 처리(한글처리를 위해)
            rijndaelCipher.Key = Encoding.UTF8.GetBytes(password);

            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();

            byte[] plainText = Encoding.UTF8.GetBytes(inputText);

            // This always adds 1 to 16 zero bytes. For example, 5 bytes become 16, and 16 bytes
            // become 32.
            plainText = addPadding(plainText);

            return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
        }

        /// <summary>
        /// 문자열을 AES 방식으로 길이가 256bit 인 패스워드를 이용해 복호화 합니다.
        /// </summary>
        /// <param name="inputText">복호화할 문자열</param>
        /// <param name="password">복호화에 사용할 패스워드</param>
        /// <returns>복호화 된 문자열</returns>
        public static string DecryptAES(string inputText, string password)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.KeySize = 256;
            rijndaelCipher.BlockSize = 128;
            rijndaelCipher.Mode = CipherMode.ECB;
            rijndaelCipher.Padding = PaddingMode.None;

            // IV 값 할당
            rijndaelCipher.IV = GetIV();

            // KEY 값 할당, UTF-8 로 처리(한글처리를 위해)
            rijndaelCipher.Key = Encoding.UTF8.GetBytes(password);

            ICryptoTransform transform = rijndaelCipher.CreateDecryptor();

            // The decoded bytes must be a multiple of 16, because no padding is removed by the
            // cipher.
            byte[] encryptedData = Convert.FromBase64String(inputText);

            byte[] plain = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);

            // The text ends at the first zero byte, so a plaintext that contains a U+0000
            // character comes back cut at that point.
            return Encoding.UTF8.GetString(deletePadding(plain));
        }

        /// <summary>
        /// AES 방식 암호화/복호화를 위해 부족한 바이트배열 블록에 0 누르기 패딩을 채워주는 메서드
        /// </summary>
        /// <param name="lackBuf">패딩을 채우고자 하는 원본 바이트배열</param>
        /// <returns>패딩을 채운 바이트배열</returns>
        private static byte[] addPadding(byte[] lackBuf)
        {
            // 블록 단위 계산
            int newBufSize = lackBuf.Length + (16 - (lackBuf.Length % 16));
            // The size is always rounded up to the next multiple of 16, with a whole extra block
            // when the length is already a multiple. For example, 20 becomes 20 + (16 - 4) = 32,
            // and 32 becomes 48.
            byte[] fullBuf = new byte[newBufSize];

            // 원본 바이트를 패딩 바이트에 복사
            Array.Copy(lackBuf, fullBuf, lackBuf.Length);

            // 0 누르기
            for (int i = lackBuf.Length; i < fullBuf.Length; i++)
            {
                fullBuf[i] = 0;
            }

            return fullBuf;
        }

        /// <summary>
        /// AES 방식 암호화/복호화를 위해 패딩된 바이트배열을 의미있는 데이터만 남겨놓고 0 누르기 패딩을 삭제해 주는 메서드
        /// </summary>
        /// <param name="fullBuf">패딩을 지우고자 하는 원본 바이트배열</param>
        /// <returns>패딩을 지운 바이트배열</returns>
        private static byte[] deletePadding(byte[] fullBuf)
        {
            // This counts the bytes before the first zero, or all bytes if there is none. For
            // example, [65, 66, 0, 0] gives 2.
            int nonNullDataCount = 0;
            bool continueCheck = true;

            // 널이 아닌 데이터 글자 수 계산
            while (continueCheck)
            {
                // On the stopping pass the decrement and the increment below cancel, so the count
                // stays at the index of the first zero.
                if (nonNullDataCount == fullBuf.Length || fullBuf[nonNullDataCount] == 0)
                {
                    continueCheck = false;
                    nonNullDataCount--;
                }

                nonNullDataCount++;
            }

            // 패딩을 지운 후 남는 바이트 배열
            byte[] lackBuf = new byte[nonNullDataCount];

            Array.Copy(fullBuf, lackBuf, nonNullDataCount);

            return lackBuf;
        }

        /// <summary>
        /// AES256 알고리즘에 사용할 IV 값을 반환합니다.
        /// </summary>
        /// <returns>IV 값</returns>
        private static byte[] GetIV()
        {
            // A new array is returned on every call, so a caller cannot change the value used by
            // later calls. Its 16 bytes match the AES block size.
            byte[] rtnIVBytes = new byte[16] { 135, 115, 124, 1, 214, 14, 139, 126, 47, 242, 131, 153, 118, 97, 9, 126 };
            return rtnIVBytes;
        }

        /// <summary>
        /// 문자열로부터 RijndaelManaged 암호화에 사용할 수 있는 키를 생성합니다.
        /// </summary>
        /// <param name="keyString">키를 생성할 기준 문자열(반드시 총 32 바이트여야 합니다)</param>
        /// <returns>암호화에 사용할 수 있는 키</returns>
        private static byte[] GetKeyFromString(string keyString)
        {
            if (keyString == null)
            {
                throw new ArgumentNullException("keyString");
            }

            RijndaelManaged cipher = null;

            try
            {
                cipher = new RijndaelManaged();
                ASCIIEncoding enc = new ASCIIEncoding();
                // ASCII encoding replaces each non-ASCII char with '?', so keys that differ only
                // in such chars give the same key. Setting Key rejects any length other than 16,
                // 24 or 32 bytes.
                cipher.Key = enc.GetBytes(keyString);
            }
            catch (ArgumentNullException ex)
            {
                throw new CommonLibraryException("암호화에 사용 할 키 값을 가져오는 중 null 참조를 올바른 인수로 받아들이지 않는 메서드에 null 참조가 전달되는 예외가 throw 되었습니다.", ex);
            }
            catch (EncoderFallbackException ex)
            {
                // 인코더 대체(fallback) 작업에 실패할 경우 예외 throw 합니다.
                throw new CommonLibraryException("암호화에 사용 할 키 값을 가져오는 중 인코더 대체(fallback) 작업이 실패하는 예외가 throw 되었습니다.", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new CommonLibraryException("암호화에 사용 할 키 값을 가져오는 중 메서드 호출이 개체의 현재 상태에 대해 유효하지 않은 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("암호화에 사용 할 키 값을 가져오는 중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return cipher.Key;
        }
    }
}
