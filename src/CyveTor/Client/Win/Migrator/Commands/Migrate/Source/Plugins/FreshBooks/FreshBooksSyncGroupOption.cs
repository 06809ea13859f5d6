/*
 * Declares three grouping options numbered 0 to 2 in order, so DayTagNote is the default value.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public enum FreshBooksSyncGroupOption
    {
        DayTagNote,
        DayTagCombinedNotes,
        DayTagWithoutNotes
    }
}
