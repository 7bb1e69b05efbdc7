using System;
using Torvilix.ToolChain;

namespace Torvilix.Connectivity.Common.Timing
{
    /// <summary>
    /// Replacing Now changes the time for every caller in the process, since the field is static.
    /// </summary>
    public static class UTCTimeProvider
    {
        /// <summary>
        /// Provider for the current UTC time.
        /// This provider is available as a global variable to enable
        /// unit tests to set a known time.
        /// </summary>
        public static Func<UTCTime> Now = () => UTCTime.Now;
    }
}
