
namespace Torvilix.Connectivity.Common.Timing
{
    /// <summary>
    /// This interface should be used only to call static DateTime.Now for testability.
    /// This cannot be used for simple wrapper.
    /// This honours the rule that core business DateTime logic cannot be inside the core but outside of it.
    /// It can break if not being used correctly.
    /// </summary>
    public interface IDateTimeProvider
    {
        UTCTime Now { get; }
    }
}
