/*
 * Exercises the account-side endpoints over HTTP: admin and manager authentication, service key
 * lookup, member records, service applications, payment, extension, conversion and closing,
 * read-only DB logins, configuration pages and key checks. Each test posts form fields as
 * alternating name/value strings. Each answer is checked with Expect against an OK, FAIL or EMPTY
 * state before Msg or a named Column is read. Svc and Member put the master key in front of the
 * caller's fields. Calls made through Site.Post directly therefore show how the pages behave with
 * a different key or with none. Most tests start from a contract made by Site.NewContract and read
 * its SinchNo, SvcKey, SaupNo and MemId.
 */
using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace AlriLia.Tests
{
    /// <summary>
    /// 계정, 서비스 신청, 설정 작업 (J29, J30, J32, J34, J37, J39, J40).
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Random is not safe for concurrent use, so every draw goes through the lock in NewSaupNo.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Builds a ten-digit business number from "4", six random digits and "890". Next excludes
        /// its upper bound, so the digits run from 100000 to 999998; a draw of 123456 gives
        /// 4123456890. Nothing stops two calls from returning the same number.
        /// </summary>
        private static string NewSaupNo()
        {
            lock (random) return "4" + random.Next(100000, 999999) + "890";
        }

        /// <summary>
        /// Posts to _service.aspx with mst_key and the master key ahead of the caller's pairs, so
        /// callers never pass the key themselves.
        /// </summary>
        private static XmlDocument Svc(params string[] fields)
        {
            return Site.Post("_service.aspx", new[] { "mst_key", Site.MasterKey }.Concat(fields).ToArray());
        }

        /// <summary>
        /// Same as Svc but for _member.aspx.
        /// </summary>
        private static XmlDocument Member(params string[] fields)
        {
            return Site.Post("_member.aspx", new[] { "mst_key", Site.MasterKey }.Concat(fields).ToArray());
        }

        /// <summary>
        /// Number of nodes matching the XPath; used for row counts in list answers.
        /// </summary>
        private static int Count(XmlDocument doc, string xpath)
        {
            return doc.SelectNodes(xpath).Count;
        }

        /// <summary>SINCHSERVICE 로 서비스를 신청하고 새 신청번호를 돌려준다.</summary>
        private static string SinchService(string memNo, string saupNo, params string[] fields)
        {
            // Fills a complete application. The manager id "m" + saupNo and auth id "A" + saupNo
            // are derived from the business number, so a later step can log in as that manager
            // knowing only saupNo, with password "pw". Extra fields are appended after these
            // defaults, and the Msg of the OK answer is returned as the new application number.
            return Svc(new[] { "mode", "SINCHSERVICE", "mem_no", memNo, "saup_no", saupNo, "mng_id", "m" + saupNo, "mng_pwd", "pw",
                "mng_name", "이관리", "bupin_name", "신청상사", "owner_name", "이대표", "auth_id", "A" + saupNo }.Concat(fields).ToArray()).Expect("OK").Msg();
        }

        [Fact]
        public void J29_AuthAndServiceLookup()
        {
            Contract c = Site.NewContract();

            // AUTHADMIN checks the admin credentials; the same id with a wrong password answers
            // FAIL with the mismatch message.
            Assert.Equal("관리자 로그인 인증완료", Site.Post("_auth.aspx", "mode", "AUTHADMIN", "admin_id", "admin", "admin_pwd", "admin1234").Expect("OK").Msg());
            Assert.Equal("관리자 아이디 또는 패스워드가 맞지 않습니다.", Site.Post("_auth.aspx", "mode", "AUTHADMIN", "admin_id", "admin", "admin_pwd", "x").Expect("FAIL").Msg());

            // 신청번호 없이 사업자번호로도 같은 서비스키를 준다 (GetSinchNo).
            Assert.Equal(c.SvcKey, Site.Post("_auth.aspx", "mode", "GETSVCKEY", "saup_no", c.SaupNo, "mng_id", "admin" + c.SinchNo, "mng_pwd", "pw").Expect("OK").Column("svc_key"));
            // A wrong manager password fails even when the application number is given directly.
            Assert.Equal("관리자 비밀번호가 일치하지 않습니다.", Site.Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", "admin" + c.SinchNo, "mng_pwd", "x").Expect("FAIL").Msg());
            // GETSINCHNO runs the lookup the other way, from business number to application
            // number.
            Assert.Equal(c.SinchNo, Site.Post("_auth.aspx", "mode", "GETSINCHNO", "saup_no", c.SaupNo).Expect("OK").Column("sinch_no"));

            // The end date and remand_cnt asserted here are those of a contract made by
            // NewContract without arguments.
            Assert.Equal("2099.12.31", Site.Post("_auth.aspx", "mode", "GETSERVICEINFO", "saup_no", c.SaupNo).Expect("OK").Column("end_date"));
            Assert.Equal("10", Site.Post("_auth.aspx", "mode", "GETSVCINFO", "sinch_no", c.SinchNo).Expect("OK").Column("remand_cnt"));
            // GETENVSET needs neither an application number nor a key.
            Assert.Equal("ALR001", Site.Post("_auth.aspx", "mode", "GETENVSET").Expect("OK").Column("system_code"));
        }

        [Fact]
        public void J30_MailSettingsAndManagerRights()
        {
            Contract c = Site.NewContract();
            // The default contract's manager id is "admin" followed by the application number,
            // with password "pw".
            string mngId = "admin" + c.SinchNo;

            // Mail settings are written and then read back through GETMAILINFO.
            Site.Post("_auth.aspx", "mode", "UPDATEMAILINFO", "sinch_no", c.SinchNo, "tm_refer_email", "ref@example.com",
                "tm_sender_email", "sender@example.com", "tm_sender_name", "보내는이").Expect("OK");
            XmlDocument mail = Site.Post("_auth.aspx", "mode", "GETMAILINFO", "sinch_no", c.SinchNo).Expect("OK");
            Assert.Equal("ref@example.com", mail.Column("tm_refer_email"));
            Assert.Equal("보내는이", mail.Column("tm_sender_name"));

            // After UPDATEAUTHINFO only the new password works, so the next login with the old
            // "pw" must fail.
            Site.Post("_auth.aspx", "mode", "UPDATEAUTHINFO", "sinch_no", c.SinchNo, "mng_id", mngId, "mng_pwd", "newpw", "mng_name", "박관리", "mng_gubn", "0").Expect("OK");
            Assert.Equal("박관리", Site.Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", mngId, "mng_pwd", "newpw").Expect("OK").Column("mng_name"));
            Site.Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", mngId, "mng_pwd", "pw").Expect("FAIL");
            // _userAdmin.aspx 로 더한 담당자는 sinchmst 에 행이 없어도 수정된다.
            Site.Post("_userAdmin.aspx", "mode", "INSERT", "sinch_no", c.SinchNo, "user_mng_id", "kang", "user_mng_name", "강사원",
                "user_mng_pwd", "pw", "user_mng_gubn", "2").Expect("OK");
            // The manager "kang" exists only through the _userAdmin.aspx insert just above, and
            // its name and password can still be changed here.
            Site.Post("_auth.aspx", "mode", "UPDATEAUTHINFO", "sinch_no", c.SinchNo, "mng_id", "kang", "mng_pwd", "newpw", "mng_name", "강대리", "mng_gubn", "2").Expect("OK");
            Assert.Equal("강대리", Site.Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", "kang", "mng_pwd", "newpw").Expect("OK").Column("mng_name"));
            // An id that belongs to no manager of the application answers FAIL.
            Site.Post("_auth.aspx", "mode", "UPDATEAUTHINFO", "sinch_no", c.SinchNo, "mng_id", "nobody", "mng_pwd", "x", "mng_name", "x", "mng_gubn", "0").Expect("FAIL");
        }

        [Fact]
        public void J32_MemberAccounts()
        {
            Contract c = Site.NewContract();
            // CHECKEXISTS answers OK with the member number in Msg. That number is reused for
            // UPDATE, SELECT and LOGIN.
            string memNo = Member("mode", "CHECKEXISTS", "mem_id", c.MemId).Expect("OK").Msg();
            Assert.NotEqual("", memNo);

            // The two duplicate rules are checked apart. The first insert repeats the id with a
            // fresh business number. The second changes the id by appending "x" and repeats the
            // business number.
            Assert.Equal("해당 회원ID는 이미 등록되어 있습니다.", Member("mode", "INSERT", "mem_id", c.MemId, "mem_pwd", "x", "mem_saup_no", NewSaupNo()).Expect("FAIL").Msg());
            Assert.Equal("해당 회원 사업자번호는 이미 회원으로 등록되어 있습니다.", Member("mode", "INSERT", "mem_id", c.MemId + "x", "mem_pwd", "x", "mem_saup_no", c.SaupNo).Expect("FAIL").Msg());
            // This id starts with c.MemId, so the keyword search below finds two members.
            Member("mode", "INSERT", "mem_id", c.MemId + "b", "mem_pwd", "pwb", "mem_saup_no", NewSaupNo()).Expect("OK");

            // UPDATE sends every field again, including the default password "pw" + SinchNo that
            // LOGIN then accepts.
            Member("mode", "UPDATE", "mem_no", memNo, "mem_id", c.MemId, "mem_pwd", "pw" + c.SinchNo, "mem_saup_no", c.SaupNo, "mem_owner_name", "최대표").Expect("OK");
            Assert.Equal("최대표", Member("mode", "SELECT", "mem_no", memNo).Expect("OK").Column("mem_owner_name"));
            Assert.Equal(memNo, Member("mode", "LOGIN", "mem_id", c.MemId, "mem_pwd", "pw" + c.SinchNo).Expect("OK").Column("mem_no"));

            // Searching mem_id for c.MemId matches both c.MemId and c.MemId + "b". That gives two
            // rows and total_count "2", provided no other member's id contains this one.
            XmlDocument list = Member("mode", "SIMPLELIST", "search__keyword", c.MemId, "search__mem_id", "Y").Expect("OK");
            Assert.Equal(2, Count(list, "//DT/ROW"));
            Assert.Equal("2", list.Column("total_count"));
            // page__lines 2 caps the page at two rows; exactly two are expected because at least
            // two members exist.
            Assert.Equal(2, Count(Member("mode", "MULTILIST", "page__lines", "2", "page__pg", "1").Expect("OK"), "//DT/ROW"));

            // 회원명 검색은 대표자명과 법인명에서 찾는다.
            Member("mode", "UPDATE", "mem_no", memNo, "mem_id", c.MemId, "mem_pwd", "pw" + c.SinchNo, "mem_saup_no", c.SaupNo, "mem_owner_name", "최" + c.SinchNo).Expect("OK");
            // The owner name ends in the application number so that exactly one member matches the
            // name search.
            Assert.Equal(1, Count(Member("mode", "SIMPLELIST", "search__keyword", "최" + c.SinchNo, "search__mem_name", "Y").Expect("OK"), "//DT/ROW"));
        }

        [Fact]
        public void J34_ServiceCatalogueAndSubscription()
        {
            Contract c = Site.NewContract();
            // At least two packages must be listed.
            Assert.True(Count(Svc("mode", "GETPACKAGELIST").Expect("OK"), "//PACKAGE") > 1);
            // The default contract is on the 무료체험 package.
            Assert.Equal("무료체험", Svc("mode", "GETSINCHINFO", "sinch_no", c.SinchNo).Expect("OK").Column("pack_name"));
            // The paging fields limit the list to two ROWS.
            Assert.Equal(2, Count(Svc("mode", "GETSINCHLIST", "page__lines", "2", "page__pg", "1").Expect("OK"), "//ROWS"));
            Assert.True(Count(Svc("mode", "GETSAUPNOLIST").Expect("OK"), "//ROWS") > 1);
            // REGSERVICE for an application number that already exists answers FAIL.
            Assert.Equal("이미 등록된 신청번호입니다.", Svc("mode", "REGSERVICE", "mem_id", c.MemId, "sinch_no", c.SinchNo, "mng_id", "a", "mng_pwd", "b").Expect("FAIL").Msg());

            // 연간이용(201) 유료 신청, 같은 유닛으로 연장: 결제 이력이 두 건이 된다.
            string saupNo = NewSaupNo();
            // A new member and business number keep this part apart from the default contract.
            string memNo = Member("mode", "INSERT", "mem_id", "svc" + saupNo, "mem_pwd", "pw", "mem_saup_no", saupNo).Expect("OK").Column("mem_no");
            // Paid annual application on unit 201: use_amt and pay_amt are both 120000, inst_amt
            // is 0.
            string paid = SinchService(memNo, saupNo, "bill_recv_mode_yn", "N", "pack_code", "3", "svcunit_code", "201",
                "pay_method", "1", "use_amt", "120000", "inst_amt", "0", "pay_amt", "120000");
            // A second application with the same business number is refused.
            Assert.Equal("다른 서비스에서 사용중인 사업자번호 입니다.", Svc("mode", "SINCHSERVICE", "bill_recv_mode_yn", "N", "mem_no", memNo, "saup_no", saupNo,
                "pay_method", "1", "use_amt", "0", "pack_code", "3", "svcunit_code", "201").Expect("FAIL").Msg());
            // Extending on the same unit adds a second payment, so GETPAYMSTLIST shows at least
            // two ROWS for the member.
            Svc("mode", "EXTENDSERVICE", "sinch_no", paid, "svcunit_code", "201", "pay_method", "1", "use_amt", "120000", "pay_amt", "120000").Expect("OK");
            Assert.True(Count(Svc("mode", "GETPAYMSTLIST", "mem_no", memNo).Expect("OK"), "//ROWS") >= 2);

            // A successful auto-pay request answers OK with an empty message; the unknown
            // application number 000000 answers FAIL.
            Assert.Equal("", Svc("mode", "REQAUTOPAY", "sinch_no", paid, "auto_extend_yn", "Y", "cardpay_authkey", "KEY1").Expect("OK").Msg());
            Assert.Equal("자동결제 신청 중 오류가 발생하였습니다.", Svc("mode", "REQAUTOPAY", "sinch_no", "000000", "auto_extend_yn", "N").Expect("FAIL").Msg());

            // MODIFYSAUPINFO echoes the business number in Msg. The values to change go in
            // mod__s__ fields, and GETSINCHINFO reads them back without the prefix (upte,
            // rct_name).
            Assert.Equal(saupNo, Svc("mode", "MODIFYSAUPINFO", "sinch_no", paid, "saup_no", saupNo, "mod__s__upte", "서비스").Expect("OK").Msg());
            // A business number different from the application's answers FAIL.
            Svc("mode", "MODIFYSAUPINFO", "sinch_no", paid, "saup_no", "0000000000", "mod__s__upte", "x").Expect("FAIL");
            Svc("mode", "MODIFYSINCHINFO", "sinch_no", paid, "mod__s__rct_name", "수신자").Expect("OK");
            Svc("mode", "MODIFYMNGINFO", "sinch_no", paid, "mng_id", "m" + saupNo, "mng_name", "정관리").Expect("OK");
            XmlDocument info = Svc("mode", "GETSINCHINFO", "sinch_no", paid).Expect("OK");
            Assert.Equal("서비스", info.Column("upte"));
            Assert.Equal("수신자", info.Column("rct_name"));
            Assert.Equal("정관리", info.Column("mng_name"));

            // 매입 전용 신청을 유료로 전환하고, 해지 신청하면 서비스 조회가 거절된다.
            string recvOnly = SinchService(memNo, NewSaupNo(), "bill_recv_mode_yn", "Y");
            // Substring(1, 6) keeps the six random digits of a fresh business number, e.g.
            // 4123456890 gives 123456.
            string chosen = NewSaupNo().Substring(1, 6);
            Assert.Equal(chosen, SinchService(memNo, NewSaupNo(), "bill_recv_mode_yn", "Y", "sinch_no", chosen));  // 지정한 신청번호로 신청된다.
            // Converting the receive-only application to unit 102 works once. The second try fails
            // because the application is no longer receive-only.
            Svc("mode", "CONVERTSERVICE", "sinch_no", recvOnly, "svcunit_code", "102", "pay_method", "1", "use_amt", "20000").Expect("OK");
            Assert.Equal("전환하려는 서비스가 매입세금계산서 전용 서비스가 아닙니다.",
                Svc("mode", "CONVERTSERVICE", "sinch_no", recvOnly, "svcunit_code", "102", "pay_method", "1", "use_amt", "20000").Expect("FAIL").Msg());
            // The service lookup succeeds before ENDSERVICE and fails with the not-completed
            // message after it.
            Site.Post("_auth.aspx", "mode", "GETSERVICEINFO", "sinch_no", recvOnly).Expect("OK");
            Svc("mode", "ENDSERVICE", "sinch_no", recvOnly, "pclose_ip", "127.0.0.1").Expect("OK");
            Assert.Equal("서비스 신청이 완료되지 않았습니다.", Site.Post("_auth.aspx", "mode", "GETSERVICEINFO", "sinch_no", recvOnly).Expect("FAIL").Msg());
        }

        [Fact]
        public void J37_ReadOnlyLogins()
        {
            Contract c = Site.NewContract();
            // selectYn reads select_db_yn from the list filtered to this contract. ynInAll finds
            // this contract's row in the unfiltered list by its sinch_no column.
            Func<string> selectYn = () => Svc("mode", "GETSELUSERLIST", "sinch_no", c.SinchNo).Expect("OK").SelectSingleNode("//COLUMN[@NAME='select_db_yn']").InnerText;
            Func<XmlDocument, string> ynInAll = d => d.SelectSingleNode("//ROWS[COLUMN[@NAME='sinch_no']='" + c.SinchNo + "']/COLUMN[@NAME='select_db_yn']").InnerText;

            // The flag starts at N, ADDSELUSER sets Y and DELSELUSER sets N again. A second
            // DELSELUSER on a contract already at N answers FAIL.
            Assert.Equal("N", selectYn());
            Svc("mode", "ADDSELUSER", "sinch_no", c.SinchNo).Expect("OK");
            Assert.Equal("Y", selectYn());
            XmlDocument all = Svc("mode", "GETSELUSERLIST").Expect("OK");
            Assert.True(Count(all, "//ROWS") > 1);
            Assert.Equal("Y", ynInAll(all));
            // The read-only password update carries no application number.
            Svc("mode", "UPDATESELUSERPWD", "password", "Reader#2025").Expect("OK");

            Svc("mode", "DELSELUSER", "sinch_no", c.SinchNo).Expect("OK");
            Assert.Equal("N", selectYn());
            Assert.Equal("SELECT 설정중 오류가 발생하였습니다.", Svc("mode", "DELSELUSER", "sinch_no", c.SinchNo).Expect("FAIL").Msg());

            // 전체 고객 DB 대상: 답은 마지막 DB 의 결과이므로 이 계약의 상태로 확인한다.
            Svc("mode", "ADDSELUSERALL");
            Assert.Equal("Y", selectYn());
            Svc("mode", "DELSELUSERALL");
            Assert.Equal("N", selectYn());
        }

        [Fact]
        public void J39_ConfigurationAndConnectionInfo()
        {
            // getRequest.aspx answers plain text for a known method and an XML FAIL for an unknown
            // one.
            Assert.Equal("localhost:8080", Site.PostText("getRequest.aspx", "method", "getconfig_servicedomain"));
            Assert.Equal("method 파라미터가 지정되지 않았거나 알 수 없는 값입니다.", Site.Post("getRequest.aspx", "method", "x").Expect("FAIL").Msg());

            // GETCONNINFO puts its values directly under the ALRILIA root rather than in columns,
            // hence the absolute XPaths; a wrong mst_key answers FAIL.
            XmlDocument conn = Site.Post("_crmconn.aspx", "mode", "GETCONNINFO", "mst_key", Site.MasterKey).Expect("OK");
            Assert.Equal("127.0.0.1", conn.SelectSingleNode("/ALRILIA/Dhost").InnerText);
            Assert.StartsWith("alrilia", conn.SelectSingleNode("/ALRILIA/Dname").InnerText);
            Site.Post("_crmconn.aspx", "mode", "GETCONNINFO", "mst_key", "x").Expect("FAIL");
        }

        [Fact]
        public void J40_BillConfirmationPages_AnswerTheirBody_BannerWithoutPromotionOutsideItsDomains()
        {
            // confirmbill.aspx must carry the confirmation text and an img with id pop_banner, but
            // no onclick anywhere. confirmbillr.aspx is checked only for the text.
            string page = Site.PostText("confirmbill.aspx");
            Assert.Contains("전자(세금)계산서를 확인하였습니다.", page);
            Assert.Matches("<img [^>]*id=\"pop_banner\"", page);
            Assert.DoesNotContain("onclick", page);
            Assert.Contains("전자(세금)계산서를 확인하였습니다.", Site.PostText("confirmbillr.aspx"));
        }

        [Fact]
        public void MasterKeyAndServiceKeyChecks()
        {
            Contract c = Site.NewContract();
            // A well-formed but wrong master key is refused with the mst_key message.
            Assert.Equal("서비스 API 인증키가(mst_key) 올바르지 않아 인증에 실패하였습니다.",
                Site.Post("_service.aspx", "mode", "GETPACKAGELIST", "mst_key", "E05D44D6456871C8C66756B8A6A346A0").Expect("FAIL").Msg());
            // The same lookup passes through Member, which adds the key, and fails when posted
            // without mst_key.
            Member("mode", "CHECKEXISTS", "mem_id", c.MemId).Expect("OK");
            Site.Post("_member.aspx", "mode", "CHECKEXISTS", "mem_id", c.MemId).Expect("FAIL");

            // 사용자 DB 페이지: 서비스키 또는 마스터 키
            Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Expect("OK");
            Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "mst_key", Site.MasterKey).Expect("OK");
            Assert.Equal("서비스 인증 실패(002)", Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "svc_key", "X" + c.SvcKey.Substring(1)).Expect("FAIL").Msg());
            Assert.Equal("서비스 인증 실패(000)", Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "mst_key", "x").Expect("FAIL").Msg());
            Assert.Equal("서비스 인증 실패(003)", Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo).Expect("FAIL").Msg());
        }

        [Fact]
        public void ExpiredOrUnpaidContract_IsRefused_AndExtendingMovesTheEndDate()
        {
            DateTime end = DateTime.Today.AddDays(-10);
            // The contract ended ten days ago, so both the auth lookup and a service-key call
            // report the period as over.
            Contract c = Site.NewContract("1", end.ToString("yyyy.MM.dd"));
            Assert.Equal("서비스 기간이 종료되었습니다.", Site.Post("_auth.aspx", "mode", "GETSERVICEINFO", "sinch_no", c.SinchNo).Expect("FAIL").Msg());
            Assert.Equal("서비스 기간이 종료되었습니다.", Site.Post("_stamp.aspx", "mode", "GETSTAMPID", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Expect("FAIL").Msg());

            // 기간제(201, 12개월) 연장: 종료일 + 12개월 - 1일
            Svc("mode", "EXTENDSERVICE", "sinch_no", c.SinchNo, "svcunit_code", "201", "pay_method", "1", "use_amt", "120000", "pay_amt", "120000").Expect("OK");
            // Extending on unit 201 counts from the old end date: AddMonths(12) and then
            // AddDays(-1) give one day short of a year later. Both GETSINCHINFO and GETSERVICEINFO
            // must show that date.
            string newEnd = end.AddMonths(12).AddDays(-1).ToString("yyyy.MM.dd");
            Assert.Equal(newEnd, Svc("mode", "GETSINCHINFO", "sinch_no", c.SinchNo).Expect("OK").Column("end_date"));
            Assert.Equal(newEnd, Site.Post("_auth.aspx", "mode", "GETSERVICEINFO", "sinch_no", c.SinchNo).Expect("OK").Column("end_date"));
            // Unit 101 is refused for extension with the metered-unit message.
            Assert.Equal("종량제 서비스유닛은 추가 신청할 수 없습니다.",
                Svc("mode", "EXTENDSERVICE", "sinch_no", c.SinchNo, "svcunit_code", "101", "pay_method", "1", "use_amt", "0").Expect("FAIL").Msg());

            // 결제 금액 없이 신청한 유료 서비스는 입금 전(pay_state 1)이다.
            string saupNo = NewSaupNo();
            // The member number comes from CHECKEXISTS without Expect. With pay_method 3 and
            // pay_amt 0, the service lookup fails on payment, and the "m" + saupNo manager login
            // fails as awaiting deposit.
            string unpaid = SinchService(Member("mode", "CHECKEXISTS", "mem_id", c.MemId).Msg(), saupNo, "bill_recv_mode_yn", "N", "pack_code", "3",
                "svcunit_code", "201", "pay_method", "3", "use_amt", "120000", "inst_amt", "0", "pay_amt", "0");
            Assert.Equal("결제가 완료되지 않았습니다.", Site.Post("_auth.aspx", "mode", "GETSERVICEINFO", "sinch_no", unpaid).Expect("FAIL").Msg());
            Assert.Equal("입금 확인중인 계정입니다.", Site.Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", unpaid, "mng_id", "m" + saupNo, "mng_pwd", "pw").Expect("FAIL").Msg());
        }

        [Fact]
        public void ClosedMember_CannotLogIn()
        {
            Contract c = Site.NewContract();
            // A close with the wrong password answers FAIL and leaves the member open; the default
            // password "pw" + SinchNo then closes it.
            Member("mode", "CLOSEMEMBER", "mem_id", c.MemId, "mem_pwd", "x", "pclose_ip", "127.0.0.1").Expect("FAIL");
            Member("mode", "CLOSEMEMBER", "mem_id", c.MemId, "mem_pwd", "pw" + c.SinchNo, "pclose_ip", "127.0.0.1").Expect("OK");

            // 회원 로그인은 탈퇴 표시(end_yn=1)를 돌려주고, 그 회원의 서비스 관리자 로그인(서비스키)은 거절된다.
            Assert.Equal("1", Member("mode", "LOGIN", "mem_id", c.MemId, "mem_pwd", "pw" + c.SinchNo).Expect("OK").Column("end_yn"));
            // The manager login of the closed member's contract, "admin" + SinchNo with "pw", is
            // refused.
            Assert.Equal("서비스 신청이 완료되지 않았거나 해지된 계정입니다.",
                Site.Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", c.SinchNo, "mng_id", "admin" + c.SinchNo, "mng_pwd", "pw").Expect("FAIL").Msg());
        }
    }
}
