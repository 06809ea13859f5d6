/*
 * Runs the later migration stages of MigrationStartupService. LoadTimelinesAsync first creates, in
 * one transaction, the environment document plus a target timeline and view for each source
 * timeline. It then copies every timeline that got a view, each in its own transaction, with one
 * activity id map shared across all copies. The paired Migrate methods run their two steps one
 * after the other. ChangeLogSelectors supplies the key that sorts Application timelines first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService
{
    /// <summary>
    /// Creates a target timeline and view for every source timeline, then copies each timeline's
    /// activities into its change log, one transaction per timeline.
    /// </summary>
    private async Task LoadTimelinesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        var timelines = new List<Tuple<SourceTimeline, Timeline, ViewTimeline>>();
        using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
        {
            // Created inside the same transaction, so the environment document is committed
            // together with the new timelines.
            await targetCoreDatabase.CreateEnvironmentDocumentAsync(transaction, deviceInfoReader.GetDeviceId(), cancellationToken)
                .ConfigureAwait(false);
            // ToArray materializes the sorted source timelines before the loop starts creating
            // targets.
            foreach (var sourceTimeline in SortTimelines(sourceDatabaseReader.GetTimelines(cancellationToken)).ToArray())
            {
                var timeline = await timelineService.CreateTimelineAsync(transaction, SourceResolver.GetSchemaName(sourceTimeline),
                    sourceTimeline.Name, cancellationToken).ConfigureAwait(false);
                var view = await targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, TimelineKeys.GetKey(timeline),
                    migrationInfo, cancellationToken).ConfigureAwait(false);
                // A null view means the timeline needs no migration.
                if (view != null)
                    timelines.Add(Tuple.Create(sourceTimeline, timeline, view));
            }
            // Committing here keeps the new timelines and views even if a later copy transaction
            // fails.
            transaction.Commit();
        }

        // Only timelines that got a view are mapped, from their source id to that view.
        timelines.ForEach(t => migrationInfo.SourceTimelineIdToTargetTimelineMap.Add(t.Item1.Id, t.Item3));

        // Each timeline's count is taken up front and passed with the grand total; timelines with
        // 300 and 700 activities pass 300 and 700, each against 1000.
        var counts = timelines.Select(t => sourceDatabaseReader.CountActivities(t.Item1.Id, cancellationToken)).ToArray();
        var total = counts.Sum();
        // Source activity id to target entity id; the Application timelines, sorted first, fill it.
        var activityIdMap = new Dictionary<int, int>();
        // One transaction per timeline, so each commit keeps that timeline's copy whatever happens
        // to the timelines after it.
        for (var i = 0; i < timelines.Count; i++)
        {
            using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var copied = await CopySourceTimelineInternal(timelines[i].Item2, transaction, cancellationToken, counts[i], total,
                    timelines[i].Item1, activityIdMap).ConfigureAwait(false);
                // A null result skips indexing; otherwise both parts go into the entity key index
                // inside the same transaction, before the commit.
                if (copied != null)
                    await changeLogEntityKeyIndex.AddAsync(transaction, copied.Item1, copied.Item2, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
        }
    }

    private async Task MigrateTagsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateTags(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateLastActiveTag(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Settings first: reading the server settings fills the server ids that tag sources map through.
    /// </summary>
    private async Task MigrateTags(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateDynamicSettings(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateTagSources(migrationInfo, cancellationToken).ConfigureAwait(false);
    }

    private async Task MigrateStatisticsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateStatistics(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateRecentSearches(migrationInfo, cancellationToken).ConfigureAwait(false);
    }

    private async Task MigrateTimesheetsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateTimesheet(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateQuickBooksSettings(cancellationToken).ConfigureAwait(false);
    }

    internal sealed partial class ChangeLogSelectors
    {
        /// <summary>
        /// Application timelines sort first: only they fill the shared activity id map.
        /// </summary>
        internal int TimelineOrderKey(SourceTimeline timeline)
            => SourceResolver.GetSchemaName(timeline) == ChangeLogSchemas.Application.Name ? 0 : 1;

        internal int TimelineIdKey(SourceTimeline timeline) => timeline.Id;
    }

    internal sealed partial class GroupLookup
    {
        public Dictionary<int, SourceGroup> groupById;
    }
}
