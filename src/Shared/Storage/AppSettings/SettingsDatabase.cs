/*
 * Saves a settings object as a single document in the document database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.AppSettings
{
    /// <summary>
    /// The settings are one document: their values by name, under a fixed key.
    /// </summary>
    public class SettingsDatabase
    {
        private const string SettingsKey = "Settings";

        private readonly DocumentDatabase _documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Every dictionary maps to the fixed key, so each Write replaces the same stored
            // document instead of adding another. The configuration is registered for the type
            // Dictionary<string, object>, which ties that type to this collection in the shared
            // DocumentDatabase.
            _documentDatabase.Configure(DocumentConfiguration.Create<Dictionary<string, object>>()
                .Name(SettingsKey)
                .MapTo(keyFunction: x => SettingsKey, toKey: x => x));
        }

        public Task Write(DynamicSettings settings, CancellationToken cancellationToken)
        {
            // Values is copied into a new Dictionary<string, object> so the call matches the
            // configured type; UpdateAsync creates the document on the first write.
            return _documentDatabase.UpdateAsync(settings.Values.ToDictionary(x => x.Key, x => x.Value), cancellationToken);
        }
    }
}
