using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Installer.Models;

/// <summary>
/// One entry of apps.json: an application with the versions that can be installed.
/// </summary>
public class BrightApp
{
    public string ApplicationName { get; set; } = string.Empty;

    public Package BrightCode { get; set; }

    public bool Active { get; set; }

    public List<AppVersion> Versions { get; set; } = [];

    public class AppVersion
    {
        public string Version { get; set; } = string.Empty;

        public List<AppCompatibility>? Compatibility { get; set; }
    }

    /// <summary>
    /// The database versions of the application <see cref="BrightCode"/> that a version fits.
    /// </summary>
    public class AppCompatibility
    {
        public Package BrightCode { get; set; }

        public string DatabaseVersionMin { get; set; } = string.Empty;

        public string? DatabaseVersionMax { get; set; }
    }
}
