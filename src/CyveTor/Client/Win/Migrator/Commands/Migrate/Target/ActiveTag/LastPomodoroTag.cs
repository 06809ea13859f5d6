/*
 * Keeps the last tags and notes for pomodoro work and for breaks apart, as two TagNoteCombination
 * values, one for each phase.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastPomodoroTag
    {
        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            this.WorkTag = workTag;
            this.BreakTag = breakTag;
        }

        public TagNoteCombination WorkTag { get; set; }
        public TagNoteCombination BreakTag { get; set; }
    }
}
