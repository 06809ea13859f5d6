/*
 * Wraps a DocumentDatabase for storing TagSourceInstanceDocument records. The constructor
 * registers how that type is indexed and rebuilt, so the configuration is in place before
 * SaveAsync, the only operation, hands a document to CreateAsync and returns its result.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase
    {
        readonly DocumentDatabase _documentDatabase;

        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;

            // The id and UpdatedUtcTime indexes pass true as their second argument, and As gives
            // the id a string form with a prefix, so id 7 maps to "TagSourceInstanceId_7". The
            // provider rebuilds documents with the full constructor, taking Id, UpdatedUtcTime and
            // Timestamp from metadata, because those fields are readonly and can be set no other
            // way.
            _documentDatabase.Configure<TagSourceInstanceDocument>(
                DocumentConfiguration
                    .Create<TagSourceInstanceDocument>()
                    .Index(x => x.TagSourceInstanceId, true).As(x => x.ToString(), x => $"TagSourceInstanceId_{x}")             
                    .Index(x => x.Timestamp)
                    .Index(x => x.UpdatedUtcTime, true)
                    .WithKeyAndTimestampProvider((x, metadata) => new TagSourceInstanceDocument(
                        metadata.Id,
                        x.ServiceProviderId,
                        x.Name,
                        x.StartingTags,
                        x.IsApprovedTagSource,
                        x.Settings,
                        metadata.UpdatedUtcTime,
                        metadata.Timestamp)));
        }

        public async Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance, CancellationToken cancellationToken)
        {
            return await _documentDatabase.CreateAsync(tagSourceInstance, cancellationToken);
        }
    }
}
