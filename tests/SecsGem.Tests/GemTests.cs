using Semi.Gem.State;
using Semi.Secs.Items;
using Xunit;

namespace SecsGem.Tests
{
    public class GemTests
    {
        [Fact]
        public void S1F1_AnswersS1F2WithModelAndSoftwareRevision()
        {
            using (var link = new Link())
            {
                var reply = link.Query(1, 1, null);
                Assert.Equal(2, reply.Secs2Function);
                Assert.Equal("MDLN-1", reply.Secs2Data.SubList(0).GetString());
                Assert.Equal("1.0.0", reply.Secs2Data.SubList(1).GetString());
                Assert.Equal(eControlState.Remote, link.Eqp.svidControlState.Data.Value);
            }
        }
    }
}
