/*
 * A timesheet entry for one person and one day, kept as a document in the store.
 */
using System;

namespace Shared.Storage.Timesheets
{
    public class Timesheet
    {
        /// <summary>
        /// Filled by TimesheetDatabase from the store's metadata.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Dates the stored document.
        /// </summary>
        public DateTime Day { get; set; }
        public string PersonId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int? TimelineId { get; set; }
        public string Value { get; set; }
        public string Comment { get; set; }
        public DateTime? CommentChangedAt { get; set; }
    }
}
