/*
 * Copies data from a source database into the client's target stores during application startup.
 * The constructor keeps the injected target databases and services. It also builds the source
 * database reader and the SQL database connection from the migration configuration. The two Apply
 * methods each read one kind of data through that reader and write it into a shared
 * DynamicSettings value that the caller passes by reference.
 */
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DeviceInformation;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.AppSettings;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;

internal partial class MigrationStartupService : IStartupService
{
    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    private readonly ISqlDatabase sqlDatabase;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    private readonly CipherBase cipher;
    /// <summary>
    /// Built in the constructor from the configuration rather than injected, and shared by both
    /// Apply methods as their only data source.
    /// </summary>
    private readonly SourceDatabaseReader sourceDatabaseReader;

    private const double completionPercent = 95;

    public MigrationStartupService(MigrateConfiguration configuration, SqliteSqlDatabaseProvider sqlDatabaseProvider,
        TargetCoreDatabase targetCoreDatabase, IDeviceInfoReader deviceInfoReader, ITimelineService timelineService,
        IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex, GlobalAppSettings globalAppSettings,
        ProgressReport progressReport, StatisticsDatabase statisticsDatabase, TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase, RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase, SettingsDatabase settingsDatabase, TagSourceInstanceDatabase tagSourceInstanceDatabase, TagCombinationListDatabase tagCombinationListDatabase, CipherBase cipher)
    {
        this.targetCoreDatabase = targetCoreDatabase;
        this.deviceInfoReader = deviceInfoReader;
        this.timelineService = timelineService;
        this.changeLogEntityKeyIndex = changeLogEntityKeyIndex;
        this.globalAppSettings = globalAppSettings;
        this.progressReport = progressReport;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        this.cipher = cipher;

        // The reader is given both the source and the target configuration, so it is created with
        // knowledge of where the data is going as well as where it comes from.
        sourceDatabaseReader = MigrationTaskFactory.CreateSourceDatabaseReader(SourceConfigReader.Read(configuration),
            TargetConfigReader.Read(configuration));

        // The connection string comes from combining a value stored in the global app settings
        // with the target configuration. Because of this, the global settings must already hold
        // that entry before this service is constructed.
        sqlDatabase =
            SqlDatabaseFactory.Create(sqlDatabaseProvider,
                ConnectionStringResolver.Resolve(
                    globalAppSettings.Value.Get<string>(StringResolver.LookupString(7845)),
                    TargetConfigReader.Read(configuration)));
    }

    /// <summary>
    /// AddOrUpdate hands back a settings value that is assigned to the caller's variable through
    /// the ref parameter. If no shortcut rules are found, the caller's settings are left exactly as
    /// they were.
    /// </summary>
    private void ApplyTagShortcuts(ref DynamicSettings settingsDynamic,
        CancellationToken cancellationToken)
    {
        // The using block ends the scope when the read and update finish, including when the
        // reader throws or stops on cancellation.
        using (ScopeFactory.Start(StringResolver.LookupString(7839), null))
        {
            var rules = TagShortcutReader.GetTagShortcuts(sourceDatabaseReader, cancellationToken);
            // An empty result is skipped, so it never overwrites a shortcut entry that is already
            // in the settings.
            if (rules.Any())
            {
                settingsDynamic = settingsDynamic.AddOrUpdate(StringResolver.LookupString(7816), rules);
            }
        }
    }

    /// <summary>
    /// Follows the same ref pattern as ApplyTagShortcuts, but uses a different rule for deciding
    /// whether to write.
    /// </summary>
    private void ApplyPinnedTags(ref DynamicSettings settingsDynamic,
        CancellationToken cancellationToken)
    {
        using (ScopeFactory.Start(StringResolver.LookupString(7909), null))
        {
            var list = sourceDatabaseReader.GetPinnedTags(cancellationToken);
            // Unlike the shortcut rules, only null is rejected here. An empty pinned-tag list is
            // still written and replaces whatever value the settings held for that key.
            if (list != null)
            {
                settingsDynamic = settingsDynamic.AddOrUpdate(StringResolver.LookupString(7892), list);
            }
        }
    }
}
