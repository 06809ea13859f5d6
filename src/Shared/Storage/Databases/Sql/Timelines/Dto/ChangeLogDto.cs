namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>
    /// Stored form of a change log, one document per log, keyed by Key.
    /// </summary>
    public class ChangeLogDto
    {
        public string Key { get; set; }

        public long? FirstSequence { get; set; }

        public long? LastSequence { get; set; }

        public int MaxSequence { get; set; }
    }
}
