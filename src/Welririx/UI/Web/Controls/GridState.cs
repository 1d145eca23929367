using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Monikers;
using Welririx.Core.Data;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// The state of a client grid, sent with the grid requests:
    /// &lt;grid id='g1' bind='Welririx.Core.AccessItem' page='2' pagesize='10' sort='Description desc,AccessId'
    /// sortcolumns='AccessId' nonboundsort='false' selection='4001,4002' selectedkey='4001'&gt;&lt;filter column='Description'
    /// value='ab'/&gt;&lt;/grid&gt;. A bound grid reads the rows of its moniker's table whose filter columns start with the
    /// values (all filters apply); sortcolumns are the sort set by a level 2 sort; nonboundsort='true' when the grid sorts
    /// itself. Pages and record numbers count from 1. Only the first grid element of the text is read.
    /// </summary>
    public class GridState
    {
        private readonly XElement m_State;
        private readonly MonikerElement m_Monk;
        private readonly int m_PageNo;
        private readonly int m_PageSize;
        private string m_Sort;
        private List<string> m_Selection;
        private CmdGridData m_Command;
        private DataTable m_Selected;

        public GridState(string state, CBlock page, bool keepPage = false)
        {
            m_State = XElement.Parse("<s>" + state + "</s>").Element("grid");
            Page = page;
            ID = (string)m_State.Attribute("id");
            Bind = (string)m_State.Attribute("bind");
            UseNonBoundSort = (bool?)m_State.Attribute("nonboundsort") ?? false;
            m_PageNo = keepPage ? (int?)m_State.Attribute("page") ?? 1 : 1;
            m_PageSize = (int?)m_State.Attribute("pagesize") ?? 20;
            m_Sort = (string)m_State.Attribute("sort");
            m_Selection = ((string)m_State.Attribute("selection") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            SelectedKey = (string)m_State.Attribute("selectedkey") ?? m_Selection.FirstOrDefault();
            if (!string.IsNullOrEmpty(Bind))
            {
                m_Monk = ServerApplication.MonkConfig.Find(Bind);
                if (m_Monk == null)
                    throw new ArgumentException("Grid " + ID + ": no component " + Bind);
            }
        }

        public string ID { get; private set; }
        public string Bind { get; private set; }
        public bool UseNonBoundSort { get; private set; }
        public CBlock Page { get; set; }
        public object SelectedKey { get; private set; }

        /// <summary>The grid's command for this answer, added to the page when first used.</summary>
        public CmdGridData GridCommand
        {
            get
            {
                if (m_Command == null)
                    Page.AddCommand(m_Command = new CmdGridData(ID) { PageNo = m_PageNo, Selection = m_Selection });
                return m_Command;
            }
        }

        public List<GridRow> SelectedRows
        {
            get
            {
                return Selected.Rows.Cast<DataRow>().OrderBy(r => m_Selection.IndexOf(Converter.CastToString(r[m_Monk.Key])))
                    .Select(r => new GridRow { Cells = r.ItemArray.Select(v => new GridCell { Value = v }).ToList() }).ToList();
            }
        }

        public DataColumnCollection Columns { get { return Selected.Columns; } }

        private DataTable Selected
        {
            get
            {
                if (m_Selected == null)
                    m_Selected = m_Monk == null ? new DataTable() : Provider.Query(string.Format("SELECT * FROM {0} WHERE {1} IN ({2})",
                        m_Monk.Table, m_Monk.Key, string.Join(",", m_Selection.Select((k, i) => "@p" + i))), m_Selection.ToArray());
                return m_Selected;
            }
        }

        private CDBProvider Provider { get { return Page.CurrentUser.UsersDefaultProvider; } }

        /// <summary>Sends the grid's command, with the rows of the grid's page when asked.</summary>
        public Result Refresh(bool sendRows)
        {
            CmdGridData cmd = GridCommand;
            if (sendRows && m_Monk != null)
            {
                DataTable t = Query("*", (m_PageNo - 1) * m_PageSize, m_PageSize);
                cmd.Columns = t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                cmd.Rows = t.Rows.Cast<DataRow>().Select(r => r.ItemArray).ToList();
            }
            return Result.Success;
        }

        public Result SetSortColumns(string columns, int level)
        {
            m_Sort = columns ?? (string)m_State.Attribute("sortcolumns");
            return Result.Success;
        }

        public Result ClearSelections()
        {
            m_Selection.Clear();
            GridCommand.Selection = m_Selection;
            return Result.Success;
        }

        public int? GetTotalRecordCountDisplay()
        {
            if (m_Monk == null)
                return null;
            return Convert.ToInt32(Query("COUNT(*)", 0, -1).Rows[0][0]);
        }

        /// <summary>Selects the rows from the first page and record to the second, in the grid's order.</summary>
        public Result SelectRows(string fromPage, string fromRec, string toPage, string toRec)
        {
            int fp, fr, tp, tr;
            if (!int.TryParse(fromPage, out fp) || !int.TryParse(fromRec, out fr) || !int.TryParse(toPage, out tp) || !int.TryParse(toRec, out tr))
                return new Result(ApplicationError.CLIENT_MISSING_ARG, ResultSeverity.Error, "Grid " + ID + ": no rows to select");
            int from = (fp - 1) * m_PageSize + fr - 1;
            m_Selection = m_Monk == null ? new List<string>()
                : Query(m_Monk.Key, from, (tp - 1) * m_PageSize + tr - from).Rows.Cast<DataRow>().Select(r => Converter.CastToString(r[0])).ToList();
            GridCommand.Selection = m_Selection;
            return Result.Success;
        }

        /// <summary>All the grid's rows, a line each after a line of column names, the values split by the delimiter.</summary>
        public string Export(char delimiter)
        {
            if (m_Monk == null)
                return string.Empty;
            DataTable t = Query("*", 0, -1);
            var lines = new List<string> { string.Join(delimiter.ToString(), t.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) };
            lines.AddRange(t.Rows.Cast<DataRow>().Select(r => string.Join(delimiter.ToString(), r.ItemArray.Select(Converter.CastToString))));
            return string.Join("\r\n", lines);
        }

        /// <summary>The filtered rows in the grid's order, count of them (all for -1) from the offset.</summary>
        private DataTable Query(string select, int offset, int count)
        {
            var args = new List<object>();
            var where = m_State.Elements("filter").Select(f =>
            {
                args.Add((string)f.Attribute("value"));
                return Column((string)f.Attribute("column")) + " LIKE @p" + (args.Count - 1) + " || '%'";
            }).ToList();
            var order = (m_Sort ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
            {
                string[] p = s.Trim().Split(' ');
                if (p.Length > 2 || p.Length == 2 && !new[] { "asc", "desc" }.Contains(p[1].ToLowerInvariant()))
                    throw new ArgumentException("Grid " + ID + ": bad sort " + s);
                return Column(p[0]) + (p.Length == 2 ? " " + p[1] : "");
            }).Concat(new[] { m_Monk.Key });
            string sql = string.Format("SELECT {0} FROM {1}{2} ORDER BY {3} LIMIT @p{4} OFFSET @p{5}", select, m_Monk.Table,
                where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "", string.Join(", ", order), args.Count, args.Count + 1);
            args.Add(count);
            args.Add(offset);
            return Provider.Query(sql, args.ToArray());
        }

        /// <summary>The name of the table's column, checked against the table.</summary>
        private string Column(string name)
        {
            DataColumn c = Provider.Query("SELECT * FROM " + m_Monk.Table + " LIMIT 0").Columns[name ?? ""];
            if (c == null)
                throw new ArgumentException(string.Format("Grid {0}: {1} has no column {2}", ID, m_Monk.Table, name));
            return c.ColumnName;
        }
    }

    /// <summary>Sends a grid's page of rows, its selection and what the client is to do: cblock.gridData(id, {...}).</summary>
    public class CmdGridData : Command
    {
        private readonly string m_GridId;

        public CmdGridData(string gridId) : base("gridData")
        {
            m_GridId = gridId;
        }

        public bool ClearFirst { get; set; }
        public bool PerformSort { get; set; }
        public int PageNo { get; set; }
        public List<string> Columns { get; set; }
        public List<object[]> Rows { get; set; }
        public List<string> Selection { get; set; }

        protected override object[] Arguments
        {
            get
            {
                return new object[] { m_GridId, new Dictionary<string, object> { { "page", PageNo }, { "columns", Columns }, { "rows", Rows },
                    { "selection", Selection }, { "clearFirst", ClearFirst }, { "performSort", PerformSort } } };
            }
        }
    }

    public class GridRow
    {
        public List<GridCell> Cells;
    }

    public class GridCell
    {
        public object Value;
    }
}
