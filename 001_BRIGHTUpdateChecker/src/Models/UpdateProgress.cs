namespace BRIGHT.UpdateChecker.Models;

/// <summary>
/// The Progress column of TblDnetUpdate.
/// </summary>
public enum UpdateProgress
{
    Initialized = 1,
    Started = 2,
    Completed = 3,
    Failed = 4
}
