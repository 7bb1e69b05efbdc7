namespace Torvilix.Connectivity.Common.Constants
{
    /// <summary>
    /// Hangfire accepts queue names of lowercase letters, digits and underscores. Jobs already
    /// enqueued keep the old name.
    /// </summary>
    public static class HangfireConstants
    {
        /// <summary>
        /// Queue for statistic refill job in AOCbackend
        /// </summary>
        public const string StatisticQueue = "statistic_queue";

        /// <summary>
        /// Queue for all jobs otherwise related to AOCbackend
        /// </summary>
        public const string AocBackendQueue = "aocbackend_queue";

        /// <summary>
        /// Queue for all jobs related to ERPLight
        /// </summary>
        public const string ErpLightQueue = "erplight_queue";
    }
}
