/*
 * Holds one process-wide flag, Completed, in a static property.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public static class MigrationResult
    {
        public static bool Completed { get; set; }
    }
}
