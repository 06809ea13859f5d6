/*
 * Provides static helpers and extension methods for comparing, formatting, parsing and slicing
 * dates and times. One shared ISO 8601 pattern drives both the string output of the ToSqlString
 * and FormatIso8601 methods and the first, exact parse attempt on the JSON parse methods, so text
 * these helpers write reads back through that exact match. The remaining methods clip intervals to
 * one calendar day, list days in a range, and find the start of a week, month or year; none of
 * them keep any state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public static class DateTimeHelper
    {
        public static DateTime GetMinTime(DateTime time1, DateTime time2)
        {
            return time1 < time2 ? time1 : time2;
        }

        public static DateTime GetMaxTime(DateTime time1, DateTime time2)
        {
            return time1 > time2 ? time1 : time2;
        }

        /// <summary>
        /// The offset is the local time minus the UTC time, so local 10:00 with UTC 08:00 gives
        /// +02:00; the DateTimeOffset constructor throws if that difference is not whole minutes or
        /// lies outside ±14 hours.
        /// </summary>
        public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime)
        {
            return new DateTimeOffset(localTime, localTime - utcTime);
        }

        /// <summary>
        /// FFFFFFF drops trailing zero fractions, and K writes the offset, Z for UTC, or nothing
        /// for an unspecified DateTime.
        /// </summary>
        private const string IsoTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

        public static string FormatIso8601(this DateTimeOffset time)
        {
            return time.ToString(IsoTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string ToSqlString(this DateTime time)
        {
            return ((DateTime?)time).ToSqlString();
        }

        /// <summary>
        /// A null value throws rather than yielding an empty string.
        /// </summary>
        public static string ToSqlString(this DateTime? time)
        {
            if (!time.HasValue)
                throw new ArgumentNullException(nameof(time));

            return time.Value.ToString(IsoTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string ToSqlString(this DateTimeOffset time)
        {
            return ((DateTimeOffset?)time).ToSqlString();
        }

        public static string ToSqlString(this DateTimeOffset? time)
        {
            if (!time.HasValue)
                throw new ArgumentNullException(nameof(time));

            return time.Value.ToString(IsoTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// RoundtripKind keeps the UTC, local or unspecified kind the text implies; text that
        /// misses the exact pattern falls back to a general invariant parse, which throws if that
        /// fails too.
        /// </summary>
        public static DateTime ParseJsonDateTime(this string time)
        {
            if (DateTime.TryParseExact(time, IsoTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime result))
                return result;

            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public static DateTimeOffset ParseJsonDateTimeOffset(this string time)
        {
            if (DateTimeOffset.TryParseExact(time, IsoTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTimeOffset result))
                return result;

            return DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Clips the interval to the calendar day of the date: for 5 March, a span from 4 March
        /// 22:00 to 5 March 03:00 gives 3 hours; a span missing that day gives a negative result.
        /// </summary>
        public static TimeSpan GetDateDuration(this DateTime date, DateTime startTime, DateTime endTime)
        {
            var minTime = date.Date;
            var maxTime = minTime.AddDays(1);
            var startDuration = GetMaxTime(minTime, startTime);
            var endDuration = GetMinTime(maxTime, endTime);
            return endDuration - startDuration;
        }

        /// <summary>
        /// Both ends are inclusive, and only their date parts count; a null day filter yields every
        /// day, while an empty array yields none. Dates are produced lazily.
        /// </summary>
        public static IEnumerable<DateTime> GetDatesBetween(DateTime start, DateTime end, DayOfWeek[] daysOfWeek)
        {
            var endDate = end.Date;
            for (var date = start.Date; date <= endDate; date = date.AddDays(1))
            {
                if (daysOfWeek != null && !daysOfWeek.Contains(date.DayOfWeek))
                    continue;

                yield return date;
            }
        }

        public static DateTime GetWeekFirstDate(this DateTime date, DayOfWeek firstDayOfWeek)
        {
            var currentDayOfTheWeek = date.DayOfWeek;
            if (firstDayOfWeek != currentDayOfTheWeek)
            {
                // Wednesday with a Monday start steps back 3-1=2 days; Wednesday with a Saturday
                // start steps back 7-(6-3)=4 days.
                var dayNumber = firstDayOfWeek < currentDayOfTheWeek
                    ? (int)date.DayOfWeek - (int)firstDayOfWeek
                    : 7 - ((int)firstDayOfWeek - (int)date.DayOfWeek);

                return date.AddDays(-dayNumber).Date;
            }

            return date.Date;
        }

        public static DateTime GetMonthFirstDate(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        /// <summary>
        /// The new DateTime has an unspecified kind, so the implicit conversion gives it the local
        /// zone's offset, not the input's.
        /// </summary>
        public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime GetYearFirstDate(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }
    }
}
