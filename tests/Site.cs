using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Welririx.Core.Data;

namespace Tests
{
    /// <summary>A browser session against the running site (started by start.sh).</summary>
    public class Site
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/";
        public static readonly string WebRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../src/NextGen"));
        public static readonly CDBProvider Db = new CDBProvider("WelririxData", Path.Combine(WebRoot, "App_Data/Welririx.db"));

        private readonly HttpClient m_Client;
        public CookieContainer Cookies = new CookieContainer();

        public Site()
        {
            m_Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(BaseUrl) };
        }

        public HttpResponseMessage Send(HttpRequestMessage req)
        {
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

        public static string LogText()
        {
            var file = Path.Combine(WebRoot, "App_Data/Logs/Welririx8.log");
            using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(s).ReadToEnd();
        }
    }
}
