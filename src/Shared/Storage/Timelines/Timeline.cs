/*
 * Describes a timeline and creates new ones inside the caller's transaction. Creating a timeline
 * stores the timeline document, then an empty change log document under a newly generated key,
 * then runs the SQL that creates that log's tables. All three steps share one transaction, so they
 * are committed or dropped together.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timelines
{
    /// <summary>
    /// Immutable; the service builds it once and stores it as a document.
    /// </summary>
    public sealed class Timeline
    {
        public Timeline(string key, string schemaName, string changeLogKey)
        {
            Key = key;
            SchemaName = schemaName;
            ChangeLogKey = changeLogKey;
        }

        public string Key { get; }

        public string SchemaName { get; }

        /// <summary>
        /// Letters and digits only, as it becomes part of the log's table names.
        /// </summary>
        public string ChangeLogKey { get; }
    }

    public interface ITimelineService
    {
        Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, string name, CancellationToken cancellationToken);
    }

    public class TimelineService : ITimelineService
    {
        /// <summary>
        /// This store works inside the caller's transaction, which lets the document writes and the
        /// table creation share it.
        /// </summary>
        private readonly SqlDocumentDatabase documentDatabase;

        /// <summary>
        /// The change log mapping is set in the constructor, so it is in place before any timeline
        /// is created.
        /// </summary>
        public TimelineService(SqlDocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // Keyed as TargetCoreDatabase reads change logs.
            documentDatabase.Configure(DocumentConfiguration.Create<ChangeLogDto>().MapTo(keyFunction: x => x.Key, toKey: k => k));
        }

        /// <summary>
        /// Stores the timeline, whose key is its name, with an empty change log and that log's tables.
        /// </summary>
        public async Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, string name,
            CancellationToken cancellationToken)
        {
            // Format "N" gives 32 hex digits without hyphens, which meets ChangeLogKey's
            // letters-and-digits rule. The schema name is stored as given.
            var timeline = new Timeline(name, schemaName, Guid.NewGuid().ToString("N"));
            await documentDatabase.CreateAsync(transaction, timeline, cancellationToken).ConfigureAwait(false);
            // The log document carries only its key; the timeline's ChangeLogKey links the two
            // documents.
            await documentDatabase.CreateAsync(transaction, new ChangeLogDto { Key = timeline.ChangeLogKey }, cancellationToken)
                .ConfigureAwait(false);
            // The table names are derived from the change log key, so each timeline gets its own
            // set of tables.
            await transaction.ExecuteAsync(TimelineTables.GetCreateTablesSql(timeline.ChangeLogKey),
                Array.Empty<DbQueryParameter>(), cancellationToken).ConfigureAwait(false);
            return timeline;
        }
    }
}
