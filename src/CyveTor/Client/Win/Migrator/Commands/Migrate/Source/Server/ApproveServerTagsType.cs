/*
 * Declares three levels numbered 0 to 2 in order, so None is the default value.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum ApproveServerTagsType
    {
        None,
        Warn,
        Strict
    }
}
