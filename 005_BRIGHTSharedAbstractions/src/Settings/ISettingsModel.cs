namespace BRIGHT.Shared.Abstractions.Settings;

/// <summary>
/// An app settings model that carries the connection.
/// </summary>
public interface ISettingsModel : ISettingsBaseModel
{
    IConnectionInfo ConnectionInfo { get; set; }
}
