/*
 * Gives the tests one HTTP client per browser session against the running site, plus static
 * helpers that work past HTTP: the site's database, its log file, and restarting it with edited
 * settings. Each Site has its own cookie container, so a Login holds for later requests on that
 * instance only. CBlock reuses the view state from a first GET. AddUser and Db write straight to
 * the database file the site reads.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Welririx.Core.Data;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A browser session against the running site (started by start.sh).</summary>
    public class Site
    {
        /// <summary>
        /// The SITE_URL environment variable overrides the default local address.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/";
        /// <summary>
        /// The web root is found two folders above the test binaries, under src/NextGen.
        /// </summary>
        public static readonly string WebRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../src/NextGen"));
        public static readonly CDBProvider Db = new CDBProvider("WelririxData", Path.Combine(WebRoot, "App_Data/Welririx.db"));

        private readonly HttpClient m_Client;
        /// <summary>
        /// The handler is given this container, so cookies the site sets go with every later
        /// request from this instance.
        /// </summary>
        public CookieContainer Cookies = new CookieContainer();

        public Site()
        {
            m_Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(BaseUrl) };
        }

        public HttpResponseMessage Send(HttpRequestMessage req)
        {
            // Blocks on the task, so callers get the response synchronously.
            return m_Client.SendAsync(req).Result;
        }

        public string Get(string path)
        {
            var resp = m_Client.GetAsync(path).Result;
            return resp.Content.ReadAsStringAsync().Result;
        }

        public string Post(string path, IDictionary<string, string> form)
        {
            var resp = m_Client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
            return resp.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts JSON, as a script service call, and gives the answer.</summary>
        public string PostJson(string path, string json)
        {
            var resp = m_Client.PostAsync(path, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result;
            return resp.Content.ReadAsStringAsync().Result;
        }

        private string m_ViewState;

        /// <summary>Posts the request XML to CBlock.aspx as the client does (after a first GET) and gives the answer.</summary>
        public string CBlock(string requestXml, string query = "")
        {
            if (m_ViewState == null)
                m_ViewState = Regex.Match(Get("CBlock.aspx"), "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
            // query is appended straight to the page name, so it must begin with ?.
            return Post("CBlock.aspx" + query, new Dictionary<string, string> { { "__VIEWSTATE", m_ViewState }, { "m_RequestData", requestXml } });
        }

        public static string Event(string moniker, string fn, string data = "", string applet = "", string prms = "")
        {
            // Arguments are inserted as they are, so data and prms must be XML fragments, and the
            // attribute values must not contain single quotes.
            return string.Format("<REQUEST><DATA>{0}</DATA><EVENT applet='{1}' moniker='{2}' fn='{3}' src='ctl' vid='v1' page='x.aspx'>{4}</EVENT></REQUEST>",
                data, applet, moniker, fn, prms);
        }

        public string Login(string user, string password)
        {
            // The user name and password go in as the two ITEM fields of the login applet's
            // AttemptLogin event.
            return CBlock(Event("Welririx.Login.LoginApplet", "AttemptLogin",
                "<ITEM name='UserNameField'>" + user + "</ITEM><ITEM name='PasswordField'>" + password + "</ITEM>"));
        }

        /// <summary>Adds (or replaces) a user with the given password, as add-user.sh does.</summary>
        public static void AddUser(string user, string password, string windowsName = null)
        {
            // INSERT OR REPLACE lets a user be added again with a new password, and the hash is
            // taken over the user name as well as the password.
            Db.Execute("INSERT OR REPLACE INTO Users (UserName, PasswordHash, WindowsName) VALUES (@p0, @p1, @p2)",
                user, Welririx.Core.AccessControl.AccessUser.HashPassword(user, password), windowsName);
            // Deleting the user's sessions means a reused name starts with none open.
            Db.Execute("DELETE FROM UserSessions WHERE UserName = @p0", user);
        }

        /// <summary>Runs the action against the site restarted with the settings files edited; restarts it as it was afterwards.</summary>
        public static void WithSettings(Func<string, string> editConfig, Func<string, string> editWebConfig, Action action)
        {
            string config = Path.Combine(WebRoot, "Welririx8.config"), web = Path.Combine(WebRoot, "web.config");
            // The originals are read first so that the finally block can write them back even when
            // the action or a restart throws.
            string oldConfig = File.ReadAllText(config), oldWeb = File.ReadAllText(web);
            try
            {
                File.WriteAllText(config, editConfig(oldConfig));
                File.WriteAllText(web, editWebConfig(oldWeb));
                Restart();
                action();
            }
            finally
            {
                File.WriteAllText(config, oldConfig);
                File.WriteAllText(web, oldWeb);
                Restart();
            }
        }

        private static void Restart()
        {
            // Runs the start script found two folders above the web root and waits for it to
            // finish.
            var start = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(WebRoot, "../../start.sh")) { UseShellExecute = false });
            start.WaitForExit();
        }

        public static string LogText()
        {
            var file = Path.Combine(WebRoot, "App_Data/Logs/Welririx8.log");
            // FileShare.ReadWrite lets the log be read while the site still holds it open for
            // writing.
            using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(s).ReadToEnd();
        }
    }
}
