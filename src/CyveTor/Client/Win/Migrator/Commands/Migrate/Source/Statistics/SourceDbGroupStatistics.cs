namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A statistics grouping identified by GroupStatisticsId.
    /// </summary>
    public class SourceDbGroupStatistics
    {
        public int GroupStatisticsId { get; set; }

        public string Operator { get; set; }
    }
}
