/*
 * Holds one tag source entry: its tags and optional notes.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceItem
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }
    }
}
