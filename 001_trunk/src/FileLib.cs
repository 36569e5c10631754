using System;
using System.IO;
using System.Text;
using System.Data.SqlClient;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// 파일 처리에 관련된 라이브러리 함수들을 모아놓은 클래스입니다.
    /// </summary>
    public static class FileLib
    {
        /// <summary>
        /// 파일 경로를 지정하여 파일을 읽어들입니다.
        /// </summary>
        /// <param name="filePath">바이트배열로 변환하고자 하는 파일의 절대 경로</param>
        /// <returns>파일</returns>
        public static byte[] ConvertFileToByteArray(string filePath)
        {
            // An empty path is also rejected as ArgumentNullException. This check is outside the
            // try, so it is not wrapped.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            byte[] byteArray = null;

            try
            {
                // FileInfo.Length is cast to int for ReadBytes, so the whole file has to fit in
                // one array under 2 GB.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // FileInfo 클래스를 이용해 바이트 배열의 한계값 반환
                        FileInfo finfo = new FileInfo(filePath);

                        // 파일 길이만큼 바이트 배열로 읽어들임
                        byteArray = br.ReadBytes((int)finfo.Length);
                    }
                }
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("파일을 읽어들여 바이트 배열로 변환하는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return byteArray;
        }

        /// <summary>
        /// 파일 경로를 지정하여 파일을 읽어들여 Base64 문자열로 변환합니다.
        /// </summary>
        /// <param name="filePath">Base64 문자열로 변환하고자 하는 파일의 절대 경로</param>
        /// <returns>Base64 문자열</returns>
        public static string ConvertFileToBase64(string filePath)
        {
            // Exceptions from ConvertFileToByteArray reach the caller as they are.
            return StringLib.Base64Encode(FileLib.ConvertFileToByteArray(filePath));
        }

        /// <summary>
        /// 파일 절대경로와 파일명을 포함한 변수와 바이트배열을 할당하면 파일로 저장
        /// </summary>
        /// <param name="byteArray">파일로 저장할 바이트 배열</param>
        /// <param name="filePath">파일명을 포함한 저장하려는 파일의 절대 경로</param>
        public static void ConvertByteArrayToFile(byte[] byteArray, string filePath)
        {
            try
            {
                // FileMode.Create replaces any existing file. A null byteArray fails in Write and
                // ends as CommonLibraryException.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    using (BinaryWriter br = new BinaryWriter(fs))
                    {
                        br.Write(byteArray);

                        br.Close();
                        fs.Close();
                    }
                }
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("바이트 배열을 파일로 변환(저장) 하는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }
        }

        /// <summary>
        /// Base64 형식의 문자열과 파일의 절대 경로를 지정하면 파일로 저장
        /// </summary>
        /// <param name="base64String">문자열 형식의 base64 문자열</param>
        /// <param name="filePath">파일로 저장할 절대 경로</param>
        public static void ConvertBase64ToFile(string base64String, string filePath)
        {
            // FromBase64String runs outside any try, so invalid Base64 reaches the caller as an
            // unwrapped FormatException.
            FileLib.ConvertByteArrayToFile(Convert.FromBase64String(base64String), filePath);
        }

        /// <summary>
        /// 텍스트 파일의 모든 내용을 문자열로 반환합니다.
        /// </summary>
        /// <param name="filePath">텍스트 파일의 절대 경로</param>
        /// <param name="encoding">문자열 인코딩(한글의 경우 Encoding.Default)</param>
        /// <returns>텍스트 파일의 내용</returns>
        public static string ReadTextFile(string filePath, System.Text.Encoding encoding)
        {
            // 읽고자 하는 파일이 없을 경우 빈 문자열 반환
            if (!(File.Exists(filePath)))
            {
                // A missing file gives the same result as an empty file. A file removed after this
                // check fails in the try below instead.
                return string.Empty;
            }

            string rtnString = string.Empty;

            try
            {
                using (FileStream fs = File.OpenRead(filePath))
                {
                    // StreamReader detects a byte order mark, and a BOM in the file takes
                    // precedence over the given encoding.
                    using (StreamReader reader = new StreamReader(fs, encoding))
                    {
                        rtnString = reader.ReadToEnd();

                        fs.Close();
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("텍스트 파일의 내용을 인코딩을 지정하여 읽어들이는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return rtnString;
        }

        /// <summary>
        /// 텍스트 파일에 문자열을 기입합니다. 파일이 없는 경우 새로 생성합니다. 파일이 있어도 덮어쓰기 가능
        /// </summary>
        /// <param name="contentString">파일에 기입할 문자열</param>
        /// <param name="filePath">파일의 경로</param>
        /// <param name="isAppend">이어쓰기 여부(false 이면 덮어쓰기)</param>
        /// <param name="encoding">문자열 인코딩(한글의 경우 Encoding.Default)</param>
        public static void WriteTextFile(string contentString, string filePath, bool isAppend, System.Text.Encoding encoding)
        {
            try
            {
                // The file is created if it is absent, but its directory must already exist. A BOM
                // from the encoding is written only at the start of the file, not when appending
                // to existing content.
                using (StreamWriter writer = new StreamWriter(filePath, isAppend, encoding))
                {
                    writer.Write(contentString);

                    writer.Close();
                }
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("인코딩을 지정하여 문자열을 파일의 내용에 쓰는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }
        }

        /// <summary>
        /// 기존의 파일을 복사하고 복사된 파일을 새로운 경로에 만듭니다.
        /// </summary>
        /// <param name="sourceFilePath">복사할 원본 파일의 절대 경로</param>
        /// <param name="destFilePath">복사된 새 파일의 절대 경로</param>
        /// <param name="isOverwrite">대상 파일에 이미 파일이 존재하는 경우 파일을 덮어쓸 수 있는지 여부</param>
        public static void FileCopy(string sourceFilePath, string destFilePath, bool isOverwrite)
        {
            // 원본 파일이 존재하지 않으면 복사하지 않고 바로 메서드 종료
            if (!File.Exists(sourceFilePath))
            {
                // A missing source returns without an exception, so the caller cannot tell that
                // nothing was copied.
                return;
            }

            try
            {
                // If isOverwrite is false and the destination exists, File.Copy throws
                // IOException, which ends as CommonLibraryException.
                File.Copy(sourceFilePath, destFilePath, isOverwrite);
            }
            catch (Exception ex)
            {
                throw new CommonLibraryException("원본파일 경로 및 목적파일 경로를 지정하여 파일을 복사하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }
        }
    }
}
