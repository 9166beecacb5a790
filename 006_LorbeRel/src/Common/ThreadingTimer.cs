/*
 * Wraps a System.Threading.Timer: Set stores a callback and a schedule, and they take effect only
 * when Start creates the timer. Start does nothing while a timer exists, and Stop disposes it, so
 * a later Set applies only after Stop and then Start.
 */
namespace TordeNia.Widget.Common
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class ThreadingTimer : ITimer
    {
        private TimerCallback _callback;
        private TimeSpan _dueTime;
        private TimeSpan _period;
        private Timer? _timer;

        public void Set(Action callback, TimeSpan dueTime, TimeSpan period)
        {
            _callback = (o) => callback();
            _dueTime = dueTime;
            _period = period;
        }

        public void Set(Func<Task> callback, TimeSpan dueTime, TimeSpan period)
        {
            // The returned task is discarded, so the timer does not wait for an async callback to
            // finish before the next tick.
            _callback = (o) => callback();
            _dueTime = dueTime;
            _period = period;
        }

        public void Start()
        {
            if (_timer is not null)
            {
                return;
            }

            _timer = new Timer(_callback, null, _dueTime, _period);
        }

        public void Stop()
        {
            if (_timer is null)
            {
                return;
            }

            _timer.Dispose();
            _timer = null;
        }
    }
}
