/*
 * Collects disposables from any thread under a lock and disposes all of them together, outside the
 * lock, when it is itself disposed.
 */
namespace Torvilix.Connectivity.Common.Helpers
{
    public sealed class SubscriptionManager : IDisposable
    {
        private readonly List<IDisposable> _subscriptions = new();

        public void AddSubscriptions(params IDisposable[] subscriptions) => AddSubscriptions(subscriptions.AsEnumerable());

        public void AddSubscriptions(IEnumerable<IDisposable> subscriptions)
        {
            lock (_subscriptions)
                _subscriptions.AddRange(subscriptions);
        }

        public void Dispose()
        {
            IDisposable[] subscriptions;
            lock (_subscriptions)
            {
                // Taking a snapshot and then clearing means a repeated Dispose finds nothing, and
                // items added later wait for the next Dispose.
                subscriptions = _subscriptions.ToArray();
                _subscriptions.Clear();
            }

            foreach (var subscription in subscriptions)
                subscription.Dispose();
        }
    }
}
