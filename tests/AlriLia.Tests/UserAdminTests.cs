/*
 * Drives _userAdmin.aspx and NewAuth.aspx over HTTP through Site. The tests cover the managers of
 * a fresh contract: insert, list, update, detail, delete, refusal of duplicates, and the rules
 * that protect the manager created with the contract. They also cover department listing and
 * service-key lookup. Each test makes its own contract, so their rows do not mix. Answers are read
 * as XmlDocument, with row values picked out by column name.
 */
using System.Linq;
using System.Xml;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// 계약 관리자 관리 (_userAdmin.aspx, J31) 와 새 페이지 틀의 서비스키 조회 (NewAuth.aspx).
    /// </summary>
    public class UserAdminTests
    {
        private static XmlDocument UserAdmin(params string[] fields)
        {
            return Site.Post("_userAdmin.aspx", fields);
        }

        /// <summary>NewAuth.aspx 는 BOM 을 붙인 XML 로 답한다.</summary>
        private static XmlDocument NewAuth(params string[] fields)
        {
            XmlDocument doc = new XmlDocument();
            // The BOM is stripped first because XmlDocument.LoadXml rejects a character before the
            // root element.
            doc.LoadXml(Site.PostText("NewAuth.aspx", fields).TrimStart('\uFEFF'));
            return doc;
        }

        private static string[] Values(XmlDocument doc, string column)
        {
            // Returns the named cell of every DT/ROW in document order. The column name is put
            // into the XPath as given, so it must not contain an apostrophe.
            return doc.SelectNodes("//DT/ROW/C[@NAME='" + column + "']").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void Manager_InsertSelectUpdateDelete_AndDuplicateIdRefused()
        {
            Contract c = Site.NewContract();

            // INSERT answers OK with the new manager's sid in MSG. This sid is reused for UPDATE,
            // SELECTDETAIL and DELETE.
            string sid = UserAdmin("mode", "INSERT", "sinch_no", c.SinchNo, "user_mng_id", "kang", "user_mng_name", "강사원",
                "user_mng_pwd", "pw", "user_mng_gubn", "2", "user_mng_dept", "영업부").Expect("OK").Msg();
            XmlDocument list = UserAdmin("mode", "SELECT", "sinch_no", c.SinchNo, "etc_info", "1").Expect("OK");
            // A new contract already has the manager "admin"+sinch_no, listed first, so the list
            // holds two rows.
            Assert.Equal(new[] { "admin" + c.SinchNo, "kang" }, Values(list, "mng_id"));
            Assert.Equal("2", list.Column("total_count"));

            // The same manager id is refused even when the name and password differ.
            Assert.Equal("해당 정보와 중복되는 일치하는 사용자는 이미 등록되어 있습니다.", UserAdmin("mode", "INSERT", "sinch_no", c.SinchNo,
                "user_mng_id", "kang", "user_mng_name", "다른사람", "user_mng_pwd", "x", "user_mng_gubn", "2").Expect("FAIL").Msg());

            // UPDATE finds the manager by sinch_no and user_mng_id, and answers with the same sid.
            Assert.Equal(sid, UserAdmin("mode", "UPDATE", "sinch_no", c.SinchNo, "user_mng_id", "kang", "user_mng_name", "강대리",
                "user_mng_dept", "개발부", "user_mng_email", "kang@example.com", "user_mng_gubn", "1").Expect("OK").Msg());
            XmlDocument detail = UserAdmin("mode", "SELECTDETAIL", "sid", sid).Expect("OK");
            Assert.Equal("강대리", detail.Column("mng_name"));
            Assert.Equal("1", detail.Column("mng_gubn"));
            Assert.Equal("kang@example.com", detail.Column("mng_email"));

            // 최초 등록 관리자(mng_gubn 0)는 권한을 바꾸거나 지울 수 없다.
            string firstSid = Values(list, "sid")[0];
            // The first manager's mng_gubn cannot be changed, and its sid cannot be deleted.
            Assert.Equal("최초 등록 관리자의 권한은 변경할 수 없습니다.", UserAdmin("mode", "UPDATE", "sinch_no", c.SinchNo,
                "user_mng_id", "admin" + c.SinchNo, "user_mng_name", "x", "user_mng_gubn", "2").Expect("FAIL").Msg());
            Assert.Equal("최초 설정 관리자는 삭제가 불가합니다.", UserAdmin("mode", "DELETE", "sid", firstSid).Expect("FAIL").Msg());

            UserAdmin("mode", "DELETE", "sid", sid).Expect("OK");
            // After the delete, only the first manager is left.
            Assert.Equal(new[] { "admin" + c.SinchNo }, Values(UserAdmin("mode", "SELECT", "sinch_no", c.SinchNo).Expect("OK"), "mng_id"));
            // UPDATE of a deleted id fails because the manager no longer exists.
            Assert.Equal("존재하지 않는 사용자입니다.", UserAdmin("mode", "UPDATE", "sinch_no", c.SinchNo, "user_mng_id", "kang").Expect("FAIL").Msg());
        }

        [Fact]
        public void Managers_AreListedByDepartment()
        {
            Contract c = Site.NewContract();
            foreach (string[] m in new[] { new[] { "lee", "영업부" }, new[] { "park", "개발부" }, new[] { "choi", "개발부" } })
                UserAdmin("mode", "INSERT", "sinch_no", c.SinchNo, "user_mng_id", m[0], "user_mng_name", m[0], "user_mng_pwd", "pw",
                    "user_mng_gubn", "2", "user_mng_dept", m[1]).Expect("OK");

            // GETDEPT lists each department once, sorted, so two "개발부" managers give a single
            // entry ahead of "영업부".
            Assert.Equal(new[] { "개발부", "영업부" }, Values(UserAdmin("mode", "GETDEPT", "sinch_no", c.SinchNo).Expect("OK"), "mng_dept"));
            // GETUSER with mng_dept returns only that department, ordered by id: choi before park.
            Assert.Equal(new[] { "choi", "park" }, Values(UserAdmin("mode", "GETUSER", "sinch_no", c.SinchNo, "mng_dept", "개발부").Expect("OK"), "mng_id"));
            // Without mng_dept, GETUSER returns all four managers, including the first one.
            Assert.Equal(4, Values(UserAdmin("mode", "GETUSER", "sinch_no", c.SinchNo).Expect("OK"), "mng_id").Length);
        }

        [Fact]
        public void NewAuth_GetSvcKey_AnswersTheKeyOfAuthPage()
        {
            Contract c = Site.NewContract();
            // The test expects the first manager's password to be "pw".
            XmlDocument doc = NewAuth("mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", "admin" + c.SinchNo, "mng_pwd", "pw");
            Assert.Equal("OK", doc.SelectSingleNode("/AlriLia/RET").InnerText);
            Assert.Equal(c.SvcKey, doc.SelectSingleNode("/AlriLia/COLUMN[@NAME='svc_key']").InnerText);
        }

        [Fact]
        public void NewAuth_RefusesMissingParameterAndUnknownMode()
        {
            Contract c = Site.NewContract();

            XmlDocument missing = NewAuth("mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", "admin" + c.SinchNo);
            Assert.Equal("FAIL", missing.SelectSingleNode("/AlriLia/RET").InnerText);
            Assert.Contains("필수 파라미터인 'mng_pwd' 가 존재하지 않습니다.", missing.SelectSingleNode("/AlriLia/MSG").InnerText);

            XmlDocument wrongPwd = NewAuth("mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", "admin" + c.SinchNo, "mng_pwd", "x");
            Assert.Contains("관리자 비밀번호가 일치하지 않습니다.", wrongPwd.SelectSingleNode("/AlriLia/MSG").InnerText);

            // 알 수 없는 모드의 예외는 사용자 알림 예외가 아니므로 정보 없이 거절된다.
            XmlDocument unknown = NewAuth("mode", "GETKEY", "sinch_no", c.SinchNo, "mng_id", "admin" + c.SinchNo, "mng_pwd", "pw");
            Assert.Equal("FAIL", unknown.SelectSingleNode("/AlriLia/RET").InnerText);
            // Only the generic prefix is checked, with an empty info part, so internal details
            // stay out of the message.
            Assert.StartsWith("요청을 처리 할 수 없습니다.(정보:)", unknown.SelectSingleNode("/AlriLia/MSG").InnerText);
        }
    }
}
