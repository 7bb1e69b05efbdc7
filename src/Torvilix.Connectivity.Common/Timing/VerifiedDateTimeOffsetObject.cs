/*
 * Base for value objects that wrap a single DateTimeOffset, which the subclass must accept before
 * construction completes. The constructor calls the abstract IsValid and throws ArgumentException,
 * including the subclass's reason when it gives one, so no instance holds a rejected value.
 * Equality, hashing, ordering and ToString all work on the wrapped value. Conversions return the
 * value unchanged or converted into a time zone.
 */
using System;
using Torvilix.ToolChain.ValueObjects;

namespace Torvilix.Connectivity.Common.Timing
{
    /// <summary>
    /// Base class for DateTimeOffset value objects like utc times.
    ///
    /// Corresponds to a value type in DDD.
    /// Maintains a valid state when built.
    /// </summary>
    public abstract class VerifiedDateTimeOffsetObject<TValueObject> : ValueObject<TValueObject>, IComparable<TValueObject>
        where TValueObject: VerifiedDateTimeOffsetObject<TValueObject>

    {
        protected readonly DateTimeOffset Value;
        /// <summary>
        /// IsValid runs before the derived constructor body, so an override must not rely on fields
        /// that the subclass sets.
        /// </summary>
        protected VerifiedDateTimeOffsetObject(DateTimeOffset value)
        {
            if (!IsValid(value, out string? optionalExceptionText))
                throw optionalExceptionText is null
                    ? new ArgumentException($"{value} is invalid", nameof(value))
                    : new ArgumentException($"{value} is invalid: {optionalExceptionText}", nameof(value));

            Value = value;
        }

        public static implicit operator DateTimeOffset(VerifiedDateTimeOffsetObject<TValueObject> valueObject) =>
            valueObject.Value;

        /// <summary>
        /// ConvertTime keeps the same instant and changes only the offset, so comparisons on the
        /// result match the original.
        /// </summary>
        public DateTimeOffset ToDateTimeOffset(TimeZoneInfo? timeZone = default)
        {
            if (timeZone is null)
                return Value;

            return TimeZoneInfo.ConvertTime(Value, timeZone);
        }
        
        /// <summary>
        /// Without a zone the result is the UTC clock time; with a zone it is the wall-clock time
        /// in that zone.
        /// </summary>
        public DateTime ToDateTime(TimeZoneInfo? timeZone = default)
        {
            if (timeZone is null)
                return Value.UtcDateTime;

            return TimeZoneInfo.ConvertTimeFromUtc(Value.UtcDateTime, timeZone);
        }

        public string ToFormatString(string format = "O") => Value.ToString(format);

        protected override bool EqualsCore(TValueObject? other)
        {
            if (other == null)
            {
                return false;
            }

            // DateTimeOffset equality compares instants, so 10:00+00:00 equals 12:00+02:00; its
            // hash code also uses the instant, which keeps hashing consistent with this.
            return other.Value == Value;
        }

        protected abstract bool IsValid(DateTimeOffset value, out string? optionalExceptionText);

        protected override int GetHashCodeCore()
        {
            return Value.GetHashCode();
        }

        public int CompareTo(TValueObject? other)
        {
            if (other != null)
            {
                return Value.CompareTo(other.Value);
            }
            // A null other sorts before every instance.
            return 1;
        }

        public override string ToString()
        {
            return Value.ToString("O");
        }
    }
}
