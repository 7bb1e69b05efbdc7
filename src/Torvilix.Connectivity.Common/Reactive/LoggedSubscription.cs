/*
 * Extension methods that subscribe to an observable and send its error and completion
 * notifications to a logger, at error and debug level. The Handled variants also wrap each element
 * callback in a try/catch, so an exception from the action is logged and the observer keeps taking
 * later elements. The Logged variants pass the action through unwrapped. Overloads taking an
 * origin string put it in every message so log lines from different subscriptions can be told
 * apart.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Torvilix.Connectivity.Common.Reactive
{
    public static class LoggedSubscription
    {
        public static IDisposable SubscribeHandled<T>(this IObservable<T> source, Action<T> action, ILogger logger)
        {
            return source.Subscribe(x =>
                {
                    // Catching inside the element callback means a failing action loses only that
                    // element; the exception does not escape to the source that called OnNext.
                    try
                    {
                        action(x);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Subscribe action failed");
                    }
                }, ex =>
                {
                    OnError(ex, logger);
                }
                , () => OnCompleted(logger));
        }

        public static IDisposable SubscribeHandled<T>(this IObservable<T> source, Action<T> action,
            ILogger logger, string origin)
        {
            return source.Subscribe(x =>
                {
                    try
                    {
                        action(x);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Subscribe action failed, origin: [" + origin + "]");
                    }
                }, ex =>
                {
                    OnError(ex, logger, origin);
                }
                , () => OnCompleted(logger, origin));
        }

        public static IDisposable SubscribeLogged<T>(this IObservable<T> source, Action<T> action, ILogger logger)
        {
            // The action is passed unwrapped, so an exception it throws is neither caught nor
            // logged here.
            return source.Subscribe(action, ex =>
                {
                    OnError(ex, logger);
                }
                , () => OnCompleted(logger));
        }

        public static IDisposable SubscribeLogged<T>(this IObservable<T> source, Action<T> action,
            ILogger logger, string origin)
        {
            // Same as the overload above, except the origin string is added to the error and
            // completion messages.
            return source.Subscribe(action, ex =>
                {
                    OnError(ex, logger, origin);
                }
                , () => OnCompleted(logger, origin));
        }

        private static void OnCompleted(ILogger logger)
        {
            logger.LogDebug("Subscription was completed");
        }

        private static void OnCompleted(ILogger logger, string origin)
        {
            logger.LogDebug("Subscription with origin: [" + origin + "] was completed");
        }

        private static void OnError(Exception ex, ILogger logger)
        {
            logger.LogError(ex,"Subscription triggered exception");
        }

        private static void OnError(Exception ex, ILogger logger, string origin)
        {
            logger.LogError(ex,"Subscription with origin: [" + origin + "] triggered exception");
        }
    }
}
