using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
    /// <summary>A data provider named in Welririx8.config: one SQLite database.</summary>
    public class CDBProvider
    {
        private readonly string m_ConnectionString;

        public CDBProvider(string name, string databaseFile)
        {
            Name = name;
            m_ConnectionString = "Data Source=" + databaseFile + ";Version=3;FailIfMissing=True";
        }

        public string Name { get; private set; }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, object[] args)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            return cmd;
        }

        /// <summary>Each statement runs on a connection of its own, closed after it.</summary>
        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(m_ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Runs a statement whose values are given as @p0, @p1, ...</summary>
        public int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var cmd = CreateCommand(connection, sql, args))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Runs a query whose values are given as @p0, @p1, ...</summary>
        public DataTable Query(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var cmd = CreateCommand(connection, sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        /// <summary>Nothing stays open between statements, so there is no connection left to close.</summary>
        public Result CloseConnection()
        {
            return Result.Success;
        }
    }
}
