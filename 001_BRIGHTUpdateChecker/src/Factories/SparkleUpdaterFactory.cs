using NetSparkleUpdater;

namespace BRIGHT.UpdateChecker.Factories;

public static class SparkleUpdaterFactory
{
    /// <summary>
    /// An updater for the appcast at the given URL.
    /// </summary>
    public static SparkleUpdater Create(string appCastUrl) => new(appCastUrl);
}
