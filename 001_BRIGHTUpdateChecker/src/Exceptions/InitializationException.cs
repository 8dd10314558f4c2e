namespace BRIGHT.UpdateChecker.Exceptions;

/// <summary>
/// A part of the update service was used before it was set up.
/// </summary>
public class InitializationException(string message) : Exception(message);
