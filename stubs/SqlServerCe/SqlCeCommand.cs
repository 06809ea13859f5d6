// Stand-in for System.Data.SqlServerCe over SQLite (Mono.Data.Sqlite): commands, parameters and result sets.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand command;

        /// <summary>
        /// Commands are made only through SqlCeConnection.CreateCommand in this stub, whereas SQL
        /// CE's SqlCeCommand also has public constructors.
        /// </summary>
        internal SqlCeCommand(SqliteCommand command)
        {
            this.command = command;
            Parameters = new SqlCeParameterCollection(command.Parameters);
        }

        public string CommandText
        {
            get => command.CommandText;
            set => command.CommandText = value;
        }

        public SqlCeParameterCollection Parameters { get; }

        /// <summary>
        /// Returns the SQLite reader typed as DbDataReader, whereas SQL CE returns a
        /// SqlCeDataReader.
        /// </summary>
        public DbDataReader ExecuteReader() => command.ExecuteReader();

        public object ExecuteScalar() => command.ExecuteScalar();

        public int ExecuteNonQuery() => command.ExecuteNonQuery();

        /// <summary>
        /// SQLite reads forward only; the options are accepted as they are.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options) => new SqlCeResultSet(command.ExecuteReader());

        public void Dispose() => command.Dispose();
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters) => this.parameters = parameters;

        public void AddWithValue(string parameterName, object value) => parameters.AddWithValue(parameterName, value ?? DBNull.Value);
    }

    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 1,
        Scrollable = 2,
        Sensitive = 4,
        Insensitive = 8,
    }

    /// <summary>
    /// The rows of an executed command, read forward.
    /// </summary>
    public sealed class SqlCeResultSet : IDisposable
    {
        private readonly DbDataReader reader;

        internal SqlCeResultSet(DbDataReader reader) => this.reader = reader;

        public int FieldCount => reader.FieldCount;

        public bool Read() => reader.Read();

        public int GetValues(object[] values) => reader.GetValues(values);

        public void Dispose() => reader.Dispose();
    }
}
