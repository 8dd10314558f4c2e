/*
 * Loads and saves app and user settings as indented JSON files under a base directory, creating
 * the folder and an empty {} file on first read. App-settings calls share one semaphore and keep
 * an in-memory copy of the connection details. The first load, or any save, of an ISettingsModel
 * publishes that copy. Every later app-settings load then replaces the file's ConnectionInfo with
 * a copy of it. GetConnectionInfo returns a fresh copy, loading AppSettings once if nothing has
 * been published. User settings bypass both the gate and the snapshot.
 */
using System.Text;
using System.Text.Json;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Converters;

namespace BRIGHT.Shared.Implementation.Settings;

public class SettingsService : ISettingsService, IConnectionSettingsService
{
    /// <summary>
    /// Static, so every instance shares the same options, including the converters needed to read
    /// the interface-typed ISettings and IConnectionInfo properties.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = CreateJsonOptions();

    private readonly string _appSettingsPath;
    private readonly string _userSettingsPath;
    /// <summary>
    /// A one-slot semaphore used as a lock that works from both sync and async code. It is not
    /// reentrant, so a method holding it must not call another gated public method.
    /// </summary>
    private readonly SemaphoreSlim _appSettingsGate = new(1, 1);
    /// <summary>
    /// Copied both on publish and on read, so no caller ever holds a reference that could change
    /// the shared snapshot.
    /// </summary>
    private IConnectionInfo? _connectionSnapshot;
    /// <summary>
    /// A separate flag is needed because a published snapshot may legitimately be null.
    /// </summary>
    private bool _connectionInitialized;

    public SettingsService() : this(null)
    {
    }

    /// <summary>
    /// A null base directory falls back to AppContext.BaseDirectory; see GetBaseDirectoryOrDefault.
    /// </summary>
    public SettingsService(string? baseDirectory)
    {
        _appSettingsPath = BuildAppSettingsPath(baseDirectory);
        _userSettingsPath = BuildUserSettingsPath(baseDirectory);
    }

    public async Task<T?> LoadAppSettingsAsync<T>() where T : ISettingsBaseModel, new()
    {
        await _appSettingsGate.WaitAsync().ConfigureAwait(false);
        try
        {
            var appSettings = await LoadAsync<T>(_appSettingsPath).ConfigureAwait(false);
            return ApplyConnectionSnapshot(appSettings);
        }
        finally
        {
            _appSettingsGate.Release();
        }
    }

    /// <summary>
    /// No gate here, so concurrent user-settings loads and saves are not serialized against each
    /// other.
    /// </summary>
    public async Task<T?> LoadUserSettingsAsync<T>()
        where T : ISettingsBaseModel, new() => await LoadAsync<T>(_userSettingsPath);

    public async Task SaveAppSettingsAsync<T>(T settings) where T : ISettingsBaseModel
    {
        await _appSettingsGate.WaitAsync().ConfigureAwait(false);
        try
        {
            // The copy is taken before writing and published only after the write returns, so a
            // failed write leaves the previous snapshot in place.
            var connectionSnapshot = settings is ISettingsModel model
                ? CopyConnection(model.ConnectionInfo)
                : null;

            await SaveAsync<T>(_appSettingsPath, settings).ConfigureAwait(false);

            // Saving a settings type that is not an ISettingsModel leaves the connection snapshot
            // untouched.
            if (settings is ISettingsModel)
            {
                PublishConnection(connectionSnapshot);
            }
        }
        finally
        {
            _appSettingsGate.Release();
        }
    }

    public async Task SaveUserSettingsAsync<T>(T settings) where T : ISettingsBaseModel =>
        await SaveAsync<T>(_userSettingsPath, settings);


    /// <summary>
    /// Synchronous twin of LoadAppSettingsAsync; it blocks the calling thread while waiting on the
    /// same gate.
    /// </summary>
    public T? LoadAppSettings<T>() where T : ISettingsBaseModel, new()
    {
        _appSettingsGate.Wait();
        try
        {
            var appSettings = Load<T>(_appSettingsPath);
            return ApplyConnectionSnapshot(appSettings);
        }
        finally
        {
            _appSettingsGate.Release();
        }
    }

    public T? LoadUserSettings<T>() where T : ISettingsBaseModel, new() => Load<T>(_userSettingsPath);

    public void SaveAppSettings<T>(T settings) where T : ISettingsBaseModel
    {
        _appSettingsGate.Wait();
        try
        {
            var connectionSnapshot = settings is ISettingsModel model
                ? CopyConnection(model.ConnectionInfo)
                : null;

            Save<T>(_appSettingsPath, settings);
            if (settings is ISettingsModel)
            {
                PublishConnection(connectionSnapshot);
            }
        }
        finally
        {
            _appSettingsGate.Release();
        }
    }

    public void SaveUserSettings<T>(T settings) where T : ISettingsBaseModel => Save<T>(_userSettingsPath, settings);

