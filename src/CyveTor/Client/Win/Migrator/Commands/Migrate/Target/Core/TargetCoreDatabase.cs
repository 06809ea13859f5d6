/*
 * Writes migrated data into the target store through transactions supplied by the caller. Change
 * logs, settings, environment markers and timeline views go through a document database, and
 * content rows, change rows and sequence counters are written as table rows or plain SQL. The
 * constructor registers the document mappings that the later Get, Update and Create calls depend
 * on. No method commits anything, so the caller controls which writes share a transaction and when
 * it completes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class TargetCoreDatabase
    {
        /// <summary>
        /// Shared document store. The constructor adds mappings to this same instance, so the
        /// mappings also apply to anyone else holding it.
        /// </summary>
        private readonly SqlDocumentDatabase sqlDocumentDatabase;
        /// <summary>
        /// Resolves the per-change-log content table used by CreateContentRowAsync.
        /// </summary>
        private readonly ISqlTimelineDatabaseProvider timelineDatabaseProvider;

        public TargetCoreDatabase(SqlDocumentDatabase sqlDocumentDatabase, ISqlTimelineDatabaseProvider timelineDatabaseProvider)
        {
            this.sqlDocumentDatabase = sqlDocumentDatabase;
            this.timelineDatabaseProvider = timelineDatabaseProvider;
            // Change logs, pairs and settings are keyed by their key; views by Guid, with the
            // store's id written back into Id.
            sqlDocumentDatabase.Configure(DocumentConfiguration.Create<ChangeLogDto>()
                .MapTo(keyFunction: x => x.Key, toKey: k => k));
            sqlDocumentDatabase.Configure(DocumentConfiguration.Create<StringPair>()
                .MapTo(keyFunction: x => x.Key, toKey: k => k));
            // Every settings instance maps to the one constant key, so the store holds at most one
            // settings document.
            sqlDocumentDatabase.Configure(DocumentConfiguration.Create<DatabaseSettingsDto>()
                .MapTo(keyFunction: x => DatabaseSettingsDto.DocumentKey, toKey: k => k));
            sqlDocumentDatabase.Configure(DocumentConfiguration.Create<ViewTimeline>()
                .IndexSource(function: x => x.Id)
                .MapTo(keyFunction: x => x.Guid, toKey: k => k)
                .ApplyMetadata((x, metadata) =>
                {
                    x.Id = metadata.Id;
                    return x;
                }));
        }

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey,
            CancellationToken cancellationToken)
        {
            using (Log.Info("Getting change log"))
            {
                var changeLogDtos = await sqlDocumentDatabase.GetAsync<ChangeLogDto>(transaction,
                    DocumentQuery.All.WithKeys(changeLogKey), cancellationToken)
                    .ConfigureAwait(false);

                // An empty result becomes null here, and SingleOrDefault throws if more than one
                // document matches the key.
                return ChangeLogDtoEx.ToChangeLog(changeLogDtos.SingleOrDefault());
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction,
            SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            using (Log.Info("Updating change log"))
            {
                // The conversion uses what the store returns, not the input changeLog, so the
                // caller gets the stored state.
                var result = await sqlDocumentDatabase.UpdateAsync(transaction, changeLog.ToChangeLogDto(), cancellationToken)
                    .ConfigureAwait(false);
                return ChangeLogDtoEx.ToChangeLog(result);
            }
        }

        /// <summary>
        /// Replaces the stored settings document with these values, or creates it.
        /// </summary>
        public Task UpdateSettingsAsync(IDatabaseTransaction transaction, IReadOnlyDictionary<string, string> values,
            CancellationToken cancellationToken)
        {
            // The method returns the task without awaiting it, so this log scope closes once the
            // task is handed back, possibly before the write finishes.
            using (Log.Info("Updating settings"))
            {
                return sqlDocumentDatabase.UpdateAsync(transaction, new DatabaseSettingsDto { Values = values }, cancellationToken);
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using (Log.Info("Creating environment"))
            {
                // Only Key is set, so the environment id becomes the document key and Value keeps
                // its default.
                return sqlDocumentDatabase.CreateAsync(transaction, new StringPair { Key = environmentId }, cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(IDatabaseTransaction transaction,
            SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            // A false result means no remigration is needed, and the caller gets a completed task
            // whose result is null. Callers must treat null as "no view created". On true, the out
            // values supply the guid, book, tag keys and entry keys used below.
            if (!sourceTimeline.CheckIfNeedsToRemigrate(timelineKey, migrationInfo, out var book, out var timelineGuid, out var tagKeys, out var removeTimelineEntryKeys))
                return Task.FromResult<ViewTimeline>(null);

            using (Log.Info("Creating timeline view"))
            {
                var viewTimeline = new ViewTimeline()
                {
                    Name = sourceTimeline.Name,
                    Guid = timelineGuid,
                    Book = book,
                    DateCreatedUtc = sourceTimeline.Timestamp,
                    DateLastModifiedUtc = string.IsNullOrEmpty(sourceTimeline.ModifyTimestamp) ? null : sourceTimeline.ModifyTimestamp,
                    LatestEntriesHashCode = sourceTimeline.LatestEntriesHashCode,
                    TotalTimelineEntriesCount = sourceTimeline.TotalEntriesCount,
                    DateTimeLastChangedUtc = sourceTimeline.LastChangedUtc,
                    Settings = removeTimelineEntryKeys,
                    TagKeys = tagKeys,
                };

                return sqlDocumentDatabase.CreateAsync(transaction, viewTimeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey,
            int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (Log.Info("Inserting content"))
            {
                // Each change log has its own content table, and one row pairing contentId with
                // its bytes is inserted.
                return transaction.InsertAsync(timelineDatabaseProvider.GetContentTable(changeLogKey), new[]
                {
                    new DbRow(contentId, content)
                }, cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogKey,
            int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (Log.Info("Inserting change row"))
            {
                // Only the table name, derived from changeLogKey, is built into the SQL text. The
                // sequence and content id are bound as parameters.
                var sql =
                    "insert into " + TimelineTables.GetChangesTableName(changeLogKey) +
                    " (ID, ContentIndex) values (@last_sequence, @content_index)";
                // The row links a sequence number to a content id. For example, lastSequence 7 and
                // contentId 3 record that change 7 uses content 3.
                return transaction.ExecuteAsync(sql,
                    DbQueryParameter.Create("@last_sequence", lastSequence),
                    DbQueryParameter.Create("@content_index", contentId), cancellationToken);
            }
        }

        /// <summary>
        /// Sets the stored counter to value; a missing counter is created holding value. Both
        /// statements run on the caller's transaction.
        /// </summary>
        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value,
            CancellationToken cancellationToken)
        {
            // The update runs first, and its affected-row count decides whether an insert is
            // needed.
            var result = await transaction.ExecuteAsync(
                "update SequenceCounters set Value = @value" +
                " where Key = @name"
                , DbQueryParameter.Create("@name", name),
                DbQueryParameter.Create("@value", value), cancellationToken).ConfigureAwait(false);

            // Zero rows updated means no counter with this name exists yet. For example, setting
            // an absent counter to 5 updates nothing and then inserts it with 5. A later call with
            // 6 updates that row, and no insert follows.
            if (result == 0)
                await transaction.ExecuteAsync(
                    "insert into SequenceCounters (Key, value) values (@name, @value)"
                    , DbQueryParameter.Create("@name", name),
                    DbQueryParameter.Create("@value", value), cancellationToken).ConfigureAwait(false);
        }
    }
}
