/*
 * Integration tests of CBlock.aspx and CBlock posts. They cover an anonymous first visit, password
 * login and its UserSessions row, auto login by Windows identity, and views chosen by the query
 * string. They also cover applet events, popup results, KAI, pings that record activity or log
 * out, the timeout question, and a second login ending the first session. LoggedIn asserts that
 * login lands on Home, and Count reads one number from the test database.
 */
using System;
using Xunit;

namespace Tests
{
    public class CBlockTests
    {
        private static Site LoggedIn(string user)
        {
            // Each password is pw- plus the user name, so repeated calls for the same user log in
            // with the same password.
            Site.AddUser(user, "pw-" + user);
            var site = new Site();
            Assert.Contains("navigateView(\"/Home.aspx\"", site.Login(user, "pw-" + user));
            return site;
        }

        private static long Count(string sql, params object[] args)
        {
            // Convert.ToInt64 takes whatever numeric type the database returns for the first cell.
            return Convert.ToInt64(Site.Db.Query(sql, args).Rows[0][0]);
        }

        [Fact]
        public void First_visit_navigates_to_login_with_the_application_settings()
        {
            // A new Site has no session, so the first answer goes to the login applet and carries
            // the application settings: path, locale, theme, auto-complete URL and limits, and
            // ping interval.
            string html = new Site().Get("CBlock.aspx");
            Assert.Contains("cblock.navigateView(\"/Login.aspx\", \"Welririx.Login.LoginApplet\"", html);
            Assert.Contains("SetAppPath({\"path\":\"/\"", html);
            Assert.Contains("\"locale\":{\"name\":\"en-US\",\"date\":\"MM/dd/yyyy\"", html);
            Assert.Contains("\"easeOfUse\":{\"theme\":\"themes/standard\"}", html);
            Assert.Contains("\"autoCompleteSettings\":{\"url\":\"AutoCompleteService.asmx/Search\",\"minChars\":2,\"maxResults\":10", html);
            Assert.Contains("\"pingInterval\":5", html);
            Assert.Contains("cblock.setStatus(\"Copyright", html);
            Assert.Contains("cblock.finish();", html);
        }

        [Fact]
        public void Login_checks_the_password_and_records_the_session()
        {
            Site.AddUser("cb-login", "right");
            var site = new Site();
            string refused = site.Login("cb-login", "wrong");
            Assert.Contains("cblock.showErrorMessage(\"Error\", \"Invalid user name or password for \\u0027cb-login\\u0027\")", refused);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM UserSessions WHERE UserName = 'cb-login'"));

            Assert.Contains("navigateView(\"/Home.aspx\", \"Welririx.Home.HomePageApplet\"", site.Login("cb-login", "right"));
            // An open session is a row with a null LogoutTime. Afterwards a plain CBlock.aspx
            // request goes to Home instead of Login.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM UserSessions WHERE UserName = 'cb-login' AND LogoutTime IS NULL"));
            Assert.Contains("navigateView(\"/Home.aspx\"", site.Get("CBlock.aspx"));
        }

        [Fact]
        public void Auto_login_takes_the_user_of_the_current_identity()
        {
            string me = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            // The third argument is the Windows name, set to the current identity so that auto
            // login can find this user.
            Site.AddUser("cb-auto", "x", me);
            try
            {
                // The first edit turns allowAutoLogin on for the action, and the second leaves the
                // other settings text as it is.
                Site.WithSettings(c => c.Replace("allowAutoLogin=\"false\"", "allowAutoLogin=\"true\""), w => w, () =>
                    Assert.Contains("navigateView(\"/Home.aspx\"", new Site().Get("CBlock.aspx")));
            }
            finally
            {
                // The user is removed in finally, so this Windows name matches no user in other
                // tests even when the assertion fails.
                Site.Db.Execute("DELETE FROM Users WHERE UserName = 'cb-auto'");
            }
        }

        [Fact]
        public void Query_string_entries_choose_the_view()
        {
            var site = LoggedIn("cb-query");
            // view, apid and vid go straight into navigateView, with a null moniker.
            Assert.Contains("navigateView(\"/Other.aspx\", null, \"A\", \"V\"", site.Get("CBlock.aspx?view=Other.aspx&apid=A&vid=V"));
            // LogicalId=3 still opens plain Home, dashboardId is passed on in Home's query, and
            // forceLogin sends even a logged-in user to Login.
            Assert.Contains("navigateView(\"/Home.aspx\"", site.Get("CBlock.aspx?LogicalId=3"));
            Assert.Contains("navigateView(\"/Home.aspx?dashboardId=12\"", site.Get("CBlock.aspx?dashboardId=12"));
            Assert.Contains("navigateView(\"/Login.aspx\"", site.Get("CBlock.aspx?forceLogin=1"));

            // Without a session, a ping or any event, DefaultLogOff included, answers with the
            // login view; forceLogin given as a query on the post does the same.
            var anonymous = new Site();
            Assert.Contains("navigateView(\"/Login.aspx\"", anonymous.CBlock("<PING apid='a' monk='m' active='true'/>"));
            Assert.Contains("navigateView(\"/Login.aspx\"", anonymous.CBlock(Site.Event("Welririx.Home.HomePageApplet", "DefaultLogOff")));
            Assert.Contains("navigateView(\"/Login.aspx\"", anonymous.CBlock(Site.Event("Welririx.Home.HomePageApplet", "InitView"), "?forceLogin=1"));
        }

