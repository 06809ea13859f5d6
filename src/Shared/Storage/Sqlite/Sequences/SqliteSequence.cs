/*
 * Hands out the next number of a named counter kept in the SequenceCounters table, inside the
 * caller's transaction. It first tries to increment the counter and creates it only when no row
 * was changed, then reads the value back. For example, a missing counter returns 1, and a counter
 * at 4 returns 5.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>
    /// Named counters in SequenceCounters; a missing counter starts at 1.
    /// </summary>
    public class SqliteSequence
    {
        public async Task<int> NextAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            var parameters = new[] { DbQueryParameter.Create("@key", name) };
            // ExecuteAsync returns the number of affected rows, so 0 means no row exists yet for
            // this key.
            if (await transaction.ExecuteAsync("update SequenceCounters set Value = Value + 1 where Key = @key", parameters, cancellationToken).ConfigureAwait(false) == 0)
                await transaction.ExecuteAsync("insert into SequenceCounters (Key, Value) values (@key, 1)", parameters, cancellationToken).ConfigureAwait(false);
            // The read runs in the same transaction, so it sees the increment or insert just made.
            var rows = await transaction.QueryAsync("select Value from SequenceCounters where Key = @key", parameters, cancellationToken).ConfigureAwait(false);
            // Convert accepts whatever numeric type the reader returns for the column.
            return Convert.ToInt32(rows[0][0]);
        }
    }
}
