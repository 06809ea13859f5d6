/*
 * Builds target tag source instance documents and their cached tag combination lists from records
 * read from the source database. Instance documents are read, adjusted or dropped per provider by
 * SelectIf, then converted and paired with their source document id. Cache documents are looked up
 * by the keys of the supplied id map. The map's values become the new list ids, and map entries
 * with no matching cache document are discarded.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class TagSourceHelper
    {
        /// <summary>
        /// ToArray forces the lazy SelectIf iterator to run within this call, and each tuple keeps
        /// the source DocumentId beside the converted document.
        /// </summary>
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(SourceDatabaseReader sourceDatabaseReader
            , MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            return sourceDatabaseReader.ReadAllTagSourceInstanceDocuments(cancellationToken)
                .SelectIf(sourceDatabaseReader, migrationInfo, cancellationToken)
                .Select(c => new Tuple<int, TagSourceInstanceDocument>(c.DocumentId, c.ToTagSourceInstanceDocument()))
                .ToArray();
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(SourceDatabaseReader sourceDatabaseReader,
            Dictionary<int, int> migratedTagSourceInstanceIdMap, CancellationToken cancellationToken)
        {
            // Materialized once so every map entry below searches this array instead of re-reading
            // the source. Each search is linear, and when instance ids repeat, only the first
            // cache document is used.
            var tagSourceInstanceCacheDocuments = sourceDatabaseReader.ReadAllTagSourceInstanceCacheDocuments(cancellationToken)
                .ToArray();
            
            // At most one result per map entry. When no cache document matches, FirstOrDefault
            // gives null. The extension method, being static, still runs on null and returns null,
            // which Where then removes.
            return migratedTagSourceInstanceIdMap
                .Select(c => tagSourceInstanceCacheDocuments
                    .FirstOrDefault(p => p.TagSourceInstanceId == c.Key)
                    .ToTagCombinationListDto(c.Value))
                .Where(c => c != null)
                .ToArray();
        }

        /// <summary>
        /// Runs lazily, so the provider helpers, including reads from the source database, execute
        /// only as the result is enumerated.
        /// </summary>
        private static IEnumerable<SourceTagSourceInstanceDocument> SelectIf(this IEnumerable<SourceTagSourceInstanceDocument> documents
            , SourceDatabaseReader sourceDatabaseReader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            foreach (var item in documents)
            {
                SourceTagSourceInstanceDocument selectedItem;
                // Server tags instances are kept only if their API version matches the migration's;
                // invoicing plugin instances get their stored sync records; every other provider
                // passes through unchanged.
                if (item.ServiceProviderId == MigrateConstants.ServerTagsKey)
                {
                    selectedItem = ServerTags.ServerTagsHelper.MigrateDocument(item, migrationInfo);
                }
                else if (item.ServiceProviderId == MigrateConstants.FreshBooksKey)
                {
                    selectedItem = FreshBooks.FreshBooksHelper.MigrateDocument(item, sourceDatabaseReader, cancellationToken);
                }
                else
                {
                    selectedItem = item;
                }

                // A helper returning null means the document is not migrated, so it is skipped
                // rather than yielded.
                if (selectedItem == null)
                {
                    continue;
                }
                yield return selectedItem;
            }
        }

        private static TagSourceInstanceDocument ToTagSourceInstanceDocument(this SourceTagSourceInstanceDocument sourceTagSourceInstanceDocument)
        {
            // Null SerializedSettings is replaced by an empty string before it is deserialized
            // into an ExpandoObject with the dynamic converter.
            return new TagSourceInstanceDocument
            {
                ServiceProviderId = sourceTagSourceInstanceDocument.ServiceProviderId,
                Name = sourceTagSourceInstanceDocument.Name,
                StartingTags = sourceTagSourceInstanceDocument.StartingTags,
                IsApprovedTagSource = sourceTagSourceInstanceDocument.IsApprovedTagSource,
                Settings = JsonConvert.DeserializeObject<ExpandoObject>(sourceTagSourceInstanceDocument.SerializedSettings ?? string.Empty, DynamicConverter.CreateConverter())
            };
        }

        private static TagCombinationListDto ToTagCombinationListDto(this SourceTagSourceInstanceCacheDocument sourceTagSourceInstanceCacheDocument
            , int id)
        {
            // The caller passes the FirstOrDefault result straight in, so null must be tolerated
            // and passed back for filtering.
            if (sourceTagSourceInstanceCacheDocument == null)
            {
                return null;
            }

            // id is the map's value, not the source TagSourceInstanceId used for the lookup.
            var newTagCombinationListDto = new TagCombinationListDto
            {
                TagCombinationInstanceId = id
            };
            // Each cached entry becomes one TagCombinationDto carrying its tags and notes in the
            // same order.
            newTagCombinationListDto.TagCombination = sourceTagSourceInstanceCacheDocument.Tags
                .Select(p => new TagCombinationDto(p.Tags, p.Notes))
                .ToArray();
            newTagCombinationListDto.TagCombinationInstanceState = sourceTagSourceInstanceCacheDocument
                .ConvertTagCombinationListState();

            return newTagCombinationListDto;
        }
    }
}
