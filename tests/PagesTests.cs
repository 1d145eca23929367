/*
 * Fetches NewView.aspx, Menu.aspx, Comments.aspx and ChoicePage.aspx as anonymous and logged-in
 * users, and checks their HTML and script. NewUser adds a uniquely named user with an optional
 * theme, and LoggedIn logs a new Site in as that user, so each test has its own session. NewView
 * is checked for the applet it launches, its error-and-close script, and the redirect to login
 * when the user or the session is gone.
 */
using System;
using Xunit;

namespace Tests
{
    public class PagesTests
    {
        private static string NewUser(string theme = null)
        {
            var user = "pages" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Site.AddUser(user, "pw");
            // A null theme stores NULL, which the menu test shows as the standard theme.
            Site.Db.Execute("UPDATE Users SET Theme = @p0 WHERE UserName = @p1", theme, user);
            return user;
        }

        private static Site LoggedIn(string user)
        {
            var site = new Site();
            site.Login(user, "pw");
            return site;
        }

        [Fact]
        public void NewView_launches_the_applet_of_the_moniker_or_the_tab_id()
        {
            var site = LoggedIn(NewUser());
            // appletParams reaches the Home applet as its dashboard id.
            Assert.Contains("cblock.navigateView(\"/Home.aspx?dashboardId=5\"", site.Get("NewView.aspx?monk=Welririx.Home.HomePageApplet&appletParams=5"));
            // The moniker is unknown, but the tab id Home still launches the Home applet with the
            // parameter.
            Assert.Contains("cblock.navigateView(\"/Home.aspx?dashboardId=7\"", site.Get("NewView.aspx?monk=No.Such.Applet&tabid=Home&apid=&appletParams=7"));
            // unknown moniker, unknown tab id, two parameters for Home's one
            foreach (var q in new[] { "monk=No.Such.Applet", "monk=Welririx.Home.HomePageApplet&tabid=NoSuchTab", "monk=Welririx.Home.HomePageApplet&appletParams=5|6" })
            {
                var html = site.Get("NewView.aspx?" + q);
                // Each bad request gets an error message and a script that closes the view.
                Assert.Contains("cblock.showErrorMessage(\"Error\", \"This view will close. If the problem persists, please contact your administrator at admin@localhost.", html);
                Assert.Contains("cblock.closeTaskView();", html);
            }
        }

        [Fact]
        public void NewView_without_a_user_or_with_an_invalid_session_shows_the_login_view()
        {
            Assert.Contains("cblock.navigateView(\"/Login.aspx\"", new Site().Get("NewView.aspx?monk=Welririx.Home.HomePageApplet"));
            Assert.Contains("Return to Login - User no longer logged in", Site.LogText());

            var user = NewUser();
            var first = LoggedIn(user);
            // Logging in again as the same user leaves the first Site with an invalid session.
            LoggedIn(user);
            Assert.Contains("cblock.navigateView(\"/Login.aspx\"", first.Get("NewView.aspx?monk=Welririx.Home.HomePageApplet"));
            Assert.Contains("Return to Login - invalid session", Site.LogText());
            // AddUser cleared this user's earlier sessions, so of the two new sessions exactly one
            // ends up with a logout time.
            Assert.Equal(1, Site.Db.Query("SELECT 1 FROM UserSessions WHERE UserName = @p0 AND LogoutTime IS NOT NULL", user).Rows.Count);
        }

        [Fact]
        public void Menu_links_the_debug_files_and_the_theme_and_shows_the_menu_when_asked()
        {
            var html = new Site().Get("Menu.aspx");
            Assert.Contains("src=\"/aspnet_client/menuCombined.js\"", html);
            Assert.Contains("href=\"/aspnet_client/dorverenControlsCombined.css\"", html);
            Assert.Contains("href=\"/aspnet_client/themes/standard.css\"", html);
            Assert.Contains("src=\"/aspnet_client/themes/standard.js\"", html);
            Assert.DoesNotContain("MenuCtrl", html);
            Assert.Contains("<div id=\"MenuCtrl\">", new Site().Get("Menu.aspx?showmenu=true"));

            // The user theme themes/dark replaces every standard theme link.
            html = LoggedIn(NewUser("themes/dark")).Get("Menu.aspx");
            Assert.Contains("href=\"/aspnet_client/themes/dark.css\"", html);
            Assert.DoesNotContain("themes/standard", html);
        }

        [Fact]
        public void Comments_shows_the_bar_the_button_and_the_editor_disabled_when_readonly()
        {
            var html = new Site().Get("Comments.aspx");
            Assert.Contains("<div id=\"NavigationBar1\">", html);
            Assert.Contains("<input type=\"button\" value=\"Save\" id=\"button1\" />", html);
            Assert.Contains("<textarea id=\"CommentEdit\"></textarea>", html);
            // readonly=true renders the editor disabled.
            Assert.Contains("<textarea disabled=\"disabled\" id=\"CommentEdit\">", new Site().Get("Comments.aspx?readonly=true"));
        }

        [Fact]
        public void ChoicePage_renders()
        {
            Assert.Contains("<div id=\"choice\">", new Site().Get("ChoicePage.aspx"));
        }
    }
}
