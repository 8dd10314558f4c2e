/*
 * Signals that no active apps were found at the given URL.
 */
namespace BRIGHT.Installer.Exceptions;

public class NoActiveBrightAppsException(string appsJsonUrl) : Exception("No active apps found at " + appsJsonUrl);
