/*
 * Copies data from a source database into target stores, one category at a time. Migrate awaits
 * the tag, statistics, last-active-tag, timesheet and QuickBooks-settings steps in that fixed
 * order, so an exception in one step stops every later step. The steps share the class's source
 * reader and target databases. Each shown step wraps its work in a scope from ScopeFactory and
 * writes a console info message. Statistics rows are joined in memory against timelines, groups
 * and group lists read in bulk, then merged into one target group per source group list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Timesheets;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
    #region Locals
    private async Task Migrate(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateTags(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateStatistics(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateLastActiveTag(cancellationToken).ConfigureAwait(false);
        await MigrateTimesheet(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateQuickBooksSettings(cancellationToken).ConfigureAwait(false);
    }

    private async Task MigrateTimesheet(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // The using block disposes the scope even when reading or adding throws.
        using (ScopeFactory.Create("Timesheets Migration Time", null))
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info("Migrating Timesheets"));

            var timesheets = sourceDatabaseReader.ReadTimesheets(migrationInfo, cancellationToken);

            foreach (var timesheet in timesheets)
            {
                // Timesheets are added one at a time, and each add is awaited before the next; if
                // an add throws, earlier timesheets stay added and the rest are not.
                await timesheetDatabase.AddTimesheet(timesheet, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateLastActiveTag(CancellationToken cancellationToken)
    {
        using (ScopeFactory.Create("LastActiveTag Migration Time", null))
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info("Migrating LastActiveTag"));

            // The four values are read and saved independently, and a null from the reader skips
            // only the save call for that value.
            var lastActiveTag = sourceDatabaseReader.GetLastActiveTag(cancellationToken);

            if (lastActiveTag != null)
            {
                await lastActiveTagDatabase.SaveLastActiveTag(lastActiveTag, cancellationToken).ConfigureAwait(false);
            }

            var lastStopwatchTag = sourceDatabaseReader.GetLastStopwatchTag(cancellationToken);

            if (lastStopwatchTag != null)
            {
                await lastActiveTagDatabase.SaveLastStopwatchTag(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
            }

            var lastTimerDurations = sourceDatabaseReader.GetLastTimerDurationValues(cancellationToken);

            if (lastTimerDurations != null)
            {
                await lastActiveTagDatabase.SaveLastTimerDurations(lastTimerDurations, cancellationToken).ConfigureAwait(false);
            }

            var lastPomodoroTag = sourceDatabaseReader.GetLastPomodoroTag(cancellationToken);

            if (lastPomodoroTag != null)
            {
                await lastActiveTagDatabase.SaveLastPomodoroTag(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateStatistics(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (ScopeFactory.Create(StringResolver.LookupString(7170), null))
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringResolver.LookupString(7281)));

            // Materialised once, because the rows are enumerated again for Any, for both id lists
            // and for the loop.
            var statisticsGroups = sourceDatabaseReader.GetStatisticsGroups(cancellationToken).ToArray();

            // With no statistics rows, the timelines, groups and group lists are never read.
            if (!statisticsGroups.Any())
                return;

            // Each statistic names its group as the change log of its timeline's schema holds it.
            var schemaNames = sourceDatabaseReader.GetTimelines(cancellationToken)
                .Where(t => migrationInfo.SourceTimelineIdToTargetTimelineMap.ContainsKey(t.Id))
                .ToDictionary(t => t.Id, SourceResolver.GetSchemaName);
            // Ids are deduplicated before the lookup, and ToDictionary throws if the reader
            // returns the same id twice.
            var groups = sourceDatabaseReader.GetGroups(statisticsGroups.Select(s => s.GroupId).Distinct().ToArray(), cancellationToken)
                .ToDictionary(g => g.Id);
            var groupLists = sourceDatabaseReader.GetGroupLists(statisticsGroups.Select(s => s.GroupListId).Distinct().ToArray(), cancellationToken)
                .ToDictionary(g => g.Id);
            // One target group per source group list, updated as later rows of the list add statistics.
            var targetGroups = new Dictionary<int, StatisticsGroupDto>();

            foreach (var statisticsGroup in statisticsGroups)
            {
                // A row whose timeline is not in the migration map, or whose group or group list
                // was not returned, is logged and skipped without failing the step.
                if (!schemaNames.TryGetValue(statisticsGroup.TimelineId, out var schemaName)
                    || !groups.TryGetValue(statisticsGroup.GroupId, out var group)
                    || !groupLists.TryGetValue(statisticsGroup.GroupListId, out var groupList))
                {
                    Log.Warning($"Statistics {statisticsGroup.Id} skipped: timeline {statisticsGroup.TimelineId}, group {statisticsGroup.GroupId} or group list {statisticsGroup.GroupListId} not found");
                    continue;
                }

                // For a list's first row, TryGetValue leaves targetGroup null, so
                // AddStatisticsGroup gets null. On later rows it gets the group it returned
                // before. The Count argument is read before the assignment, so for rows from lists
                // A, A, B it is 0, 1, 1.
                targetGroups.TryGetValue(groupList.Id, out var targetGroup);
                targetGroups[groupList.Id] = await statisticsDatabase.AddStatisticsGroup(targetGroup, groupList.Name, targetGroups.Count,
                    schemaName, group.Name, cancellationToken).ConfigureAwait(false);
            }
        }
    }
    #endregion
}
