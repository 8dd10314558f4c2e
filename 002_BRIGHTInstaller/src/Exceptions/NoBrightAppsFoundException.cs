/*
 * Signals that no apps at all were found at the given URL.
 */
namespace BRIGHT.Installer.Exceptions;

public class NoBrightAppsFoundException(string appsJsonUrl) : Exception("No apps found at " + appsJsonUrl);
