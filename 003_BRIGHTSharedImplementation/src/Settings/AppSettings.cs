/*
 * Root application settings model that pairs connection details with general settings, both
 * starting as empty instances.
 */
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Implementation.Settings;

public class AppSettings : ISettingsModel
{
    public IConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
    public ISettings Settings { get; set; } = new Settings();

}
