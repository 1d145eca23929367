/*
 * Tests requests sent as CBlock XML. PREFS saves preferences per user and page, and ERRMSG shows a
 * client error. LEE writes an error report, which SEM mails without a login. Viewer requests to
 * CBlock.aspx log in the user named in an encrypted ticket and open an applet with a key.
 * MakeTicket encrypts such a ticket with the ticketKey from the site's Welririx8.config.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class CBlockRequestTests
    {
        /// <summary>
        /// Adds the user with password pw and returns a new Site already logged in as that user.
        /// </summary>
        private static Site LoggedIn(string user)
        {
            Site.AddUser(user, "pw");
            var site = new Site();
            site.Login(user, "pw");
            return site;
        }

        [Fact]
        public void Prefs_are_kept_for_the_page_and_saved_for_the_user()
        {
            // A GUID suffix gives a user with no older preference rows, so the row count of one
            // holds on every run.
            var user = "prefs5" + Guid.NewGuid().ToString("N");
            const string attrs = "page='/x/Home.aspx' apid='HomePageApplet:p5' monk='Welririx.Home.HomePageApplet'";
            // Both PREF elements share page, apid and monk, so they are saved as one row. The
            // row's Data maps each id to its type and value, and the self-closing split gets an
            // empty value.
            LoggedIn(user).CBlock("<PREFS><PREF id='grid1' type='columns' " + attrs + ">name,date</PREF><PREF id='split' type='size' " + attrs + "/></PREFS>");
            var rows = Site.Db.Query("SELECT Moniker, Page, Data FROM Preferences WHERE UserName = @p0", user).Rows;
            Assert.Equal(1, rows.Count);
            Assert.Equal("Welririx.Home.HomePageApplet", rows[0]["Moniker"]);
            // Only the file name of the page is kept: /x/Home.aspx is stored as Home.aspx.
            Assert.Equal("Home.aspx", rows[0]["Page"]);
            Assert.Equal("{\"grid1\":{\"type\":\"columns\",\"value\":\"name,date\"},\"split\":{\"type\":\"size\",\"value\":\"\"}}", rows[0]["Data"]);
        }

        [Fact]
        public void Errmsg_opens_the_error_box()
        {
            var answer = LoggedIn("errmsg5").CBlock("<ERRMSG title='T5' msg='it failed'/>");
            // The title and the message are combined as Client Error (T5): it failed.
            Assert.Contains("cblock.showErrorMessage(\"Error\", \"Client Error (T5): it failed\");", answer);
        }

        [Fact]
        public void Lee_writes_the_report_and_sem_mails_it_without_a_login()
        {
            // A unique report name keeps reports from earlier runs from matching.
            var fnam = "report5-" + Guid.NewGuid().ToString("N") + ".html";
            LoggedIn("lee5").CBlock("<LEE cblk='cblock source' view='view source' desc='it broke' fnam='" + fnam + "' path='/App_Data/Reports/'/>");
            // The report is read as UTF-16 (Encoding.Unicode). It must name the user and provider
            // and hold the description, both sources and a table row for the CurrentUser session
            // entry.
            var report = File.ReadAllText(Path.Combine(Site.WebRoot, "App_Data/Reports", fnam), Encoding.Unicode);
            foreach (var part in new[] { "User: lee5  Provider: WelririxData", "it broke", "view source", "cblock source", "<TD>CurrentUser</TD>" })
                Assert.Contains(part, report);

            var to = Guid.NewGuid().ToString("N") + "@localhost";
            // A new Site has no session, which shows that SEM works without a login.
            var answer = new Site().CBlock("<SEM to='" + to + "' title='Problem 5' detail='the detail' file='/App_Data/Reports/" + fnam + "' comments='my comments'/>");
            Assert.Contains("cblock.showMessageBox(\"Info\", \"Message Sent\", \"Message successfully sent to " + to + "\"", answer);
            // Mail is dropped as .eml files in App_Data/Mail. The unique recipient picks out this
            // test's message, and Single fails if there are none or several.
            var mail = Directory.GetFiles(Path.Combine(Site.WebRoot, "App_Data/Mail"), "*.eml").Select(File.ReadAllText).Single(m => m.Contains("To: " + to));
            foreach (var part in new[] { "Subject: Problem 5", "my comments", "the detail", "filename=" + fnam })
                Assert.Contains(part, mail);

            // Report paths outside App_Data/Reports are refused, both when LEE writes and when SEM
            // attaches.
            Assert.Contains("Error report x5.aspx is not in App_Data/Reports", LoggedIn("lee5").CBlock("<LEE desc='d' fnam='x5.aspx' path='/'/>"));
            Assert.Contains("Error report /web.config is not in App_Data/Reports", new Site().CBlock("<SEM to='" + to + "' file='/web.config'/>"));
        }

        private static string MakeTicket(string text)
        {
            var key = XDocument.Load(Path.Combine(Site.WebRoot, "Welririx8.config")).Root.Element("System").Attribute("ticketKey").Value;
            var salt = new byte[8];
            new Random().NextBytes(salt);
            // Uses PBKDF2 with SHA-256 and 10000 rounds over a random 8-byte salt. The first 32
            // derived bytes become the AES key and the next 16 the IV.
            using (var kdf = new Rfc2898DeriveBytes(key, salt, 10000, HashAlgorithmName.SHA256))
            using (var aes = Aes.Create())
            {
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
                var plain = Encoding.UTF8.GetBytes(text);
                // The layout is the ASCII marker Salted__, then the salt, then the ciphertext made
                // with the Aes defaults, CBC with PKCS7 padding.
                var data = Encoding.ASCII.GetBytes("Salted__").Concat(salt).Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                // Base64 may contain +, / and =, so the text is escaped to survive as a query
                // value.
                return Uri.EscapeDataString(Convert.ToBase64String(data.ToArray()));
            }
        }

        private static string Viewer(string ticket, string query)
        {
            return new Site().Get("CBlock.aspx?monk=Welririx.Home.HomePageApplet&ticket=" + ticket + query);
        }

        [Fact]
        public void Viewer_request_logs_in_the_tickets_user_and_opens_the_applet_with_the_key()
        {
            Site.AddUser("viewer5", "pw5");
            Site.Db.Execute("INSERT OR REPLACE INTO AccessItems (AccessId, Description) VALUES (@p0, @p1)", 5005, "Viewer5 dashboard");
            // The ticket text is provider, user name and password separated by |.
            var ticket = MakeTicket("WelririxData|viewer5|pw5");
            // An integer key ki and a string key ks both become Home's dashboardId. id=Viewer5
            // resolves to AccessId 5005 of the row inserted above.
            Assert.Contains("cblock.navigateView(\"/Home.aspx?dashboardId=42\", \"Welririx.Home.HomePageApplet\"", Viewer(ticket, "&ki=42"));
            Assert.Contains("cblock.navigateView(\"/Home.aspx?dashboardId=abc\"", Viewer(ticket, "&ks=abc"));
            Assert.Contains("cblock.navigateView(\"/Home.aspx?dashboardId=5005\"", Viewer(ticket, "&id=Viewer5"));
            // isQuery=true opens Home without the key.
            Assert.Contains("cblock.navigateView(\"/Home.aspx\"", Viewer(ticket, "&ki=42&isQuery=true"));

            Assert.Contains("Invalid password for user \\u0027viewer5\\u0027 was found in encrypted ticket", Viewer(MakeTicket("WelririxData|viewer5|bad"), "&ki=1"));
            Assert.Contains("User name \\u0027nobody5\\u0027 in encrypted ticket could not be found", Viewer(MakeTicket("WelririxData|nobody5|pw"), "&ki=1"));
            // An empty ticket falls back to auto login, which the test configuration does not
            // allow.
            Assert.Contains("The system is not configured to allow auto login", Viewer("", "&ki=1"));
        }
    }
}
