/*
 * Delays an action until calls to it stop for a set time. It keeps one pending cancellation per
 * target object and method in a process-wide dictionary, so each newer call cancels the older
 * wait.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace TordeNia.Widget.Common
{
    public static class ActionExtensions
    {
        private static readonly ConcurrentDictionary<Tuple<object, MethodInfo>, CancellationTokenSource> Pending =
            new ConcurrentDictionary<Tuple<object, MethodInfo>, CancellationTokenSource>();

        /// <summary>
        /// Runs the action once it has not been asked for again (by the same object and method) for the given time,
        /// on the calling thread's context.
        /// </summary>
        public static Action Debounce(this Action action, int milliseconds)
        {
            return () =>
            {
                var key = Tuple.Create(action.Target, action.Method);
                var cancellation = new CancellationTokenSource();
                // A newer call cancels the wait it replaces: with 300 ms, calls at 0 ms and 200 ms
                // run the action once, near 500 ms.
                Pending.AddOrUpdate(key, cancellation, (k, previous) =>
                {
                    previous.Cancel();
                    return cancellation;
                });

                var context = SynchronizationContext.Current;
                Task.Delay(milliseconds, cancellation.Token).ContinueWith(t =>
                {
                    if (t.IsCanceled || !Pending.TryRemove(key, out _))
                        return;

                    // With no captured context, the action runs on a thread-pool thread.
                    if (context != null)
                        context.Post(_ => action(), null);
                    else
                        action();
                }, TaskScheduler.Default);
            };
        }
    }
}
