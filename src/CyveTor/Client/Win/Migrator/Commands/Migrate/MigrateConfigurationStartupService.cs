/*
 * Prepares and then finalizes a database migration, acting as a startup service. On start it works
 * out the source, working and final paths from the global settings. It copies the source into the
 * target directory under a temporary name, upgrades that copy, and registers a
 * MigrateConfiguration into the existing container. It then points the saved connection string at
 * a fresh working target file. On stop, and only when MigrationResult.Completed is set, it moves
 * the working target to its final name beside the source. StopAsync relies on paths that
 * StartAsync stores in fields, so start must run first.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfigurationStartupService : IStartupService
    {
        private const string CoreDbFileName = "ManicTimeCore.db";

        private const string ClientDb4FileName = "ManicTime.sdf";

        private readonly GlobalAppSettings _appSettings;
        private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;
        private readonly IContainer _container;
        private readonly ProgressReport _progressReport;
        private readonly TempFileHandler _tempFileHandler;

        /// <summary>
        /// These are set by StartAsync and read by StopAsync; they stay null if start has not run.
        /// </summary>
        private string _sourceDatabasePath;
        private string _workingSourceDatabasePath;
        private string _finalTargetDatabasePath;
        private string _password;
        private string _workingTargetDatabasePath;

        public MigrateConfigurationStartupService(
            GlobalAppSettings appSettings,
            ISqliteConnectionStringFactory sqliteConnectionStringFactory,
            IContainer container,
            ProgressReport progressReport,
            TempFileHandler tempFileHandler)
        {
            _appSettings = appSettings;
            _sqliteConnectionStringFactory = sqliteConnectionStringFactory;
            _container = container;
            _progressReport = progressReport;
            _tempFileHandler = tempFileHandler;
        }

        /// <summary>
        /// Blocks on the asynchronous upgrade of the working copy. Wait throws
        /// OperationCanceledException if the token is cancelled before the upgrade finishes.
        /// </summary>
        private void Initialize(MigrateConfiguration configuration, CancellationToken cancellationToken)
        {
            SdfDatabaseUpgrader.UpgradeAsync(configuration.SourceDatabasePath, configuration.DatabasePassword)
                .Wait(cancellationToken);
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var globalAppSettings = _appSettings.Value;
            // Falls back to the default file name when no initialization source is set. For
            // example, a missing setting gives SourceDatabaseDirectory combined with
            // ManicTime.sdf.
            var sourceFile = globalAppSettings.Get(GlobalAppSettingKey.InitializationSource)?.ToString() ?? ClientDb4FileName;

            _sourceDatabasePath = Path.Combine(globalAppSettings.SourceDatabaseDirectory, sourceFile);
            // Both working files live in the target directory under temporary names ending in
            // .tmp. The final Core database is placed in the source directory instead.
            _workingTargetDatabasePath = Path.Combine(globalAppSettings.StorageSettings.TargetDatabaseDirectory, GetWorkingFileName(CoreDbFileName));
            _finalTargetDatabasePath = Path.Combine(globalAppSettings.SourceDatabaseDirectory, CoreDbFileName);
            _workingSourceDatabasePath = Path.Combine(globalAppSettings.StorageSettings.TargetDatabaseDirectory, GetWorkingFileName(sourceFile));

            _password = globalAppSettings.Get(GlobalAppSettingKey.InitializationSourcePassword)?.ToString();

            // A missing source is reported on the console, and the application is stopped through
            // BreakApplicationCode0 rather than by throwing.
            if (!File.Exists(_sourceDatabasePath))
            {
                MigratorConsoleWriter.Write(new ConsoleEntry.Error($"The source database does not exist: {_sourceDatabasePath}"));
                return StartupServiceStartResult.BreakApplicationCode0;
            }

            MigratorConsoleWriter.Write(new ConsoleEntry.Info("Copying the source database..."));

            using (OperationTimer.Start("CopySourceDatabase", null))
            {
                // The progress reporter is sized by the byte length of the source file.
                var progress = _progressReport.GetReporter(new FileInfo(_sourceDatabasePath).Length, 2);

                if (!Directory.Exists(globalAppSettings.StorageSettings.TargetDatabaseDirectory))
                    Directory.CreateDirectory(globalAppSettings.StorageSettings.TargetDatabaseDirectory);

                await Infrastructure.FileHelper.CopyAsync(_sourceDatabasePath, _workingSourceDatabasePath, true, progress, cancellationToken).ConfigureAwait(false);
            }

            // Checked before the synchronous upgrade, so a cancellation during the copy ends the
            // run before any further changes are made.
            cancellationToken.ThrowIfCancellationRequested();

            var configuration = new MigrateConfiguration(_workingSourceDatabasePath, _password);

            // The upgrade works on the working copy, so the original source file is left unchanged
            // at this step.
            Initialize(configuration, cancellationToken);

            var builder = new ContainerBuilder();
            builder.RegisterInstance(configuration);
            // Update adds the configuration to the already-built container, so services resolved
            // after this point can depend on it.
            builder.Update(_container);

            // Removes any existing working target so the migration writes into a new file.
            if (File.Exists(_workingTargetDatabasePath))
                File.Delete(_workingTargetDatabasePath);

            var connectionString = _sqliteConnectionStringFactory.Create(_workingTargetDatabasePath, "", true);

            using (var updater = await _appSettings.BeginUpdateAsync(CancellationToken.None).ConfigureAwait(false))
            {
                // Stores the connection string for the working target; SaveAsync persists it
                // together with the other value set on the updater.
                updater.Set("ManicTime", "Sdf_Ln");
                updater.Set(GlobalAppSettingKey.ConnectionString, connectionString);
                await updater.SaveAsync(cancellationToken).ConfigureAwait(false);
            }

            return StartupServiceStartResult.Continue;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Without a completed migration, nothing is moved or deleted, and only the progress
            // report is closed.
            if (MigrationResult.Completed)
            {
                var globalAppSettings = _appSettings.Value;
                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Converting to Core database..."));
                // File.Move throws IOException if a Core database already exists at the final
                // path.
                File.Move(_workingTargetDatabasePath, _finalTargetDatabasePath);

                // The source is deleted only when it was the default file, that is, when no
                // InitializationSource setting was given. An explicitly named source is kept.
                if (string.IsNullOrEmpty((string)globalAppSettings.Get(GlobalAppSettingKey.InitializationSource)))
                {
                    MigratorConsoleWriter.Write(new ConsoleEntry.Info("Deleting the source database..."));
                    File.Delete(_sourceDatabasePath);
                }

                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Migration finished."));
            }

            _progressReport.ReportCompleted();

            return Task.FromResult(false);
        }

        private string GetWorkingFileName(string fileName)
        {
            // The extension of the name returned by the temp handler is replaced with .tmp.
            return Path.ChangeExtension(_tempFileHandler.GetTempFileName(fileName), ".tmp");
        }
    }
}
