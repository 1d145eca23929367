using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
    /// <summary>A data provider named in Welririx8.config: one SQLite database.</summary>
    public class CDBProvider
    {
        private readonly string m_ConnectionString;
        private SqliteConnection m_Connection;

        public CDBProvider(string name, string databaseFile)
        {
            Name = name;
            DatabaseFile = databaseFile;
            m_ConnectionString = "Data Source=" + databaseFile + ";Version=3;FailIfMissing=True";
        }

        public string Name { get; private set; }
        public string DatabaseFile { get; private set; }

        private SqliteConnection Connection
        {
            get
            {
                if (m_Connection == null)
                {
                    m_Connection = new SqliteConnection(m_ConnectionString);
                    m_Connection.Open();
                }
                return m_Connection;
            }
        }

        private SqliteCommand CreateCommand(string sql, object[] args)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            return cmd;
        }

        /// <summary>Runs a statement whose values are given as @p0, @p1, ...</summary>
        public int Execute(string sql, params object[] args)
        {
            lock (this)
                using (var cmd = CreateCommand(sql, args))
                    return cmd.ExecuteNonQuery();
        }

        /// <summary>Runs a query whose values are given as @p0, @p1, ...</summary>
        public DataTable Query(string sql, params object[] args)
        {
            lock (this)
                using (var cmd = CreateCommand(sql, args))
                using (var reader = cmd.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
        }

        public Result CloseConnection()
        {
            lock (this)
            {
                if (m_Connection != null)
                {
                    m_Connection.Dispose();
                    m_Connection = null;
                }
            }
            return Result.Success;
        }
    }
}
