using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Conversions of column values; null and DBNull both count as NULL.
    /// </summary>
    public static class SourceValueExtensions
    {
        public static object[] AsValues(this object[] row) => row.Select(v => IsNull(v) ? null : v).ToArray();

        public static int? AsInt(this object value) => IsNull(value) ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);

        public static string AsStringOrNull(this object value) => IsNull(value) ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

        public static int ToInt(this object value) => Convert.ToInt32(value, CultureInfo.InvariantCulture);

        public static int? ToNullableInt(this object value) => value.AsInt();

        public static long ToLong(this object value) => Convert.ToInt64(value, CultureInfo.InvariantCulture);

        public static long? ToNullableLong(this object value) => IsNull(value) ? (long?)null : value.ToLong();

        /// <summary>
        /// A stored UTC time as local time.
        /// </summary>
        public static DateTime ToLocalDateTime(this object value) =>
            DateTime.SpecifyKind(Convert.ToDateTime(value, CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// An enum stored by its name.
        /// </summary>
        public static T FromDbString<T>(this object value) where T : struct => (T)Enum.Parse(typeof(T), Convert.ToString(value, CultureInfo.InvariantCulture));

        public static Guid? ToGuidNullable(this object value) => IsNull(value) ? (Guid?)null : value as Guid? ?? Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));

        private static bool IsNull(object value) => value == null || value == DBNull.Value;
    }

    public static class TimeUtil
    {
        /// <summary>
        /// UTC ticks as local time.
        /// </summary>
        public static DateTime ConvertUtcToLocal(long utcTicks) => new DateTime(utcTicks, DateTimeKind.Utc).ToLocalTime();
    }

    public sealed class GroupingSelectors
    {
        public static readonly GroupingSelectors Instance = new GroupingSelectors();

        /// <summary>
        /// A name ready to stand inside a quoted SQL literal: quotes are doubled.
        /// </summary>
        public string NormalizeText(string text) => text?.Replace("'", "''");
    }

    public static class JsonSettingsProvider
    {
        /// <summary>
        /// The settings the stored JSON documents are read with.
        /// </summary>
        public static JsonSerializerSettings GetSettings() => new JsonSerializerSettings();
    }
}
