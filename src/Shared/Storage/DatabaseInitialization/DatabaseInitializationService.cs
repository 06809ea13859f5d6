/*
 * Startup service that makes sure the target SQLite database has the tables the sequence counters
 * and the document store use, then lets startup continue.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates the target schema in one transaction: the named counters and the document store.
    /// Each change log's tables are made when its timeline is made.
    /// </summary>
    public class DatabaseInitializationService : IStartupService
    {
        /// <summary>
        /// IF NOT EXISTS lets the script run again on an existing database without error. In
        /// Documents, (Collection, Id) is the primary key and (Collection, Key) is unique, so a key
        /// names at most one document per collection. In DocumentIndexes, the partial index
        /// enforces uniqueness only for rows with IsUnique = 1, while the plain index serves
        /// lookups by name and value for every row.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS SequenceCounters (Key TEXT NOT NULL PRIMARY KEY, Value INTEGER NOT NULL);\n" +
            "CREATE TABLE IF NOT EXISTS Documents (Collection TEXT NOT NULL, Id INTEGER NOT NULL, Key TEXT NOT NULL,\n" +
            "  Timestamp TEXT NOT NULL, UpdatedUtcTime TEXT NOT NULL, Date TEXT NULL, Json TEXT NOT NULL, PRIMARY KEY (Collection, Id));\n" +
            "CREATE UNIQUE INDEX IF NOT EXISTS IX_Documents_Key ON Documents (Collection, Key);\n" +
            "CREATE TABLE IF NOT EXISTS DocumentIndexes (Collection TEXT NOT NULL, Id INTEGER NOT NULL, Name TEXT NOT NULL,\n" +
            "  Value TEXT NULL, IsUnique INTEGER NOT NULL, PRIMARY KEY (Collection, Id, Name));\n" +
            "CREATE UNIQUE INDEX IF NOT EXISTS IX_DocumentIndexes_Unique ON DocumentIndexes (Collection, Name, Value) WHERE IsUnique = 1;\n" +
            "CREATE INDEX IF NOT EXISTS IX_DocumentIndexes_Value ON DocumentIndexes (Collection, Name, Value);";

        private readonly ISqliteDatabaseProvider _databaseProvider;

        public DatabaseInitializationService(ISqliteDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // All statements run in one transaction, so a failure part way leaves none of the
            // tables once the undisposed-uncommitted transaction rolls back.
            using (var transaction = await _databaseProvider.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                // An empty parameter array is passed because the script has no placeholders.
                await transaction.ExecuteAsync(Schema, new DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
            return StartupServiceStartResult.Continue;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // There is nothing to release on stop, so an already completed task is returned.
            return Task.FromResult(true);
        }
    }
}
