using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    public static class PinnedTagReader
    {
        /// <summary>
        /// Null when the old database has no pinned tags document.
        /// </summary>
        public static SourcePinnedTag[] GetPinnedTags(SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            return sourceDatabaseReader.GetPinnedTags(cancellationToken);
        }
    }
}
