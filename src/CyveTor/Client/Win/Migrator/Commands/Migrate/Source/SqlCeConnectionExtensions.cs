/*
 * Adds query helpers to an open SqlCeConnection and a chain of helpers that open one. Each row
 * reader funnels into Rows, which builds a command through CreateCommand, runs a reader and yields
 * each row as a new object array. Rows can optionally turn DBNull into null. The command and
 * reader are disposed when enumeration finishes or the enumerator is disposed, but the connection
 * is left open for its owner. Opening goes from SqlCeDatabaseConnectionProvider through
 * SqlCeResource, which checks cancellation, to SqlCeConnectionBuilder.Connect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Queries on an open connection. Row readers are lazy: the query runs when enumeration starts,
    /// and its rows come as object arrays.
    /// </summary>
    public static class SqlCeConnectionExtensions
    {
        /// <summary>
        /// The first column of the first row as T; default when there is no row or the value is NULL.
        /// </summary>
        public static T ExecuteScalar<T>(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            {
                var value = command.ExecuteScalar();
                if (value == null || value == DBNull.Value)
                    return default(T);

                // Nullable targets are unwrapped first, because Convert.ChangeType cannot convert
                // to Nullable<T>. For example, T = int? with a long 5 converts to int 5, and the
                // boxed int then casts to int?.
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        /// <summary>
        /// Maps each row; the parameter names are given without '@'.
        /// </summary>
        public static IEnumerable<T> Query<T>(this SqlCeConnection connection, string sql, Func<IDataRecord, T> map, IDictionary<string, object> parameters = null)
        {
            // A null dictionary becomes an empty one, so the loop in CreateCommand always has an
            // array to walk. Each key gets the prefix here, so "id" becomes "@id".
            var named = (parameters ?? new Dictionary<string, object>()).Select(p => new KeyValuePair<string, object>("@" + p.Key, p.Value)).ToArray();
            using (var command = CreateCommand(connection, sql, named))
            using (var reader = command.ExecuteReader())
            {
                // The mapper receives the live reader, so it must copy what it needs before the
                // next Read moves on.
                while (reader.Read())
                    yield return map(reader);
            }
        }

        /// <summary>
        /// Rows with NULL read as null.
        /// </summary>
        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) => Rows(connection, sql, true, parameters);

        /// <summary>
        /// This differs from ExecuteQuery only in turning DBNull into null.
        /// </summary>
        public static IEnumerable<object[]> ExecuteReaderEnumerable(this SqlCeConnection connection, string sql) => Rows(connection, sql, true);

        /// <summary>
        /// Rows with NULL read as DBNull.
        /// </summary>
        public static IEnumerable<object[]> GetRowData(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) => Rows(connection, sql, false, parameters);

        public static IEnumerable<object[]> ExecuteQuery(this SqlCeConnection connection, string sql) => Rows(connection, sql, false);

        /// <summary>
        /// RunQuery keeps DBNull, so SourceDatabaseReader passes each row through AsValues before
        /// converting it.
        /// </summary>
        public static IEnumerable<object[]> RunQuery(this SqlCeConnection connection, string sql) => Rows(connection, sql, false);

        public static IEnumerable<object[]> ExecuteRows(this SqlCeConnection connection, string sql) => Rows(connection, sql, false);

        public static IEnumerable<object[]> ReadRows(this SqlCeConnection connection, string sql) => Rows(connection, sql, false);

        /// <summary>
        /// The rows of a result set, NULL read as DBNull.
        /// </summary>
        public static IEnumerable<object[]> AsEnumerable(this SqlCeResultSet resultSet)
        {
            // The result set is disposed only once enumeration has started and then ends or is
            // disposed. A sequence that is never enumerated leaves it undisposed.
            using (resultSet)
            {
                while (resultSet.Read())
                {
                    // A fresh array is made for each row, so rows the caller keeps are not
                    // overwritten by later reads.
                    var row = new object[resultSet.FieldCount];
                    resultSet.GetValues(row);
                    yield return row;
                }
            }
        }

        private static IEnumerable<object[]> Rows(SqlCeConnection connection, string sql, bool nullForDbNull, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    // When nullForDbNull is true, a second array is built with each DBNull
                    // replaced by null.
                    yield return nullForDbNull ? row.Select(v => v == DBNull.Value ? null : v).ToArray() : row;
                }
            }
        }

        /// <summary>
        /// The caller owns the returned command and must dispose it; each caller here wraps it in
        /// using.
        /// </summary>
        private static SqlCeCommand CreateCommand(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            // Names are added exactly as given; only Query<T> adds the '@' prefix.
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            return command;
        }
    }

    /// <summary>
    /// Opens source connections.
    /// </summary>
    public static class SqlCeConnectionBuilder
    {
        /// <summary>
        /// The connection is returned already open, and the caller must dispose it.
        /// </summary>
        public static SqlCeConnection Connect(string connectionString)
        {
            var connection = new SqlCeConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The SQLite files under the SQL CE stand-in need no compatibility setting.
        /// </summary>
        public static void SetCompatibility(SqlCeConnection connection)
        {
        }
    }

    public static class SqlCeResource
    {
        public static SqlCeConnection Open(string connectionString, CancellationToken cancellationToken)
        {
            // Cancellation is checked only before opening; once Connect is running, it cannot be
            // stopped.
            cancellationToken.ThrowIfCancellationRequested();
            return SqlCeConnectionBuilder.Connect(connectionString);
        }
    }

    public static class SqlCeDatabaseConnectionProvider
    {
        public static SqlCeConnection ConnectSqlCe(SourceDatabaseReader reader, CancellationToken cancellationToken) => SqlCeResource.Open(reader.ConnectionString, cancellationToken);
    }

    public static class SqliteHelper
    {
        /// <summary>
        /// ExecuteRows leaves NULL values as DBNull.
        /// </summary>
        public static IEnumerable<object[]> Execute(SqlCeConnection connection, string sql) => connection.ExecuteRows(sql);
    }
}
