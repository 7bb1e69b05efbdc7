/*
 * Extension methods around UTCTime: conversions from DateTime and DateTimeOffset, truncation to
 * minute, quarter hour, hour or local day start, end of day, adding units, Unix millisecond
 * conversion, and inclusive range tests. The methods on nullable UTCTime return null for null
 * input, so chained calls pass null through. Minute, quarter and hour truncation rebuild the value
 * from the fields of its stored DateTimeOffset with a zero offset. Day start and end of day first
 * convert into the given time zone and rebuild the value there.
 */
using System;

namespace Torvilix.Connectivity.Common.Timing
{
    public static class UTCTimeExtensions
    {
        public static UTCTime ToUTC(this DateTimeOffset time) => UTCTime.FromDateTimeOffset(time);
        
        public static UTCTime? ToUTC(this DateTimeOffset? time) => UTCTime.FromDateTimeOffset(time);

        public static UTCTime ToUtc(this DateTime dt) => UTCTime.FromDateTime(dt);

        public static UTCTime? ToUtc(this DateTime? dt) => UTCTime.FromDateTime(dt);

        /// <summary>
        /// Truncate the passed time at the minute level. e.g 10:05:36 -> 10:05:00
        /// </summary>
        public static UTCTime? TruncateToMinute(this UTCTime? time)
        {
            if (time is null)
                return default;
            
            DateTimeOffset t = time!.ToDateTimeOffset();
            // Seconds and everything below them are dropped, e.g. 10:05:36.250 becomes 10:05:00.
            return new UTCTime(new DateTimeOffset(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0, TimeSpan.Zero));
        }

        /// <summary>
        /// Truncate the passed time at the quarter level. e.g 10:05:36 -> 10:00:00
        /// </summary>
        public static UTCTime? TruncateToQuarter(this UTCTime? time)
        {
            if (time is null)
                return default;

            DateTimeOffset t = time!.ToDateTimeOffset();
            // Rounds the minute down to a multiple of 15: minute 44 gives 44 - 44 % 15 = 44 - 14 =
            // 30, so 10:44:36 becomes 10:30:00.
            return new UTCTime(new DateTimeOffset(t.Year, t.Month, t.Day, t.Hour, t.Minute - t.Minute % 15, 0, TimeSpan.Zero));
        }

        /// <summary>
        /// Truncate the passed time at the hour level. e.g 10:05:36 -> 10:00:00
        /// </summary>
        public static UTCTime? TruncateToHour(this UTCTime? time)
        {
            if (time is null)
                return default;

            DateTimeOffset t = time!.ToDateTimeOffset();
            return new UTCTime(new DateTimeOffset(t.Year, t.Month, t.Day, t.Hour,  0, 0, TimeSpan.Zero));
        }

        public static UTCTime? TruncateToDayStart(this UTCTime? time, TimeZoneInfo targetTimeZone)
        {
            if (time is null)
                return default;

            // Convert to the target time zone so that the day start is taken in local time.
            DateTimeOffset localTime = time.ToDateTimeOffset(targetTimeZone);
            // The offset is the one in force at local midnight of that date. Example: 23:30 UTC in
            // a +02:00 zone is 01:30 local on the next day, so the result is 00:00+02:00 on that
            // day, which is 22:00 UTC of the original day.
            return UTCTime.FromDateTimeOffset(new DateTimeOffset(localTime.Year, localTime.Month, localTime.Day, 0, 0, 0, targetTimeZone.GetUtcOffset(localTime.Date)));
        }

        public static UTCTime? ToEndOfDay(this UTCTime? time, TimeZoneInfo targetTimeZone, bool milliseconds = false, bool microseconds = false)
        {
            if (time is null)
                return default;

            DateTimeOffset t = time.ToDateTimeOffset(targetTimeZone);
            // Builds 23:59:59 local, with .999 ms and .999 µs only when the flags are set, using
            // the offset in force at 23:59:59 of that local date, so a day whose offset changes
            // during it gets its closing offset.
            return UTCTime.FromDateTimeOffset(new DateTimeOffset(t.Year, t.Month, t.Day, 23, 59, 59, milliseconds ? 999 : 0, microseconds ? 999 : 0, targetTimeZone.GetUtcOffset(t.Date.AddDays(1).AddSeconds(-1))));
        }
        
        public static UTCTime? AddDays(this UTCTime? time, int days)
        {
            if (time is null)
                return default;

            return new UTCTime(time.ToDateTimeOffset().AddDays(days));
        }        
        
        public static UTCTime? AddHours(this UTCTime? time, int hours)
        {
            if (time is null)
                return default;

            return new UTCTime(time.ToDateTimeOffset().AddHours(hours));
        }        
        
        public static UTCTime? AddMinutes(this UTCTime? time, int minutes)
        {
            if (time is null)
                return default;

            return new UTCTime(time.ToDateTimeOffset().AddMinutes(minutes));
        }
        
        public static UTCTime? AddSeconds(this UTCTime? time, int seconds)
        {
            if (time is null)
                return default;

            return new UTCTime(time.ToDateTimeOffset().AddSeconds(seconds));
        }

        public static long ToUnixTimeStamp(this UTCTime? time)
        {
            // Null maps to 0, which is also the value for the epoch instant itself.
            return time?.ToDateTimeOffset().ToUnixTimeMilliseconds() ?? 0;
        }

        /// <summary>
        /// Converts a Unix timestamp in milliseconds into a UTCTime object representing the corresponding DateTime in UTC.
        /// </summary>
        /// <param name="unixTimeMs">The Unix timestamp value representing milliseconds since January 1, 1970 (00:00:00 UTC).</param>
        /// <returns>A UTCTime object representing the DateTime in UTC corresponding to the provided Unix timestamp.</returns>
        public static UTCTime ToUTCTime(this long unixTimeMs)
        {
            // FromUnixTimeMilliseconds throws ArgumentOutOfRangeException outside the
            // DateTimeOffset range; negative values give times before the epoch.
            var utcDateTime = DateTimeOffset.FromUnixTimeMilliseconds(unixTimeMs).UtcDateTime;
            return UTCTime.FromDateTime(utcDateTime);
        }

        public static long TimeSpanToUnixLong(this TimeSpan timeSpan)
        {
            // Convert.ToInt64 rounds fractional milliseconds to the nearest integer, with ties
            // going to even, e.g. 1.5 ms gives 2 and 2.5 ms also gives 2.
            return Convert.ToInt64(timeSpan.TotalMilliseconds);
        }

        public static bool IsBetween(this UTCTime dt, UTCTime start, UTCTime end)
        {
            // Both bounds are inclusive; when start is later than end, no value of dt can satisfy
            // both tests, so the result is false.
            return dt <= end && dt >= start;
        }

        public static bool OverlapsRange(this UTCTime start, UTCTime end, UTCTime rangeStart, UTCTime rangeEnd)
        {
            // Ranges that only touch at an end point count as overlapping, e.g. a range ending at
            // 10:00 and one starting at 10:00.
            return start <= rangeEnd && end >= rangeStart;
        }
    }
}
