using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    /// <summary>
    /// The recent searches setting, kept property by property as it was stored.
    /// </summary>
    public class SourceRecentSearches
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }
}
