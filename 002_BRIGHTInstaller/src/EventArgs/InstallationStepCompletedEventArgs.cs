/*
 * Carries the message for an installation step that just finished.
 */
namespace BRIGHT.Installer.EventArgs;

public class InstallationStepCompletedEventArgs(string message) : System.EventArgs
{
    public string Message { get; } = message;
}
