/*
 * Wraps a DateTimeOffset that must carry a zero offset. The constructor rejects null through
 * CheckForNull before the base type gets the value, and IsValid accepts only a zero offset. The
 * factories and parsers call ToUniversalTime first, so their results pass that check. The
 * arithmetic and comparison operators work on the instant from ToDateTimeOffset.
 */
using System;
using Torvilix.ToolChain;
using Torvilix.ToolChain.ValueObjects;

namespace Torvilix.Connectivity.Common.Timing
{
    /// <summary>
    /// A datetime offset wrapper for storing utc time. Maintains a valid state when built.
    /// </summary>
    public class UTCTime : VerifiedDateTimeOffsetObject<UTCTime>
    {
        private const string DateTimeNullException = "UTCTime cannot be null";
        private const string WrongTimeZoneException = "Provided time was not UTC";

        /// <summary>
        /// CheckForNull runs as the base constructor argument, so a null input throws
        /// ArgumentNullException before the base type sees anything.
        /// </summary>
        public UTCTime(DateTimeOffset? value) : base(CheckForNull(value))
        {
        }

        public static UTCTime Now => new(DateTimeOffset.UtcNow);
        public static UTCTime MinValue => new(new DateTimeOffset(DateTime.MinValue, TimeSpan.Zero));
        public static UTCTime MaxValue => new(new DateTimeOffset(DateTime.MaxValue, TimeSpan.Zero));

        /// <summary>
        /// These components come from a zero-offset value, so they are UTC components.
        /// </summary>
        public DayOfWeek DayOfWeek => Value.DayOfWeek;
        public int DayOfYear => Value.DayOfYear;
        public int Year => Value.Year;
        public int Month => Value.Month;
        public int Hour => Value.Hour;
        public int Minute => Value.Minute;
        public int Second => Value.Second;

        /// <summary>
        /// A string with an offset keeps its instant, so 14:00+02:00 becomes 12:00 UTC. A string
        /// without an offset is read as local machine time by DateTimeOffset.TryParse.
        /// </summary>
        public static bool TryParse(string? value, IFormatProvider formatProvider, out UTCTime? utcTime)
        {
            if (DateTimeOffset.TryParse(value, formatProvider, out DateTimeOffset dt))
            {
                // DateTimeOffset seems to convert to the local time zone info, if offset is 0 (Zulu) for example
                utcTime = FromDateTimeOffset(dt);
                return true;
            }

            // On failure the out value is null and the method returns false.
            utcTime = default;
            return false;
        }

        public UTCTime StartOfDay()
        {
            // A DateTime of kind Utc converts to a DateTimeOffset with zero offset, so this passes
            // validation. The time of day and fractional seconds are dropped.
            return new UTCTime(new DateTime(Value.Year, Value.Month, Value.Day, 0, 0, 0, DateTimeKind.Utc));
        }

        /// <summary>
        /// Reads the text as wall-clock time, then asks the given zone for its offset at that time.
        /// For example, 10:00 in a zone at +01:00 becomes 09:00 UTC.
        /// </summary>
        public static bool TryParse(string? value, TimeZoneInfo timeZoneInfo, IFormatProvider formatProvider, out UTCTime? utcTime)
        {
            if (DateTime.TryParse(value, formatProvider, out DateTime dt))
            {
                var offset = timeZoneInfo.GetUtcOffset(dt);
                utcTime = FromDateTimeOffset(new DateTimeOffset(dt, offset));
                return true;
            }

            utcTime = default;
            return false;
        }

        /// <summary>
        /// Parses an ISO8601 timestamp (Zulu format!) into a UTCTime object 
        /// </summary>
        public static UTCTime Parse(string value)
        {
            // Unlike TryParse, a malformed string makes DateTimeOffset.Parse throw
            // FormatException.
            var parsedDateTime = DateTimeOffset.Parse(value, DateTimeInfoConstants.SwissInfo);

            // DateTimeOffset seems to convert to the local time zone info if offset is 0 (Zulu) for example
            return FromDateTimeOffset(parsedDateTime);
        }

        public static implicit operator string(UTCTime utcTime)
        {
            return utcTime.ToFormatString();
        }

        public static UTCTime? FromDateTime(DateTime? dateTime)
        {
            // A null input gives null; otherwise the non-nullable overload is used.
            if (dateTime.HasValue) return FromDateTime(dateTime.Value);

            return null;
        }

