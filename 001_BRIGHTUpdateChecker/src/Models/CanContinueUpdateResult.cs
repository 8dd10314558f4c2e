namespace BRIGHT.UpdateChecker.Models;

/// <summary>
/// The answer of a CanContinueUpdateCallback; Message says why it cannot continue yet.
/// </summary>
public record CanContinueUpdateResult(bool CanContinue, string? Message = null);
