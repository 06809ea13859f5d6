/*
 * Holds a timesheet view's saved rounding settings: whether rounding is enabled, its precision and
 * option, and whether rounding to zero is avoided.
 */
using Oblatix.ManicTime.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        public bool EnableRounding { get; set; }

        public int RoundingPrecision { get; set; }

        public RoundingOption RoundingOption { get; set; }

        public bool NeverRoundToZero { get; set; }
    }
}
