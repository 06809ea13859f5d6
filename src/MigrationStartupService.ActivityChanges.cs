/*
 * Turns a batch of source activities into an ordered array of change-log entries, emitting each
 * activity's group-list change ahead of the activity change. BuildChanges first batch-reads the
 * group lists not yet mapped, then the groups (including groups named by those lists), then the
 * folders of the loaded groups, logging any ids the reader did not return. It then passes each
 * activity's group and group list to the migration helpers and skips the activity when either
 * cannot be resolved. The id maps, key caches, random sequence and session counter are shared and
 * changed across these calls, so each emitted change takes the next sequence value and session id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

partial class MigrationStartupService : IStartupService
{
	private Change[] BuildChanges(
		string applicationName,
		ChangeLogSchema schema,
		SourceActivity[] sourceActivities,
		Dictionary<int, int> folderIdMap,
		Dictionary<int, int> groupIdMap,
		Dictionary<int, int> groupListIdMap,
		Dictionary<int, string> namesById,
		Dictionary<string, int> groupIdsByKey,
		Dictionary<string, int> groupListIdsByKey,
		Dictionary<int, int> activityIdMap,
		RandomSequence randomSequence,
		int sessionIdSequence,
		CancellationToken token)
	{
		// Only ids absent from the map need reading, because ids already in the map were migrated
		// earlier; Distinct keeps each id to one read.
		var groupListIds = sourceActivities.Where(a => a.GroupListId.HasValue).Select(a => a.GroupListId.Value).Distinct().Where(id => !groupListIdMap.ContainsKey(id)).ToArray();
		var groupListDictionary = new Dictionary<int, SourceGroupList>();

		if (groupListIds.Any())
		{
			EnumerableHelper.Each(this.sourceDatabaseReader.ReadGroupListsWithGroupIds(groupListIds, token), g => groupListDictionary.Add(g.Id, g));
			var missingGroupListIds = groupListIds.Where(id => !groupListDictionary.ContainsKey(id)).ToArray();

			if (missingGroupListIds.Any())
				Log.Warning("Group lists " + string.Join(";", missingGroupListIds) + " not found");
		}

		token.ThrowIfCancellationRequested();

		// Member groups of the loaded group lists are read here as well, so
		// MigrateGroupListChanges can find them. For example, activity group 3 plus a list with
		// groups [3, 7] gives one read of [3, 7].
		var groupIds = sourceActivities.Where(a => a.GroupId.HasValue).Select(a => a.GroupId.Value).Concat(groupListDictionary.Values.SelectMany(g => g.GroupIds)).Distinct().Where(id => !groupIdMap.ContainsKey(id)).ToArray();
		var groupDictionary = new Dictionary<int, SourceGroup>();

		if (groupIds.Any())
		{
			EnumerableHelper.Each(this.sourceDatabaseReader.ReadGroupsById(groupIds, token), g => groupDictionary.Add(g.Id, g));
			var missingGroupIds = groupIds.Where(id => !groupDictionary.ContainsKey(id)).ToArray();

			if (missingGroupIds.Any())
				Log.Warning("Groups " + string.Join(";", missingGroupIds) + " not found");
		}

		token.ThrowIfCancellationRequested();

		// Folders are gathered only from groups loaded above, so groups that were already mapped
		// contribute no folder reads.
		var folderIds = groupDictionary.Values.Where(g => g.FolderId.HasValue).Select(g => g.FolderId.Value).Distinct().Where(id => !folderIdMap.ContainsKey(id)).ToArray();
		var folderDictionary = new Dictionary<int, SourceFolder>();

		if (folderIds.Any())
		{
			EnumerableHelper.Each(this.sourceDatabaseReader.ReadSourceFolders(folderIds, token), f => folderDictionary.Add(f.Id, f));
			var missingFolderIds = folderIds.Where(id => !folderDictionary.ContainsKey(id)).ToArray();

			if (missingFolderIds.Any())
				Log.Warning("Folders " + string.Join(";", missingFolderIds) + " not found");
		}

		var allChanges = new List<Change>();

		for (var n = 0; n < sourceActivities.Length; n++)
		{
			var sourceActivity = sourceActivities[n];
			var groupId = sourceActivity.GroupId;

			// When the activity's group cannot be resolved, `continue` skips the activity and
			// produces no change for it.
			if (groupId != null)
			{
				if (!MigrateSingleGroupChanges(
						applicationName,
						schema,
						groupId.Value,
						folderIdMap,
						groupIdMap,
						namesById,
						groupDictionary,
						folderDictionary,
						allChanges,
						groupIdsByKey,
						ref randomSequence,
						ref sessionIdSequence))
					continue;
			}

			var groupListId = sourceActivity.GroupListId;

			if (groupListId != null)
			{
				if (!this.MigrateGroupListChanges(
						applicationName,
						schema,
						groupListId.Value,
						folderIdMap,
						groupIdMap,
						groupListIdMap,
						namesById,
						groupListDictionary,
						groupDictionary,
						folderDictionary,
						allChanges,
						groupIdsByKey,
						groupListIdsByKey,
						ref randomSequence,
						ref sessionIdSequence))
					continue;
			}

			// A null result skips the activity before the sequence is advanced, so no sequence
			// value or session id is used for it.
			var activityValues = CreateActivityOperation(applicationName, sourceActivity, namesById, groupIdMap, groupListIdMap, activityIdMap);

			if (activityValues == null)
				continue;

			randomSequence = randomSequence.GetNext();

			var activityChange = new Change(randomSequence, EntityTypes.Activity, ++sessionIdSequence, activityValues);
			allChanges.Add(activityChange);

			// The mapping from source activity id to new entity id is recorded only under the
			// Application schema. Dictionary.Add throws if the same source id is added twice.
			if (schema.Name == ChangeLogSchemas.Application.Name)
				activityIdMap.Add((int)sourceActivity.Id, activityChange.EntityId);
		}

		return allChanges.ToArray();
	}

	private bool MigrateGroupListChanges(
		string applicationName,
		ChangeLogSchema schema,
		int groupListId,
		Dictionary<int, int> folderIdMap,
		Dictionary<int, int> groupIdMap,
		Dictionary<int, int> groupListIdMap,
		Dictionary<int, string> namesById,
		Dictionary<int, SourceGroupList> groupListDictionary,
		Dictionary<int, SourceGroup> groupDictionary,
		Dictionary<int, SourceFolder> folderDictionary,
		List<Change> allChanges,
		Dictionary<string, int> groupIdsByKey,
		Dictionary<string, int> groupListIdsByKey,
		ref RandomSequence randomSequence,
		ref int sessionIdSequence)
	{
		// A list not loaded here still succeeds if it is already mapped, for example one migrated
		// earlier whose entry was removed from the dictionary.
		if (!groupListDictionary.TryGetValue(groupListId, out var groupList))
			return groupListIdMap.ContainsKey(groupListId);

		var groupListGroupIds = groupList.GroupIds;

		// If any member group fails, the whole list fails. Changes already added for earlier
		// groups stay in allChanges.
		foreach (var groupListGroupId in groupListGroupIds)
			if (!MigrateSingleGroupChanges(applicationName, schema, groupListGroupId, folderIdMap, groupIdMap, namesById, groupDictionary, folderDictionary, allChanges, groupIdsByKey, ref randomSequence, ref sessionIdSequence))
				return false;

		var groupListValues = GetChangeEntity(groupList, groupIdMap);
		// The cache key joins the list's key-column ids with underscores, e.g. [4, 9] becomes
		// "4_9", so lists with the same value share one key.
		var tagCacheKey = string.Join("_", groupListValues.GetValue<int[]>(schema.Entities[EntityTypes.GroupList].KeyColumn));

		if (groupListIdsByKey.ContainsKey(tagCacheKey))
		{
			// A list with an existing key reuses that entity: no change is emitted, and the source
			// id is mapped to the existing id.
			var existingGroupListId = groupListIdsByKey[tagCacheKey];
			groupListDictionary.Remove(groupList.Id);
			groupListIdMap.Add(groupList.Id, existingGroupListId);
			return true;
		}

		randomSequence = randomSequence.GetNext();

		var groupListChange = new Change(randomSequence, EntityTypes.GroupList, ++sessionIdSequence, groupListValues);
		allChanges.Add(groupListChange);
		groupListIdsByKey.Add(tagCacheKey, groupListChange.EntityId);
		// Removing the entry means a later activity with the same list takes the map lookup at the
		// top and returns true without emitting again.
		groupListDictionary.Remove(groupList.Id);
		groupListIdMap.Add(groupList.Id, groupListChange.EntityId);
		return true;
	}

	private static bool MigrateFolderChanges(
		string applicationName,
		int folderId,
		Dictionary<int, int> folderIdMap,
		Dictionary<int, SourceFolder> folderDictionary,
		List<Change> allChanges,
		ref RandomSequence randomSequence,
		ref int sessionIdSequence)
	{
		// Same rule as for group lists: an unloaded folder succeeds only when it is already
		// mapped.
		if (!folderDictionary.TryGetValue(folderId, out var folder))
			return folderIdMap.ContainsKey(folderId);

		randomSequence = randomSequence.GetNext();

		var addFolderChange = new Change(randomSequence, EntityTypes.Folder, ++sessionIdSequence, GetChangeEntity(applicationName, folder));
		allChanges.Add(addFolderChange);
		folderDictionary.Remove(folder.Id);
		folderIdMap.Add(folder.Id, addFolderChange.EntityId);
		return true;
	}

	/// <summary>
	/// Returns null for entity types whose schema has no key column. Otherwise it builds the key
	/// from the upper-cased key value, the operation type and the entity id.
	/// </summary>
	public static EntityKeyItem CreateEntityKey(Change dataChange, ChangeLogSchema schema)
	{
		var keyColumn = schema.Entities[dataChange.Type].KeyColumn;
		if (keyColumn == null)
			return null;

		return new EntityKeyItem(
			dataChange.Type,
			ToText(dataChange.Values[keyColumn]),
			dataChange.Operation.OperationType,
			dataChange.EntityId);
	}

	/// <summary>
	/// Upper-casing makes values that differ only in letter case produce the same key text.
	/// </summary>
	private static string ToText(object path)
		=> path.ToString().ToUpper();
}
