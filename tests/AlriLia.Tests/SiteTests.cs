using Xunit;

namespace AlriLia.Tests
{
    public class SiteTests
    {
        [Fact]
        public void Page_AnswersApiXmlThroughConfigStandIn()
        {
            // 설정 웹앱 대리 서버를 거쳐 페이지 코드까지 가서, 없는 계약에 대해 페이지의 FAIL 메시지로 답한다.
            var doc = Site.Post("_auth.aspx", "mode", "GETSVCKEY", "sinch_no", "999999");

            // NewContract never draws 999999 because the upper bound is exclusive, so no contract
            // has it.
            Assert.Equal("FAIL", doc.Ret());
            Assert.False(string.IsNullOrEmpty(doc.Msg()));
        }
    }
}
