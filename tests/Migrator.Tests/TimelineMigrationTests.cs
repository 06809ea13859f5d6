/*
 * Checks how each old timeline becomes a Timeline document, a ViewTimeline, a ChangeLogDto and its
 * own pair of tables, ChangeLog_{key}_Changes and ChangeLog_{key}_Content, together with the rules
 * the change log keeps. LogKey finds a timeline's change log key, Count counts the rows of one of
 * its tables, and Changes rebuilds the log by joining change rows to their content rows. Each
 * content value is UTF-8 JSON holding an array of changes with "id", "seq", "type" and "values".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Migrator.Tests
{
    public class TimelineMigrationTests
    {
        /// <summary>
        /// The timeline keys the sample produces, in the order their documents are stored.
        /// </summary>
        private static readonly string[] Names = { "Applications", "Documents", "ComputerUsage" };

        /// <summary>
        /// Single requires exactly one Timeline document with that key.
        /// </summary>
        private static string LogKey(Migration m, string timeline)
            => (string)m.Documents("Timeline").Single(t => (string)t["Key"] == timeline)["ChangeLogKey"];

        /// <summary>
        /// COUNT(*) comes back from SQLite as a long, so it is unboxed as long before being
        /// narrowed to int.
        /// </summary>
        private static int Count(Migration m, string timeline, string table)
            => (int)(long)m.Query($"SELECT COUNT(*) FROM \"ChangeLog_{LogKey(m, timeline)}_{table}\"")[0][0];

        // The change log as a reader walks it: change rows by ID, each pointing at its content row.
        private static List<JObject> Changes(Migration m, string timeline)
        {
            var k = LogKey(m, timeline);
            // Change rows are read by ID, and each content value is decoded and flattened in that
            // order, so the list follows the order a reader would walk.
            return m.Query($"SELECT c.Content FROM \"ChangeLog_{k}_Changes\" r JOIN \"ChangeLog_{k}_Content\" c ON c.ID = r.ContentIndex ORDER BY r.ID")
                .SelectMany(r => JArray.Parse(Encoding.UTF8.GetString((byte[])r[0])).Cast<JObject>()).ToList();
        }

        [Fact]
        public void EachTimelineGetsItsViewAndOwnChangeLogAndTheOldIdMapsToTheView()
        {
            // Old id 7, so the view's id differs from it.
            using (var m = new Migration("UPDATE TimelineEntity SET Id = 7 WHERE Id = 1", "UPDATE ActivityEntity SET TimelineId = 7 WHERE TimelineId = 1",
                "UPDATE TimeSheetEntity SET TimelineId = 7 WHERE Id = 1"))
            {
                Assert.Equal(0, m.RunManual());

                var timelines = m.Documents("Timeline");
                Assert.Equal(Names, timelines.Select(t => (string)t["Key"]));
                Assert.Equal(Names, m.Documents("ViewTimeline").Select(v => (string)v["Name"]));
                // Each timeline's ChangeLogKey has a ChangeLogDto stored under the same key, in
                // the same order.
                Assert.Equal(timelines.Select(t => (string)t["ChangeLogKey"]), m.Documents("ChangeLogDto").Select(d => (string)d["$key"]));
                Assert.All(Names, n => Assert.True(Count(m, n, "Changes") > 0 && Count(m, n, "Content") > 0));
                var view = m.Documents("ViewTimeline").Single(v => (string)v["Name"] == "Applications");
                // The timesheet now points to the Applications view's id and not to the old id 7.
                Assert.Equal((int)view["Id"], (int)m.Documents("Timesheet")[0]["TimelineId"]);
            }
        }

        [Fact]
        public void ActivitiesComeOnceAfterWhatTheyReferToAndAMissingGroupIsSkippedWithAWarning()
        {
            using (var m = new Migration())
            {
                var logs = Path.Combine(m.DataDir, "logs");
                Assert.Equal(0, m.RunManual("--logsDir", logs));

                // For each timeline, the titles of its activities in log order, each with the key
                // of the group it refers to. In Documents, two activities share the example.com
                // group, which still appears only once as an entity.
                var expected = new Dictionary<string, string[]>
                {
                    ["Applications"] = new[] { "Spec.docx - Word>winword", "Plan.docx - Word>winword", "Budget.xlsx - Excel>excel", "Example Domain>firefox" },
                    ["Documents"] = new[] { "example.com>example.com", "report.docx>report.docx", "example.com>example.com" },
                };
                foreach (var pair in expected)
                {
                    var log = Changes(m, pair.Key);
                    var byId = log.ToDictionary(c => (int)c["id"]);
                    // Both seq and id must rise strictly from one change to the next.
                    for (var i = 1; i < log.Count; i++)
                        Assert.True((int)log[i]["seq"] > (int)log[i - 1]["seq"] && (int)log[i]["id"] > (int)log[i - 1]["id"]);
                    var entityKeys = log.Where(c => (string)c["type"] != "Activity").Select(c => c["type"] + ":" + c["values"]["Key"]).ToList();
                    // No Folder, Group or GroupList entity, identified by type and key, appears
                    // twice.
                    Assert.Equal(entityKeys.Distinct(), entityKeys);

                    // A null reference passes. Otherwise the referenced id must belong to a change
                    // of the given type that comes earlier in the log; an id that is not in the
                    // log makes byId throw and the test fail.
                    void Refers(JObject change, string column, string type)
                    {
                        var id = (int?)change["values"][column];
                        Assert.True(id == null || (string)byId[id.Value]["type"] == type && log.IndexOf(byId[id.Value]) < log.IndexOf(change));
                    }
                    log.Where(c => (string)c["type"] == "Group").ToList().ForEach(g => Refers(g, "FolderId", "Folder"));
                    var activities = log.Where(c => (string)c["type"] == "Activity").ToList();
                    activities.ForEach(a => Refers(a, "GroupId", "Group"));
                    activities.ForEach(a => Refers(a, "GroupListId", "GroupList"));
                    Assert.Equal(pair.Value, activities.Select(a => a["values"]["Title"] + ">" + byId[(int)a["values"]["GroupId"]]["values"]["Key"]));
                }
                // Group 99 does not exist, so the activity that refers to it is skipped and a
                // warning is logged.
                Assert.Contains("WARN Groups 99 not found", File.ReadAllText(Path.Combine(logs, "Migrator.log")));
            }
        }

        [Fact]
        public void BatchWhoseActivitiesAreAllSkippedLeavesTheMigrationRunning()
        {
            // Timeline 1 keeps only activity 5, which the migration skips, so its batch has no
            // activity to write.
            using (var m = new Migration("DELETE FROM ActivityEntity WHERE TimelineId = 1 AND Id <> 5"))
            {
                Assert.Equal(0, m.RunManual());

                Assert.DoesNotContain(Changes(m, "Applications"), c => (string)c["type"] == "Activity");
            }
        }

        [Fact]
        public void DocumentAndComputerUsageLogsStartWithTheirBaseFoldersAndGroups()
        {
            using (var m = new Migration())
            {
                Assert.Equal(0, m.RunManual());

                // The document log must open with its two base folders, and the computer usage log
                // with its folder and four base groups.
                Assert.Equal(new[] { "Folder:Web sites", "Folder:Files" }, Changes(m, "Documents").Take(2).Select(c => c["type"] + ":" + c["values"]["Name"]));
                // Session locked has no activity: it is there as a base group.
                Assert.Equal(new[] { "Folder:Computer usage", "Group:Active", "Group:Away", "Group:Session locked", "Group:Power off" },
                    Changes(m, "ComputerUsage").Take(5).Select(c => c["type"] + ":" + c["values"]["Name"]));
            }
        }

        [Fact]
        public void TimelineOfAnotherNameGetsItsOwnChangeLogWithoutBaseFoldersOrGroups()
        {
            // Timeline 5 has a name other than the three known ones and holds a single activity.
            using (var m = new Migration("INSERT INTO TimelineEntity VALUES (5, '2020-01-08 08:00:00', 'tags', 'Tags', 'ServerTags', 1)",
                "INSERT INTO ActivityEntity VALUES (20, 5, 1, 0, '2020-01-08 09:00:00', '2020-01-08 09:15:00', 1, '0b1c2d3e-0000-4000-8000-000000000020', 'Notes - Word', 'Notes', '')"))
            {
                Assert.Equal(0, m.RunManual());

                var names = Names.Concat(new[] { "Tags" }).ToArray();
                Assert.Equal(names, m.Documents("Timeline").Select(t => (string)t["Key"]));
                Assert.Equal(names, m.Documents("ViewTimeline").Select(v => (string)v["Name"]));
                // The new log holds only the folders and group that its one activity needs, then
                // the activity, whose Key is empty.
                Assert.Equal(new[] { "Folder:root", "Folder:office", "Group:winword", "Activity:" },
                    Changes(m, "Tags").Select(c => c["type"] + ":" + c["values"]["Key"]));
                // Applications still has its four activities, so the added timeline does not
                // change it.
                Assert.Equal(4, Changes(m, "Applications").Count(c => (string)c["type"] == "Activity"));
            }
        }

        [Theory]
        [InlineData("DELETE FROM FolderEntity WHERE Id = 5", "document changelog, missing folders given keys File ")]
        [InlineData("DELETE FROM GroupEntity WHERE Id IN (7, 9)", "computer usage changelog, missing folders given keys [^ ]+/Away, [^ ]+/PowerOff ")]
        public void MissingBaseKeyFailsTheMigrationNamingTheMissingKeys(string sql, string error)
        {
            using (var m = new Migration(sql))
            {
                Assert.Equal(1, m.RunManual());

                // The expected message is a regex, and [^ ]+ stands for the part of each key
                // before the slash.
                Assert.Matches(error, m.Output);
                Assert.DoesNotContain("Migration finished.", m.Output);
            }
        }

        [Fact]
        public void ChangeLogDocumentHoldsItsRangeAndTheCounterCountsContentRows()
        {
            // 20 more activities make the document log span two batches, so two content rows.
            using (var m = new Migration("WITH RECURSIVE n(i) AS (SELECT 100 UNION ALL SELECT i + 1 FROM n WHERE i < 119) INSERT INTO ActivityEntity "
                + "SELECT i, 2, 4, 0, '2020-01-07 09:00:00', '2020-01-07 09:01:00', 1, '0b1c2d3e-0000-4000-8000-000000000' || i, 'x', 'x', '' FROM n"))
            {
                Assert.Equal(0, m.RunManual());

                Assert.Equal(2, Count(m, "Documents", "Content"));
                foreach (var name in Names)
                {
                    var log = Changes(m, name);
                    var dto = m.Documents("ChangeLogDto").Single(d => (string)d["$key"] == LogKey(m, name));
                    // The document's range must match the seq of the first and last change in the
                    // log.
                    Assert.Equal((long)log.First()["seq"], (long)dto["FirstSequence"]);
                    Assert.Equal((long)log.Last()["seq"], (long)dto["LastSequence"]);
                    // The sequence counter stored under a key built from the log key must equal
                    // the number of content rows.
                    Assert.Equal((long)Count(m, name, "Content"),
                        m.Query($"SELECT Value FROM SequenceCounters WHERE Key = '#7188{LogKey(m, name)}#7174'").Single()[0]);
                }
            }
        }

        [Fact]
        public void TimelineWithoutActivitiesGetsNoChangeRows()
        {
            // With no activities left, the document log gets no rows at all, not even the base
            // folders it otherwise starts with.
            using (var m = new Migration("DELETE FROM ActivityEntity WHERE TimelineId = 2"))
            {
                Assert.Equal(0, m.RunManual());

                Assert.Equal(0, Count(m, "Documents", "Changes"));
                Assert.Equal(0, Count(m, "Documents", "Content"));
            }
        }

        [Fact]
        public void ProgressRisesWhileActivitiesAreMigrated()
        {
            // Only the application timeline has activities: it carries the whole share of 3.
            using (var m = new Migration("DELETE FROM ActivityEntity WHERE TimelineId <> 1"))
            {
                Assert.Equal(0, m.RunManual());

                // Progress values are the lines made only of digits; the empty line is excluded
                // because All is true for it.
                var progress = m.Output.Split('\n').Select(l => l.Trim()).Where(l => l.All(char.IsDigit) && l != "").Select(int.Parse);
                // Progress rises step by step while activities are migrated and ends with 100.
                Assert.Equal(new[] { 2, 3, 4, 5, 100 }, progress);
            }
        }
    }
}
