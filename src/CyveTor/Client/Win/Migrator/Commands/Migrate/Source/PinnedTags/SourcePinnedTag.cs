using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// One pinned tag, kept property by property as it was stored.
    /// </summary>
    public class SourcePinnedTag
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }

    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] PinnedTags { get; set; }
    }
}
