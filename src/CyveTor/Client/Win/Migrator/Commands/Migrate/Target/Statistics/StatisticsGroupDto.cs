/*
 * Holds one statistics group, meaning its display settings and its list of statistics, together
 * with metadata from storage. Instances never change. The JSON constructor sets every field, while
 * the short constructor builds an unsaved group with id 0, a null timestamp and a default update
 * time. Update swaps the content and keeps the metadata. SetMetadata swaps the metadata and keeps
 * the content, and each returns a new object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        private readonly int _statisticsGroupId;
        private readonly string _name;
        private readonly int _displayOrder;
        private readonly int _statisticsGroupType;
        private readonly int? _chartType;
        private readonly int? _groupBy;
        private readonly string _timestamp;
        private readonly DateTime _updatedUtcTime;
        private readonly IReadOnlyList<StatisticsDto> _statistics;
        public int StatisticsGroupId => _statisticsGroupId;
        public string Name => _name;
        public int DisplayOrder => _displayOrder;
        public int StatisticsGroupType => _statisticsGroupType;
        public int? ChartType => _chartType;
        public int? GroupBy => _groupBy;
        public string Timestamp => _timestamp;
        public DateTime UpdatedUtcTime => _updatedUtcTime;
        public IReadOnlyList<StatisticsDto> Statistics => _statistics;
        /// <summary>
        /// Used by Newtonsoft.Json when reading stored groups back, so parameter names must keep
        /// matching the JSON property names.
        /// </summary>
        [JsonConstructor()]
        public StatisticsGroupDto(int statisticsGroupId, string name, int statisticsGroupType, int displayOrder,
            int? chartType, int? groupBy, string timestamp, DateTime updatedUtcTime, IReadOnlyList<StatisticsDto> statistics)
        {
            _statisticsGroupId = statisticsGroupId;
            _name = name;
            _displayOrder = displayOrder;
            _statisticsGroupType = statisticsGroupType;
            _chartType = chartType;
            _groupBy = groupBy;
            _timestamp = timestamp;
            _updatedUtcTime = updatedUtcTime;
            // The list reference is kept as given, and Update and SetMetadata pass the same
            // reference on to the copies they create.
            _statistics = statistics;
        }
        /// <summary>
        /// Leaves the id at 0, the timestamp null and UpdatedUtcTime at DateTime.MinValue; the null
        /// timestamp is what makes StatisticsDatabase.SaveAsync create rather than update.
        /// </summary>
        public StatisticsGroupDto(string name, int statisticsGroupType, int displayOrder, int? chartType, int? groupBy, IReadOnlyList<StatisticsDto> statistics)
        {
            _name = name;
            _statisticsGroupType = statisticsGroupType;
            _displayOrder = displayOrder;
            _chartType = chartType;
            _groupBy = groupBy;
            _statistics = statistics;
        }
        /// <summary>
        /// Carries over the id, timestamp and update time unchanged, so the returned copy is still
        /// saved as an update of the same stored group.
        /// </summary>
        public StatisticsGroupDto Update(string name, int statisticsGroupType, int displayOrder, int? chartType, int? groupBy, IReadOnlyList<StatisticsDto> statistics)
        {
            return new StatisticsGroupDto(statisticsGroupId: StatisticsGroupId, name: name, statisticsGroupType: statisticsGroupType, displayOrder: displayOrder,
                chartType: chartType, groupBy: groupBy, timestamp: Timestamp, updatedUtcTime: UpdatedUtcTime, statistics: statistics);
        }
        /// <summary>
        /// Every content field, the statistics list included, is copied from this instance; only
        /// the three metadata values are replaced.
        /// </summary>
        public StatisticsGroupDto SetMetadata(int statisticsGroupId, string timestamp, DateTime updatedUtcTime)
        {
            return new StatisticsGroupDto(statisticsGroupId: statisticsGroupId, name: Name, statisticsGroupType: StatisticsGroupType, displayOrder: DisplayOrder,
                chartType: ChartType, groupBy: GroupBy, timestamp: timestamp, updatedUtcTime: updatedUtcTime, statistics: Statistics);
        }
    }
}
