using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    public static class TagShortcutReader
    {
        /// <summary>
        /// Reads every shortcut at once, so the source connection is closed on return.
        /// </summary>
        public static SourceTagShortcut[] GetTagShortcuts(SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            return sourceDatabaseReader.GetTagShortcuts(cancellationToken).ToArray();
        }
    }
}
