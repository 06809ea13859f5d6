namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Service provider ids of the tag sources whose settings need migrating.
    /// </summary>
    public static class MigrateConstants
    {
        /// <summary>
        /// The server tags provider.
        /// </summary>
        public const string ServerTagsKey = "ServerTags";

        /// <summary>
        /// The invoicing plugin's provider.
        /// </summary>
        public const string FreshBooksKey = "FreshBooks";
    }
}
