/*
 * Holds rows of three precomputed statistics tables: time per title, per group and per top title,
 * each keyed by timeline and day. Durations are kept as ticks.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Time per timeline, day and title.
    /// </summary>
    public class SourceDbStatistics
    {
        public int Id { get; set; }
        /// <summary>
        /// One tick is 100 nanoseconds, so one hour is 36,000,000,000 ticks.
        /// </summary>
        public long DurationTicks { get; set; }
        public int TimelineId { get; set; }
        public DateTime Day { get; set; }
        public string Title { get; set; }
        public string Keyword { get; set; }
        public int GroupListId { get; set; }
        public int GroupId { get; set; }
        /// <summary>
        /// Nullable, so a row may have no statistics group.
        /// </summary>
        public int? StatisticsGroupId { get; set; }
        public int TimelineResultId { get; set; }
        public int GroupKey { get; set; }
        /// <summary>
        /// CategoryId and Guid are nullable, so a row may carry neither.
        /// </summary>
        public long? CategoryId { get; set; }
        public Guid? Guid { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// Time per timeline, day and group.
    /// </summary>
    public class SourceDbStatisticsGroup
    {
        public int Id { get; set; }
        public int TimelineId { get; set; }
        public DateTime Day { get; set; }
        public int GroupListId { get; set; }
        public int GroupId { get; set; }
        public long DurationTicks { get; set; }
        /// <summary>
        /// Unlike GroupKey, this key is nullable.
        /// </summary>
        public int? Key { get; set; }
        public int TimelineResultId { get; set; }
        public int GroupKey { get; set; }
        public long? CategoryId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// Time per timeline, day and top title.
    /// </summary>
    public class SourceDbTopStatistics
    {
        public int Id { get; set; }
        public int TimelineId { get; set; }
        public DateTime Day { get; set; }
        public string Title { get; set; }
        public string Keyword { get; set; }
        public long DurationTicks { get; set; }
        /// <summary>
        /// Interval and GroupSize are plain integers, and their unit is not given here.
        /// </summary>
        public int Interval { get; set; }
        public int GroupSize { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Stored as a long, unlike the int Id.
        /// </summary>
        public long Top { get; set; }
    }
}
