/*
 * Checks how the old settings tables become Settings-related documents in the core database: the
 * database settings values, the main and other servers, the last migration id, tag shortcuts and
 * pinned tags. Each test changes the sample with extra SQL where needed, runs a manual migration,
 * and reads the documents back through Migration.Documents.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Migrator.Tests
{
    public class SettingsMigrationTests
    {
        /// <summary>
        /// Single asserts that the run wrote exactly one Settings document.
        /// </summary>
        static JObject Settings(Migration migration) => migration.Documents("Settings").Single();

        [Fact]
        public void DatabaseSettingsValuesAreStoredInTheCoreDatabase()
        {
            // The server URL the old settings give (IsServerEnabled false) goes into the global
            // settings only, which live in memory and are gone when Program returns.
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                var settings = migration.Documents("DatabaseSettingsDto").Single();
                Assert.Equal("DatabaseSettings", (string)settings["$key"]);
                Assert.True(JToken.DeepEquals(JObject.Parse(@"{""Theme"":""Dark"",""Language"":""en""}"), settings["Values"]));
            }
        }

        [Fact]
        public void MissingSettingsRowIsLoggedWritesNoDatabaseSettingsAndTheMigrationGoesOn()
        {
            // Removing the settings row must produce a logged warning and no DatabaseSettingsDto
            // document, while the rest still migrates: LastMigrationId is set and the run
            // finishes.
            using (var migration = new Migration("DELETE FROM DatabaseSettingsEntity"))
            {
                var logs = Path.Combine(migration.DataDir, "logs");

                Assert.Equal(0, migration.RunManual("--logsDir", logs));

                Assert.Contains("WARN #8167", File.ReadAllText(Path.Combine(logs, "Migrator.log")));
                Assert.Empty(migration.Documents("DatabaseSettingsDto"));
                Assert.Equal(42, (int)Settings(migration)["LastMigrationId"]);
                Assert.Contains("Migration finished.", migration.Output);
            }
        }

        [Fact]
        public void ServersBecomeTheMainAndTheOtherServersWithDecryptedPasswords()
        {
            // Server 1 receives a password encrypted with the real cipher, and server 3 is added
            // with a stored value that is not base64.
            var secret = new ProtectedStringCipher().Encrypt("secret");
            using (var migration = new Migration($"UPDATE [Server] SET EncryptedPassword = '{secret}' WHERE ServerId = '1'",
                "INSERT INTO [Server] VALUES ('3', 'Old', 'http://old.example/', 'alice', 'not base64', 0, 0, 0, NULL, NULL)"))
            {
                Assert.Equal(0, migration.RunManual());

                var settings = Settings(migration);
                Assert.Equal("1", (string)settings["Id"]["Id"]);
                Assert.Equal("http://server.example:8080/", (string)settings["Id"]["Url"]);
                // The main server's password comes back decrypted.
                Assert.Equal("secret", (string)settings["Id"]["Password"]);
                var others = settings["Servers"].ToArray();
                Assert.Equal(new[] { "Backup", "Old" }, others.Select(o => (string)o["Name"]));
                Assert.All(others, o => Assert.False((bool)o["IsMainServer"]));
                // Every other server ends with a null Password, including "Old" with its
                // undecodable value, and the run still exits 0.
                Assert.All(others, o => Assert.Equal(JTokenType.Null, o["Password"].Type));
            }
        }

        [Fact]
        public void TimelineSequenceBecomesTheLastMigrationId()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                // LastMigrationId carries the value of the timeline sequence, which is 42 here.
                Assert.Equal(42, (int)Settings(migration)["LastMigrationId"]);
            }
        }

        [Fact]
        public void TagShortcutsAndPinnedTagsAreWrittenUnderTheirKeys()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                var settings = Settings(migration);
                // From what the other tests change, "#7816" holds the tag shortcuts, keyed P and
                // M, and "#7892" holds the pinned tags with their tags and notes.
                Assert.Equal(new[] { "P", "M" }, settings["#7816"].Select(s => (string)s["Key"]));
                Assert.Equal("Meetings", (string)settings["#7816"][1]["Tag"]);
                Assert.Equal(new[] { "Project A", "Design" }, settings["#7892"][0]["Tags"].Select(t => (string)t));
                Assert.Equal("weekly", (string)settings["#7892"][1]["Notes"]);
            }
        }

        [Fact]
        public void AllDynamicSettingsGoIntoOneSettingsDocument()
        {
            using (var migration = new Migration())
            {
                Assert.Equal(0, migration.RunManual());

                var settings = Settings(migration);
                Assert.Equal("Settings", (string)settings["$key"]);
                // The key order is checked as well. "$key" is left out because Documents adds it
                // after parsing.
                Assert.Equal(new[] { "Id", "Servers", "LastMigrationId", "#7816", "#7892" },
                    settings.Properties().Select(p => p.Name).Where(n => n != "$key"));
            }
        }

        [Fact]
        public void AbsentSourcesWriteNoKeysButAnEmptyPinnedListIsWritten()
        {
            // In "empty", each source exists but holds nothing: no servers, a sequence of 0, no
            // shortcuts and an empty pinned list. In "absent", the sequence row and the pinned
            // document are removed.
            using (var empty = new Migration("DELETE FROM [Server]", "UPDATE [_zzzSequence] SET Value = 0", "DELETE FROM TagShortcutEntity",
                "UPDATE PinnedTagsDocumentEntity SET Json = '{\"PinnedTags\":[]}'"))
            using (var absent = new Migration("DELETE FROM [_zzzSequence]", "DELETE FROM PinnedTagsDocumentEntity"))
            {
                Assert.Equal(0, empty.RunManual());
                Assert.Equal(0, absent.RunManual());

                // A sequence value of 0 writes no LastMigrationId and an empty server table writes
                // no Id or Servers, but the empty pinned list is still written as [].
                Assert.True(JToken.DeepEquals(JObject.Parse(@"{""#7892"":[],""$key"":""Settings""}"), Settings(empty)));
                // Without a sequence row or a pinned document, both keys are left out, while Id,
                // Servers and the shortcuts stay.
                Assert.Equal(new[] { "Id", "Servers", "#7816", "$key" }, Settings(absent).Properties().Select(p => p.Name));
            }
        }
    }
}
