namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// The cached tag combinations of the tag source instance TagCombinationInstanceId.
    /// </summary>
    public class TagCombinationListDto
    {
        public int TagCombinationInstanceId { get; set; }
        public TagCombinationDto[] TagCombination { get; set; }
        public string TagCombinationInstanceState { get; set; }
    }

    /// <summary>
    /// One cached combination of tags with its notes.
    /// </summary>
    public class TagCombinationDto
    {
        public TagCombinationDto(string[] tags, string notes)
        {
            Tags = tags;
            Notes = notes;
        }

        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
