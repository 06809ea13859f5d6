using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// The database settings values; a single document, always stored under DocumentKey.
    /// </summary>
    public class DatabaseSettingsDto
    {
        public const string DocumentKey = "DatabaseSettings";

        public IReadOnlyDictionary<string, string> Values { get; set; }
    }
}
