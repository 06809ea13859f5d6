namespace Oblatix.ManicTime.Shared.TimeSheet
{
    /// <summary>
    /// The period a timesheet totals by.
    /// </summary>
    public enum TotalType
    {
        None,
        Day,
        Week,
        Month,
        Year
    }
}
