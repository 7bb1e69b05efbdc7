/*
 * Supplies the Rx default scheduler for running work asynchronously.
 */
using System.Reactive.Concurrency;

namespace Torvilix.Connectivity.Common.Threading
{
    public class DefaultSchedulerProvider : ISchedulerProvider
    {
        public IScheduler Scheduler => DefaultScheduler.Instance;
    }
}
