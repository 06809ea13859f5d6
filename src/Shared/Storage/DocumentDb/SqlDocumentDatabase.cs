/*
 * Gives the document store calls that take the caller's open transaction, so document reads and
 * writes join whatever other work that transaction holds. Each public method hands its arguments
 * unchanged to the base class's in-transaction counterpart; nothing here begins, commits or
 * disposes the transaction.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// The document store working inside the caller's transaction.
    /// </summary>
    public class SqlDocumentDatabase : DocumentDatabase
    {
        /// <summary>
        /// The provider and sequence go straight to the base class, which performs the actual
        /// storage work.
        /// </summary>
        public SqlDocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence) : base(provider, sequence)
        {
        }

        public Task<IReadOnlyList<T>> GetAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            // The query selects either all documents of T's collection or only those with the
            // query's keys.
            return GetInTransactionAsync<T>(transaction, query, cancellationToken);
        }

        public Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            // Returns the base call's task as is, so its result and any failure reach the caller
            // directly.
            return CreateInTransactionAsync(transaction, document, cancellationToken);
        }

        public Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            return UpdateInTransactionAsync(transaction, document, cancellationToken);
        }
    }
}
