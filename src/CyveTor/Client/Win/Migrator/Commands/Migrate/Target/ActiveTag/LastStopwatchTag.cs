/*
 * Adds nothing to TagNoteCombination, but LastActiveTagDatabase registers it as a separate
 * document type.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastStopwatchTag : TagNoteCombination
    {
        public LastStopwatchTag(string[] tags, string notes) : base(tags, notes)
        {
        }
    }
}
