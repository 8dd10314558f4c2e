using System.Diagnostics.CodeAnalysis;
using System.Security;
using static BRIGHT.Installer.Models.BrightApp;

namespace BRIGHT.Installer.Helpers;

public static class Utility
{
    /// <summary>A read-only SecureString, as SqlCredential requires.</summary>
    public static SecureString BuildSecureString(string value)
    {
        var secureString = new SecureString();
        foreach (char c in value)
        {
            secureString.AppendChar(c);
        }
        secureString.MakeReadOnly();
        return secureString;
    }

    /// <summary>"1.2.3" as a Version; a plain number such as "412" as 412.0, as <see cref="ToVersion(int)"/>.</summary>
    [return: NotNullIfNotNull(nameof(value))]
    public static Version? ToVersion(string? value)
    {
        if (value is null)
        {
            return null;
        }

        return int.TryParse(value, out int number) ? ToVersion(number) : Version.Parse(value);
    }

    /// <summary>A database version number as a Version: 412 becomes 412.0.</summary>
    public static Version ToVersion(int value) => new(value, 0);

    public static Version ToVersion(AppVersion appVersion) => ToVersion(appVersion.Version);

    public static T ToEnum<T>(int value) where T : struct, Enum => (T)Enum.ToObject(typeof(T), value);
}
