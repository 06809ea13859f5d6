/*
 * Checks how tag sources move to the core database: tag source instance documents and their
 * settings, the cached tag combination lists tied to them, and the last-used tag documents. Store
 * ids come back through plain queries on the Documents table, so the tests can check that each
 * instance id, document key and list key matches the id of its own row.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Migrator.Tests
{
    public class TagSourceMigrationTests
    {
        /// <summary>
        /// Reads a JSON array as a string array.
        /// </summary>
        static string[] Strings(JToken token) => token.Select(t => (string)t).ToArray();

        [Fact]
        public void InstancesMigrateWithStoreIdsDroppingOtherApiServerTagsAndFoldingInvoicingRecords()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                var instances = migration.Documents("TagSourceInstanceDocument");
                // The Id of each instance's own row in the Documents table, in the same order that
                // Documents returns.
                var storeIds = migration.Query("SELECT Id FROM Documents WHERE Collection = 'TagSourceInstanceDocument' ORDER BY Id")
                    .Select(r => (int)(long)r[0]).ToArray();
                // Per the test name, instances of server tags from another API are dropped, so
                // only these two remain, in store order.
                Assert.Equal(new[] { "Invoicing", "Calendar" }, instances.Select(i => (string)i["Name"]));
                Assert.Equal(storeIds, instances.Select(i => (int)i["TagSourceInstanceId"]));
                // Each key is "TagSourceInstanceId_" followed by the instance's store id.
                Assert.Equal(storeIds.Select(id => "TagSourceInstanceId_" + id), instances.Select(i => (string)i["$key"]));

                var invoicing = instances[0]["Settings"];
                Assert.Equal(new[] { "Billable" }, Strings(instances[0]["StartingTags"]));
                Assert.Equal("token-1", (string)invoicing["FreshBooksOAuthCredentials"]["AccessToken"]);
                Assert.Equal(15, (int)invoicing["RoundingPrecisionInMinutes"]);
                // The invoicing records are folded into the settings as documents, each indexed by
                // date and record id and carrying its time entry ids.
                Assert.Equal(new[] { "2020-01-06_p-1", "2020-01-07_p-1" }, invoicing["Documents"].Select(d => (string)d["Index"]));
                Assert.Equal(new[] { "te-1", "te-2" }, Strings(invoicing["Documents"][0]["PluginOwnedTimeEntryIds"]));

                Assert.Equal("Calendar", (string)instances[1]["ServiceProviderId"]);
                Assert.True((bool)instances[1]["IsApprovedTagSource"]);
                // The calendar instance's settings must equal exactly this one Url property.
                Assert.True(JToken.DeepEquals(JObject.Parse(@"{""Url"":""https://calendar.example/feed.ics""}"), instances[1]["Settings"]));
            }
        }

        [Fact]
        public void CachesOfMigratedInstancesBecomeListsKeyedByTheNewIds()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                var ids = migration.Documents("TagSourceInstanceDocument").ToDictionary(i => (string)i["Name"], i => (int)i["TagSourceInstanceId"]);
                var lists = migration.Documents("TagCombinationListDto");
                // Lists come in the order of the instances, and each is keyed by the new instance
                // id written as text.
                Assert.Equal(new[] { ids["Invoicing"], ids["Calendar"] }, lists.Select(l => (int)l["TagCombinationInstanceId"]));
                Assert.Equal(lists.Select(l => l["TagCombinationInstanceId"].ToString()), lists.Select(l => (string)l["$key"]));
                Assert.Equal(new[] { "Website", "Billable" }, Strings(lists[0]["TagCombination"][0]["Tags"]));
                Assert.Equal("design", (string)lists[0]["TagCombination"][0]["Notes"]);
                Assert.Equal(2, lists[0]["TagCombination"].Count());
                Assert.Equal(new[] { "Meetings" }, Strings(lists[1]["TagCombination"][0]["Tags"]));
            }
        }

        [Fact]
        public void ServerTagsInstanceOfTheTargetApiVersionIsKeptWithItsServerSettingsReset()
        {
            // No ApiVersion matches the target's, which nothing sets.
            using (var migration = new Migration(@"UPDATE TagSourceInstanceDocumentModel SET Document =
                '{""ServiceProviderId"":""ServerTags"",""Name"":""Server tags"",""SerializedSettings"":""{\""ServerId\"":1}""}' WHERE Id = 1"))
            {
                Assert.Equal(0, migration.RunManual());

                var server = migration.Documents("TagSourceInstanceDocument").Single(i => (string)i["Name"] == "Server tags");
                // The ServerId setting is reset to an empty string.
                Assert.Equal("", (string)server["Settings"]["ServerId"]);
                // The cache of the kept instance is still linked to it through the new id.
                var list = migration.Documents("TagCombinationListDto").Single(l => (int)l["TagCombinationInstanceId"] == (int)server["TagSourceInstanceId"]);
                Assert.Equal(new[] { "Server project" }, Strings(list["TagCombination"][0]["Tags"]));
            }
        }

        [Fact]
        public void LastUsedTagsEachBecomeTheirDocumentAndAbsentOnesAreSkipped()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                var active = migration.Documents("LastActiveTagController").Single();
                Assert.Equal(new[] { "Project A", "Design" }, Strings(active["LastTags"]));
                Assert.Equal("mockups", (string)active["LastNotes"]);
                Assert.Equal(new[] { "Support" }, Strings(migration.Documents("LastStopwatchTag").Single()["Tags"]));
                var durations = migration.Documents("LastTimerDurations").Single()["DurationList"];
                // Timer durations are written as "Key=Value" with values in hh:mm:ss form.
                Assert.Equal(new[] { "Short=00:25:00", "Long=01:00:00" }, durations.Select(d => d["Key"] + "=" + d["Value"]));
                var pomodoro = migration.Documents("LastPomodoroTag").Single();
                Assert.Equal(new[] { "Project A" }, Strings(pomodoro["WorkTag"]["Tags"]));
                Assert.Equal("focus", (string)pomodoro["WorkTag"]["Notes"]);
                Assert.Equal(new[] { "Break" }, Strings(pomodoro["BreakTag"]["Tags"]));
            }

            // Only the stopwatch row remains among the persistent timeline documents, and the
            // pomodoro setting is removed, so every other "Last" document must be left out.
            using (var migration = new Migration(
                "DELETE FROM PersistentTimelineDocumentEntity WHERE Name <> 'StopwatchTagController'",
                "DELETE FROM [Setting] WHERE Name = 'LastPomodoroTag'"))
            {
                Assert.Equal(0, migration.RunManual());

                // LIKE 'Last%' catches every collection starting with "Last", so it proves that
                // only the stopwatch one was written.
                Assert.Equal(new[] { "LastStopwatchTag" }, migration.Query("SELECT Collection FROM Documents WHERE Collection LIKE 'Last%'").Select(r => (string)r[0]));
                Assert.Equal(new[] { "Support" }, Strings(migration.Documents("LastStopwatchTag").Single()["Tags"]));
            }
        }
    }
}
