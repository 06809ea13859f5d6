/*
 * Migrates a server tag source instance only when its stored API version equals the target's. On a
 * mismatch it returns null and leaves the document untouched. Otherwise it replaces the settings
 * with a new ServerTagSourceSettings built from an empty string and returns the same document.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
    public static class ServerTagsHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(SourceTagSourceInstanceDocument document, MigrationInfo migrationInfo)
        {
            var settingsDto = (SourceServerTagSourceSettings) document.GetSettingsDto(typeof(SourceServerTagSourceSettings));

            if (migrationInfo.TargetManicTimeApiVersion != settingsDto.ApiVersion)
            {
                return null;
            }

            document.UpdateSettings(new ServerTagSourceSettings(string.Empty).ToDynamicObject());

            return document;
        }
    }
}
