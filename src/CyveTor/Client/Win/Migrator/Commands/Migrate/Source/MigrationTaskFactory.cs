using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.DataSource;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    internal static class MigrationTaskFactory
    {
        /// <summary>
        /// The reader of the old database; the target's settings play no part in it.
        /// </summary>
        internal static SourceDatabaseReader CreateSourceDatabaseReader(SourceConfig source, TargetConfig target)
        {
            return new SourceDatabaseReader(source.DatabasePath, source.DatabasePassword);
        }
    }
}