        [Fact]
        public void Events_call_the_applet_and_popups_set_the_control()
        {
            var site = LoggedIn("cb-event");
            // Event parameters can come as typed PARAM elements or inside the method name, as in
            // InitView(8).
            Assert.Contains("navigateView(\"/Home.aspx?dashboardId=7\"",
                site.CBlock(Site.Event("Welririx.Home.HomePageApplet", "InitView", prms: "<PARAM type='System.Int32'>7</PARAM>")));
            Assert.Contains("navigateView(\"/Home.aspx?dashboardId=8\"", site.CBlock(Site.Event("Welririx.Home.HomePageApplet", "InitView(8)")));

            Site.Db.Execute("INSERT OR REPLACE INTO AccessItems (AccessId, Description) VALUES (3101, 'Popup item')");
            // SystemPopupClosed with no applet sets the value of control ctl and focuses it. An
            // AccessItem gives its key, an int its number and an untyped PARAM its text, while -1
            // sets nothing.
            string component = site.CBlock(Site.Event("", "SystemPopupClosed", prms: "<PARAM type='Welririx.Core.AccessItem'>3101</PARAM>"));
            Assert.Contains("cblock.setControlValue(\"ctl\", \"3101\");", component);
            Assert.Contains("cblock.setFocus(\"ctl\");", component);
            Assert.Contains("cblock.setControlValue(\"ctl\", \"42\");", site.CBlock(Site.Event("", "SystemPopupClosed", prms: "<PARAM type='System.Int32'>42</PARAM>")));
            Assert.DoesNotContain("setControlValue", site.CBlock(Site.Event("", "SystemPopupClosed", prms: "<PARAM type='System.Int32'>-1</PARAM>")));
            Assert.Contains("cblock.setControlValue(\"ctl\", \"abc\");", site.CBlock(Site.Event("", "SystemPopupClosed", prms: "<PARAM>abc</PARAM>")));

            // An unknown event name is answered with an error naming the applet and the event.
            Assert.Contains("showErrorMessage(\"Error\", \"Applet Welririx.Home.HomePageApplet has no event Nothing\")",
                site.CBlock(Site.Event("Welririx.Home.HomePageApplet", "Nothing")));
        }

        [Fact]
        public void Kai_cleans_up_the_applet_then_calls_the_parent()
        {
            var site = LoggedIn("cb-kai");
            // KAI ends applet HomePageApplet:1 and then calls pmtd on the parent given by pmon and
            // paid, so the navigation carries the parent's id HomePageApplet:2.
            string answer = site.CBlock("<KAI apid='HomePageApplet:1' monk='Welririx.Home.HomePageApplet' pmon='Welririx.Home.HomePageApplet' paid='HomePageApplet:2' pmtd='InitView'/>");
            Assert.Contains("navigateView(\"/Home.aspx\", \"Welririx.Home.HomePageApplet\", \"HomePageApplet:2\"", answer);
            // An empty apid leaves nothing to end and is reported as an error.
            Assert.Contains("Could not kill applet requested in", site.CBlock("<KAI apid='' monk='x'/>"));
        }

        [Fact]
        public void Ping_audits_activity_and_logs_out_an_inactive_user()
        {
            var site = LoggedIn("cb-ping");
            // An event sets LastActivity on the open session row.
            site.CBlock(Site.Event("Welririx.Home.HomePageApplet", "InitView"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM UserSessions WHERE UserName = 'cb-ping' AND LastActivity IS NOT NULL"));

            // A ping without active changes no view, while active='false' logs the user out and
            // closes the session row.
            Assert.DoesNotContain("navigateView", site.CBlock("<PING apid='Welririx.Login.LoginApplet:0' monk='m'/>"));
            Assert.Contains("navigateView(\"/Login.aspx\"", site.CBlock("<PING apid='Welririx.Login.LoginApplet:0' monk='m' active='false'/>"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM UserSessions WHERE UserName = 'cb-ping' AND LogoutTime IS NULL"));
        }

        [Fact]
        public void Ping_close_to_the_session_timeout_asks_to_stay_signed_in()
        {
            // The session timeout drops from 20 to 1, so a ping right after login already counts
            // as close to it and a question box comes back.
            Site.WithSettings(c => c, w => w.Replace("timeout=\"20\"", "timeout=\"1\""), () =>
            {
                var site = LoggedIn("cb-inactive");
                string question = site.CBlock("<PING apid='Welririx.Login.LoginApplet:0' monk='m'/>");
                Assert.Contains("cblock.showMessageBox(\"Question\", \"Inactivity\"", question);
                // StayActive is sent to the InactivityMessageApplet instance whose id, hex digits
                // after the colon, is taken from the question.
                string answer = site.CBlock(Site.Event("Welririx.Login.InactivityMessageApplet", "StayActive", "",
                    System.Text.RegularExpressions.Regex.Match(question, "InactivityMessageApplet:[0-9a-f]+").Value));
                Assert.DoesNotContain("showErrorMessage", answer);
                Assert.Contains("cblock.finish()", answer);
            });
        }

        [Fact]
        public void A_second_login_ends_the_first_session()
        {
            var first = LoggedIn("cb-twice");
            LoggedIn("cb-twice");
            // The second login of the same user invalidates the first session, so its next event
            // and page request both go to Login, and the log records why.
            Assert.Contains("navigateView(\"/Login.aspx\"", first.CBlock(Site.Event("Welririx.Home.HomePageApplet", "InitView")));
            Assert.Contains("Return to Login - Session is invalid", Site.LogText());
            Assert.Contains("navigateView(\"/Login.aspx\"", first.Get("CBlock.aspx"));
        }
    }
}
