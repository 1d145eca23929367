/*
 * Posts applet calls as JSON to the UIServerEndPoint.asmx methods and checks the result, the
 * client commands and the error that come back. Call wraps one call object in a request's Calls
 * array, and LoggedIn adds and logs in the user first.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class UIServerEndPointTests
    {
        private static Site LoggedIn(string user)
        {
            Site.AddUser(user, "pw");
            var site = new Site();
            site.Login(user, "pw");
            return site;
        }

        private static string Call(Site site, string method, string call)
        {
            return site.PostJson("UIServerEndPoint.asmx/" + method, "{\"request\":{\"Calls\":[" + call + "]}}");
        }

        /// <summary>
        /// The plain and the async method run the same calls against the same expectations.
        /// </summary>
        [Theory]
        [InlineData("ProcessRequest")]
        [InlineData("ProcessRequestAsync")]
        public void Runs_the_applet_call_and_gives_back_its_result_and_commands(string method)
        {
            var site = LoggedIn("uisep_" + method);
            var answer = Call(site, method, "{\"Moniker\":\"Welririx.Home.HomePageApplet\",\"Method\":\"InitView\",\"Arguments\":[5]}");
            Assert.Contains("\"Result\":\"Success (0): \"", answer);
            // Commands are script text inside a JSON string, so their quotes come back escaped
            // twice.
            Assert.Contains("cblock.navigateView(\\\"/Home.aspx?dashboardId=5\\\"", answer);
            Assert.Contains("\"Error\":null", answer);

            // The launched applet's instance id is read from the answer so that the second call
            // can address that instance by AppletId instead of by moniker.
            var id = Regex.Match(answer, "HomePageApplet:[0-9a-f]+").Value;
            answer = Call(site, method, "{\"AppletId\":\"" + id + "\",\"Method\":\"InitView\",\"Arguments\":[6]}");
            Assert.Contains("dashboardId=6\\\", \\\"Welririx.Home.HomePageApplet\\\", \\\"" + id, answer);
        }

        [Fact]
        public void An_array_argument_becomes_the_parameter_s_array()
        {
            // The third argument, a JSON array, binds to an array parameter, and its one element
            // becomes the dashboard id.
            Assert.Contains("cblock.navigateView(\\\"/Home.aspx?dashboardId=32\\\"", Call(LoggedIn("uisep_array"), "ProcessRequest",
                "{\"Moniker\":\"Welririx.Home.HomePageApplet\",\"Method\":\"LaunchPage\",\"Arguments\":[\"x\",\"Home\",[\"32\"]]}"));
        }

        [Fact]
        public void Unknown_applet_or_method_comes_back_as_an_error()
        {
            var site = LoggedIn("uisep_unknown");
            // Failures come back as text in the answer's Error field.
            Assert.Contains("\"Error\":\"Unknown applet Welririx.Home.NoSuchApplet\"",
                Call(site, "ProcessRequest", "{\"Moniker\":\"Welririx.Home.NoSuchApplet\",\"Method\":\"InitView\"}"));
            Assert.Contains("\"Error\":\"Applet Welririx.Home.HomePageApplet has no event NoSuch\"",
                Call(site, "ProcessRequest", "{\"Moniker\":\"Welririx.Home.HomePageApplet\",\"Method\":\"NoSuch\"}"));
        }
    }
}
