/*
 * Drives the grid requests posted through CBlock.aspx (paging, filtering, sorting, counting,
 * selecting, exporting) against four AccessItems rows whose descriptions start with g4t-, and
 * checks the script each answer carries. The constructor seeds the user and rows and logs one
 * shared Site in. Grid builds a grid bound to AccessItem that keeps a Description filter on g4t-,
 * and Ask wraps it in a request element. Sorted by Description the rows run g4t-a 4002, g4t-b
 * 4003, g4t-ba 4004, g4t-c 4001, and most expectations below are traced from that order.
 */
using Xunit;

namespace Tests
{
    public class GridTests
    {
        private static Site m_Site;

        public GridTests()
        {
            // xUnit makes a new instance for each test, so the static field limits the seeding and
            // login to the first test that runs in the process.
            if (m_Site != null)
                return;
            Site.AddUser("g4grid", "pw");
            // INSERT OR REPLACE lets the seeding run again on a database that already holds these
            // ids without a key clash.
            Site.Db.Execute("INSERT OR REPLACE INTO AccessItems (AccessId, Description) VALUES (4001, 'g4t-c'), (4002, 'g4t-a'), (4003, 'g4t-b'), (4004, 'g4t-ba')");
            m_Site = new Site();
            m_Site.Login("g4grid", "pw");
        }

        private static string Grid(string attrs, string inner = "")
        {
            // The g4t- filter keeps other AccessItems rows out, so counts and orders depend only
            // on the four seeded rows.
            return "<grid id='g4' bind='Welririx.Core.AccessItem' " + attrs + "><filter column='Description' value='g4t-'/>" + inner + "</grid>";
        }

        private static string Ask(string name, string body, string attrs = "")
        {
            // attrs goes straight after monk='', so it must start with a space, as in "
            // level='2'".
            return m_Site.CBlock("<REQUEST><" + name + " vid='v1' apid='' monk=''" + attrs + ">" + body + "</" + name + "></REQUEST>");
        }

        [Fact]
        public void Page_sends_the_asked_page_or_clear_first()
        {
            // Page 2 of size 2 over the sorted rows is the third and fourth rows: 4004 g4t-ba and
            // 4001 g4t-c.
            Assert.Contains("\"page\":2,\"columns\":[\"AccessId\",\"Description\"],\"rows\":[[4004,\"g4t-ba\"],[4001,\"g4t-c\"]]",
                Ask("GPAGE", Grid("page='2' pagesize='2' sort='Description'")));
            // A grid id with no bind gives null columns and rows and only carries the page and
            // clearFirst.
            Assert.Contains("cblock.gridData(\"u\", {\"page\":2,\"columns\":null,\"rows\":null,\"selection\":[],\"clearFirst\":true",
                Ask("GPAGE", "<grid id='u' page='2'/>"));
        }

        [Fact]
        public void Filter_sends_the_matching_rows_from_the_first_page()
        {
            // The added g4t-b filter keeps g4t-b and g4t-ba, and the page falls back to 1 although
            // page 2 was asked. The lower-case column name still matches.
            Assert.Contains("\"page\":1,\"columns\":[\"AccessId\",\"Description\"],\"rows\":[[4003,\"g4t-b\"],[4004,\"g4t-ba\"]],",
                Ask("GFILTER", Grid("page='2' sort='Description'", "<filter column='description' value='g4t-b'/>")));
            Assert.Contains("AccessItems has no column Nope", Ask("GFILTER", Grid("", "<filter column='Nope' value='x'/>")));
            Assert.Contains("bad sort Description up", Ask("GFILTER", Grid("sort='Description up'")));
        }

        [Fact]
        public void Sort_orders_the_rows_or_asks_the_client_to()
        {
            // Descending Description gives g4t-c, g4t-ba, g4t-b, g4t-a.
            Assert.Contains("\"rows\":[[4001,\"g4t-c\"],[4004,\"g4t-ba\"],[4003,\"g4t-b\"],[4002,\"g4t-a\"]]", Ask("GSORT", Grid("sort='Description desc'")));
            // At level 2 the sortcolumns value, AccessId descending, decides the order over the
            // sort attribute.
            Assert.Contains("\"rows\":[[4004,\"g4t-ba\"],[4003,\"g4t-b\"],[4002,\"g4t-a\"],[4001,\"g4t-c\"]]",
                Ask("GSORT", Grid("sort='Description' sortcolumns='AccessId DESC'"), " level='2'"));
            // An unbound grid, or one marked nonboundsort, leaves the sorting to the client.
            Assert.Contains("\"performSort\":true", Ask("GSORT", "<grid id='u'/>"));
            Assert.Contains("\"performSort\":true", Ask("GSORT", Grid("nonboundsort='true'")));
        }

        [Fact]
        public void Total_records_counts_the_filtered_rows()
        {
            Assert.Contains("cview.getControl('g4', 'ipsDataGrid').setTotal(4);", Ask("GTOTALREC", Grid("")));
        }

        [Fact]
        public void Select_records_selects_the_range_and_clear_selection_clears_it()
        {
            // With page size 2, page 1 record 2 is 4003 and page 2 record 1 is 4004, so records
            // count from 1 and the range includes both ends.
            Assert.Contains("\"rows\":null,\"selection\":[\"4003\",\"4004\"]", Ask("GSELRECORDS", Grid("pagesize='2' sort='Description'")
                + "<from><page>1</page><recno>2</recno></from><to><page>2</page><recno>1</recno></to>"));
            Assert.Contains("\"selection\":[],", Ask("GCLEARSELECTION", Grid("selection='4001'")));
        }

        [Fact]
        public void Export_downloads_all_rows_as_csv_and_reports_a_bad_delimiter()
        {
            // Page size 1 doesn't limit the export: all four rows come out in Description order,
            // joined by ';' with CRLF line ends.
            Assert.Contains("cblock.downloadAttachment(\"\\\"g4.csv\\\"\", \"text/csv\", true, \"AccessId;Description\\r\\n4002;g4t-a\\r\\n4003;g4t-b\\r\\n4004;g4t-ba\\r\\n4001;g4t-c\");",
                m_Site.CBlock("<REQUEST><GRIDEXPORT exportfilename='g4.csv' exportdelimiter=';'>" + Grid("pagesize='1' sort='Description'") + "</GRIDEXPORT></REQUEST>"));
            // A delimiter of two characters is refused with this message.
            Assert.Contains("Invalid delimiter character ;;",
                m_Site.CBlock("<REQUEST><GRIDEXPORT exportfilename='g4.csv' exportdelimiter=';;'>" + Grid("") + "</GRIDEXPORT></REQUEST>"));
        }

        [Fact]
        public void Popup_closed_with_a_grid_returns_the_key_or_the_column()
        {
            string param = "<PARAM type='Welririx.UI.Web.Controls.GridState'><grid id='g4' bind='Welririx.Core.AccessItem' selection='4003,4002'/></PARAM>";
            // The popup's grid state selects 4003 and then 4002, and the first key is set on the
            // source control ctl. With a column name as a second parameter, that row's value g4t-b
            // is set instead.
            Assert.Contains("cblock.setControlValue(\"ctl\", \"4003\");", m_Site.CBlock(Site.Event("", "SystemPopupClosed", "", "", param)));
            Assert.Contains("cblock.setControlValue(\"ctl\", \"g4t-b\");",
                m_Site.CBlock(Site.Event("", "SystemPopupClosed", "", "", param + "<PARAM type='System.String'>Description</PARAM>")));
        }
    }
}
