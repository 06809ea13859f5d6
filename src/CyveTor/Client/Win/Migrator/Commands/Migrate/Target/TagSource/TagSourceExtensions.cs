using System;
using System.Dynamic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class DynamicConverter
    {
        /// <summary>
        /// Reads JSON objects as ExpandoObject.
        /// </summary>
        public static JsonConverter CreateConverter()
        {
            return new ExpandoObjectConverter();
        }
    }

    public static class TagSourceExtensions
    {
        /// <summary>
        /// The document's settings JSON read as settingsType.
        /// </summary>
        public static object GetSettingsDto(this SourceTagSourceInstanceDocument document, Type settingsType)
        {
            return JsonConvert.DeserializeObject(document.SerializedSettings, settingsType);
        }

        public static void UpdateSettings(this SourceTagSourceInstanceDocument document, ExpandoObject settings)
        {
            document.SerializedSettings = JsonConvert.SerializeObject(settings);
        }

        /// <summary>
        /// The state of a migrated list is the old cache's timestamp.
        /// </summary>
        public static string ConvertTagCombinationListState(this SourceTagSourceInstanceCacheDocument document)
        {
            return document.Timestamp;
        }

        /// <summary>
        /// Copies the value's public properties into a new ExpandoObject through JSON.
        /// </summary>
        public static ExpandoObject ToDynamicObject(this object value)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(JsonConvert.SerializeObject(value), DynamicConverter.CreateConverter());
        }
    }
}
