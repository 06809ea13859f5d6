/*
 * Lookup and matching helpers used at migration startup. Small matcher objects keep a target value
 * in a field and expose an instance method that serves as a LINQ predicate over source groups,
 * folders or id pairs. MigrationIndexes bundles the id maps and by-id dictionaries for servers,
 * group lists, groups and folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;

internal partial class MigrationStartupService
{
    internal sealed partial class GroupLookup
    {
        /// <summary>
        /// Returns true when every group's Name equals name exactly, and also when groupById holds
        /// no groups.
        /// </summary>
        internal bool AllGroupsNamed(string name)
        {
            var matcher = new GroupNameMatcher();
            matcher.Name = name;
            return groupById.Values.All(matcher.Matches);
        }

        /// <summary>
        /// Compares path against each group's Name, and First throws InvalidOperationException when
        /// no group matches.
        /// </summary>
        internal SourceGroup FindGroupByTitle(string path)
        {
            var matcher = new GroupPathMatcher();
            matcher.Path = path;
            return groupById.Values.First(matcher.MatchesPath);
        }
    }

    /// <summary>
    /// Set Name before passing Matches as a predicate; the comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    internal sealed class GroupNameMatcher
    {
        public string Name;

        internal bool Matches(SourceGroup group)
        {
            return group.Name == Name;
        }
    }

    internal sealed class GroupPathMatcher
    {
        public string Path;

        internal bool MatchesPath(SourceGroup group)
        {
            return string.Equals(group.Name, Path);
        }
    }

    internal sealed class FolderSelectionContext
    {
        public Dictionary<int, int> IdMap;

        internal bool ContainsId(int id)
        {
            return !IdMap.ContainsKey(id);
        }
    }

    internal sealed class FolderFilterContext
    {
        public int[] FolderIds;
        public Func<SourceFolder, bool> Filter;

        /// <summary>
        /// Scans FolderIds linearly for the folder's Id.
        /// </summary>
        internal bool ContainsFolder(SourceFolder folder)
        {
            return FolderIds.Contains(folder.Id);
        }
    }

    /// <summary>
    /// The IdMap dictionaries map int ids to int ids, and the ById dictionaries hold source objects
    /// keyed by their Id; every field must be assigned before any method is called.
    /// </summary>
    internal sealed class MigrationIndexes
    {
        public Dictionary<int, int> ServerIdMap;
        public Dictionary<int, SourceGroupList> GroupListsById;
        public Dictionary<int, int> GroupIdMap;
        public Dictionary<int, SourceGroup> GroupsById;
        public Dictionary<int, int> FolderIdMap;
        public Dictionary<int, SourceFolder> FoldersById;

        internal bool HasServerId(int id)
        {
            return !ServerIdMap.ContainsKey(id);
        }

        internal void AddGroupList(SourceGroupList groupList)
        {
            // Dictionary.Add throws ArgumentException if a group list with the same Id was already
            // added.
            GroupListsById.Add(groupList.Id, groupList);
        }

        internal bool HasGroupListId(int id)
        {
            return !GroupListsById.ContainsKey(id);
        }

        internal bool HasGroupId(int id)
        {
            return !GroupIdMap.ContainsKey(id);
        }

        internal void AddGroup(SourceGroup group)
        {
            GroupsById.Add(group.Id, group);
        }

        internal bool HasGroupEntry(int id)
        {
            return !GroupsById.ContainsKey(id);
        }

        internal bool HasFolderId(int id)
        {
            return !FolderIdMap.ContainsKey(id);
        }

        internal void AddFolder(SourceFolder folder)
        {
            FoldersById.Add(folder.Id, folder);
        }

        internal bool HasFolderEntry(int id)
        {
            return !FoldersById.ContainsKey(id);
        }
    }

    /// <summary>
    /// Set ExpectedValue, then use MatchesValue to find map entries by value instead of by key; for
    /// example, the pair 7→12 matches when ExpectedValue is 12.
    /// </summary>
    internal sealed class PairValueMatcher
    {
        public int ExpectedValue;

        internal bool MatchesValue(KeyValuePair<int, int> pair)
        {
            return pair.Value == ExpectedValue;
        }
    }
}
