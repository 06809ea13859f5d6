/*
 * Begins transactions either on the configured target database or on any SQLite database named by
 * a connection string.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// The returned transaction owns its connection, so disposing the transaction also closes the
    /// connection.
    /// </summary>
    public class SqliteSqlDatabaseProvider
    {
        private readonly ISqliteDatabaseProvider _databaseProvider;

        public SqliteSqlDatabaseProvider(ISqliteDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        /// <summary>
        /// A null connection string falls back to the configured target database.
        /// </summary>
        public Task<IDatabaseTransaction> BeginTransactionAsync(string connectionString, CancellationToken cancellationToken)
        {
            if (connectionString == null)
                return _databaseProvider.BeginTransactionAsync(cancellationToken);
            // Opens the connection through the same Open method, so it gets the same busy timeout
            // as the target database.
            return Task.FromResult<IDatabaseTransaction>(new SqliteDatabaseTransaction(SqliteDatabaseProvider.Open(connectionString)));
        }
    }
}
