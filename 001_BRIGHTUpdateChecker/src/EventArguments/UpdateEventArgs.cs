using BRIGHT.UpdateChecker.Models;

namespace BRIGHT.UpdateChecker.EventArguments;

/// <summary>
/// Handed to BeforeBeginUpdate handlers, which choose whether the update continues, waits or stops.
/// </summary>
public class UpdateEventArgs : EventArgs
{
    public enum UpdateContinuationOptions
    {
        Continue,
        Delay,
        Cancel
    }

    public UpdateContinuationOptions ContinuationOptions { get; set; } = UpdateContinuationOptions.Continue;

    /// <summary>
    /// Shown when the update is cancelled, and passed on with UpdateDelayed.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// The wait before asking again, after a Delay or a callback that cannot continue yet.
    /// </summary>
    public TimeSpan DelayInterval { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Asked before the download starts, again after each DelayInterval until it can continue.
    /// </summary>
    public Func<Task<CanContinueUpdateResult>>? CanContinueUpdateCallback { get; set; }
}
