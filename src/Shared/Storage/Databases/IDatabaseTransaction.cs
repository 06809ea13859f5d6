using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// One open transaction on the target database; disposing it without Commit rolls it back.
    /// </summary>
    public interface IDatabaseTransaction : IDisposable
    {
        Task InsertAsync(DbTable table, IEnumerable<DbRow> rows, CancellationToken cancellationToken);

        /// <summary>Returns the number of rows affected.</summary>
        Task<int> ExecuteAsync(string sql, IReadOnlyList<DbQueryParameter> parameters, CancellationToken cancellationToken);

        /// <summary>Returns every row as its column values; NULL becomes null.</summary>
        Task<IReadOnlyList<object[]>> QueryAsync(string sql, IReadOnlyList<DbQueryParameter> parameters, CancellationToken cancellationToken);

        void Commit();
    }

    public static class DatabaseTransactionExtensions
    {
        public static Task<int> ExecuteAsync(this IDatabaseTransaction transaction, string sql,
            DbQueryParameter parameter1, DbQueryParameter parameter2, CancellationToken cancellationToken)
        {
            return transaction.ExecuteAsync(sql, new[] { parameter1, parameter2 }, cancellationToken);
        }
    }
}
