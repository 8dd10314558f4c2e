/*
 * Loads and saves ISettingsBaseModel models in two scopes, app and user, each with async and
 * blocking forms. Loaders require a parameterless constructor and declare a nullable result;
 * savers take the model only.
 */
namespace BRIGHT.Shared.Abstractions.Settings;

public interface ISettingsService
{
    Task<T?> LoadAppSettingsAsync<T>() where T : ISettingsBaseModel, new();
    Task<T?> LoadUserSettingsAsync<T>() where T : ISettingsBaseModel, new();
    Task SaveAppSettingsAsync<T>(T settings) where T : ISettingsBaseModel;
    Task SaveUserSettingsAsync<T>(T settings) where T : ISettingsBaseModel;
    T? LoadAppSettings<T>() where T : ISettingsBaseModel, new();
    T? LoadUserSettings<T>() where T : ISettingsBaseModel, new();
    void SaveAppSettings<T>(T settings) where T : ISettingsBaseModel;
    void SaveUserSettings<T>(T settings) where T : ISettingsBaseModel;
}
