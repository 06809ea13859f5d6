/*
 * Stores tag combination lists in a document database. The constructor registers the DTO type with
 * its key mapping, and after that CreateTagCombination inserts one list per call.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagCombinationListDatabase
    {
        readonly DocumentDatabase _documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;

            // One list per tag source instance, keyed by that instance's id.
            _documentDatabase.Configure(DocumentConfiguration.Create<TagCombinationListDto>()
                .MapTo(keyFunction: x => x.TagCombinationInstanceId, toKey: x => x.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Lists are keyed by TagCombinationInstanceId, so two lists with the same id share one
        /// key; for example, id 12 becomes key "12" whatever the current culture is.
        /// </summary>
        public async Task<TagCombinationListDto> CreateTagCombination(TagCombinationListDto tagCombinationList, CancellationToken cancellationToken)
        {
            return await _documentDatabase.CreateAsync(tagCombinationList, cancellationToken).ConfigureAwait(false);
        }
    }
}
