/*
 * Calls the map service handler with query strings and compares its JSON, JSONP and TypeScript
 * declaration answers. Each test logs in a new user that holds the given access ids. Location and
 * NewKey insert rows under random keys so that repeated runs don't clash in the shared database.
 * The data and gis services read a record by moniker and key, config returns sections of the map
 * drawer settings, and format=d.ts returns declarations of the types a service gives.
 */
using System;
using Xunit;

namespace Tests
{
    public class MapServiceTests
    {
        private static int NewKey()
        {
            // Seeding Random from a GUID hash gives a new sequence on each call, and keys of
            // 1000000 or more stay away from small fixed ids such as the grid tests' 4001 to 4004.
            return new Random(Guid.NewGuid().GetHashCode()).Next(1000000, int.MaxValue);
        }

        private static Site LoggedIn(params int[] access)
        {
            // Ten hex characters of a new GUID make the user name unlikely to repeat, so no
            // earlier grants carry over.
            var user = "map" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Site.AddUser(user, "pw");
            foreach (var id in access)
                Site.Db.Execute("INSERT INTO UserAccess (UserName, AccessId) VALUES (@p0, @p1)", user, id);
            var site = new Site();
            site.Login(user, "pw");
            return site;
        }

        private static string Map(Site site, string query)
        {
            return site.Get("Services/MapService.ashx?" + query);
        }

        private static int Location(object name, object latitude, object longitude)
        {
            var key = NewKey();
            // DBNull.Value stores SQL NULL, which the tests use to leave a field empty.
            Site.Db.Execute("INSERT INTO Locations (LocationId, Name, Latitude, Longitude) VALUES (@p0, @p1, @p2, @p3)", key, name, latitude, longitude);
            return key;
        }

        [Fact]
        public void Access_tells_whether_the_user_has_each_id_as_json_or_jsonp()
        {
            var site = LoggedIn(47303, 1);
            // The user holds id 1 but not id 2, and each asked id gets its own key in the answer.
            Assert.Equal("{\"1\":true,\"2\":false}", Map(site, "service=access&accessid=1,2"));
            // With a callback, the JSON is wrapped in a call to it. A callback name that contains
            // a dash is rejected.
            Assert.Equal("app.cb({\"1\":true});", Map(site, "service=access&accessid=1&callback=app.cb"));
            Assert.Contains("invalid callback value", Map(site, "service=access&accessid=1&callback=a-b"));
        }

        [Fact]
        public void Data_gives_the_non_empty_fields_or_the_named_ones()
        {
            var site = LoggedIn(47303);
            var item = NewKey();
            Site.Db.Execute("INSERT INTO AccessItems (AccessId, Description) VALUES (@p0, @p1)", item, "Gate");
            // Without a fields list, every non-empty field of the record is returned.
            Assert.Equal("{\"AccessId\":" + item + ",\"Description\":\"Gate\"}", Map(site, "service=data&moniker=Welririx.Core.AccessItem:view&key=" + item));

            var key = Location(DBNull.Value, 1.5, DBNull.Value);
            // Name and Longitude are NULL, so only the key and Latitude appear.
            Assert.Equal("{\"LocationId\":" + key + ",\"Latitude\":1.5}", Map(site, "service=data&moniker=Welririx.GIS.Location&key=" + key));
            // With a fields list, NULL fields are left out, the key isn't added, and an unknown
            // name maps to an error message.
            Assert.Equal("{\"Latitude\":1.5,\"Nope\":\"Welririx.GIS.Location has no field Nope\"}",
                Map(site, "service=data&moniker=Welririx.GIS.Location&key=" + key + "&fields=Latitude,Name,Nope"));
        }

        [Fact]
        public void Gis_gives_the_markers_of_the_record()
        {
            var site = LoggedIn(47303);
            var key = Location("Depot", 52.520008, 13.404954);
            // The marker label comes from the Name column, as the datasets config maps it.
            Assert.Equal("{\"markers\":[{\"Latitude\":52.520008,\"Longitude\":13.404954,\"Label\":\"Depot\"}]}", Map(site, "service=gis&moniker=Welririx.GIS.Location&key=" + key));
            key = Location("Nowhere", 52.5, DBNull.Value);
            // Without a longitude the record yields no marker.
            Assert.Equal("{\"markers\":[]}", Map(site, "service=gis&moniker=Welririx.GIS.Location&key=" + key));
        }

        [Fact]
        public void Config_gives_each_element_and_refuses_others()
        {
            var site = LoggedIn(47303);
            var datasets = "{\"Datasets\":[{\"Moniker\":\"Welririx.GIS.Location\",\"Latitude\":\"Latitude\",\"Longitude\":\"Longitude\",\"Label\":\"Name\"}]}";
            var tools = "{\"Tools\":[{\"Name\":\"marker\"},{\"Name\":\"polygon\"}]}";
            Assert.Equal(datasets, Map(site, "service=config&config=mapdrawer.datasets"));
            Assert.Equal(tools, Map(site, "service=config&config=mapdrawer.tools"));
            // The whole mapdrawer section nests both elements under their element names.
            Assert.Equal("{\"DatasetsElement\":" + datasets + ",\"DatasetToolsElement\":" + tools + "}", Map(site, "service=config&config=mapdrawer"));
            Assert.Contains("invalid config value", Map(site, "service=config&config=other"));
        }

        [Fact]
        public void Dts_declares_the_types_each_service_gives()
        {
            var site = LoggedIn(47303);
            // The access service's answer is declared as an open bag with string keys.
            Assert.Equal("interface Bag {\n    [key: string]: any;\n}\n", Map(site, "service=access&format=d.ts"));
            Assert.Equal("interface MapMarker {\n    Latitude: number;\n    Longitude: number;\n    Label: string;\n}\n", Map(site, "service=gis&format=d.ts"));
            Assert.Contains("interface Component {\n    Moniker: string;\n    PrimaryKey: any;\n    IsNullRec: boolean;\n}", Map(site, "service=data&moniker=Welririx.GIS.Location&format=d.ts"));
            Assert.Contains("    DatasetToolsElement: MapDrawerToolsConfigElement;\n", Map(site, "service=config&config=mapdrawer&format=d.ts"));
            Assert.Contains("    Config: MapDrawerConfig;\n", Map(site, "service=config&config=mapdrawer.datasets&format=d.ts"));
            Assert.StartsWith("interface ToolElement {", Map(site, "service=config&config=mapdrawer.tools&format=d.ts"));
        }

        [Fact]
        public void No_logged_in_user_gets_no_data()
        {
            // A site with no login gets an error page and none of the access map.
            var html = Map(new Site(), "service=access&accessid=1");
            Assert.Contains("Error 500", html);
            Assert.DoesNotContain("\"1\":", html);
        }
    }
}
