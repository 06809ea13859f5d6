namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Links a statistics grouping to a group or a folder; either id may be null.
    /// </summary>
    public class SourceDbGroupStatisticsGroup
    {
        public int GroupStatisticsGroupId { get; set; }
        public int GroupStatisticsId { get; set; }
        public int? GroupId { get; set; }
        public int? FolderId { get; set; }
    }
}
