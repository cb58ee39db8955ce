/*
 * Runs the add-in's startup through a harness for two addresses and checks the filter-settings
 * request it logs, the toolbar flag taken from the server's answer ("1" or "0"), and whether the
 * Block, Unblock and SPAM-folder buttons end up enabled.
 */
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so the two harness starts never
    /// overlap.
    /// </summary>
    [Collection(AddinHostCollection.Name)]
    public class StartupTests
    {
        [Fact]
        public void StartupEnablesTheToolbarOnTheServersAnswer()
        {
            StartReport report = AddinHarness.Start("alice@contoso.test", "1");

            Assert.Contains("http FilterSettings alice@contoso.test configuration", report.Requests);
            Assert.Equal("1", report.ToolbarEnabled);
            Assert.All(report.ButtonEnabled, button => Assert.True(button.Value, button.Key + " is disabled"));
        }

        [Fact]
        public void AnAddressTheServerDisablesStaysDisabled()
        {
            StartReport report = AddinHarness.Start("bob@contoso.test", "0", "bob@contoso.test");

            Assert.Contains("http FilterSettings bob@contoso.test DisableToolbar", report.Requests);
            Assert.Equal("0", report.ToolbarEnabled);
            Assert.False(report.ButtonEnabled["Block"]);
            Assert.False(report.ButtonEnabled["Unblock"]);
            Assert.False(report.ButtonEnabled["Empty SPAM folder"]);
        }
    }
}
