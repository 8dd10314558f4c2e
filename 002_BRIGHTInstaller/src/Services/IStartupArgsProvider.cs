namespace BRIGHT.Installer.Services;

/// <summary>
/// The key=value arguments the installer was started with.
/// </summary>
public interface IStartupArgsProvider
{
    IReadOnlyDictionary<string, string> GetArgs();

    /// <exception cref="KeyNotFoundException">The key was not passed.</exception>
    string Get(string key);

    string? TryGet(string key);

    /// <summary>True when the key was passed with a non-empty value.</summary>
    bool HasValue(string key);

    /// <summary>The value read as True/False; <paramref name="defaultValue"/> when missing or not a bool.</summary>
    bool GetBool(string key, bool defaultValue);

    void Clear();
}
