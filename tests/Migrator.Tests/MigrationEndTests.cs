/*
 * End-to-end checks of what a manual migration leaves behind: statistics groups, timesheets, the
 * optional recent-searches and QuickBooks documents, the state of the source and core databases
 * after a good, failed or cancelled run, and the profiler and log switches. Each test builds one
 * or two fresh Migration folders, runs Program once on each, and inspects the exit code, the
 * captured console output, and the files or Documents rows that remain.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Migrator.Tests
{
    public class MigrationEndTests
    {
        [Fact]
        public void StatisticsAreGroupedByGroupListAndNameTheGroupsOfTheirSchema()
        {
            // A second day of Word adds nothing; timeline 4 was not migrated, so its row is skipped.
            using (var migration = new Migration("INSERT INTO StatisticsGroupEntity VALUES (4, 1, '2020-01-07 00:00:00', 1, 1, 100), (5, 4, '2020-01-07 00:00:00', 1, 3, 100)"))
            {
                Assert.Equal(0, migration.RunManual());

                // The collection name is a hidden string, which StringResolver turns into "#"
                // followed by its id.
                var groups = migration.Documents("#7498");
                Assert.Equal(new[] { "Applications", "Documents" }, groups.Select(g => (string)g["Name"]));
                // Each statistic is flattened to "Schema:Name=keys". Word appears only once even
                // though the inserted row adds a second day for it.
                Assert.Equal(new[] { "Applications:Word=Word", "Applications:Excel=Excel", "Documents:example.com=example.com" },
                    groups.SelectMany(g => g["Statistics"]).Select(s => s["SchemaName"] + ":" + s["Name"] + "=" + string.Join(",", s["GroupKeys"].Select(k => k["Key"]))));
            }
        }

        [Fact]
        public void TimesheetsKeepTheirOrderAndMapTheirTimeline()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                var view = migration.Documents("ViewTimeline").Single(v => (string)v["Name"] == "Applications");
                var timesheets = migration.Documents("Timesheet");
                Assert.Equal(new[] { "alice", "alice", "bob" }, timesheets.Select(t => (string)t["PersonId"]));
                // Only the first timesheet keeps a timeline, and that timeline becomes the new id
                // of the Applications view; the other two end with a null TimelineId.
                Assert.Equal(new int?[] { (int)view["Id"], null, null }, timesheets.Select(t => (int?)t["TimelineId"]));
            }
        }

        [Fact]
        public void RecentSearchesAndQuickBooksSettingsAreWrittenOnlyWhenPresent()
        {
            // The two folders differ only in whether the two Setting rows exist, so each document
            // must appear in the first folder and be missing from the second.
            using (var present = new Migration())
            using (var absent = new Migration("DELETE FROM [Setting] WHERE Name IN ('RecentSearches', 'QuickBooksExport')"))
            {
                Assert.Equal(0, present.RunManual());
                Assert.Equal(0, absent.RunManual());

                Assert.Equal(new[] { "invoice", "report" }, present.Documents("RecentSearches").Single()["Searches"].Select(s => (string)s));
                Assert.True((bool)present.Documents("QuickBooksSettings").Single()["ExportNotes"]);
                Assert.Empty(absent.Documents("RecentSearches"));
                Assert.Empty(absent.Documents("QuickBooksSettings"));
            }
        }

        [Fact]
        public void GoodRunMovesTheCoreDatabaseIntoPlaceAndKeepsOrDeletesTheSource()
        {
            using (var named = new Migration())
            using (var byDefault = new Migration())
            {
                var temp = Path.Combine(named.DataDir, "temp");
                Assert.Equal(0, named.RunManual("--tempDir", temp));
                // The source is renamed to the migration's default file name, so this run finds it
                // without the --sourceDatabaseFile switch.
                File.Move(byDefault.SourcePath, Path.Combine(byDefault.DataDir, Migration.FileName("ClientDb4FileName")));
                Assert.Equal(0, byDefault.Run("manual", "--dataDir", byDefault.DataDir));

                Assert.Contains("Migration finished.", named.Output);
                // The last non-empty line printed must be the progress value 100.
                Assert.Equal("100", named.Output.Split('\n').Select(l => l.Trim()).Last(l => l.Length > 0));
                Assert.True(File.Exists(named.CorePath));
                Assert.True(File.Exists(named.SourcePath));
                // With --tempDir, the working .tmp files end up in the given folder, and the named
                // source is kept.
                Assert.NotEmpty(Directory.GetFiles(temp, "*.tmp"));
                Assert.True(File.Exists(byDefault.CorePath));
                // Once .tmp files are filtered out, the core database is the only file left, so
                // the default-named source was deleted.
                Assert.Equal(new[] { Path.GetFileName(byDefault.CorePath) }, Directory.GetFiles(byDefault.DataDir, "*.*").Where(f => !f.EndsWith(".tmp")).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void FailedOrCancelledRunLeavesNoCoreDatabaseAndTheSourceUntouched()
        {
            // Dropping a table the migration reads makes one run fail; the other run gets a token
            // that is already cancelled.
            using (var failed = new Migration("DROP TABLE TimeSheetEntity"))
            using (var cancelled = new Migration())
            {
                var source = File.ReadAllBytes(failed.SourcePath);

                Assert.Equal(1, failed.RunManual());
                Assert.Equal(1, cancelled.Run(new CancellationToken(true), "manual", "--dataDir", cancelled.DataDir, "--sourceDatabaseFile", "old.sdf"));

                Assert.Contains("TimeSheetEntity", failed.Output);
                Assert.False(File.Exists(failed.CorePath));
                // The source must be byte-for-byte unchanged after the failed run.
                Assert.Equal(source, File.ReadAllBytes(failed.SourcePath));
                Assert.False(File.Exists(cancelled.CorePath));
                Assert.True(File.Exists(cancelled.SourcePath));
            }
        }

        [Fact]
        public void ProfilerPrintsTimingsAndLogsDirReceivesTheLog()
        {
            using (var migration = new Migration())
            {
                var logs = Path.Combine(migration.DataDir, "logs");

                Assert.Equal(0, migration.RunManual("--profiler", "--logsDir", logs));

                // With --profiler, each timed step prints a line such as "CopySourceDatabase: 12
                // ms".
                Assert.Matches(@"CopySourceDatabase: \d+ ms", migration.Output);
                Assert.Contains("Getting change log", File.ReadAllText(Path.Combine(logs, "Migrator.log")));
            }
        }
    }
}
