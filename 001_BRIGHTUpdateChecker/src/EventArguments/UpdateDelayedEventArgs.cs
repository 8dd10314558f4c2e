/*
 * Carries why an update was put off and the wait before asking again.
 */
namespace BRIGHT.UpdateChecker.EventArguments;

public class UpdateDelayedEventArgs(string? delayReason, TimeSpan delayInterval) : EventArgs
{
    public string? DelayReason { get; } = delayReason;

    public TimeSpan DelayInterval { get; } = delayInterval;
}
