/*
 * Holds the SQL for the Documents and DocumentIndexes tables and runs it through a transaction the
 * caller supplies. A document is one Documents row addressed by Collection and Id, and its index
 * rows in DocumentIndexes share those two columns. Reads return raw column arrays for the caller
 * to interpret. A write does three things in order: it writes the document row, clears the old
 * index rows if the document existed, and then inserts the new index rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite.DocumentDb
{
    /// <summary>
    /// The SQL behind the document store: rows of Documents and DocumentIndexes.
    /// </summary>
    public class SqliteDocumentDatabaseProvider
    {
        /// <summary>
        /// The column order here must match the value order of each DbRow built in WriteAsync.
        /// </summary>
        private static readonly DbTable IndexTable = new DbTable("DocumentIndexes", "Collection", "Id", "Name", "Value", "IsUnique");

        private readonly ISqliteDatabaseProvider _databaseProvider;

        public SqliteDocumentDatabaseProvider(ISqliteDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        /// <summary>
        /// Transactions come from the underlying SQLite provider, so they open the configured
        /// target database.
        /// </summary>
        public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
        {
            return _databaseProvider.BeginTransactionAsync(cancellationToken);
        }

        /// <summary>
        /// Rows (Id, Key, Timestamp, UpdatedUtcTime, Json) of a collection, by Id; only those whose
        /// column matches one of the values when values is not null.
        /// </summary>
        public Task<IReadOnlyList<object[]>> SelectAsync(IDatabaseTransaction transaction, string collection,
            string column, IReadOnlyList<object> values, CancellationToken cancellationToken)
        {
            // The column order is fixed, so callers read Id at position 0 and Json at position 4.
            var sql = "select Id, Key, Timestamp, UpdatedUtcTime, Json from Documents where Collection = @collection";
            var parameters = new List<DbQueryParameter> { DbQueryParameter.Create("@collection", collection) };
            // A null list means no filter; an empty list still adds the clause, with nothing
            // between the brackets.
            if (values != null)
            {
                // Only the values become parameters, while the column name goes into the SQL text
                // as written. For example, two values give "and Key in (@v0, @v1)".
                sql += " and " + column + " in (" + string.Join(", ", values.Select((v, i) => "@v" + i)) + ")";
                // Each parameter's name and number match its placeholder above, so the values bind
                // in list order.
                parameters.AddRange(values.Select((v, i) => DbQueryParameter.Create("@v" + i, v)));
            }
            // Ordering by Id returns documents in the order their ids were handed out.
            return transaction.QueryAsync(sql + " order by Id", parameters, cancellationToken);
        }

        /// <summary>
        /// Inserts the document row, or replaces the one with the same Id, and rewrites its index rows
        /// (name, value, unique).
        /// </summary>
        public async Task WriteAsync(IDatabaseTransaction transaction, bool exists, string collection, int id, string key,
            string timestamp, string updatedUtcTime, string date, string json,
            IEnumerable<(string Name, string Value, bool Unique)> indexes, CancellationToken cancellationToken)
        {
            // The caller decides between insert and update. An update leaves Collection and Id
            // unchanged and rewrites every other column.
            var sql = exists
                ? "update Documents set Key = @key, Timestamp = @timestamp, UpdatedUtcTime = @updated, Date = @date, Json = @json" +
                  " where Collection = @collection and Id = @id"
                : "insert into Documents (Collection, Id, Key, Timestamp, UpdatedUtcTime, Date, Json)" +
                  " values (@collection, @id, @key, @timestamp, @updated, @date, @json)";
            await transaction.ExecuteAsync(sql, new[]
            {
                DbQueryParameter.Create("@collection", collection), DbQueryParameter.Create("@id", id),
                DbQueryParameter.Create("@key", key), DbQueryParameter.Create("@timestamp", timestamp),
                DbQueryParameter.Create("@updated", updatedUtcTime), DbQueryParameter.Create("@date", date),
                DbQueryParameter.Create("@json", json)
            }, cancellationToken).ConfigureAwait(false);
            // Only an update clears the earlier index rows for that id, so the new set replaces
            // them instead of adding to them.
            if (exists)
                await transaction.ExecuteAsync("delete from DocumentIndexes where Collection = @collection and Id = @id",
                    DbQueryParameter.Create("@collection", collection), DbQueryParameter.Create("@id", id), cancellationToken).ConfigureAwait(false);
            // IsUnique is stored as 1 or 0. With the transaction shown, an empty index list
            // inserts no rows.
            await transaction.InsertAsync(IndexTable,
                indexes.Select(x => new DbRow(collection, id, x.Name, x.Value, x.Unique ? 1 : 0)), cancellationToken).ConfigureAwait(false);
        }
    }
}
