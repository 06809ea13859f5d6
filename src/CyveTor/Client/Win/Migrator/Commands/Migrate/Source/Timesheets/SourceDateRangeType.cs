/*
 * Declares fifteen range choices whose implicit values follow their order, so Today is 0 and the
 * default.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public enum SourceDateRangeType
    {
        Today,
        Week,
        Month,
        Year,
        WeekToDate,
        MonthToDate,
        YearToDate,
        PreviousWeek,
        PreviousMonth,
        PreviousYear,
        Last7Days,
        Last30Days,
        LastYear,
        Custom,
        /// <summary>
        /// Custom is 13 and MaxRange is 14; inserting a member above them shifts both numbers.
        /// </summary>
        MaxRange
    }
}
