namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.DataSource
{
    /// <summary>
    /// Where the old database is and its password.
    /// </summary>
    public class SourceConfig
    {
        public SourceConfig(string databasePath, string databasePassword)
        {
            DatabasePath = databasePath;
            DatabasePassword = databasePassword;
        }

        public string DatabasePath { get; }

        public string DatabasePassword { get; }
    }
}
