/*
 * Holds one source group, filled by one of three constructors. The ten-argument one sets every
 * read-only field and copies groupId and displayName into Id and Name. The four-argument one sets
 * only Id, Name and GroupListId, and the empty one leaves defaults.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroup
    {
        public int GroupId { get; }

        public string DisplayName { get; }

        public int Color { get; }

        public byte[] Icon16 { get; }

        public byte[] Icon32 { get; }

        public int? FolderId { get; }

        public string TextData { get; }

        public string Key { get; }

        public bool DeleteWhenNotUsed { get; }

        public bool SkipColor { get; }

        public SourceGroup(int groupId, string displayName, int color, byte[] icon16, byte[] icon32, int? folderId, string textData, string key, bool deleteWhenNotUsed, bool skipColor)
        {
            GroupId = groupId;
            DisplayName = displayName;
            Color = color;
            Icon16 = icon16;
            Icon32 = icon32;
            FolderId = folderId;
            TextData = textData;
            Key = key;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            SkipColor = skipColor;
            Id = groupId;
            Name = displayName;
        }

        public SourceGroup()
        {
        }

        /// <summary>
        /// Read-only fields such as Key stay null here, so KeyHash is null for groups built this
        /// way.
        /// </summary>
        public SourceGroup(int id, string text, int groupTypeId, int computerId)
        {
            Id = id;
            Name = text;
            GroupListId = groupTypeId;
        }

        public int Id { get; set; }

        public int GroupListId { get; set; }

        public DateTime CreatedAt { get; set; }

        public string Name { get; set; }

        public string SearchKeyword { get; set; }

        public int SearchTypeId { get; set; }

        public string KeyHash => Key?.ToLowerInvariant();

        public int SortOrder => Id;

        public int? ParentGroupId { get; set; }

        /// <summary>
        /// The copy keeps every read-only field but FolderId, which becomes null. Settable
        /// properties such as GroupListId, CreatedAt and ParentGroupId are not carried over, and Id
        /// and Name are rebuilt from GroupId and DisplayName.
        /// </summary>
        public SourceGroup WithoutFolder()
        {
            return new SourceGroup(GroupId, DisplayName, Color, Icon16, Icon32, null, TextData, Key,
                DeleteWhenNotUsed, SkipColor);
        }
    }
}
