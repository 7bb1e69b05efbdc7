using System.Reactive.Concurrency;

namespace Torvilix.Connectivity.Common.Threading;

/// <summary>
/// Provide scheduler that is capable of handling thread properly as per RX (reactive programming) standards
/// </summary>
public interface ISchedulerProvider
{
    /// <summary>
    /// Dispatcher scheduler that has context of App ruuning thread and dispatch the request on appropriate thread.
    /// <remarks>Use this only for non-IO operation such as iterating list of elements</remarks>
    /// </summary>
    IScheduler Scheduler { get; }
}
