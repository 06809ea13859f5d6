/*
 * Covers what happens at program start: a missing command, a command other than manual, a missing
 * source file, and a source database that another client holds open and locked. The last test
 * calls CommandLineParser directly to pin down its rules: case-insensitive names, the first value
 * winning, unknown or value-less switches being dropped, and the fallback to Auto.
 */
using System.IO;
using System.Linq;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using Mono.Data.Sqlite;
using Xunit;

namespace Migrator.Tests
{
    public class StartTests
    {
        [Fact]
        public void NoArgumentsPrintsAnErrorAndExitsWith1()
        {
            using (var migration = new Migration())
            {
                // With no arguments the parser gives null (see the last test), and the program
                // prints usage and exits with 1.
                Assert.Equal(1, migration.Run());
                Assert.Contains("Usage", migration.Output);
            }
        }

        [Fact]
        public void CommandOtherThanManualFallsBackToAutoAndStartsNothing()
        {
            using (var migration = new Migration())
            {
                var logs = Path.Combine(migration.DataDir, "logs");

                // "auto" is run with the migration's own folders, but the run must exit with 1
                // after logging the fallback, copy nothing, and leave old.sdf as the only file.
                Assert.Equal(1, migration.Run("auto", "--dataDir", migration.DataDir, "--logsDir", logs));

                Assert.Contains("Fallback to auto", File.ReadAllText(Path.Combine(logs, "Migrator.log")));
                Assert.Equal(new[] { "old.sdf" }, Directory.GetFiles(migration.DataDir).Select(Path.GetFileName));
                Assert.DoesNotContain("Copying", migration.Output);
            }
        }

        [Fact]
        public void MissingSourceDatabaseIsReportedAndNothingIsWritten()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(1, migration.Run("manual", "--dataDir", migration.DataDir, "--sourceDatabaseFile", "missing.sdf"));

                Assert.Contains("does not exist", migration.Output);
                // The message names the full path, made from the data folder and the source file
                // name.
                Assert.Contains(Path.Combine(migration.DataDir, "missing.sdf"), migration.Output);
                Assert.Equal(new[] { "old.sdf" }, Directory.GetFiles(migration.DataDir).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void ManualRunOnTheSampleFinishesAndWritesTheCoreDatabase()
        {
            using (var migration = new Migration())
            using (var inUse = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                Assert.Contains("Migration finished.", migration.Output);
                Assert.True(File.Exists(migration.CorePath));

                // The old client still holds its database open and locked: the run copies it and reads the copy.
                using (new FileStream(inUse.SourcePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                using (var client = new SqliteConnection($"Data Source={inUse.SourcePath};Version=3;"))
                using (var command = client.CreateCommand())
                {
                    client.Open();
                    command.CommandText = "BEGIN EXCLUSIVE";
                    command.ExecuteNonQuery();
                    Assert.Equal(0, inUse.RunManual());
                }
                Assert.True(File.Exists(inUse.CorePath));
            }
        }

        [Fact]
        public void ParserFollowsItsRules()
        {
            // "Manual" and "--DATADIR" match whatever their case. "a" is kept for --dataDir, so
            // the later "--dataDir b" does not replace it. The unknown switch is dropped, and
            // --logsDir at the end has no value and is left out. That leaves exactly two entries.
            var result = CommandLineParser.Parse(
                new[] { "Manual", "--DATADIR", "a", "--unknown", "--dataDir", "b", "--profiler", "--logsDir" },
                CommandLineParameters.All);

            Assert.Equal(CommandType.Manual, result.Type);
            Assert.Equal("a", result.Parameters["--dataDir"]);
            // A flag such as --profiler is stored with an empty string as its value.
            Assert.Equal("", result.Parameters["--profiler"]);
            Assert.False(result.Parameters.ContainsKey("--logsDir"));
            Assert.Equal(2, result.Parameters.Count);
            Assert.Null(CommandLineParser.Parse(new string[0], CommandLineParameters.All));
            // A switch that takes a value takes the next argument even when that argument looks
            // like a switch.
            Assert.Equal("--profiler", CommandLineParser.Parse(new[] { "x", "--tempDir", "--profiler" }, CommandLineParameters.All).Parameters["--tempDir"]);
            // When the first argument is not a known command, the type falls back to Auto.
            Assert.Equal(CommandType.Auto, CommandLineParser.Parse(new[] { "--dataDir", "d" }, CommandLineParameters.All).Type);
        }
    }
}
