/*
 * Holds the pieces the timeline copy is built from. A MigrationRun queues each Change in
 * PendingChanges and its entity key in EntityKeys. FlushPendingAsync hands the queue to
 * PendingChangeWriter, which writes it in chunks of 100 as content rows and change rows on the
 * run's transaction. The writer returns the last content id, and the run keeps it in ChangeCount
 * for the next flush. The other static classes wrap one-expression methods: forwarding to the
 * owner's change builders, reading timeline or change log properties, formatting log text,
 * creating collections, and combining change log ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.DataSource;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

/// <summary>
/// The small steps CopySourceTimelineInternal is built from.
/// </summary>
internal partial class MigrationStartupService
{
    /// <summary>
    /// Shared by a run: the target timeline, the service whose targetCoreDatabase the writer goes
    /// through, and the transaction that every write of the run joins.
    /// </summary>
    private sealed class MigrationContext
    {
        public Timeline Timeline;
        public MigrationStartupService Owner;
        public IDatabaseTransaction Transaction;
        public CancellationToken CancellationToken;
    }

    /// <summary>
    /// The state of one timeline copy: changes wait in PendingChanges until a flush writes them.
    /// </summary>
    private sealed class MigrationRun
    {
        public MigrationContext Context;
        /// <summary>
        /// Called with the running activity count after each activity change.
        /// </summary>
        public Action<long> Progress;
        /// <summary>
        /// Its inner ChangeLog's Key names the table that every flush writes rows into.
        /// </summary>
        public SqlChangeLog ChangeLog;
        public List<Change> PendingChanges;
        /// <summary>The last content id used in the log.</summary>
        public int ChangeCount;
        /// <summary>The activities seen, which drives the progress.</summary>
        public int ProcessedCount;
        /// <summary>
        /// Keys of the changes for which CreateEntityKey returned one; it grows across flushes,
        /// because a flush clears only PendingChanges.
        /// </summary>
        public List<EntityKeyItem> EntityKeys;

        /// <summary>
        /// Only queues the change; nothing reaches the database until FlushPendingAsync runs.
        /// </summary>
        public void HandleChange(Change change)
        {
            PendingChanges.Add(change);
            // The schema is looked up by the timeline's SchemaName on every call, and when
            // CreateEntityKey returns null no key is recorded for the change.
            var entityKey = CreateEntityKey(change, ChangeLogSchemas.Get(Context.Timeline.SchemaName));
            if (entityKey != null)
                EntityKeys.Add(entityKey);
            // Only activity changes advance progress, so folder and group changes leave it as it
            // is; the prefix increment makes the first activity report 1, the third report 3.
            if (change.Type == EntityTypes.Activity)
                Progress(++ProcessedCount);
        }

        /// <summary>
        /// ChangeCount is passed as the starting content id, so content ids continue across
        /// flushes; after a flush that ended at 7, the next chunk gets 8.
        /// </summary>
        public async Task FlushPendingAsync(CancellationToken cancellationToken)
        {
            var counts = await PendingChangeWriter.WriteAsync(Context.Owner, Context.Transaction, PendingChanges, ChangeCount, ChangeLog.Key,
                ChangeLog.ChangeLog.Key, false, cancellationToken).ConfigureAwait(false);
            // Item2 of the result is the last content id used, which the next flush starts from.
            ChangeCount = counts.Item2;
        }
    }

    /// <summary>
    /// Writes the pending changes and returns how many were written and the last content id used.
    /// </summary>
    private static class PendingChangeWriter
    {
        /// <summary>
        /// With 250 pending changes, a flush writes three chunks of 100, 100 and 50 changes.
        /// </summary>
        private const int ChangesPerContent = 100;

        /// <summary>
        /// Per chunk of changes: a content row holding the chunk, and a change row whose ID is the
        /// chunk's last sequence, pointing at it. The pending list is emptied before the first
        /// await, so changes added meanwhile wait for the next flush. The last flush writes alike.
        /// </summary>
        public static async Task<Tuple<int, int>> WriteAsync(MigrationStartupService owner, IDatabaseTransaction transaction,
            List<Change> pending, int contentId, string changeLogKey, string tableKey, bool isLastFlush, CancellationToken cancellationToken)
        {
            var changes = pending.ToArray();
            pending.Clear();
            var written = 0;
            foreach (var chunk in changes.Batch(ChangesPerContent))
            {
                // Incremented before use, so the first chunk takes the id after the one passed in;
                // starting from 0, three chunks get ids 1, 2 and 3.
                contentId++;
                await owner.targetCoreDatabase.CreateContentRowAsync(transaction, tableKey, contentId, Pack(chunk), cancellationToken)
                    .ConfigureAwait(false);
                // The change row's id is the last change's sequence value cast to int; a chunk
                // whose last change has sequence 200 gets change row 200, pointing at that chunk's
                // content id.
                await owner.targetCoreDatabase.CreateChangeRowAsync(transaction, tableKey, (int)chunk.Last().Sequence.Value, contentId,
                    cancellationToken).ConfigureAwait(false);
                written += chunk.Length;
            }
            // For 250 changes starting from content id 0, this returns (250, 3).
            return Tuple.Create(written, contentId);
        }

        /// <summary>
        /// UTF-8 JSON: [{"seq":1,"type":"Folder","id":1,"op":"Add","values":{...}}, ...].
        /// </summary>
        private static byte[] Pack(Change[] chunk)
            => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(chunk.Select(c => new
            {
                seq = c.Sequence.Value,
                type = c.Type.ToString(),
                id = c.EntityId,
                op = c.Operation.OperationType.ToString(),
                values = c.Values.Values
            })));
    }

    /// <summary>
    /// Resolves the schema from its name before delegating, so callers pass only the name together
    /// with the id maps.
    /// </summary>
    private static class ChangeLogLoader
    {
        /// <summary>
        /// The schema's base folders or groups, which every timeline of that schema starts with.
        /// </summary>
        public static Change[] Load(MigrationStartupService owner, string schemaName, string timelineKey, Dictionary<int, int> folderIdMap,
            Dictionary<int, int> groupIdMap, Dictionary<int, string> namesById, Dictionary<string, int> groupIdsByKey,
            CancellationToken cancellationToken)
            => owner.GetSchemaChanges(schemaName, ChangeLogSchemas.Get(schemaName), folderIdMap, groupIdMap, namesById, groupIdsByKey,
                cancellationToken);
    }

    /// <summary>
    /// sessionIdSequence is an int passed by value, so ids used up inside GetFolderChanges do not
    /// advance the caller's counter.
    /// </summary>
    private static class ChangeCollector
    {
        public static Change[] Collect(MigrationStartupService owner, string schemaName, int timelineId, Dictionary<int, int> folderIdMap,
            RandomSequence randomSequence, int sessionIdSequence, CancellationToken cancellationToken)
            => owner.GetFolderChanges(schemaName, timelineId, folderIdMap, randomSequence, sessionIdSequence, cancellationToken);
    }

    /// <summary>
    /// Resolves the schema by name and forwards every map to BuildChanges; as in ChangeCollector,
    /// the int session counter is copied, not shared.
    /// </summary>
    private static class ChangeMerger
    {
        public static Change[] Merge(MigrationStartupService owner, string schemaName, string timelineKey, SourceActivity[] activities,
            Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap,
            Dictionary<int, string> namesById, Dictionary<string, int> groupIdsByKey, Dictionary<string, int> groupListIdsByKey,
            Dictionary<int, int> activityIdMap, RandomSequence randomSequence, int sessionIdSequence, CancellationToken cancellationToken)
            => owner.BuildChanges(schemaName, ChangeLogSchemas.Get(schemaName), activities, folderIdMap, groupIdMap, groupListIdMap,
                namesById, groupIdsByKey, groupListIdsByKey, activityIdMap, randomSequence, sessionIdSequence, cancellationToken);
    }

    /// <summary>
    /// Only the source database path and its password are taken from the configuration.
    /// </summary>
    private static class SourceConfigReader
    {
        public static SourceConfig Read(MigrateConfiguration configuration)
            => new SourceConfig(configuration.SourceDatabasePath, configuration.DatabasePassword);
    }

    private static class TargetConfigReader
    {
        /// <summary>
        /// Returns an empty TargetConfig without reading the configuration.
        /// </summary>
        public static TargetConfig Read(MigrateConfiguration configuration) => new TargetConfig();
    }

    private static class ConnectionStringResolver
    {
        /// <summary>
        /// The setting as read; null stands for the target database the provider is configured with.
        /// </summary>
        public static string Resolve(string connectionString, TargetConfig targetConfig) => connectionString;
    }

    /// <summary>
    /// A source timeline's schema is the one named like the timeline.
    /// </summary>
    private static class SourceResolver
    {
        public static string GetSchemaName(SourceTimeline timeline) => timeline.Name;
    }

    private static class SourceActivityReader
    {
        public static int GetId(SourceTimeline timeline) => timeline.Id;
    }

    private static class ActivitySource
    {
        /// <summary>
        /// Ordered by source id, so activities are emitted in ascending id order whatever order
        /// GetActivities yields them in.
        /// </summary>
        public static IEnumerable<SourceActivity> Read(SourceDatabaseReader reader, int timelineId, CancellationToken cancellationToken)
            => reader.GetActivities(timelineId, cancellationToken).OrderBy(a => a.Id);
    }

    /// <summary>
    /// Runs the flush on the caller's thread, as one transaction must stay on one connection.
    /// </summary>
    private static class BackgroundRunner
    {
        public static Task Run(Func<CancellationToken, Task> action, CancellationToken cancellationToken) => action(cancellationToken);
    }

    private static class StateCodes
    {
        /// <summary>
        /// Both methods return the code unchanged.
        /// </summary>
        public static int Get(int code) => code;

        public static int GetScale(int code) => code;
    }

    private static class MigrationLog
    {
        /// <summary>
        /// Info returns a timing scope, and disposing it at once ends that scope right after the
        /// line is written.
        /// </summary>
        public static void Write(string label, string message) => Log.Info(MessageFormatter.Concat(label, " ", message)).Dispose();
    }

    private static class MessageFormatter
    {
        public static string Concat(string first, string second, string third) => string.Concat(first, second, third);
    }

    private static class MessageFormatter2
    {
        /// <summary>
        /// string.Concat treats the null parts as empty, so the message comes back as it is, and a
        /// null message gives an empty string.
        /// </summary>
        public static string Format(string message) => MessageFormatter.Concat(message, null, null);
    }

    private static class IdentifierFormatter
    {
        /// <summary>
        /// Wraps the identifier in single quotes: Apps becomes 'Apps', and null becomes ''.
        /// </summary>
        public static string Format(string identifier) => MessageFormatter.Concat("'", identifier, "'");
    }

    private static class TimelineKeys
    {
        public static string GetKey(Timeline timeline) => timeline.Key;
    }

    private static class TimelineChangeLogKeys
    {
        public static string GetKey(Timeline timeline) => timeline.ChangeLogKey;
    }

    private static class PendingCounter
    {
        public static List<Change> Create() => new List<Change>();
    }

    private static class NameIndexBuilder
    {
        public static Dictionary<string, int> Create(IEqualityComparer<string> comparer) => new Dictionary<string, int>(comparer);
    }

    private static class ComparerProvider
    {
        /// <summary>
        /// An ordinal, case-insensitive comparison, so names such as Work and WORK count as the
        /// same key in a name index.
        /// </summary>
        public static IEqualityComparer<string> GetComparer() => StringComparer.OrdinalIgnoreCase;
    }

    private static class EntityCatalog
    {
        public static List<EntityKeyItem> Create() => new List<EntityKeyItem>();
    }

    private static class EntityKeyBuilder
    {
        /// <summary>
        /// Copies the list, so keys added later do not change the returned array.
        /// </summary>
        public static EntityKeyItem[] Build(List<EntityKeyItem> entityKeys) => entityKeys.ToArray();
    }

    private static class SequenceFactory
    {
        public static RandomSequence FromChange(Change change) => change.Sequence;
    }

    private static class PairSelector
    {
        /// <summary>
        /// Takes the last content id from WriteAsync's result and leaves out the written count.
        /// </summary>
        public static int Select(Tuple<int, int> counts) => counts.Item2;
    }

    private static class ChangeLogKeys
    {
        public static string GetKey(SqlChangeLog changeLog) => changeLog.Key;
    }

    private static class ChangeLogExtractor
    {
        public static ChangeLog GetChangeLog(SqlChangeLog changeLog) => changeLog.ChangeLog;
    }

    private static class KeyFormatter
    {
        public static string Format(ChangeLog changeLog) => changeLog.Key;
    }

    private static class SqlChangeLogWriter
    {
        /// <summary>
        /// The SqlChangeLog constructor takes the key first and the log second.
        /// </summary>
        public static SqlChangeLog Create(ChangeLog changeLog, string key) => new SqlChangeLog(key, changeLog);
    }

    /// <summary>
    /// Widens the log's range: a range start is kept, a new end replaces the old one.
    /// </summary>
    private static class ChangeLogJoiner
    {
        /// <summary>
        /// For example, a log spanning A to B joined with C to D keeps A and ends at D; a null last
        /// keeps B, and a null maxSequence keeps the old maximum.
        /// </summary>
        public static ChangeLog Join(ChangeLog changeLog, RandomSequence first, RandomSequence last, int? maxSequence)
            => new ChangeLog(changeLog.Key, changeLog.FirstSequence ?? first, last ?? changeLog.LastSequence,
                maxSequence ?? changeLog.MaxSequence);
    }

    private static class MaxSequenceCalculator
    {
        /// <summary>
        /// The maximum only grows: a log with MaxSequence 500 keeps 500 when given 300 and takes
        /// 700 when given 700.
        /// </summary>
        public static ChangeLog Apply(ChangeLog changeLog, int maxSequence)
            => new ChangeLog(changeLog.Key, changeLog.FirstSequence, changeLog.LastSequence, Math.Max(changeLog.MaxSequence, maxSequence));
    }
}
