/*
 * Gives callers a database handle that opens transactions through the SQLite provider, with the
 * connection string fixed when the handle is made.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Sqlite;

namespace Shared.Storage.Databases.Sql
{
    public interface ISqlDatabase
    {
        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }

    public static class SqlDatabaseFactory
    {
        /// <summary>
        /// A null connection string means the configured target database.
        /// </summary>
        public static ISqlDatabase Create(SqliteSqlDatabaseProvider provider, string connectionString)
        {
            // The implementing class is private, so callers only see ISqlDatabase; the connection
            // string, including null, is passed through unchanged.
            return new SqlDatabase(provider, connectionString);
        }

        private class SqlDatabase : ISqlDatabase
        {
            private readonly SqliteSqlDatabaseProvider _provider;
            private readonly string _connectionString;

            public SqlDatabase(SqliteSqlDatabaseProvider provider, string connectionString)
            {
                _provider = provider;
                _connectionString = connectionString;
            }

            public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
            {
                // Each call opens a new transaction from the provider, and the handle holds no
                // connection between calls; the caller owns and disposes each transaction.
                return _provider.BeginTransactionAsync(_connectionString, cancellationToken);
            }
        }
    }
}
