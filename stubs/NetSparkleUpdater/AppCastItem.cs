// Stand-in for NetSparkleUpdater's AppCastItem, UpdateInfo, UpdateStatus and
// ItemDownloadProgressEventArgs (NetSparkleUpdater is not served here): the members the
// UpdateChecker reads.
namespace NetSparkleUpdater
{
    /// <summary>One &lt;item&gt; of the appcast.</summary>
    public class AppCastItem
    {
        public string AppName { get; init; } = string.Empty;
        public string AppVersionInstalled { get; init; } = string.Empty;
        public string Version { get; init; } = string.Empty;
        public bool IsCriticalUpdate { get; init; }
        public DateTime PublicationDate { get; init; }
        public string ReleaseNotesLink { get; init; } = string.Empty;
        public string DownloadLink { get; init; } = string.Empty;
    }

    /// <summary>The result of a check: the newer items, highest version first.</summary>
    public class UpdateInfo(Enums.UpdateStatus status, List<AppCastItem> updates)
    {
        public Enums.UpdateStatus Status { get; } = status;
        public List<AppCastItem> Updates { get; } = updates;
    }
}

namespace NetSparkleUpdater.Enums
{
    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable
    }
}

namespace NetSparkleUpdater.Events
{
    public class ItemDownloadProgressEventArgs(int progressPercentage) : EventArgs
    {
        public int ProgressPercentage { get; } = progressPercentage;
    }
}
