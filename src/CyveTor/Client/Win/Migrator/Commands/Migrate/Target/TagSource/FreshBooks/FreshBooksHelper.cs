/*
 * Turns a source FreshBooks tag source instance into the target settings shape. It reads the old
 * settings DTO and loads every per-project daily document from the source plugin state. It copies
 * the settings field by field and rebuilds each daily document with an Index of
 * "{Date}_{ProjectId}". It then writes the new settings into the same document object and returns
 * that object.
 */
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public static class FreshBooksHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(SourceTagSourceInstanceDocument document, SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            // The explicit cast throws InvalidCastException if GetSettingsDto yields an object of
            // another type.
            var settingsDto = (SourceFreshBooksTagSourceSettings) document.GetSettingsDto(typeof(SourceFreshBooksTagSourceSettings));

            var documents = sourceDatabaseReader.GetSourcePluginState<SourceFreshBooksDailyTimeEntryPerProjectDocument>(cancellationToken);

            // Index is built here by string interpolation rather than CreateIndex, so its date
            // text is whatever d.Date's ToString produces, and GetDate must later be able to parse
            // that text.
            FreshBooksTagSourceSettings newSettings = new FreshBooksTagSourceSettings
            {
                FreshBooksOAuthCredentials = settingsDto.FreshBooksOAuthCredentials,
                ProjectModelItems = settingsDto.ProjectModelItems,
                LastWorkUpdateFrom = settingsDto.LastWorkUpdateFrom,
                LastWorkUpdateTo = settingsDto.LastWorkUpdateTo,
                EnableRounding = settingsDto.EnableRounding,
                NeverRoundToZero = settingsDto.NeverRoundToZero,
                RoundingPrecisionInMinutes = settingsDto.RoundingPrecisionInMinutes,
                RoundingOption = settingsDto.RoundingOption,
                GroupByOption = settingsDto.GroupByOption,
                Documents = documents.Select(d => new FreshBooksDailyTimeEntryPerProjectDocument
                {
                    PluginOwnedTimeEntryIds = d.PluginOwnedTimeEntryIds,
                    Index = $"{d.Date}_{d.ProjectId}"
                }).ToArray()
            };

            // The input document is changed in place and returned, so the caller's reference
            // already carries the new settings.
            document.UpdateSettings(newSettings.ToDynamicObject());

            return document;
        }
    }
}
