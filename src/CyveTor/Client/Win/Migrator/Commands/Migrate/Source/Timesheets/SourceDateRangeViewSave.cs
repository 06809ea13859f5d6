/*
 * Holds a timesheet view's saved date range as a range type with integer From and To bounds.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceDateRangeViewSave
    {
        public SourceDateRangeType DateRangeType { get; set; }

        public int From { get; set; }

        public int To { get; set; }
    }
}
