/*
 * Loads one row of the table named by a moniker's configuration element, using the user's data
 * provider, and exposes its columns by name. Either set PrimaryKey and call LoadByKey, or call
 * LoadWithPartialID. Both read at most one row into m_Row and reset PrimaryKey from that row's key
 * column. GetProperty and IsNullRec read the cached row, and GetTheSchemaTable lists the table's
 * columns from a query that returns no rows.
 */
using System;
using System.Data;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.Monikers;

namespace Welririx.Core.Business
{
    /// <summary>A record of the table that the moniker table names for this component's moniker.</summary>
    public class Component : IComponent
    {
        private readonly MonikerElement m_Config;
        private readonly IAccessUser m_User;
        /// <summary>
        /// Null before any load and after a failed load, which IsNullRec reports.
        /// </summary>
        private DataRow m_Row;

        public Component(MonikerElement config, IAccessUser user)
        {
            m_Config = config;
            m_User = user;
        }

        public string Moniker { get { return m_Config.Name; } }
        public object PrimaryKey { get; set; }
        public bool IsNullRec { get { return m_Row == null; } }

        private Result Load(string where, object value)
        {
            DataTable t = m_User.UsersDefaultProvider.Query(string.Format("SELECT * FROM {0} WHERE {1} LIMIT 1", m_Config.Table, where), value);
            // A failed load clears any earlier row, so later GetProperty calls throw.
            m_Row = t.Rows.Count == 0 ? null : t.Rows[0];
            if (m_Row == null)
                return Result.NoDataFound;
            // PrimaryKey is replaced by the stored value, which may differ in type from the value
            // set before loading (for example, text becoming an integer).
            PrimaryKey = m_Row[m_Config.Key];
            return Result.Success;
        }

        public Result LoadByKey()
        {
            return Load(m_Config.Key + " = @p0", PrimaryKey);
        }

        /// <summary>Loads the first record whose identifier column starts with the given text.</summary>
        public Result LoadWithPartialID(string id)
        {
            // Uses the key column when no idColumn is configured. SQLite's || appends '%' to the
            // bound value, so "AB" matches "AB12".
            Result res = Load((m_Config.IdColumn ?? m_Config.Key) + " LIKE @p0 || '%'", id);
            // NoDataFound becomes an error result that names the moniker and identifier; any other
            // result passes through unchanged.
            return res.IsNoDataFound ? new Result(0, ResultSeverity.Error, "No " + m_Config.Name + " with identifier " + id) : res;
        }

        public object GetProperty(string name)
        {
            // Throws both when nothing is loaded and when the column does not exist.
            if (m_Row == null || !m_Row.Table.Columns.Contains(name))
                throw new ArgumentException(string.Format("{0} has no field {1}", m_Config.Name, name));
            return m_Row[name];
        }

        /// <summary>The columns of the component's table.</summary>
        public SchemaTable GetTheSchemaTable()
        {
            var schema = new SchemaTable();
            // LIMIT 0 returns no rows but still yields each column's name and type.
            foreach (DataColumn c in m_User.UsersDefaultProvider.Query(string.Format("SELECT * FROM {0} LIMIT 0", m_Config.Table)).Columns)
                schema.Columns.Add(new SchemaColumn { CommonID = c.ColumnName, IsString = c.DataType == typeof(string) });
            return schema;
        }

        public static bool IsNullRecValue(object value)
        {
            return value == null || value is DBNull;
        }

        public static bool IsEmptyValue(object value)
        {
            // Null, DBNull and "" count as empty; a string of spaces does not.
            return IsNullRecValue(value) || value as string == "";
        }

        public override string ToString()
        {
            // A null key gives an empty string, and other values are formatted with the invariant
            // culture.
            return Converter.CastToString(PrimaryKey);
        }
    }
}
