/*
 * Builds a display version from the entry assembly's version, keeping only Major.Minor.Build and
 * appending -DEBUG when the assembly's DebuggableAttribute has JIT tracking enabled.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace BRIGHT.Shared.Implementation.Helpers;

public static class VersionHelper
{
    /// <summary>
    /// Returns the entry assembly version as Major.Minor.Build, with a -DEBUG suffix for debuggable builds.
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public static string GetVersion()
    {
        var assembly = Assembly.GetEntryAssembly() 
                       ?? throw new InvalidOperationException("Entry assembly is unavailable.");

        var version = assembly.GetName().Version 
                      ?? throw new InvalidOperationException("Application version is unavailable.");

        var debuggable = assembly.GetCustomAttribute<DebuggableAttribute>();
        // A missing attribute counts as a release build.
        bool isDebug = debuggable?.IsJITTrackingEnabled == true;

        string formattedVersion = $"{version.Major}.{version.Minor}.{version.Build}";

        if (isDebug)
            formattedVersion += "-DEBUG";

        return formattedVersion;
    }
}
