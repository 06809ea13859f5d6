/*
 * Wraps one open connection and the single transaction started on it at construction. Every
 * command is created on that connection and enlisted in that transaction. Null parameter values
 * are sent as DBNull, and DBNull results come back as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// Owns its connection and transaction; Dispose without Commit rolls the transaction back.
    /// </summary>
    internal sealed class SqliteDatabaseTransaction : IDatabaseTransaction
    {
        private readonly SqliteConnection _connection;
        private readonly SqliteTransaction _transaction;

        public SqliteDatabaseTransaction(SqliteConnection connection)
        {
            _connection = connection;
            // The connection must already be open, as SqliteDatabaseProvider.Open returns it.
            _transaction = connection.BeginTransaction();
        }

        public async Task InsertAsync(DbTable table, IEnumerable<DbRow> rows, CancellationToken cancellationToken)
        {
            // For example, a table with columns A and B gives "insert into T (A, B) values (@p0,
            // @p1)". Row values bind by position, so each row must list them in column order.
            var sql = "insert into " + table.Name + " (" + string.Join(", ", table.Columns) + ") values (" +
                string.Join(", ", table.Columns.Select((c, i) => "@p" + i)) + ")";
            // Rows are inserted one statement at a time, each awaited before the next.
            foreach (var row in rows)
                await ExecuteAsync(sql, row.Values.Select((v, i) => DbQueryParameter.Create("@p" + i, v)).ToList(), cancellationToken).ConfigureAwait(false);
        }

        public async Task<int> ExecuteAsync(string sql, IReadOnlyList<DbQueryParameter> parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters))
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<IReadOnlyList<object[]>> QueryAsync(string sql, IReadOnlyList<DbQueryParameter> parameters, CancellationToken cancellationToken)
        {
            var rows = new List<object[]>();
            using (var command = CreateCommand(sql, parameters))
            using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
            {
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    // Turns DBNull into null so callers test results against null only.
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
            }
            return rows;
        }

        public void Commit()
        {
            _transaction.Commit();
        }

        public void Dispose()
        {
            // Disposing a transaction that was not committed rolls it back.
            _transaction.Dispose();
            // The transaction is disposed before the connection, so its rollback still has an open
            // connection.
            _connection.Dispose();
        }

        private SqliteCommand CreateCommand(string sql, IReadOnlyList<DbQueryParameter> parameters)
        {
            var command = _connection.CreateCommand();
            // Without this assignment the command would not run as part of the transaction.
            command.Transaction = _transaction;
            command.CommandText = sql;
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
            return command;
        }
    }
}
