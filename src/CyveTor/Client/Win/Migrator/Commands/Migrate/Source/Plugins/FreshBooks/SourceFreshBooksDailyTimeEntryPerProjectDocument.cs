namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// Holds one cached query document row; Json keeps the raw column bytes and is null when the
    /// column is NULL.
    /// </summary>
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public int FreshBooksQueryCacheDocumentId { get; set; }
        public string PeriodTimestamp { get; set; }
        public string RequestTimestamp { get; set; }
        public string ViewSaveName { get; set; }
        public string TimeZone { get; set; }
        public string Json256Value { get; set; }
        public byte[] Json { get; set; }
    }
}
