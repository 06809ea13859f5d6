namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Cached tags of the tag source instance named by TagSourceInstanceId.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        public SourceTagSourceItem[] Tags { get; set; }

        public string Timestamp { get; set; }

        public int TagSourceInstanceId { get; set; }
    }
}
