/*
 * A startup step that checks the target database is configured before the application continues.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Sqlite;

namespace Shared.Storage
{
    /// <summary>
    /// Stops the start when no target database is configured; otherwise opens it once, which
    /// creates the file.
    /// </summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly GlobalAppSettings _settings;
        private readonly ISqliteDatabaseProvider _databaseProvider;

        public StorageConfigurationService(GlobalAppSettings settings, ISqliteDatabaseProvider databaseProvider)
        {
            _settings = settings;
            _databaseProvider = databaseProvider;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // A null or empty connection string ends the start with code 0 and opens nothing.
            if (string.IsNullOrEmpty(_settings.Value.Get(GlobalAppSettingKey.ConnectionString)?.ToString()))
                return Task.FromResult(StartupServiceStartResult.BreakApplicationCode0);

            // The connection is opened and disposed at once. An exception from opening is thrown
            // by StartAsync itself, not through the returned task.
            using (_databaseProvider.OpenConnection())
                return Task.FromResult(StartupServiceStartResult.Continue);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // There is nothing to release at stop.
            return Task.FromResult(true);
        }
    }
}
