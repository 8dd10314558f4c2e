namespace BRIGHT.UpdateChecker.Models;

/// <summary>
/// An update row in progress: its state, who started it and when.
/// </summary>
public record UpdateStartedInfo(UpdateProgress Progress, string InitializedBy, DateTime InitializedTime);
