namespace BRIGHT.Shared.Abstractions.Settings;

/// <summary>
/// Hands out copies of the saved connection.
/// </summary>
public interface IConnectionSettingsService
{
    IConnectionInfo? GetConnectionInfo();
    Task<IConnectionInfo?> GetConnectionInfoAsync();
}
