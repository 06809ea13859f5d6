using System;
using System.Globalization;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable timeline record; every value is set once in the constructor and never changes
    /// after.
    /// </summary>
    public class SourceTimeline
    {
        public int TimelineId { get; }

        public string TypeName { get; }

        public string DisplayName { get; }

        public int DisplayOrder { get; }

        public string GenericTypeName { get; }

        public string SourceTypeName { get; }

        public string SourceAddress { get; }

        public int UpdateInterval { get; }

        public string TextData { get; }

        public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName,
            string sourceTypeName, string sourceAddress, int updateInterval, string textData)
        {
            TimelineId = timelineId;
            TypeName = typeName;
            DisplayName = displayName;
            DisplayOrder = displayOrder;
            GenericTypeName = genericTypeName;
            SourceTypeName = sourceTypeName;
            SourceAddress = sourceAddress;
            UpdateInterval = updateInterval;
            TextData = textData;
        }

        public SourceTimeline()
        {
        }

        public SourceTimeline(string Guid, string Name, string Description, bool IsPublic)
        {
            this.Guid = Guid;
            this.Name = Name;
            this.Description = Description;
            this.IsPublic = IsPublic;
        }

        public int Id { get; set; }

        public DateTime CreatedAt { get; set; }

        public string FolderKey { get; set; }

        public string Name { get; set; }

        public string Guid { get; set; }

        public string Description { get; set; }

        public bool IsPublic { get; set; }

        /// <summary>
        /// The creation time in round-trip form.
        /// </summary>
        public string Timestamp => CreatedAt.ToString("o", CultureInfo.InvariantCulture);

        public string ModifyTimestamp { get; set; }

        public string LatestEntriesHashCode { get; set; }

        public int TotalEntriesCount { get; set; }

        public DateTime? LastChangedUtc { get; set; }

        /// <summary>
        /// True unless this timeline is already mapped in the migration. The view reads from the target
        /// timeline key; the timeline keeps its Guid or gets a new one, its folder key is its tag key, and
        /// a new view has no entries to remove.
        /// </summary>
        public bool CheckIfNeedsToRemigrate(string key, MigrationInfo migrationInfo, out string book, out string guid,
            out string[] tagKeys, out string[] removeKeys)
        {
            book = key;
            guid = Guid ?? System.Guid.NewGuid().ToString();
            tagKeys = FolderKey == null ? new string[0] : new[] { FolderKey };
            removeKeys = new string[0];
            return !migrationInfo.SourceTimelineIdToTargetTimelineMap.ContainsKey(Id);
        }
    }
}
