namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    /// <summary>
    /// The last tags and notes the tag controller used; both are stored as given.
    /// </summary>
    public class LastActiveTagController
    {
        public LastActiveTagController(string[] lastTags, string lastNotes)
        {
            LastTags = lastTags;
            LastNotes = lastNotes;
        }

        public string[] LastTags { get; set; }
        public string LastNotes { get; set; }
    }
}
