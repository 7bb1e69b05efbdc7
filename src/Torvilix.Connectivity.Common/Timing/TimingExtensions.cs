/*
 * Reduces time values to millisecond or day precision.
 */
namespace Torvilix.Connectivity.Common.Timing
{
    public static class TimingExtensions
    {
        /// <summary>
        /// Subtracts Ticks % 10000, which truncates: ticks ending in 1234567 lose 4567.
        /// </summary>
        public static DateTimeOffset TruncateToMilliseconds(this DateTimeOffset value) =>
            value.AddTicks(-(value.Ticks % TimeSpan.TicksPerMillisecond));

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 ms gives 2.
        /// </summary>
        public static TimeSpan RoundToMilliseconds(this TimeSpan value) =>
            TimeSpan.FromMilliseconds(Math.Round(value.TotalMilliseconds));

        public static DateTime TruncateToDayStart(this DateTime value) => value.Date;
    }
}
