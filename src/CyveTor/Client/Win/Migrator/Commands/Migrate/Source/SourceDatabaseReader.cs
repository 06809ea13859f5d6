/*
 * Reads a SQL Server Compact database, opened through a connection string built from a file path
 * and optional password, and maps its rows and stored JSON documents into Source objects. Every
 * public method opens its own connection through OpenConnection and checks the cancellation token,
 * so calls share no state but the connection string and can be made in any order. Collection
 * methods are iterators that stream mapped rows, while single-value methods run eagerly and return
 * a scalar or a deserialized object. The id- and key-based overloads let a caller fetch folders,
 * groups and group lists by values it already holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// The only state the reader keeps; each method opens a fresh connection rather than
        /// holding one between calls.
        /// </summary>
        private readonly string connectionString;

        public SourceDatabaseReader(string databasePath, string databasePassword)
        {
            // The password is wrapped in single quotes with embedded quotes doubled, so path
            // C:\a.sdf and password it's give "Data Source=C:\a.sdf; Password='it''s'". A null or
            // empty password drops the Password part, leaving "Data Source=C:\a.sdf; " with its
            // trailing separator.
            connectionString = $"Data Source={databasePath}; {(string.IsNullOrEmpty(databasePassword) ? string.Empty : $"Password='{databasePassword.Replace("'", "''")}'")}";
        }

        public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
        {
            // The scope is declared before the connection, so using declarations dispose it after
            // the connection and it spans the whole read, including deserialization.
            using var scope = ScopeFactory.Create(StringResolver.LookupString(6033), null);
            using var connection = OpenConnection(cancellationToken);

            // Checked once the connection is open, so a cancellation requested while opening stops
            // the method before any SQL runs.
            cancellationToken.ThrowIfCancellationRequested();

            var sql = "SELECT ValueJson FROM DatabaseSettingsEntity WHERE Id = 1";
            var json = connection.ExecuteScalar<string>(sql);

            // A null scalar gives a null result rather than default settings; otherwise the JSON
            // is deserialized with the shared serializer settings.
            return json == null ? null : JsonConvert.DeserializeObject<SourceDatabaseSettings>(json, JsonSettingsProvider.GetSettings());
        }

        /// <summary>
        /// As an iterator, nothing here runs until enumeration starts: the connection opens on the
        /// first MoveNext and stays open until enumeration ends or the enumerator is disposed, so
        /// callers should finish or dispose the sequence.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Only timelines whose SourceType equals SourceServerTagSourceSettings.SourceTypeName
            // come back; the constant is written into the SQL as a quoted literal.
            var sql = $@"
SELECT Id, CreatedAt, FolderKey, Name
FROM TimelineEntity
WHERE SourceType = '{SourceServerTagSourceSettings.SourceTypeName}'
";

            // Columns are read by ordinal in SELECT order, and FolderKey and Name have no null
            // check, so every matching row must have them set.
            var timelines = connection.Query(sql, r => new SourceTimeline
            {
                Id = r.GetInt32(0),
                CreatedAt = r.GetDateTime(1),
                FolderKey = r.GetString(2),
                Name = r.GetString(3),
            });

            // Re-yielding inside this method, instead of returning the mapped sequence, keeps the
            // using-scoped connection alive for as long as rows are being read.
            foreach (var timeline in timelines)
            {
                yield return timeline;
            }
        }

        public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Invariant "D" formatting gives plain digits whatever the current culture, e.g. 42
            // becomes "42" and -3 becomes "-3"; the same text is inserted twice into the query
            // below.
            var argument = timelineId.ToString("D", System.Globalization.CultureInfo.InvariantCulture);

            // ReSharper disable once FormatStringProblem
            var sql = $@"
        SELECT Id, CreatedAt, FolderTypeId, Key, ParentKey, Name, InternalIsDeleted
        FROM FolderEntity
        WHERE
            Id IN (
                SELECT RootFolderId AS Id
                FROM TimelineEntity
                WHERE Id = {argument}

                UNION

                SELECT FolderEntity.Id AS Id
                FROM FolderEntity
                    JOIN TimelineEntity ON FolderEntity.Key = TimelineEntity.FolderKey

                WHERE TimelineEntity.Id = {argument}
            )
";

            // Selects the folders whose Id is either the timeline's RootFolderId or the Id of a
            // folder whose Key equals the timeline's FolderKey; UNION yields one id when both name
            // the same folder. ParentKey is the one nullable column.
            var folders = connection.Query(sql, r => new SourceFolder
            {
                Id = r.GetInt32(0),
                CreatedAt = r.GetDateTime(1),
                FolderTypeId = r.GetInt32(2),
                Key = r.GetString(3),
                ParentKey = r.IsDBNull(4) ? null : r.GetString(4),
                Name = r.GetString(5),
                InternalIsDeleted = r.GetBoolean(6),
            });

            foreach (var folder in folders)
            {
                yield return folder;
            }
        }

        public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // The ids become a comma list, e.g. {3, 7} gives "3,7" and "WHERE Id IN (3,7)". A null
            // array makes string.Join throw, but only once enumeration begins, as with every
            // argument here.
            var ids = string.Join(",", folderIds);

            // ReSharper disable once FormatStringProblem
            var sql = $@"
SELECT Id, CreatedAt, FolderTypeId, Key, ParentKey, Name, InternalIsDeleted
FROM FolderEntity
WHERE Id IN ({ids})
";

            var folders = connection.Query(sql, r => new SourceFolder
            {
                Id = r.GetInt32(0),
                CreatedAt = r.GetDateTime(1),
                FolderTypeId = r.GetInt32(2),
                Key = r.GetString(3),
                ParentKey = r.IsDBNull(4) ? null : r.GetString(4),
                Name = r.GetString(5),
                InternalIsDeleted = r.GetBoolean(6),
            });

            foreach (var folder in folders)
            {
                yield return folder;
            }
        }

        public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Quotes in each key are doubled before the keys are joined with "','" and wrapped in
            // outer quotes, so {"a", "b'c"} gives "IN ('a','b''c')". A null key becomes '' because
            // string.Join treats null elements as empty strings.
            var ids = string.Join("','", folderKeys.Select(k => k?.Replace("'", "''")));

            // ReSharper disable once FormatStringProblem
            var sql = $@"
SELECT Id, CreatedAt, FolderTypeId, Key, ParentKey, Name, InternalIsDeleted
FROM FolderEntity
WHERE Key IN ('{ids}')
";

            var folders = connection.Query(sql, r => new SourceFolder
            {
                Id = r.GetInt32(0),
                CreatedAt = r.GetDateTime(1),
                FolderTypeId = r.GetInt32(2),
                Key = r.GetString(3),
                ParentKey = r.IsDBNull(4) ? null : r.GetString(4),
                Name = r.GetString(5),
                InternalIsDeleted = r.GetBoolean(6),
            });

            foreach (var folder in folders)
            {
                yield return folder;
            }
        }

        public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Same comma-list building as the folder id overload, e.g. {5} gives "IN (5)".
            var ids = string.Join(",", groupIds);

            // ReSharper disable once FormatStringProblem
            var sql = $@"
SELECT Id, GroupListId, CreatedAt, Name, SearchKeyword, SearchTypeId
FROM GroupEntity
WHERE Id IN ({ids})
";

            // SearchKeyword and Name are read without null checks, so matching rows must have both
            // set.
            var groups = connection.Query(sql, r => new SourceGroup
            {
                Id = r.GetInt32(0),
                GroupListId = r.GetInt32(1),
                CreatedAt = r.GetDateTime(2),
                Name = r.GetString(3),
                SearchKeyword = r.GetString(4),
                SearchTypeId = r.GetInt32(5),
            });

            foreach (var group in groups)
            {
                yield return group;
            }
        }

        public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Same quoting and joining as the folder key overload, here matched against
            // GroupEntity.Key.
            var ids = string.Join("','", groupKeys.Select(k => k?.Replace("'", "''")));

            // ReSharper disable once FormatStringProblem
            var sql = $@"
SELECT Id, GroupListId, CreatedAt, Name, SearchKeyword, SearchTypeId
FROM GroupEntity
WHERE Key IN ('{ids}')
";

            var groups = connection.Query(sql, r => new SourceGroup
            {
                Id = r.GetInt32(0),
                GroupListId = r.GetInt32(1),
                CreatedAt = r.GetDateTime(2),
                Name = r.GetString(3),
                SearchKeyword = r.GetString(4),
                SearchTypeId = r.GetInt32(5),
            });

            foreach (var group in groups)
            {
                yield return group;
            }
        }

        public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Ids are joined as in the other id overloads; unlike them, this mapping tolerates a
            // NULL JsonProperties.
            var ids = string.Join(",", groupListIds);

            // ReSharper disable once FormatStringProblem
            var sql = $@"
SELECT Id, Name, JsonProperties
FROM GroupListEntity
WHERE Id IN({ids})
";

            var groupLists = connection.Query(sql, r => new SourceGroupList
            {
                Id = r.GetInt32(0),
                Name = r.GetString(1),

                // JSON could be SQLNull value
                JsonProperties = r.IsDBNull(2) ? null : r.GetString(2),
            });

            foreach (var groupList in groupLists)
            {
                yield return groupList;
            }
        }

        public int CountActivities(int timelineId, CancellationToken cancellationToken)
        {
            // Runs eagerly inside its own scope and returns a single count.
            using var scope = ScopeFactory.Create(StringResolver.LookupString(5937), null);
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // No IsDeleted filter is applied, so deleted activities are counted too, matching what
            // GetActivities returns for the same timeline.
            var sql = $"SELECT COUNT(*) FROM ActivityEntity WHERE TimelineId = {timelineId}";
            return connection.ExecuteScalar<int>(sql);
        }

        public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // The timeline id travels as the named parameter @TimelineId through the dictionary
            // below instead of being written into the SQL text; deleted rows are included and
            // carry IsDeleted.
            var sql = $@"
SELECT
    Id,
    TimelineId,
    ActivityGroupId,
    IsDeleted,
    StartLocalTime,
    EndLocalTime,

    HasId, Guid, Title, Tooltip, Properties
FROM ActivityEntity
WHERE TimelineId = @TimelineId
";

            // Ids here are read as Int64, and the Tag is built from the same row's last five
            // columns; Title, Tooltip and Properties have no null check, so each activity must
            // have them set.
            var activities = connection.Query(sql, r => new SourceActivity
            {
                Id = r.GetInt64(0),
                TimelineId = r.GetInt64(1),
                ActivityGroupId = r.GetInt64(2),
                IsDeleted = r.GetBoolean(3),
                StartLocalTime = r.GetDateTime(4),
                EndLocalTime = r.GetDateTime(5),
                Tag = new SourceTag
                {
                    HasId = r.GetBoolean(6),
                    Guid = r.GetGuid(7),
                    Title = r.GetString(8),
                    Tooltip = r.GetString(9),
                    Properties = r.GetString(10),
                },
            }, new Dictionary<string, object>
            {
                ["TimelineId"] = timelineId,
            });

            foreach (var activity in activities)
            {
                yield return activity;
            }
        }

        /// <summary>
        /// Its only work is opening and disposing a connection, so whatever goes wrong while
        /// opening with the stored path and password reaches the caller, and a normal return means
        /// the open succeeded.
        /// </summary>
        public void AssertPassword(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
        }

        // --
        // Statistics by groups

        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // SELECT * is read by ordinal, so GroupStatisticsEntity columns must sit in the order
            // Id, GroupId, TimelineId, Day, DurationTicks; an added or reordered column shifts
            // every read. No filter applies, so all timelines are returned.
            var sql = $"SELECT * FROM GroupStatisticsEntity";

            var items = connection.Query(sql, r => new SourceDbGroupStatistics
            {
                Id = r.GetInt32(0),
                GroupId = r.GetInt32(1),
                TimelineId = r.GetInt32(2),
                Day = r.GetDateTime(3),
                DurationTicks = r.GetInt64(4),
            });

            foreach (var item in items)
            {
                yield return item;
            }
        }

        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Also SELECT * by ordinal: the table order must be Id, TimelineId, Day, Title,
            // Keyword, DurationTicks.
            var sql = $"SELECT * FROM TopStatisticsEntity";

            var items = connection.Query(sql, r => new SourceDbTopStatistics
            {
                Id = r.GetInt32(0),
                TimelineId = r.GetInt32(1),
                Day = r.GetDateTime(2),
                Title = r.GetString(3),
                Keyword = r.GetString(4),
                DurationTicks = r.GetInt64(5),
            });

            foreach (var item in items)
            {
                yield return item;
            }
        }

        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Ordinal reads expect the columns Id, GroupListId, Name in that order.
            var sql = $"SELECT * FROM GroupStatisticsGroupEntity";

            var items = connection.Query(sql, r => new SourceDbGroupStatisticsGroup
            {
                Id = r.GetInt32(0),
                GroupListId = r.GetInt32(1),
                Name = r.GetString(2),
            });

            foreach (var item in items)
            {
                yield return item;
            }
        }

        public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Here DurationTicks is expected at ordinal 1, right after Id, unlike the other
            // statistics tables where it comes last or near the end; the mapping follows that
            // physical order.
            var sql = $"SELECT * FROM StatisticsEntity";

            var items = connection.Query(sql, r => new SourceDbStatistics
            {
                Id = r.GetInt32(0),
                DurationTicks = r.GetInt64(1),
                TimelineId = r.GetInt32(2),
                Day = r.GetDateTime(3),
                Title = r.GetString(4),
                Keyword = r.GetString(5),
                GroupListId = r.GetInt32(6),
                GroupId = r.GetInt32(7),
            });

            foreach (var item in items)
            {
                yield return item;
            }
        }

        public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Ordinal reads expect Id, TimelineId, Day, GroupListId, GroupId, DurationTicks in
            // that order.
            var sql = $"SELECT * FROM StatisticsGroupEntity";

            var items = connection.Query(sql, r => new SourceDbStatisticsGroup
            {
                Id = r.GetInt32(0),
                TimelineId = r.GetInt32(1),
                Day = r.GetDateTime(2),
                GroupListId = r.GetInt32(3),
                GroupId = r.GetInt32(4),
                DurationTicks = r.GetInt64(5),
            });

            foreach (var item in items)
            {
                yield return item;
            }
        }

        // --
        // Timesheets

        public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // ORDER BY Id streams timesheets in ascending id order across all timelines.
            var sql = $@"
SELECT
    Id,
    Day,
    PersonId,
    StartTime,
    EndTime,
    TimelineId,
    Value,
    Comment,
    CommentChangedAt
FROM TimeSheetEntity
ORDER BY Id
";

            // Only Id, Day and PersonId are required; every other column is null-checked and
            // mapped to null, including TimelineId, so a timesheet need not belong to a timeline.
            var items = connection.Query(sql, r => new SourceTimeSheet
            {
                Id = r.GetInt32(0),
                Day = r.GetDateTime(1),
                PersonId = r.GetString(2),
                StartTime = r.IsDBNull(3) ? null : (DateTime?)r.GetDateTime(3),
                EndTime = r.IsDBNull(4) ? null : (DateTime?)r.GetDateTime(4),
                TimelineId = r.IsDBNull(5) ? null : (int?)r.GetInt32(5),
                Value = r.IsDBNull(6) ? null : r.GetString(6),
                Comment = r.IsDBNull(7) ? null : r.GetString(7),
                CommentChangedAt = r.IsDBNull(8) ? null : (DateTime?)r.GetDateTime(8),
            });

            foreach (var item in items)
            {
                yield return item;
            }
        }

        // TAG SHORTCUTS

        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Rows with InternalIsDeleted set are returned as well; the flag is passed on for the
            // caller to act on.
            var sql = $@"
SELECT
    Id, CreatedAt, CreatedBy, UpdatedAt, UpdatedBy,
    Key, Tag, Uid, Properties, Description, Keys, IsKeyUsed, InternalIsDeleted
FROM TagShortcutEntity
";

            // All thirteen columns are read without null checks, so each shortcut row must have
            // every one of them set.
            var shortcuts = connection.Query(sql, r => new SourceTagShortcut
            {
                Id = r.GetInt32(0),
                CreatedAt = r.GetDateTime(1),
                CreatedBy = r.GetString(2),
                UpdatedAt = r.GetDateTime(3),
                UpdatedBy = r.GetString(4),
                Key = r.GetString(5),
                Tag = r.GetString(6),
                Uid = r.GetString(7),
                Properties = r.GetString(8),
                Description = r.GetString(9),
                Keys = r.GetString(10),
                IsKeyUsed = r.GetBoolean(11),
                InternalIsDeleted = r.GetBoolean(12),
            });

            foreach (var shortcut in shortcuts)
            {
                yield return shortcut;
            }
        }

        /// <summary>
        /// Unlike the iterators, this returns a finished array, so the connection is disposed
        /// before the caller sees the result.
        /// </summary>
        public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
        {
            using var scope = ScopeFactory.Create(StringResolver.LookupString(5989), null);
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // The document lives in the single row with Id 1; a null scalar leads to a null result
            // rather than an empty array.
            var json = connection.ExecuteScalar<string>("SELECT Json FROM PinnedTagsDocumentEntity WHERE Id = 1");
            if (json == null)
            {
                return null;
            }

            var document = JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(json, JsonSettingsProvider.GetSettings());
            // Only the PinnedTags of the deserialized document are returned, and the rest of the
            // document is dropped.
            return document.PinnedTags;
        }

        /// <summary>
        /// This and the next two methods share one shape: read ValueJson from
        /// PersistentTimelineDocumentEntity by a literal Name, return null when it is null, else
        /// deserialize it into their own result type.
        /// </summary>
        public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
        {
            using var scope = ScopeFactory.Create(StringResolver.LookupString(5273), null);
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Selecting value JSON

            var sql = "SELECT ValueJson FROM PersistentTimelineDocumentEntity WHERE Name = 'TimelineTagController'";
            // The row is chosen by its Name text, so the name must match exactly as stored.
            var valueJson = connection.ExecuteScalar<string>(sql);

            if (valueJson == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceLastActiveTagController>(valueJson, JsonSettingsProvider.GetSettings());
        }

        public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
        {
            using var scope = ScopeFactory.Create(StringResolver.LookupString(5167), null);
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Selecting value JSON

            var sql = "SELECT ValueJson FROM PersistentTimelineDocumentEntity WHERE Name = 'StopwatchTagController'";
            var valueJson = connection.ExecuteScalar<string>(sql);

            if (valueJson == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceLastStopwatchTag>(valueJson, JsonSettingsProvider.GetSettings());
        }

        public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
        {
            using var scope = ScopeFactory.Create(StringResolver.LookupString(5199), null);
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Selecting value JSON

            var sql = "SELECT ValueJson FROM PersistentTimelineDocumentEntity WHERE Name = 'TimerTagController'";
            // Selected by the TimerTagController name and deserialized into
            // SourceLastTimerDurations.
            var valueJson = connection.ExecuteScalar<string>(sql);

            if (valueJson == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceLastTimerDurations>(valueJson, JsonSettingsProvider.GetSettings());
        }
    }
}
