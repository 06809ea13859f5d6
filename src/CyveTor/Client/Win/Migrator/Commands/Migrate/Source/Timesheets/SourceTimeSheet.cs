using System.Xml.Serialization;
using Oblatix.CyveTor.Shared.Database.Source;
using Oblatix.CyveTor.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    /// <summary>
    /// One saved timesheet view, combining the date range, totals, columns, timeline selection and
    /// rounding settings.
    /// </summary>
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
    }
}
