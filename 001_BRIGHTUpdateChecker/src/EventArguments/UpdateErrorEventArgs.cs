/*
 * Carries a readable message for an update failure together with its exception.
 */
namespace BRIGHT.UpdateChecker.EventArguments;

public class UpdateErrorEventArgs(string message, Exception exception) : EventArgs
{
    public string Message { get; } = message;

    public Exception Exception { get; } = exception;
}
