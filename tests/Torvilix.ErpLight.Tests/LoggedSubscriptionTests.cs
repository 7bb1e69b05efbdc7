/*
 * Checks SubscribeHandled: an exception thrown by the action for one element is logged at error
 * level, and the subscription keeps receiving the rest. ListLogger records only each entry's level
 * and exception, which is all the assertions need.
 */
using System.Reactive.Linq;
using Microsoft.Extensions.Logging;
using Torvilix.Connectivity.Common.Reactive;

namespace Torvilix.ErpLight.Tests;

public class LoggedSubscriptionTests
{
    [Fact]
    public void FailingActionIsLoggedAndSubscriptionGoesOn()
    {
        var logger = new ListLogger();
        var seen = new List<int>();
        var boom = new InvalidOperationException();
        // Range emits 1, 2, 3 synchronously, so seen is complete when the next line runs; 2 throws
        // and is not added.
        Observable.Range(1, 3).SubscribeHandled(x => { if (x == 2) throw boom; seen.Add(x); }, logger);
        Assert.Equal([1, 3], seen);
        Assert.Equal(boom, Assert.Single(logger.Entries, e => e.Level == LogLevel.Error).Error);
    }

    private class ListLogger : ILogger
    {
        public List<(LogLevel Level, Exception? Error)> Entries { get; } = [];
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            Entries.Add((logLevel, exception));
    }
}
