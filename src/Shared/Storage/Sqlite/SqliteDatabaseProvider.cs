using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    public interface ISqliteDatabaseProvider
    {
        SqliteConnection OpenConnection();

        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Opens the target database named by the ConnectionString setting, read on every call, since
    /// the setting is written only after this provider is built.
    /// </summary>
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        private readonly GlobalAppSettings _settings;

        public SqliteDatabaseProvider(GlobalAppSettings settings)
        {
            _settings = settings;
        }

        public SqliteConnection OpenConnection()
        {
            return Open(_settings.Value.Get(GlobalAppSettingKey.ConnectionString)?.ToString());
        }

        public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<IDatabaseTransaction>(new SqliteDatabaseTransaction(OpenConnection()));
        }

        /// <summary>
        /// Opens with the default journal (one file to move) and a busy timeout, since several
        /// connections write to the same file one after another.
        /// </summary>
        internal static SqliteConnection Open(string connectionString)
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout = 30000";
                command.ExecuteNonQuery();
            }
            return connection;
        }
    }
}
