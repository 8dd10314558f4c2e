using System.Reflection;

namespace BRIGHT.Installer.Properties;

/// <summary>
/// The embedded resources the installer writes out or runs (see the EmbeddedResource items in the csproj).
/// </summary>
internal static class Resources
{
    /// <summary>The .NET Desktop Runtime installer.</summary>
    internal static byte[] runtime_setup => ReadBytes("runtime_setup");

    /// <summary>The Microsoft Access Database Engine (x64) installer.</summary>
    internal static byte[] AccessDatabaseEngine_X64 => ReadBytes("AccessDatabaseEngine_X64");

    /// <summary>The SQL script run before the built-in migrations.</summary>
    internal static string clear_legacy
    {
        get
        {
            using var reader = new StreamReader(Open("clear_legacy"));
            return reader.ReadToEnd();
        }
    }

    private static byte[] ReadBytes(string name)
    {
        using var stream = Open(name);
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    private static Stream Open(string name) =>
        Assembly.GetExecutingAssembly().GetManifestResourceStream(name)
        ?? throw new InvalidOperationException("Missing embedded resource " + name);
}
