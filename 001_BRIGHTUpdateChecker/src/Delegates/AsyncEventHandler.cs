namespace BRIGHT.UpdateChecker.Delegates;

/// <summary>
/// An event handler the raiser can await.
/// </summary>
public delegate Task AsyncEventHandler<in T>(object sender, T e);
