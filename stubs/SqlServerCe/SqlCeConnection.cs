// Stand-in for System.Data.SqlServerCe over SQLite (Mono.Data.Sqlite): an .sdf file here is an SQLite file.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Takes an SQL CE connection string ("Data Source=...; Password='...'"). The password is accepted
    /// and not checked: SQL CE encryption is not rebuilt. As in SQL CE, a missing file is not created.
    /// </summary>
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public SqlCeConnection(string connectionString)
        {
            var parts = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = Convert.ToString(parts["Data Source"]),
                FailIfMissing = true,
            }.ToString());
        }

        public ConnectionState State => Connection.State;

        /// <summary>
        /// Reads the schema once, so a file that is not a database fails here, as it does in SQL CE.
        /// </summary>
        public void Open()
        {
            Connection.Open();
            using (var command = CreateCommand())
            {
                command.CommandText = "PRAGMA schema_version";
                command.ExecuteScalar();
            }
        }

        public SqlCeCommand CreateCommand() => new SqlCeCommand(Connection.CreateCommand());

        public void Dispose() => Connection.Dispose();
    }
}
