/*
 * Holds one tag source instance's cached tags. The four-argument constructor takes a raw table
 * row, keeps its strings and deserializes AdditionalDataJson with Json.NET into Tags. The empty
 * constructor leaves Tags null.
 */
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceInstanceCacheDocument
    {
        public SourceTagSourceItem[] Tags { get; set; }

        public string Timestamp { get; set; }

        public int TagSourceInstanceId { get; set; }

        public SourceTagSourceInstanceCacheDocument()
        {
        }

        /// <summary>
        /// A row of the cache table: the instance id is parsed and AdditionalDataJson holds the tags.
        /// </summary>
        public SourceTagSourceInstanceCacheDocument(string Guid, string TagSourceInstanceId, string AdditionalDataJson, string AdditionalData2Json)
        {
            this.Guid = Guid;
            // A null or non-numeric id becomes 0, so "42" gives 42 and "abc" gives 0.
            this.TagSourceInstanceId = int.TryParse(TagSourceInstanceId, out var id) ? id : 0;
            this.AdditionalDataJson = AdditionalDataJson;
            this.AdditionalData2Json = AdditionalData2Json;
            // Missing JSON gives an empty array rather than null, and malformed JSON throws from
            // the deserializer. AdditionalData2Json is stored without parsing.
            Tags = AdditionalDataJson == null ? new SourceTagSourceItem[0] : JsonConvert.DeserializeObject<SourceTagSourceItem[]>(AdditionalDataJson);
        }

        public int Id { get; set; }

        public string Guid { get; set; }

        public string AdditionalDataJson { get; set; }

        public string AdditionalData2Json { get; set; }
    }
}
