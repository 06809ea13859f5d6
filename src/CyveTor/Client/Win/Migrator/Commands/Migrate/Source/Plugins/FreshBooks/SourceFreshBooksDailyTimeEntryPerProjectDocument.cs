/*
 * Carries one FreshBooks cache record or per-project daily time entry between the source reader
 * and the migration. The type holds two sets of fields. The reader fills the cache-table columns
 * through an object initializer. The four-argument constructor sets the document fields. Each path
 * leaves the other set at its defaults.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public int FreshBooksQueryCacheDocumentId { get; set; }
        public string PeriodTimestamp { get; set; }
        public string RequestTimestamp { get; set; }
        public string ViewSaveName { get; set; }
        public string TimeZone { get; set; }
        public string Json256Value { get; set; }
        public byte[] Json { get; set; }

        public SourceFreshBooksDailyTimeEntryPerProjectDocument()
        {
        }

        public SourceFreshBooksDailyTimeEntryPerProjectDocument(string Guid, string DailyTimeEntryDateUniqueIdentifier, string Document, DateTime Modified)
        {
            this.Guid = Guid;
            this.DailyTimeEntryDateUniqueIdentifier = DailyTimeEntryDateUniqueIdentifier;
            this.Document = Document;
            this.Modified = Modified;
        }

        public string Guid { get; set; }
        public string DailyTimeEntryDateUniqueIdentifier { get; set; }
        public string Document { get; set; }
        public DateTime Modified { get; set; }
        /// <summary>
        /// Date, ProjectId and PluginOwnedTimeEntryIds are set by no constructor and stay null
        /// until assigned.
        /// </summary>
        public string Date { get; set; }
        public string ProjectId { get; set; }
        public string[] PluginOwnedTimeEntryIds { get; set; }
    }
}
