namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    /// <summary>
    /// Maps a single key character to tag groups and notes.
    /// </summary>
    public class SourceTagShortcut
    {
        public string[] TagGroups { get; set; }

        public string Notes { get; set; }

        public char Key { get; set; }
    }
}
