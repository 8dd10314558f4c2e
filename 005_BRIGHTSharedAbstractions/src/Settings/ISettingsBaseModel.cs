namespace BRIGHT.Shared.Abstractions.Settings;

/// <summary>
/// Marks a model that the settings service loads from and saves to a settings file.
/// </summary>
public interface ISettingsBaseModel
{
}
