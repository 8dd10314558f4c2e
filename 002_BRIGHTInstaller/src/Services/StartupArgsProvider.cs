namespace BRIGHT.Installer.Services;

/// <summary>
/// Reads the arguments as the UpdateChecker writes them: key=value, values that may hold spaces in
/// quotes, bools as True/False, an empty value after "=" for null. Arguments without "=" are skipped.
/// </summary>
public class StartupArgsProvider : IStartupArgsProvider
{
    private readonly Dictionary<string, string> _args = new();

    public StartupArgsProvider(IEnumerable<string> args)
    {
        foreach (var arg in args)
        {
            int index = arg.IndexOf('=');
            if (index > 0)
            {
                // Windows argument parsing has already removed the quotes; any left are dropped here.
                _args[arg[..index]] = arg[(index + 1)..].Trim('"');
            }
        }
    }

    public IReadOnlyDictionary<string, string> GetArgs() => _args;

    public string Get(string key) => _args[key];

    public string? TryGet(string key) => _args.TryGetValue(key, out var value) ? value : null;

    public bool HasValue(string key) => !string.IsNullOrWhiteSpace(TryGet(key));

    public bool GetBool(string key, bool defaultValue) => bool.TryParse(TryGet(key), out bool value) ? value : defaultValue;

    public void Clear() => _args.Clear();
}
