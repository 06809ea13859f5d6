/*
 * Holds the timelines chosen in a saved timesheet view.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimelineSelectViewSave
    {
        public string[] SelectedTimelines { get; set; }
    }
}
