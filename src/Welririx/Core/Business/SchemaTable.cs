using System.Collections.Generic;

namespace Welririx.Core.Business
{
    /// <summary>The columns of a component's table.</summary>
    public class SchemaTable
    {
        public List<SchemaColumn> Columns { get; } = new List<SchemaColumn>();
    }

    /// <summary>A column of a component's table: its name and whether it holds text.</summary>
    public class SchemaColumn
    {
        public string CommonID { get; set; }
        public bool IsString { get; set; }
    }
}
