/*
 * Creates and starts WPF dispatcher timers that run a synchronous or asynchronous callback on each
 * tick, and keeps every timer it makes so that StopTimers can halt them together. The
 * hour/minute/second overloads build a TimeSpan and pass it to the matching TimeSpan overload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace BRIGHT.UpdateChecker.Services
{
    public class TimerService : ITimerService
    {
        /// <summary>
        /// Holds every timer any overload has created. StopTimers stops them but leaves them in
        /// this list.
        /// </summary>
        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();

        public DispatcherTimer SetTimer(int hours, int minutes, int seconds, Action callback)
        {
            // The parts need not stay within clock ranges: (0, 90, 0) gives 1 h 30 min. A total
            // outside TimeSpan's range throws ArgumentOutOfRangeException.
            var interval = new TimeSpan(hours, minutes, seconds);
            return SetTimer(interval, callback);
        }

        public DispatcherTimer SetTimer(
            TimeSpan interval,
            Action callback)
        {
            var dispatcherTimer = new DispatcherTimer
            {
                Interval = interval
            };

            dispatcherTimer.Tick += (_, _) => callback();

            _timers.Add(dispatcherTimer);

            dispatcherTimer.Start();

            return dispatcherTimer;
        }
        public DispatcherTimer SetTimer(
            TimeSpan interval,
            Func<Task> callback)
        {
            var dispatcherTimer = new DispatcherTimer
            {
                Interval = interval
            };

            // Tick does not await this lambda, so a slow callback can still be running when the
            // next tick fires.
            dispatcherTimer.Tick += async (_, _) => await callback();

            _timers.Add(dispatcherTimer);

            dispatcherTimer.Start();

            return dispatcherTimer;
        }

        public DispatcherTimer SetTimer(int hours, int minutes, int seconds, Func<Task> callback)
        {
            var interval = new TimeSpan(hours, minutes, seconds);
            return SetTimer(interval, callback);
        }

        public void StopTimers()
        {
            foreach (var timer in _timers)
            {
                timer?.Stop();
            }
        }
    }
}
