using System.Collections.Generic;
using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService
{
    private static bool MigrateSingleGroupChanges(string applicationName, ChangeLogSchema schema, int groupId,
        Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, string> namesById,
        Dictionary<int, SourceGroup> groupDictionary, Dictionary<int, SourceFolder> folderDictionary, List<Change> allChanges,
        Dictionary<string, int> groupIdsByKey, ref RandomSequence randomSequence, ref int sessionIdSequence)
    {
        // Not loaded means either already migrated, which succeeds, or not found, which fails.
        if (!groupDictionary.TryGetValue(groupId, out var group))
            return groupIdMap.ContainsKey(groupId);

        // The folder goes first, as the group's values hold its new id.
        if (group.FolderId.HasValue && !MigrateFolderChanges(applicationName, group.FolderId.Value, folderIdMap,
                folderDictionary, allChanges, ref randomSequence, ref sessionIdSequence))
            return false;

        var groupValues = GetChangeEntity(applicationName, group, folderIdMap);
        var groupKey = groupValues.GetValue<string>(schema.Entities[EntityTypes.Group].KeyColumn);
        groupDictionary.Remove(group.Id);

        // A group with the same key already exists, so the source id maps to it and no change is emitted.
        if (groupIdsByKey.TryGetValue(groupKey, out var existingGroupId))
        {
            groupIdMap.Add(group.Id, existingGroupId);
            return true;
        }

        randomSequence = randomSequence.GetNext();

        var groupChange = new Change(randomSequence, EntityTypes.Group, ++sessionIdSequence, groupValues);
        allChanges.Add(groupChange);
        groupIdsByKey.Add(groupKey, groupChange.EntityId);
        groupIdMap.Add(group.Id, groupChange.EntityId);
        return true;
    }

    /// <summary>
    /// The activity's values, its group and group list given by their new ids. Null when either is
    /// not migrated, which skips the activity.
    /// </summary>
    private static ChangeValues CreateActivityOperation(string applicationName, SourceActivity activity,
        Dictionary<int, string> namesById, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap,
        Dictionary<int, int> activityIdMap)
    {
        if (!TryMap(activity.GroupId, groupIdMap, out var groupId) || !TryMap(activity.GroupListId, groupListIdMap, out var groupListId))
            return null;

        return new ChangeValues(new Dictionary<string, object>
        {
            { "StartTime", activity.StartLocalTime },
            { "EndTime", activity.EndLocalTime },
            { "Title", activity.Tag.Title },
            { "Properties", activity.Tag.Properties },
            { "GroupId", groupId },
            { "GroupListId", groupListId }
        });
    }

    /// <summary>
    /// A null id maps to null; otherwise false when the id has no new id.
    /// </summary>
    private static bool TryMap(int? id, Dictionary<int, int> idMap, out int? newId)
    {
        newId = null;
        if (id == null)
            return true;
        if (!idMap.TryGetValue(id.Value, out var mapped))
            return false;
        newId = mapped;
        return true;
    }

    /// <summary>
    /// The key column GroupIds holds the member groups' new ids.
    /// </summary>
    private static ChangeValues GetChangeEntity(SourceGroupList groupList, Dictionary<int, int> groupIdMap)
        => new ChangeValues(new Dictionary<string, object> { { "GroupIds", groupList.GroupIds.Select(id => groupIdMap[id]).ToArray() } });

    private static ChangeValues GetChangeEntity(string applicationName, SourceFolder folder)
        => new ChangeValues(new Dictionary<string, object>
        {
            { "Key", folder.Key },
            { "ParentKey", folder.ParentKey },
            { "Name", folder.Name }
        });

    private static ChangeValues GetChangeEntity(string applicationName, SourceGroup group, Dictionary<int, int> folderIdMap)
        => new ChangeValues(new Dictionary<string, object>
        {
            { "Name", group.Name },
            { "Key", group.Key },
            { "FolderId", group.FolderId.HasValue ? folderIdMap[group.FolderId.Value] : (int?)null }
        });
}
