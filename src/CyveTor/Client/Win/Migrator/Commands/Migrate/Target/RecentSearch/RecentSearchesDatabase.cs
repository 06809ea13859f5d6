/*
 * Writes the recent searches read from the old database into the document store as one new
 * document, without changing them.
 */
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    /// <summary>
    /// Stores the old recent searches, as they were read, in one document.
    /// </summary>
    public class RecentSearchesDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public RecentSearchesDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Registers the type under the document name "RecentSearches". This happens in the
            // constructor, so the registration is in place before any Write.
            _documentDatabase.Configure(DocumentConfiguration.Create<SourceRecentSearches>().Name("RecentSearches"));
        }

        public async Task Write(SourceRecentSearches recentSearches, CancellationToken cancellationToken)
        {
            // Each call creates another document; nothing here replaces an earlier one.
            await _documentDatabase.CreateAsync(recentSearches, cancellationToken).ConfigureAwait(false);
        }
    }
}
