/*
 * Supplies the Rx current-thread scheduler, which queues work on the calling thread.
 */
using System.Reactive.Concurrency;

namespace Torvilix.Connectivity.Common.Threading
{
    public class CurrentThreadSchedulerProvider : ISchedulerProvider
    {
        public IScheduler Scheduler => CurrentThreadScheduler.Instance;
    }
}
