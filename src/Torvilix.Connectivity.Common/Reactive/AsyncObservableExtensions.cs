/*
 * Rx helpers that run an async action for each element; Concat subscribes to each FromAsync only
 * after the previous one completes, so the actions run one at a time in source order.
 */
using System.Reactive;
using System.Reactive.Linq;

namespace Torvilix.Connectivity.Common.Reactive
{
    public static class AsyncObservableExtensions
    {
        public static IObservable<Unit> SelectAsync<T>(this IObservable<T> source, Func<T, Task> action) =>
            source.Select(x => Observable.FromAsync(() => action(x))).Concat();

        public static IObservable<T> DoAsync<T>(this IObservable<T> source, Func<T, Task> action) =>
            source.Select(x => Observable.FromAsync(async () =>
            {
                await action(x);
                return x;
            })).Concat();

        /// <summary>
        /// The Select with ! only narrows the type for the compiler.
        /// </summary>
        public static IObservable<T> WhereNotNull<T>(this IObservable<T?> source) where T : class =>
            source.Where(x => x is not null).Select(x => x!);
    }
}
