namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// The target side of a MigrateConfiguration. It holds nothing: the target database is the one
    /// the global settings name.
    /// </summary>
    public sealed class TargetConfig
    {
    }
}
