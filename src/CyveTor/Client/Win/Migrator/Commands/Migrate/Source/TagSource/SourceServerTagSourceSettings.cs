namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Tag source settings that point at a server by its id.
    /// </summary>
    public class SourceServerTagSourceSettings
    {
        /// <summary>
        /// The SourceType of the timelines this tag source keeps.
        /// </summary>
        public const string SourceTypeName = "ServerTags";

        public int ServerId { get; set; }

        public string ApiVersion { get; set; }
    }
}
