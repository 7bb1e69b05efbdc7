/*
 * Supplies the Rx scheduler that starts a new thread for scheduled work.
 */
using System.Reactive.Concurrency;

namespace Torvilix.Connectivity.Common.Threading
{
    public class NewThreadSchedulerProvider : ISchedulerProvider
    {
        public IScheduler Scheduler => NewThreadScheduler.Default;
    }
}
