/*
 * Holds one group key of a statistic: the key text and a report group type number, both fixed at
 * construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        private readonly string _key;
        private readonly int _reportGroupType;
        public string Key => _key;
        public int ReportGroupType => _reportGroupType;
        public StatisticsGroupKeyDto(string key, int reportGroupType)
        {
            _key = key;
            _reportGroupType = reportGroupType;
        }
    }
}
