using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    /// <summary>
    /// The export settings, kept property by property as they were stored.
    /// </summary>
    public class SourceQuickBooksExportSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }
}
