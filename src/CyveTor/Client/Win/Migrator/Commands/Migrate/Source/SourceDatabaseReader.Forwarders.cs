/*
 * Exposes the reads the migration steps use. It turns old rows into target shapes and records id
 * mappings in MigrationInfo along the way. Most members forward to a private reader. Several are
 * iterators, so their queries run only when enumerated. ReadServerSettings fills MigrationInfo's
 * server map, while ReadTimesheets only reads the timeline map, which must already be filled
 * before its results are enumerated. IN lists are built with numbered parameters through
 * InParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Timesheets;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The names the migration steps read the old database by.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        public SourceDatabaseSettings ReadSettings(CancellationToken cancellationToken) => GetDatabaseSettings(cancellationToken);

        public int? ReadMigrationId(string sequenceName, CancellationToken cancellationToken) => GetSequenceValue(sequenceName, cancellationToken);

        /// <summary>
        /// Item1 is the id of the default server. Passwords are decrypted; one that can't be
        /// decrypted migrates as null. The servers' ids and the default one go into the migration info.
        /// </summary>
        internal Tuple<int?, SettingsServerDto[]> ReadServerSettings(CipherBase cipher, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // The rows are materialized once, because they are scanned three times: for the
            // default server, for the id map, and for the output.
            var servers = GetServers(cancellationToken).ToArray();
            // The first server flagged as default wins. With none flagged the result is null. Id
            // is the number parsed from ServerId, or 0 when that text isn't numeric.
            var mainServerId = servers.Where(s => s.IsDefault).Select(s => (int?)s.Id).FirstOrDefault();

            foreach (var server in servers)
                migrationInfo.SourceServerIdToTargetServerIdMap[server.Id] = server.ServerId;
            migrationInfo.SetPrimaryServer(mainServerId);

            return Tuple.Create(mainServerId, servers.Select(s => new SettingsServerDto
            {
                Id = s.ServerId,
                Name = s.ServerName,
                Url = s.Url,
                Username = s.Username,
                Password = s.EncryptedPassword == null ? null : cipher.TryDecrypt(s.EncryptedPassword),
                IsMainServer = s.IsDefault,
            }).ToArray());
        }

        public IEnumerable<SourceFolder> ReadFoldersByKey(string[] folderKeys, CancellationToken cancellationToken) => GetFolders(folderKeys, cancellationToken);

        public IEnumerable<SourceFolder> ReadSourceFolders(int[] folderIds, CancellationToken cancellationToken) => GetFolders(folderIds, cancellationToken);

        public IEnumerable<SourceFolder> ReadFolders(int timelineId, CancellationToken cancellationToken) => GetFolders(timelineId, cancellationToken);

        public IEnumerable<SourceGroup> ReadGroupsByKey(string[] groupKeys, CancellationToken cancellationToken) => ReadGroupEntities("Key", groupKeys, cancellationToken);

        /// <summary>
        /// The ints are boxed so that ids and string keys share one parameter builder.
        /// </summary>
        public IEnumerable<SourceGroup> ReadGroupsById(int[] groupIds, CancellationToken cancellationToken) => ReadGroupEntities("Id", groupIds.Cast<object>(), cancellationToken);

        /// <summary>
        /// The group lists with the ids of the groups in each.
        /// </summary>
        public IEnumerable<SourceGroupList> ReadGroupListsWithGroupIds(int[] groupListIds, CancellationToken cancellationToken)
        {
            ILookup<int, int> groupIds;
            // The group ids are read and the connection closed before any group list is yielded,
            // so only one connection is open at a time.
            using (var connection = OpenConnection(cancellationToken))
            {
                var parameters = new Dictionary<string, object>();
                // ORDER BY Id makes each list's group ids come out in ascending order.
                var sql = $"SELECT GroupListId, Id FROM GroupEntity WHERE GroupListId IN ({InParameters(parameters, groupListIds.Cast<object>())}) ORDER BY Id";
                groupIds = connection.Query(sql, r => new { GroupListId = r.GetInt32(0), Id = r.GetInt32(1) }, parameters)
                    .ToLookup(g => g.GroupListId, g => g.Id);
            }

            foreach (var groupList in GetGroupLists(groupListIds, cancellationToken))
                yield return new SourceGroupList(groupList.Id, false, null, groupIds[groupList.Id].ToArray())
                {
                    Name = groupList.Name,
                    JsonProperties = groupList.JsonProperties,
                };
        }

        /// <summary>
        /// The timesheets in their old order, each timeline id mapped to its new timeline's id
        /// (null when that timeline was not migrated).
        /// </summary>
        public IEnumerable<Timesheet> ReadTimesheets(MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // The Select is deferred, so the timeline map is consulted when the result is
            // enumerated, not when this method is called.
            return GetTimesheets(cancellationToken).Select(t => new Timesheet
            {
                Id = t.Id,
                Day = t.Day,
                PersonId = t.PersonId,
                StartTime = t.StartTime,
                EndTime = t.EndTime,
                TimelineId = t.TimelineId.HasValue && migrationInfo.SourceTimelineIdToTargetTimelineMap.TryGetValue(t.TimelineId.Value, out var timeline)
                    ? timeline.Id
                    : (int?)null,
                Value = t.Value,
                Comment = t.Comment,
                CommentChangedAt = t.CommentChangedAt,
            });
        }

        public SourceLastActiveTagController GetLastActiveTag(CancellationToken cancellationToken) => GetLastActiveTagController(cancellationToken);

        public SourceLastTimerDurations GetLastTimerDurationValues(CancellationToken cancellationToken) => GetLastTimerDurations(cancellationToken);

        public SourceRecentSearches ReadRecentSearches(MigrationInfo migrationInfo, CancellationToken cancellationToken) => GetRecentSearches(cancellationToken);

        public QuickBooksSettings ReadQuickBooksSettings(CancellationToken cancellationToken)
        {
            var settings = GetQuickBooksExportSettings(cancellationToken);
            // A missing export setting gives null, not an empty object. Otherwise the stored Data
            // dictionary is handed over as is.
            return settings == null ? null : new QuickBooksSettings { Data = settings.Data };
        }

        public Tuple<int, TagSourceInstanceDocument>[] ReadTagSourceInstances(MigrationInfo migrationInfo, CancellationToken cancellationToken) =>
            TagSourceHelper.CreateTagSourceInstanceDocuments(this, migrationInfo, cancellationToken);

        public TagCombinationListDto[] ReadTagCombinations(Dictionary<int, int> migratedTagSourceInstanceIdMap, CancellationToken cancellationToken) =>
            TagSourceHelper.CreateTagSourceInstanceCacheDocuments(this, migratedTagSourceInstanceIdMap, cancellationToken);

        public IEnumerable<SourceTagSourceInstanceDocument> ReadAllTagSourceInstanceDocuments(CancellationToken cancellationToken) => ReadTagSourceInstanceDocuments(cancellationToken);

        public IEnumerable<SourceTagSourceInstanceCacheDocument> ReadAllTagSourceInstanceCacheDocuments(CancellationToken cancellationToken) => GetTagSourceInstanceCacheDocuments(cancellationToken);

        /// <summary>
        /// The state a plugin kept in the table named like T without its "Source" prefix.
        /// </summary>
        public IEnumerable<T> GetSourcePluginState<T>(CancellationToken cancellationToken)
        {
            // Strips the six-character prefix, so SourceServerDocument selects the
            // "ServerDocument" table.
            _pluginName = typeof(T).Name.Substring("Source".Length);
            if (typeof(T) == typeof(SourceServerDocument))
                return (IEnumerable<T>)ReadSourceServerDocumentsAsync(cancellationToken);
            if (typeof(T) == typeof(SourceTimelineShare))
                return (IEnumerable<T>)ReadSourceTimelineSharesAsync(cancellationToken);
            // Any T other than the two checked above is read by the daily time entry reader.
            return (IEnumerable<T>)ReadSourceFreshBooksDailyTimeEntryPerProjectDocuments(cancellationToken);
        }

        /// <summary>
        /// The groups whose column holds one of the values, with their key and folder.
        /// </summary>
        private IEnumerable<SourceGroup> ReadGroupEntities(string column, IEnumerable<object> values, CancellationToken cancellationToken)
        {
            // This is an iterator, so the connection stays open until the caller finishes or
            // disposes the enumeration.
            using var connection = OpenConnection(cancellationToken);
            var parameters = new Dictionary<string, object>();
            var sql = $@"
SELECT Id, GroupListId, CreatedAt, Name, SearchKeyword, SearchTypeId, Key, FolderId
FROM GroupEntity
WHERE {column} IN ({InParameters(parameters, values)})
";

            var groups = connection.Query(sql, r => new SourceGroup(r.GetInt32(0), r.GetString(3), 0, null, null,
                r.IsDBNull(7) ? (int?)null : r.GetInt32(7), null, r.IsDBNull(6) ? null : r.GetString(6), false, false)
            {
                GroupListId = r.GetInt32(1),
                CreatedAt = r.GetDateTime(2),
                SearchKeyword = r.GetString(4),
                SearchTypeId = r.GetInt32(5),
            }, parameters);

            foreach (var group in groups)
                yield return group;
        }

        /// <summary>
        /// Adds one parameter per value and returns their names for an IN list.
        /// </summary>
        private static string InParameters(IDictionary<string, object> parameters, IEnumerable<object> values)
        {
            // Names continue from the dictionary's current count. For example, values 5 and 9 on
            // an empty dictionary add p0 and p1 and return "@p0,@p1". A second call on the same
            // dictionary then starts at p2, so names never collide.
            return string.Join(",", values.Select(value =>
            {
                var name = "p" + parameters.Count;
                parameters.Add(name, value);
                return "@" + name;
            }));
        }
    }
}
