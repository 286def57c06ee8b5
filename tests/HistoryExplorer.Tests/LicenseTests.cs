using HistoryExplorer.DataHandler;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void WithNoTrialAndNoLicenceStoredTheStartIsRefused()
        {
            // CheckLicense asks these in this order; below -5000 days means no licence passed
            Assert.True(License.GetDaysLeftForCurrentLicense() < -5000);
            Assert.False(License.CheckTrialValid());
            Assert.False(License.OkToRun());
        }
    }
}
