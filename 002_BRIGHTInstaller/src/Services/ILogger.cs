namespace BRIGHT.Installer.Services;

public interface ILogger
{
    void Info(string message);

    void Info(List<string> messages);

    void Error(string message, Exception ex);

    /// <summary>The whole log so far.</summary>
    string Print();
}
