/*
 * Holds one group statistics row. The three-argument constructor sets only GroupId, TimelineId and
 * Count, leaving Day, Date, DurationTicks, Interval and the other ids at their defaults for the
 * caller to assign.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatistics
    {
        public int GroupStatisticsId { get; set; }

        public string Operator { get; set; }

        public SourceDbGroupStatistics()
        {
        }

        public SourceDbGroupStatistics(int groupId, int timelineId, int count)
        {
            GroupId = groupId;
            TimelineId = timelineId;
            Count = count;
        }

        public int Id { get; set; }

        public int GroupId { get; set; }

        public int TimelineId { get; set; }

        public DateTime Day { get; set; }

        public long DurationTicks { get; set; }

        public int Interval { get; set; }

        public DateTime Date { get; set; }

        public int Count { get; set; }
    }
}
