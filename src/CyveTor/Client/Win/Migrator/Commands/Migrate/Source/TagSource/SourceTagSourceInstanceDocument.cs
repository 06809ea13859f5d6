namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// One tag source instance; SerializedSettings holds its settings as a string.
    /// </summary>
    public class SourceTagSourceInstanceDocument
    {
        public string ServiceProviderId { get; set; }

        public string Name { get; set; }

        public string[] StartingTags { get; set; }

        public bool IsApprovedTagSource { get; set; }

        public string SerializedSettings { get; set; }

        public int DocumentId { get; set; }
    }
}
