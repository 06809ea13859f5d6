/*
 * Holds one row of a grouped statistics result, together with where the group sits in the folder,
 * group and group list hierarchy. GroupId and FolderId are nullable, so a row can carry either,
 * neither or both.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatisticsGroup
    {
        public int GroupStatisticsGroupId { get; set; }
        public int GroupStatisticsId { get; set; }
        public int? GroupId { get; set; }
        public int? FolderId { get; set; }

        public int Id { get; set; }
        public int GroupListId { get; set; }
        public string Name { get; set; }
        public int Interval { get; set; }
        public int GroupSize { get; set; }
        public DateTime Date { get; set; }
        public long Sum { get; set; }
        public int GroupKey { get; set; }
        public string ColorString { get; set; }
        public long? CategoryId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// An unset level reads as Folder, the enum's first member.
        /// </summary>
        public GroupHierarchyLevel HierarchyLevel { get; set; }
        public string GuiInfo { get; set; }
    }

    /// <summary>
    /// Where a statistics group sits; stored by name.
    /// </summary>
    public enum GroupHierarchyLevel
    {
        Folder,
        Group,
        GroupList
    }
}
