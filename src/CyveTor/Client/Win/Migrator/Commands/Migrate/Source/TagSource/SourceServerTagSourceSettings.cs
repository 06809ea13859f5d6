namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Tag source settings that point at a server by its id.
    /// </summary>
    public class SourceServerTagSourceSettings
    {
        public int ServerId { get; set; }
    }
}
