/*
 * Contract for scheduling sync or async callbacks on WPF DispatcherTimers, with the interval given
 * as hours, minutes and seconds or as a TimeSpan.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace BRIGHT.UpdateChecker.Services;

public interface ITimerService
{
    DispatcherTimer SetTimer(int hours, int minutes, int seconds, Action callback);
    DispatcherTimer SetTimer(TimeSpan interval, Action callback);
    DispatcherTimer SetTimer(int hours, int minutes, int seconds, Func<Task> callback);
    DispatcherTimer SetTimer(TimeSpan interval, Func<Task> callback);
    void StopTimers();
}
