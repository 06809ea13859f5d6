using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// Stored view of one migrated timeline, keyed by Guid; the store assigns Id.
    /// </summary>
    public class ViewTimeline
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Guid { get; set; }
        public string Book { get; set; }
        public string DateCreatedUtc { get; set; }
        public string DateLastModifiedUtc { get; set; }
        public string LatestEntriesHashCode { get; set; }
        public int TotalTimelineEntriesCount { get; set; }
        public DateTime? DateTimeLastChangedUtc { get; set; }
        public string[] Settings { get; set; }
        public string[] TagKeys { get; set; }
    }
}
