/*
 * Runs a one-time startup migration as a fixed sequence of awaited steps, then sets
 * MigrationResult.Completed. The settings step reads source database settings, may copy the server
 * URL into global app settings, and writes the remaining values to the target database inside one
 * transaction. The later steps for tags, timelines, statistics and timesheets all share a single
 * MigrationInfo instance. ChangeLogSelectors supplies static delegate fields that callers fill
 * lazily with ??= from its singleton Instance, so each selector is built once and reused by LINQ
 * sorts such as SortTimelines.
 */
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Shared.Storage.Databases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server = CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Orders timelines by the primary key selector and breaks ties with the id selector. Each ??=
    /// converts the method group into a delegate only on the first call and caches it in a static
    /// field for later calls.
    /// </summary>
    private static IEnumerable<SourceTimeline> SortTimelines(IEnumerable<SourceTimeline> timelines)
    {
        return timelines
            .OrderBy(ChangeLogSelectors.TimelineSortKey ??= ChangeLogSelectors.Instance.TimelineOrderKey)
            .ThenBy(ChangeLogSelectors.TimelineThenKey ??= ChangeLogSelectors.Instance.TimelineIdKey);
    }

    /// <summary>
    /// Completes at once because this service holds nothing that needs stopping.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Steps run strictly one after another. If any step throws, the later steps are skipped and
    /// Completed stays unset.
    /// </summary>
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Read before MigrateDatabaseSettingsAsync writes any settings, and shared by all later steps.
        MigrationInfo migrationInfo = new MigrationInfo();

        // Settings run first and do not use MigrationInfo, unlike every later step.
        await MigrateDatabaseSettingsAsync(cancellationToken).ConfigureAwait(false);

        await MigrateTagsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        await LoadTimelinesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        await MigrateStatisticsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        await MigrateTimesheetsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        MigrationResult.Completed = true;

        // The caller receives the type's default value rather than a constructed result.
        return default(StartupServiceStartResult);
    }

    /// <summary>
    /// Logs a warning and changes nothing if the source has no settings.
    /// </summary>
    private async Task MigrateDatabaseSettingsAsync(CancellationToken cancellationToken)
    {
        // Every read and write of the settings step happens inside this scope, which is disposed
        // when the method returns, including on the early return below.
        using (ScopeFactory.Create(StringResolver.LookupString(8182), null))
        {
            SourceDatabaseSettings settings = sourceDatabaseReader.ReadSettings(cancellationToken);
            // A null result skips both the global server URL update and the target database
            // update.
            if (settings == null)
            {
                Log.Warning(StringResolver.LookupString(8167));
                return;
            }

            // The URL is copied only when it is non-empty and the server is either explicitly
            // disabled, or has no enabled flag while the URL equals the default. For example, a
            // null flag with the default URL is copied, while a true flag with any URL is not.
            if (!string.IsNullOrEmpty(settings.ServerUrl)
                && (settings.IsServerEnabled == false
                    || (settings.IsServerEnabled == null && string.Equals(settings.ServerUrl, ServerDefaults.Instance.ServerUrl))))
            {
                // The updater is disposed only after SaveAsync completes, so the new value is
                // saved before the update scope closes.
                using (IGlobalAppSettingsUpdater updater = await globalAppSettings.BeginUpdateAsync(cancellationToken).ConfigureAwait(false))
                {
                    updater.Set(StringResolver.LookupString(8140), settings.ServerUrl);
                    await updater.SaveAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            // If UpdateSettingsAsync throws, Commit is never reached and the transaction is
            // disposed uncommitted.
            using (IDatabaseTransaction transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                await targetCoreDatabase.UpdateSettingsAsync(transaction, settings.Values, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
        }
    }

    [Serializable]
    internal sealed partial class ChangeLogSelectors
    {
        /// <summary>
        /// Each field starts null and is assigned by callers with ??=, using the matching method on
        /// Instance.
        /// </summary>
        public static Func<SourceTimeline, SourceTimeline> TimelineIdentity;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, ViewTimeline> ViewTimelineSelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, int> ViewTimelineSortKey;
        public static Func<Change, int> ChangeSortKeyA;
        public static Func<Change, int> ChangeSortKeyB;
        public static Func<Change, int> ChangeSortKeyC;
        public static Func<Server.SettingsServerDto, bool> ServerSettingsFilter;
        public static Func<SourceFolder, int> FolderSortKeyA;
        public static Func<SourceGroup, int> GroupSortKeyA;
        public static Func<SourceGroup, bool> GroupFilterA;
        public static Func<SourceGroup, int> GroupSortKeyB;
        public static Func<SourceFolder, int> FolderSortKeyB;
        public static Func<SourceFolder, int> FolderSortKeyC;
        public static Func<SourceFolder, int> FolderSortKeyD;
        public static Func<Change[], int, Pair<int, Change[]>> ChangeChunker;
        public static Func<Pair<int, Change[]>, Triple<int, Change[], byte[]>> ChunkPacker;
        public static Func<Triple<int, Change[], byte[]>, int> PackedChunkSize;
        public static Func<Change, bool> ChangeFilter;
        public static Func<SourceActivity, bool> ActivityFilterA;
        public static Func<SourceActivity, int> ActivitySortKeyA;
        public static Func<SourceActivity, bool> ActivityFilterB;
        public static Func<SourceActivity, int> ActivitySortKeyB;
        public static Func<SourceGroupList, IEnumerable<int>> GroupListFlattener;
        public static Func<SourceGroup, bool> GroupFilterB;
        public static Func<SourceGroup, int> GroupSortKeyC;
        public static Func<SourceTimeline, int> TimelineSortKey;
        public static Func<SourceTimeline, int> TimelineThenKey;

        /// <summary>
        /// This is the single target object for the cached delegates, so each field is filled once.
        /// </summary>
        public static readonly ChangeLogSelectors Instance = new ChangeLogSelectors();

        internal SourceTimeline SelectTimeline(SourceTimeline timeline)
        {
            return timeline;
        }

        internal ViewTimeline SelectViewTimeline(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3;
        }

        /// <summary>
        /// This throws if Item3 is null, because it dereferences the view timeline directly.
        /// </summary>
        internal int ViewTimelineHash(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3.Id;
        }

        internal int ChangeSortKey(Change change)
        {
            return change.SortKey;
        }

        /// <summary>
        /// Returns true when the DTO carries no activities list at all. An empty list is not
        /// treated as empty here.
        /// </summary>
        internal bool ServerSettingsIsEmpty(Server.SettingsServerDto serverDto)
        {
            return serverDto.Activities == null;
        }

        internal int FolderKeyA(SourceFolder folder)
        {
            return folder.SortOrder;
        }

        internal int GroupKeyA(SourceGroup group)
        {
            return group.SortOrder;
        }

        /// <summary>
        /// Intended as the filter that runs before GroupKeyB, because that key reads the parent id
        /// directly.
        /// </summary>
        internal bool GroupHasValue(SourceGroup group)
        {
            int? parentGroupId = group.ParentGroupId;
            return parentGroupId.HasValue;
        }

        /// <summary>
        /// Reading .Value on a group with no parent id throws InvalidOperationException. Callers
        /// must filter with GroupHasValue first.
        /// </summary>
        internal int GroupKeyB(SourceGroup group)
        {
            int? parentGroupId = group.ParentGroupId;
            return parentGroupId.Value;
        }

        internal int FolderKeyB(SourceFolder folder)
        {
            return folder.SortOrder;
        }
    }
}
