/*
 * Turns the command line into application settings, registers them with the startup services in a
 * container, and runs the application controller. It returns 1 for an unparsable command line or
 * an exception, and otherwise returns the controller's exit code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Infrastructure;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

partial class Program
{
    /// <summary>
    /// Parses the command line, fills the settings from its switches, builds the container and runs
    /// the application; returns the exit code.
    /// </summary>
    internal static async Task<int> RunAsync(string[] args, CancellationToken cancellationToken)
    {
        var commandLine = CommandLineParser.Parse(args, CommandLineParameters.All);
        // A null result means the arguments didn't parse; the usage line is printed and the exit
        // code is 1.
        if (commandLine == null)
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Error(
                "Usage: Migrator.exe manual --dataDir DIR [--sourceDatabaseFile FILE] [--password PASSWORD] [--tempDir DIR] [--logsDir DIR] [--profiler]"));
            return 1;
        }

        // A switch that wasn't given yields null, which the ?? fallbacks below turn into defaults.
        string Get(CommandLineParameter parameter) => commandLine.Parameters.TryGetValue(parameter.Name, out var value) ? value : null;

        // Without --dataDir, the current directory is used as the data directory.
        var dataDirectory = Get(CommandLineParameters.DataDir) ?? Environment.CurrentDirectory;
        Log.Configure(Get(CommandLineParameters.LogsDir));
        // Giving --profiler at all turns on OperationTimer output.
        OperationTimer.IsEnabled = Get(CommandLineParameters.Profiler) != null;

        // Each AddOrUpdate returns a new settings object, so only the result of the whole chain
        // holds all four keys. The target directory falls back to the data directory, and the
        // source file and password stay null when not given.
        var settings = new DynamicSettings()
            .AddOrUpdate(GlobalAppSettingKey.SourceDatabaseDirectory, dataDirectory)
            .AddOrUpdate(GlobalAppSettingKey.TargetDatabaseDirectory, Get(CommandLineParameters.TempDir) ?? dataDirectory)
            .AddOrUpdate(GlobalAppSettingKey.InitializationSource, Get(CommandLineParameters.SourceDatabaseFile))
            .AddOrUpdate(GlobalAppSettingKey.InitializationSourcePassword, Get(CommandLineParameters.Password));

        var registry = new StartupServiceRegistry().AddMigrateCommandStartupServices();

        var serviceLocator = new ApplicationConfigurator()
            .WithAssembly(typeof(Program).Assembly)
            .WithInstance(commandLine)
            .WithInstance(new GlobalAppSettings(new MigratorSettingsSource(settings)))
            .WithInstance<IStartupServiceRegistry>(registry)
            .WithInstance(new ProgressReport())
            .Configure();

        // Only failures while the controller runs are caught here; errors from parsing, logging
        // setup or container configuration reach the caller.
        try
        {
            return await serviceLocator.GetInstance<ApplicationController>().RunAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, while the console shows only its message.
            Log.Error(ex);
            MigratorConsoleWriter.Write(new ConsoleEntry.Error(ex.Message));
            return 1;
        }
    }
}
