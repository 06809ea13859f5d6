namespace CyveTor.Client.Win.Migrator
{
    using Autofac;
    using Oblatix.ManicTime.Shared;
    using Oblatix.ManicTime.Shared.AppSettings;
    using Oblatix.ManicTime.Shared.DeviceInformation;
    using CyveTor.Client.Win.Migrator.Commands.Migrate;
    using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
    using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
    using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
    using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
    using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
    using Shared.Storage.AppSettings;
    using Shared.Storage.DocumentDb;
    using Shared.Storage.Databases.Sql.Timelines;
    using Shared.Storage.QuickBooksSettings;
    using Shared.Storage.Sqlite;
    using Shared.Storage.Sqlite.DocumentDb;
    using Shared.Storage.Sqlite.Sequences;
    using Shared.Storage.Timelines;
    using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
    using Shared.Storage.Timesheets;
    using System.Threading;
    using System.Threading.Tasks;

    public class MigratorModule : Module
    {
        /// <summary>
        /// These registrations keep Autofac's default lifetime, so each resolve builds a new
        /// instance and each database class runs its constructor's Configure again.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationController>().AsSelf();
            // Read from GlobalAppSettings.Value each time the snapshot is resolved.
            builder.Register<IGlobalAppSettingsSnapshot>(c => c.Resolve<GlobalAppSettings>().Value);
            builder.Register(c => new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()));
            builder.RegisterType<StatisticsDatabase>().AsSelf();
            builder.RegisterType<QuickBooksSettingsDatabase>().AsSelf();
            builder.RegisterType<RecentSearchesDatabase>().AsSelf();
            builder.RegisterType<TagSourceInstanceDatabase>().AsSelf();
            // CipherBase resolves to ProtectedStringCipher; ReadServerSettings decrypts server
            // passwords through a CipherBase.
            builder.RegisterType<ProtectedStringCipher>().As<CipherBase>();
            builder.RegisterType<ProgressReport>().AsSelf();
            builder.RegisterType<TimesheetDatabase>().AsSelf();
            builder.RegisterType<SettingsDatabase>().AsSelf();
            builder.RegisterType<TargetCoreDatabase>().AsSelf();
            builder.RegisterType<TagCombinationListDatabase>().AsSelf();
            builder.RegisterType<LastActiveTagDatabase>().AsSelf();
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>();
            builder.RegisterType<SqlTimelineDatabaseProvider>().As<ISqlTimelineDatabaseProvider>();
            builder.RegisterType<TimelineService>().As<ITimelineService>();
            builder.RegisterType<ChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>();
        }
    }

    /// <summary>
    /// Settings live in memory only; UpdateAsync stores nothing and completes at once.
    /// </summary>
    public class MigratorSettingsSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSource(DynamicSettings settings) : base(settings)
        {
        }

        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
