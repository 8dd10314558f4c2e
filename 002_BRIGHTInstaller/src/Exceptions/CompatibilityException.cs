namespace BRIGHT.Installer.Exceptions;

/// <summary>
/// The version to install does not fit the database version, or no fitting app was found.
/// </summary>
public class CompatibilityException(string message) : Exception(message);
