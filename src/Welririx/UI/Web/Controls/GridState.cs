using System;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>The state of a client grid, sent with the grid requests.</summary>
    public class GridState
    {
        public GridState(string state, CBlock page, bool keepPage = false)
        {
            throw new NotSupportedException("Grids: issue 4");
        }

        public string ID { get; private set; }
        public string Bind { get; private set; }
        public bool UseNonBoundSort { get; private set; }
        public CBlock Page { get; set; }
        public GridCommand GridCommand { get; private set; }
        public object SelectedKey { get; private set; }
        public List<DataGridViewRowLike> SelectedRows { get; private set; }
        public DataColumnCollection Columns { get; private set; }

        public Result Refresh(bool sendRows) { throw new NotSupportedException("Grids: issue 4"); }
        public Result SetSortColumns(string columns, int level) { throw new NotSupportedException("Grids: issue 4"); }
        public Result ClearSelections() { throw new NotSupportedException("Grids: issue 4"); }
        public int? GetTotalRecordCountDisplay() { throw new NotSupportedException("Grids: issue 4"); }
        public Result SelectRows(string fromPage, string fromRec, string toPage, string toRec) { throw new NotSupportedException("Grids: issue 4"); }
        public string Export(char delimiter) { throw new NotSupportedException("Grids: issue 4"); }
    }

    public class GridCommand
    {
        public bool ClearFirst { get; set; }
        public bool PerformSort { get; set; }
    }

    public class DataGridViewRowLike
    {
        public List<DataGridViewCellLike> Cells = new List<DataGridViewCellLike>();
    }

    public class DataGridViewCellLike
    {
        public object Value;
    }
}
