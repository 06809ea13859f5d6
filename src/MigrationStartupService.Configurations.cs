/*
 * Copies several groups of settings from a source database into their target stores. Each method
 * opens a logging scope, writes an info line to the console, reads through sourceDatabaseReader
 * and writes the result to a matching target database. Dynamic settings are built up by four ref
 * helpers and then written once. Tag sources are saved first, and the ids they get back form a
 * mapping that reading tag combinations depends on.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.QuickBooksSettings;

partial class MigrationStartupService : IStartupService
{
    async Task MigrateRecentSearches(MigrationInfo migrationInfo, CancellationToken token)
    {
        using (ScopeFactory.BeginScope(StringResolver.LookupString(7583), null))
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringResolver.LookupString(7562)));

            var recentSearches = sourceDatabaseReader.ReadRecentSearches(migrationInfo, token);
            // A null result ends the method without writing anything, and the using block still
            // disposes the scope.
            if (recentSearches == null)
                return;

            await recentSearchesDatabase.Write(recentSearches, token).ConfigureAwait(false);
        }
    }

    async Task MigrateQuickBooksSettings(CancellationToken token)
    {
        using (ScopeFactory.BeginScope(StringResolver.LookupString(7663), null))
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringResolver.LookupString(7622)));

            QuickBooksSettings settings = sourceDatabaseReader.ReadQuickBooksSettings(token);
            // As with recent searches, null settings skip the write.
            if (settings == null)
                return;

            await quickBooksSettingsDatabase.Write(settings, token).ConfigureAwait(false);
        }
    }

    async Task MigrateDynamicSettings(MigrationInfo migrationInfo, CancellationToken token)
    {
        using (ScopeFactory.BeginScope(StringResolver.LookupString(7463), null))
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringResolver.LookupString(7444)));

            // Each helper gets the settings by ref, so it can change fields or replace the whole
            // instance, and the helpers run in this order before the single write.
            DynamicSettings settings = new DynamicSettings();
            SelectServerSettings(migrationInfo, ref settings, token);
            StoreSourceVersion(ref settings, token);
            ApplyTagShortcuts(ref settings, token);
            ApplyPinnedTags(ref settings, token);

            await settingsDatabase.Write(settings, token).ConfigureAwait(false);
        }
    }

    async Task MigrateTagSources(MigrationInfo migrationInfo, CancellationToken token)
    {
        using (ScopeFactory.BeginScope(StringResolver.LookupString(7426), null))
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringResolver.LookupString(7537)));

            // Maps each source tag level id to the id the target assigns on save. For example,
            // source id 5 saved as 12 gives 5→12.
            var tagLevelIdMapping = new Dictionary<int, int>();
            var tagLevels = sourceDatabaseReader.ReadTagSourceInstances(migrationInfo, token);

            foreach (var tagLevel in tagLevels)
            {
                var sourceTagLevelId = tagLevel.Item1;
                var createdTagLevelDocument = await tagSourceInstanceDatabase.SaveAsync(tagLevel.Item2, token).ConfigureAwait(false);
                // Dictionary.Add throws if the same source id appears twice.
                tagLevelIdMapping.Add(sourceTagLevelId, createdTagLevelDocument.TagSourceInstanceId);
            }

            // This read comes only after every tag level has been saved, so the mapping passed in
            // is complete.
            var tagCombinations = sourceDatabaseReader.ReadTagCombinations(tagLevelIdMapping, token);
            foreach (var tagCombination in tagCombinations)
                await tagCombinationListDatabase.CreateTagCombination(tagCombination, token).ConfigureAwait(false);
        }
    }
}
