/*
 * Immutable holder for the migration source database path and its password. The configuration
 * startup service builds it from the working copy of the source and registers it in the container.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfiguration
    {
        private readonly string _sourceDatabasePath;

        private readonly string _databasePassword;

        public string SourceDatabasePath => _sourceDatabasePath;

        public string DatabasePassword => _databasePassword;

        public MigrateConfiguration(
            string sourceDatabasePath,
            string databasePassword)
        {
            _sourceDatabasePath = sourceDatabasePath;
            _databasePassword = databasePassword;
        }
    }
}
