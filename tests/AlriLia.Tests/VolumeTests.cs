/*
 * Checks the free-trial volume of a new contract through two pages: _auth.aspx reports the
 * remaining count and _document.aspx subtracts from it.
 */
using Xunit;

namespace AlriLia.Tests
{
    public class VolumeTests
    {
        [Fact]
        public void Contract_RemainingVolume_IsLoweredBySubtractAndRefusedPastZero()
        {
            // 무료체험 패키지(1) 는 10건을 준다 (web/Sql/master/05_seed.sql).
            Contract c = Site.NewContract();

            Assert.Equal("10", Site.Post("_auth.aspx", "mode", "GETREMANDCNT", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Expect("OK").Msg());

            Assert.Equal("success", Site.Post("_document.aspx", "mode", "SUBTRACTVOLUME", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "volume", "3", "remark", "test").Expect("OK").Msg());
            Assert.Equal("7", Site.Post("_auth.aspx", "mode", "GETREMANDCNT", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Msg());

            // Subtracting 8 from 7 answers "deficient", and the count stays 7, so a refused
            // request takes nothing off.
            Assert.Equal("deficient", Site.Post("_document.aspx", "mode", "SUBTRACTVOLUME", "sinch_no", c.SinchNo, "svc_key", c.SvcKey, "volume", "8").Msg());
            Assert.Equal("7", Site.Post("_auth.aspx", "mode", "GETREMANDCNT", "sinch_no", c.SinchNo, "svc_key", c.SvcKey).Msg());
        }
    }
}
