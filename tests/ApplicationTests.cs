/*
 * Integration tests of application start-up. A page request through the test Site must initialize
 * and log, the locale test page must name the provider and the user, and the header page must
 * render. ServerApplication.Initialize must fail on a missing or broken config and, once it
 * succeeds, filter log entries by the configured level.
 */
using System.IO;
using Welririx.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shared collection keeps xUnit from running these tests in parallel with other tests that
    /// re-initialize the static application.
    /// </summary>
    [Collection("ServerApplication")]
    public class ApplicationTests
    {
        [Fact]
        public void Start_initializes_and_logs_each_request()
        {
            var html = new Site().Get("LocaleTest.aspx?probe=start");
            Assert.Contains("window.locale", html);
            // The log is expected to show both the finished initialization and the requested
            // resource with its query string.
            var log = Site.LogText();
            Assert.Contains("Successfully finished initializing", log);
            Assert.Contains("Requested Resource=/LocaleTest.aspx?probe=start", log);
        }

        [Fact]
        public void LocaleTest_names_the_configured_providers_and_the_user()
        {
            var html = new Site().Get("LocaleTest.aspx");
            Assert.Contains("window.provider ='Providers:<br />&nbsp;&nbsp; WelririxData'", html);
            Assert.Contains("window.user ='" + System.Security.Principal.WindowsIdentity.GetCurrent().Name + "'", html);
        }

        [Fact]
        public void Header_renders()
        {
            Assert.Contains("id=\"header\"", new Site().Get("Header.aspx"));
        }

        [Fact]
        public void Missing_or_broken_config_fails_initialization_and_log_level_filters()
        {
            // A new random temp directory holds no Welririx8.config, so the first Initialize fails
            // and IsInitialized stays false.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welririx-" + Path.GetRandomFileName())).FullName;
            Assert.True(ServerApplication.Initialize(dir).HasFailed);
            Assert.False(ServerApplication.IsInitialized);

            // An unknown logLevel value is enough to fail initialization.
            File.WriteAllText(Path.Combine(dir, "Welririx8.config"), "<Welririx8><System logLevel='Nonsense'/></Welririx8>");
            Assert.True(ServerApplication.Initialize(dir).HasFailed);

            // With logLevel Error, Info is below the level and is not written, while Critical
            // reaches app.log in this directory.
            File.WriteAllText(Path.Combine(dir, "Welririx8.config"), "<Welririx8><System logLevel='Error' logFile='app.log'/></Welririx8>");
            Assert.True(ServerApplication.Initialize(dir).IsSuccess);
            Assert.False(ServerApplication.IsLogging(ResultSeverity.Info));
            ServerApplication.LogEntry("T", ResultSeverity.Info, 0, "below the level");
            ServerApplication.LogEntry("T", ResultSeverity.Critical, 0, "at the level");
            var log = File.ReadAllText(Path.Combine(dir, "app.log"));
            Assert.DoesNotContain("below the level", log);
            Assert.Contains("at the level", log);
        }
    }
}
