using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// Old settings of an invoicing-service tag source.
    /// </summary>
    public class SourceFreshBooksTagSourceSettings
    {
        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get; set; }
        public FreshBooksProjectDto[] ProjectModelItems { get; set; }
        public DateTime? LastWorkUpdateFrom { get; set; }
        public DateTime? LastWorkUpdateTo { get; set; }
        public bool EnableRounding { get; set; }
        public bool NeverRoundToZero { get; set; }
        public int RoundingPrecisionInMinutes { get; set; }
        public RoundingOption RoundingOption { get; set; }
        public FreshBooksSyncGroupOption GroupByOption { get; set; }
    }

    /// <summary>
    /// The service's sign-in, kept property by property as it was stored.
    /// </summary>
    public class FreshBooksOAuthCredentials
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }

    /// <summary>
    /// One project of the service, kept property by property as it was stored.
    /// </summary>
    public class FreshBooksProjectDto
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }
}