        public static UTCTime FromDateTime(DateTime dateTime)
        {
            // ToUniversalTime treats an Unspecified kind as local time. The result has kind Utc,
            // which the DateTimeOffset constructor requires for a zero offset.
            return new UTCTime(new DateTimeOffset(dateTime.ToUniversalTime(), TimeSpan.Zero));
        }

        public static UTCTime FromDateTimeOffset(DateTimeOffset dateTimeOffset)
        {
            return new UTCTime(dateTimeOffset.ToUniversalTime());
        }

        public static UTCTime? FromDateTimeOffset(DateTimeOffset? dateTimeOffset)
        {
            return dateTimeOffset.HasValue
                ? new UTCTime(dateTimeOffset.Value.ToUniversalTime())
                : null;
        }

        public static UTCTime operator -(UTCTime one, TimeSpan two)
        {
            // The result keeps a zero offset. Going past the DateTimeOffset range throws
            // ArgumentOutOfRangeException.
            return new UTCTime(one.ToDateTimeOffset() - two);
        }

        public static UTCTime operator +(UTCTime one, TimeSpan two)
        {
            return new UTCTime(one.ToDateTimeOffset() + two);
        }

        public static TimeSpan operator -(UTCTime one, UTCTime two)
        {
            // The result is positive when one is later than two.
            return one.ToDateTimeOffset() - two.ToDateTimeOffset();
        }

        /// <summary>
        /// Null sorts before any value, so null &lt; x is true and null &lt; null is false.
        /// </summary>
        public static bool operator <(UTCTime? one, UTCTime? two)
            => one is null ? two is not null : two is not null && one.ToDateTimeOffset() < two.ToDateTimeOffset();

        /// <summary>
        /// A non-null value is greater than null. Null is never greater than anything.
        /// </summary>
        public static bool operator >(UTCTime? one, UTCTime? two)
            => one is not null && two is null || one is not null && one.ToDateTimeOffset() > two!.ToDateTimeOffset();

        /// <summary>
        /// Returns false whenever one is null, including when both are null.
        /// </summary>
        public static bool operator >=(UTCTime? one, UTCTime? two)
            => one is not null && (two is null || one.ToDateTimeOffset() >= two.ToDateTimeOffset());

        /// <summary>
        /// null &lt;= x is true for non-null x, but null &lt;= null is false.
        /// </summary>
        public static bool operator <=(UTCTime? one, UTCTime? two)
            => one is null ? two is not null : two is not null && one.ToDateTimeOffset() <= two.ToDateTimeOffset();
        
        /// <summary>
        /// Mixed comparisons compare instants, so the offset of the DateTimeOffset side does not
        /// matter.
        /// </summary>
        public static bool operator <(UTCTime one, DateTimeOffset two)
            => one.ToDateTimeOffset() < two;
        
        public static bool operator >(UTCTime one, DateTimeOffset two)
            => one.ToDateTimeOffset() > two;
        
        public static bool operator <(DateTimeOffset one, UTCTime two)
            => one < two.ToDateTimeOffset();
        
        public static bool operator >(DateTimeOffset one, UTCTime two)
            => one > two.ToDateTimeOffset();

        public static UTCTime Min(UTCTime t1, UTCTime t2)
        {
            // On equal instants t2 is returned.
            return t1 < t2
                ? t1
                : t2;
        }

        protected override bool IsValid(DateTimeOffset value, out string? optionalExceptionText)
        {
            var offset = value.Offset;

            // For an offset of -05:30 the sign is "-" and the absolute hours and minutes give the
            // message suffix "difference: -05:30".
            if (offset.Ticks != 0)
            {
                var sign = Math.Sign(offset.TotalSeconds) == -1 ? "-" : string.Empty;
                optionalExceptionText
                    = $"{WrongTimeZoneException}, difference: {sign}{Math.Abs(offset.Hours):00}:{Math.Abs(offset.Minutes):00}";
                return false;
            }

            // A zero offset yields empty message text and passes.
            optionalExceptionText = string.Empty;
            return true;
        }

        private static DateTimeOffset CheckForNull(DateTimeOffset? input)
        {
            if (input is null)
                throw new ArgumentNullException(DateTimeNullException);

            return input.Value!;
        }
    }
}
