/*
 * Holds a saved timesheet view and, on the same object, one timesheet entry. The view part groups
 * the date range, total, columns, timeline selection and rounding objects with the filter and
 * name. The entry part carries the day, person, times, timeline, value and comment. Nested view
 * objects stay null until assigned.
 */
using System;
using System.Xml.Serialization;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimeSheet
    {
        public SourceDateRangeViewSave DateRangeViewSave { get; set; }

        public TotalType TotalByViewSave { get; set; }

        public SourceColumnsViewSave ColumnsViewSave { get; set; }

        public SourceTimelineSelectViewSave TimelineSelectViewSave { get; set; }

        public SourceRoundViewSave RoundViewSave { get; set; }

        public string Filter { get; set; }

        public bool UseTimeFormat { get; set; }

        public string Name { get; set; }
        
        public string NameTranslationKey { get; set; }

        public int Id { get; set; }

        public DateTime Day { get; set; }

        public string PersonId { get; set; }

        /// <summary>
        /// StartTime, EndTime, TimelineId, Key and CategoryId are nullable and may be absent, while
        /// ClientId defaults to 0 when unset.
        /// </summary>
        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int? TimelineId { get; set; }

        public string Value { get; set; }

        public string Comment { get; set; }

        public DateTime? CommentChangedAt { get; set; }

        public int TimeSheetId { get; set; }

        public int? Key { get; set; }

        public long ClientId { get; set; }

        public long? CategoryId { get; set; }

        public DateTime Date { get; set; }
    }
}