    public IConnectionInfo? GetConnectionInfo()
    {
        _appSettingsGate.Wait();
        try
        {
            // Once initialized, the file is not read again for connection details, so later
            // outside edits to it are not seen until a save publishes new values.
            if (!_connectionInitialized)
            {
                var appSettings = Load<AppSettings>(_appSettingsPath);
                ApplyConnectionSnapshot(appSettings);
            }

            return CopyConnection(_connectionSnapshot);
        }
        finally
        {
            _appSettingsGate.Release();
        }
    }

    public async Task<IConnectionInfo?> GetConnectionInfoAsync()
    {
        await _appSettingsGate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (!_connectionInitialized)
            {
                var appSettings = await LoadAsync<AppSettings>(_appSettingsPath).ConfigureAwait(false);
                ApplyConnectionSnapshot(appSettings);
            }

            return CopyConnection(_connectionSnapshot);
        }
        finally
        {
            _appSettingsGate.Release();
        }
    }

    /// <summary>
    /// The first model loaded publishes its ConnectionInfo. After that, the model's ConnectionInfo
    /// is always swapped for a snapshot copy. Example: the first load reads server A; if the file
    /// is then edited to server B, the next load still returns A.
    /// </summary>
    private T? ApplyConnectionSnapshot<T>(T? settings)
    {
        if (settings is ISettingsModel model)
        {
            if (!_connectionInitialized)
            {
                // A model whose ConnectionInfo is null publishes null and still marks the snapshot
                // as initialized.
                PublishConnection(CopyConnection(model.ConnectionInfo));
            }

            model.ConnectionInfo = CopyConnection(_connectionSnapshot);
        }

        return settings;
    }

    private void PublishConnection(IConnectionInfo? connection)
    {
        _connectionSnapshot = connection;
        _connectionInitialized = true;
    }

    /// <summary>
    /// Copies field by field into a new ConnectionInfo, so any property added to IConnectionInfo
    /// must also be added here or it is dropped from every snapshot.
    /// </summary>
    private static IConnectionInfo? CopyConnection(IConnectionInfo? connection)
    {
        return connection is null
            ? null
            : new ConnectionInfo
            {
                ConnectionType = connection.ConnectionType,
                AccessPath = connection.AccessPath,
                Server = connection.Server,
                Database = connection.Database,
                Username = connection.Username,
                Password = connection.Password,
                Package = connection.Package,
                IsDatabaseRequired = connection.IsDatabaseRequired
            };
    }

    private static async Task<T?> LoadAsync<T>(string path) where T : ISettingsBaseModel, new()
    {
        EnsureDirectory(path);

        // A missing file is created as {} and a new T is returned without going through the
        // deserializer.
        if (!File.Exists(path))
        {
            await File.WriteAllTextAsync(path, "{}", Encoding.UTF8).ConfigureAwait(false);
            return new T();
        }

        var json = await File.ReadAllTextAsync(path).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(json))
        {
            return new T();
        }

        // JSON that deserializes to null, such as the literal null, also falls back to a new T.
        return JsonSerializer.Deserialize<T>(json, SerializerOptions) ?? new T();
    }

    private static async Task SaveAsync<T>(string path, T settings)
    {
        EnsureDirectory(path);
        var json = JsonSerializer.Serialize(settings, SerializerOptions);
        await File.WriteAllTextAsync(path, json, Encoding.UTF8).ConfigureAwait(false);
    }

    private static T? Load<T>(string path) where T : ISettingsBaseModel, new()
    {
        EnsureDirectory(path);

        if (!File.Exists(path))
        {
            File.WriteAllText(path, "{}", Encoding.UTF8);
            return new T();
        }

        var json = File.ReadAllText(path);
        if (string.IsNullOrWhiteSpace(json))
        {
            return new T();
        }

        return JsonSerializer.Deserialize<T>(json, SerializerOptions) ?? new T();
    }

    private static void Save<T>(string path, T settings)
    {
        EnsureDirectory(path);

        var json = JsonSerializer.Serialize(settings, SerializerOptions);
        File.WriteAllText(path, json, Encoding.UTF8);
    }

    private static void EnsureDirectory(string path)
    {
        var directory = Path.GetDirectoryName(path);
        // The path always comes from Path.Combine under a full root, so it has a directory part;
        // CreateDirectory also creates any missing parent folders.
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory!);
        }
    }

    private static JsonSerializerOptions CreateJsonOptions()
    {
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters =
            {
                new ISettingsJsonConverter(),
                new IConnectionInfoJsonConverter()
            }
        };

        return options;
    }

    private static string BuildAppSettingsPath(string? baseDirectory)
    {
        var root = GetBaseDirectoryOrDefault(baseDirectory);
        return Path.Combine(root, "Config", "appsettings.json");
    }

    private static string BuildUserSettingsPath(string? baseDirectory)
    {
        var root = GetBaseDirectoryOrDefault(baseDirectory);
        // Each operating-system user gets a separate subfolder, so user settings are not shared
        // between accounts on one machine.
        return Path.Combine(root, "Config", "Users", Environment.UserName, "config.json");
    }

    private static string GetBaseDirectoryOrDefault(string? baseDirectory)
    {
        // GetFullPath resolves a relative base directory against the current working directory.
        return Path.GetFullPath(baseDirectory ?? AppContext.BaseDirectory);
    }
}
