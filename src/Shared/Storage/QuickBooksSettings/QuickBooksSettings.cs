using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// The export settings as they were stored, property by property.
    /// </summary>
    public class QuickBooksSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }

    /// <summary>
    /// One settings document, kept under a fixed key.
    /// </summary>
    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            _documentDatabase.Configure(DocumentConfiguration.Create<QuickBooksSettings>()
                .MapTo(keyFunction: x => nameof(QuickBooksSettings), toKey: x => x));
        }

        public Task Write(QuickBooksSettings settings, CancellationToken cancellationToken)
        {
            return _documentDatabase.UpdateAsync(settings, cancellationToken);
        }
    }
}
