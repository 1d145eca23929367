/*
 * Tests auto-complete search over AccessItems descriptions in four ways. The first posts to
 * AutoCompleteService.asmx/Search as a logged-in user. The second builds a SearchService directly
 * on a temporary Release-mode configuration. The third searches per provider for users of two
 * providers. The last builds a service that fails. The static constructor seeds rows 9101 to 9103
 * before any test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using NextGen;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.IndexSearch;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shared collection keeps these tests, which re-initialize the static ServerApplication,
    /// from running in parallel with the others in it.
    /// </summary>
    [Collection("ServerApplication")]
    public class AutoCompleteTests
    {
        /// <summary>
        /// The moniker of the searched item type; it is also the name of its index directory under
        /// App_Data/Index.
        /// </summary>
        private const string Monk = "Welririx.Core.AccessItem";

        static AutoCompleteTests()
        {
            // The site builds the index from the database on its first search: the rows go in first, an index left from an earlier run goes.
            Site.Db.Execute("INSERT OR REPLACE INTO AccessItems (AccessId, Description) VALUES (9101, 'Quokka red'), (9102, 'Quokka blue'), (9103, 'Quoll red')");
            var index = Path.Combine(Site.WebRoot, "App_Data/Index", Monk);
            if (Directory.Exists(index))
                Directory.Delete(index, true);
            // The static constructor runs once per test run, so the user is added once.
            Site.AddUser("autocomplete9", "pw");
        }

        /// <summary>
        /// Logs in on a new Site, posts the search and pulls every numeric Key from the JSON answer
        /// with a regex. Key order is not checked, so callers sort.
        /// </summary>
        private static string[] Search(string inputs, string text, int max = 10)
        {
            var site = new Site();
            site.Login("autocomplete9", "pw");
            // Only double quotes in inputs are escaped, so the inputs JSON travels as a string
            // inside the body; for example {"AccessId":"9102"} is sent as {\"AccessId\":\"9102\"}.
            var body = "{\"inputs\":\"" + inputs.Replace("\"", "\\\"") + "\",\"criteria\":{\"Moniker\":\"" + Monk
                + "\",\"Property\":\"Description\",\"Text\":\"" + text + "\",\"MaxResults\":" + max + "}}";
            var req = new HttpRequestMessage(HttpMethod.Post, "AutoCompleteService.asmx/Search") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            var json = site.Send(req).Content.ReadAsStringAsync().Result;
            return Regex.Matches(json, "\"Key\":\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Re-initializes the shared static ServerApplication from a new temp directory in Release
        /// mode with app.log as its log, and returns that directory.
        /// </summary>
        private static string TempSite(string inner)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welririx-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "Welririx8.config"), "<Welririx8><System runtimeMode='Release' logFile='app.log'/>" + inner + "</Welririx8>");
            Assert.True(ServerApplication.Initialize(dir).IsSuccess);
            return dir;
        }

        [Fact]
        public void Typed_letters_find_the_matching_access_items_at_most_MaxResults()
        {
            // Matching ignores case: QUOK finds both Quokka rows but not Quoll, and quokkas,
            // longer than any word, finds nothing.
            Assert.Equal(new[] { "9101", "9102" }, Search("{}", "QUOK").OrderBy(k => k));
            // quo matches all three rows, so MaxResults 1 leaves a single key.
            Assert.Single(Search("{}", "quo", 1));
            Assert.Empty(Search("{}", "quokkas"));
        }

        [Fact]
        public void Input_values_narrow_the_result()
        {
            // The Description input Red narrows quo to the two red rows, 9101 and 9103, despite
            // the difference in case.
            Assert.Equal(new[] { "9101", "9103" }, Search("{\"Description\":\"Red\"}", "quo").OrderBy(k => k));
            // An AccessId input picks out the single row 9102.
            Assert.Equal(new[] { "9102" }, Search("{\"AccessId\":\"9102\"}", "quo"));
        }

        [Fact]
        public void Release_mode_searches_the_enabled_index_nodes()
        {
            var dir = TempSite("<Monikers><Moniker name='" + Monk + "' table='AccessItems' key='AccessId'/></Monikers><AutoComplete>"
                + "<IndexNode moniker='" + Monk + "' fields='Description'/><IndexNode moniker='Welririx.Core.Other' enabled='false'/></AutoComplete>");
            // The manager reads the AUTOCOMPLETE section just loaded from the temp config and uses
            // a user on the test database, whose AccessItems rows the index is built from.
            var manager = new Welririx8ConfigManager(dir, (AutoCompleteConfig)ServerApplication.ConfigContext.GetConfig("AUTOCOMPLETE"), new AccessUser(Site.Db));
            manager.CreateIndexManager(Monk).Create();
            // Only enabled index nodes are handed to the service, so the node marked
            // enabled='false' has no index to search.
            var service = new SearchService(manager, manager.GetEnabledIndexNodes(), manager.GetBehavior());
            // quokka r matches Quokka red but not Quokka blue, since the r must match a word of
            // the description.
            var found = service.Search(new SearchCriteria { Moniker = Monk, Property = "Description", Text = "quokka r" });
            Assert.Equal("Quokka red", found.Single().Fields["Description"]);
            // The disabled node's moniker yields an empty result rather than an error.
            Assert.Empty(service.Search(new SearchCriteria { Moniker = "Welririx.Core.Other", Property = "Description", Text = "quokka" }));
        }

        [Fact]
        public void Users_of_two_providers_each_search_their_provider_s_index()
        {
            var dir = TempSite("<Monikers><Moniker name='" + Monk + "' table='AccessItems' key='AccessId'/></Monikers><AutoComplete>"
                + "<IndexNode moniker='" + Monk + "' fields='Description'/></AutoComplete><Providers><Provider name='A' database='A.db'/><Provider name='B' database='B.db'/></Providers>");
            // Each provider gets its own new SQLite file with one row naming the provider, and its
            // own index under a directory named after it.
            foreach (var name in new[] { "A", "B" })
            {
                Mono.Data.Sqlite.SqliteConnection.CreateFile(Path.Combine(dir, name + ".db"));
                var user = new AccessUser(new Welririx.Core.Data.CDBProvider(name, Path.Combine(dir, name + ".db")));
                user.UsersDefaultProvider.Execute("CREATE TABLE AccessItems (AccessId, Description)");
                user.UsersDefaultProvider.Execute("INSERT INTO AccessItems VALUES (1, @p0)", "Numbat " + name);
                new Welririx8ConfigManager(Path.Combine(dir, name), (AutoCompleteConfig)ServerApplication.ConfigContext.GetConfig("AUTOCOMPLETE"), user).CreateIndexManager(Monk).Create();
                // Entering the user's security context makes the new AutoCompleteService search
                // that user's provider, so A finds Numbat A and B finds Numbat B.
                Welririx.Core.Security.UserSecurityService.EnterUserSecurityContext(user);
                var found = new AutoCompleteService().Search("{}", new SearchCriteria { Moniker = Monk, Property = "Description", Text = "numbat" });
                Assert.Equal("Numbat " + name, found.Single().Fields["Description"]);
            }
            Welririx.Core.Security.UserSecurityService.ExitUserSecurityContext();
        }

        [Fact]
        public void A_failure_to_build_the_service_is_logged_and_rethrown()
        {
            // Two providers and no logged-in user: the user's provider can't be named.
            var dir = TempSite("<Providers><Provider name='A' database='a.db'/><Provider name='B' database='b.db'/></Providers>");
            // Construction throws NullReferenceException, and the failure must still reach the log
            // first.
            Assert.Throws<NullReferenceException>(() => new AutoCompleteService());
            // The tabs on both sides match AutoComplete as a whole tab-separated log field.
            Assert.Contains("\tAutoComplete\t", File.ReadAllText(Path.Combine(dir, "app.log")));
        }
    }
}
