/*
 * Test helper that sends form-encoded POST requests to the locally started site and reads the RET,
 * MSG and COLUMN nodes of its XML replies. NewContract runs the setup steps in order: it registers
 * a member, registers a service for that member, creates the user database and then fetches the
 * service key, picking a new random number whenever the member ID is already taken. Call then adds
 * that contract's number and key to later requests, and UserDb opens a connection to the
 * contract's own database. One Random instance is shared and locked.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace AlriLia.Tests
{
    /// <summary>
    /// ./start.sh 로 띄운 사이트(http://localhost:8080/Api/)에 폼 요청을 보낸다.
    /// </summary>
    public static class Site
    {
        public const string Url = "http://localhost:8080/Api/";

        /// <summary>이름, 값 쌍을 그대로 보낸다 (같은 이름이 여러 번 와도 따로따로).</summary>
        public static string PostText(string page, params string[] fields)
        {
            StringBuilder body = new StringBuilder();
            // Fields are read as name, value pairs, and only values are URL-encoded. For example
            // ("a", "x y", "a", "z") becomes a=x+y&a=z. An odd trailing name is dropped because
            // the loop needs both i and i+1.
            for (int i = 0; i + 1 < fields.Length; i += 2)
                body.Append((i == 0 ? "" : "&") + fields[i] + "=" + HttpUtility.UrlEncode(fields[i + 1], Encoding.UTF8));

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // The request body is sent as UTF-8 bytes, and the reply bytes are decoded as
                // UTF-8 too.
                return Encoding.UTF8.GetString(client.UploadData(Url + page, "POST", Encoding.UTF8.GetBytes(body.ToString())));
            }
        }

        /// <summary>계약의 sinch_no, svc_key 를 붙여 보낸다.</summary>
        public static XmlDocument Call(Contract c, string page, params string[] fields)
        {
            // The contract's sinch_no and svc_key pairs come before the caller's own pairs in the
            // body.
            return Post(page, new[] { "sinch_no", c.SinchNo, "svc_key", c.SvcKey }.Concat(fields).ToArray());
        }

        /// <summary>start.sh 가 있는 저장소 폴더 아래의 run 폴더 (테스트 어셈블리 위치에서 위로 찾는다).</summary>
        public static readonly string RunDir = FindRunDir();

        private static string FindRunDir()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(Site).Assembly.CodeBase).LocalPath));
            // This walks upward from the test assembly's folder to the first one holding start.sh.
            // If no such folder exists, dir ends as null and the next line throws.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "start.sh")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "run");
        }

        /// <summary>계약의 사용자 DB(tax + 신청번호)에 연 연결.</summary>
        public static SqlConnection UserDb(Contract c)
        {
            // The catalog name is "tax" joined to the contract number, so number 123456 opens
            // catalog tax123456.
            SqlConnection conn = new SqlConnection("user id=sa;password=alrilia;initial catalog=tax" + c.SinchNo + ";data source=127.0.0.1");
            // The connection is returned already open, and the caller must dispose it.
            conn.Open();
            return conn;
        }

        public static XmlDocument Post(string page, params string[] fields)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws if the reply is not well-formed XML.
            doc.LoadXml(PostText(page, fields));
            return doc;
        }

        /// <summary>web/Sql/master/05_seed.sql 의 envset.system_code (ALR001) 로 만든 마스터 키.</summary>
        public const string MasterKey = "E0C04BC44869D1828AE180B56EEED6DB";

        private static readonly Random random = new Random();

        /// <summary>
        /// 운영자의 방식대로 계약을 만든다: 회원 등록(_member.aspx INSERT), 서비스 등록(_service.aspx REGSERVICE),
        /// 사용자 DB 생성(CREATEUSERDB). 만든 계약의 신청번호와 서비스키를 돌려준다.
        /// </summary>
        public static Contract NewContract(string packCode = "1", string endDate = "2099.12.31")
        {
            string sinchNo, memId, saupNo;
            XmlDocument member;
            do
            {
                // 앞선 테스트 실행이 같은 번호로 만든 계약이 DB 에 남아 있으면 다른 번호를 고른다.
                lock (random)
                    sinchNo = random.Next(100000, 999999).ToString();
                memId = "mem" + sinchNo;
                // Number 123456 gives business number 1123456890.
                saupNo = "1" + sinchNo + "890";
                member = Post("_member.aspx", "mode", "INSERT", "mst_key", MasterKey, "mem_id", memId, "mem_pwd", "pw" + sinchNo,
                    "mem_saup_no", saupNo, "mem_bupin_name", "테스트상사" + sinchNo, "mem_owner_name", "김대표");
            } while (member.Ret() == "FAIL" && member.Msg() == "해당 회원ID는 이미 등록되어 있습니다.");
            member.Expect("OK");
            Post("_service.aspx", "mode", "REGSERVICE", "mst_key", MasterKey, "mem_id", memId, "sinch_no", sinchNo,
                "mng_id", "admin" + sinchNo, "mng_pwd", "pw", "mng_name", "김관리", "mng_email", "admin" + sinchNo + "@example.com",
                "mng_htel", "010-1234-5678", "pack_code", packCode, "saup_no", saupNo, "bupin_name", "테스트상사" + sinchNo,
                "owner_name", "김대표", "pay_state", "2", "curr_state", "1", "start_date", "2020.01.01", "end_date", endDate,
                "auth_id", "AUTH" + sinchNo, "sms_svc_no", sinchNo).Expect("OK");
            // The user database is created for the same number after the service for it is
            // registered.
            Post("_service.aspx", "mode", "CREATEUSERDB", "mst_key", MasterKey, "sinch_no", sinchNo).Expect("OK");

            // The key request logs in with the manager ID and password that REGSERVICE just set.
            XmlDocument key = Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", sinchNo, "mng_id", "admin" + sinchNo, "mng_pwd", "pw");
            return new Contract { SinchNo = sinchNo, SvcKey = key.Expect("OK").Column("svc_key"), SaupNo = saupNo, MemId = memId };
        }

        public static XmlDocument Expect(this XmlDocument doc, string ret)
        {
            // Returning doc lets calls chain, as in Expect("OK").Column(...).
            if (doc.Ret() != ret)
                throw new Exception("expected " + ret + ": " + doc.OuterXml);
            return doc;
        }

        public static string Column(this XmlDocument doc, string name)
        {
            // The name goes into the XPath unescaped, so it must not contain an apostrophe. If
            // there is no matching node, InnerText is read from null and throws.
            return doc.SelectSingleNode("/ALRILIA/COLUMN[@NAME='" + name + "']").InnerText;
        }

        public static string Ret(this XmlDocument doc)
        {
            return doc.SelectSingleNode("/ALRILIA/RET").InnerText;
        }

        public static string Msg(this XmlDocument doc)
        {
            return doc.SelectSingleNode("/ALRILIA/MSG").InnerText;
        }
    }

    public class Contract
    {
        /// <summary>
        /// This number also builds the member ID, business number and database name.
        /// </summary>
        public string SinchNo;
        public string SvcKey;
        public string SaupNo;
        public string MemId;
    }
}
