// Stand-in for NetSparkleUpdater's SparkleUpdater and its Configuration (NetSparkleUpdater is not
// served here): reads the appcast, compares versions, downloads the enclosure with progress,
// starts the installer and remembers the version that last ran.
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;

namespace NetSparkleUpdater;

public class SparkleUpdater
{
    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    private static readonly HttpClient Http = new();
    private readonly string _appCastUrl;

    public SparkleUpdater(string appCastUrl)
    {
        _appCastUrl = appCastUrl;
        Configuration = new Configuration(GetInstalledVersion());
    }

    public Configuration Configuration { get; }

    /// <summary>Passed to the installer that InstallUpdate starts.</summary>
    public string? CustomInstallerArguments { get; set; }

    public event Action<AppCastItem, string>? DownloadStarted;
    public event Action<AppCastItem, string>? DownloadFinished;
    public event Action<AppCastItem, string, Exception>? DownloadHadError;
    public event Action<object, AppCastItem, ItemDownloadProgressEventArgs>? DownloadMadeProgress;
    public event Action? CloseApplication;

    /// <summary>The entry assembly's version as major.minor.build, the appcast's form, e.g. "1.2.0".</summary>
    public string GetInstalledVersion() =>
        (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0)).ToString(3);

    /// <summary>
    /// Reads the appcast and returns its items newer than the installed version, compared on
    /// major.minor.build. Nothing is skipped here, so ignoreSkippedVersions changes nothing. A
    /// failed download or parse throws.
    /// </summary>
    public async Task<UpdateInfo> CheckForUpdatesQuietly(bool ignoreSkippedVersions)
    {
        var installed = GetInstalledVersion();
        var entry = Assembly.GetEntryAssembly();
        var appName = entry?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? entry?.GetName().Name ?? string.Empty;
        var channel = XDocument.Parse(await Http.GetStringAsync(_appCastUrl)).Root?.Element("channel");

        var updates = (channel?.Elements("item") ?? [])
            .Select(item => (item, enclosure: item.Element("enclosure")))
            .Where(x => x.enclosure is not null)
            .Select(x => new AppCastItem
            {
                AppName = appName,
                AppVersionInstalled = installed,
                Version = (string?)x.enclosure!.Attribute(Sparkle + "version") ?? string.Empty,
                IsCriticalUpdate = (bool?)x.enclosure!.Attribute(Sparkle + "criticalUpdate") ?? false,
                DownloadLink = (string?)x.enclosure!.Attribute("url") ?? string.Empty,
                ReleaseNotesLink = (string?)x.item.Element(Sparkle + "releaseNotesLink") ?? string.Empty,
                PublicationDate = DateTime.TryParse((string?)x.item.Element("pubDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : default
            })
            .Where(i => Version.TryParse(i.Version, out var v) && new Version(v.Major, v.Minor, Math.Max(v.Build, 0)) > Version.Parse(installed))
            .OrderByDescending(i => Version.Parse(i.Version))
            .ToList();

        return new UpdateInfo(updates.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, updates);
    }

    /// <summary>
    /// Downloads the item's enclosure to the temp folder. Failures are reported through
    /// DownloadHadError, not thrown.
    /// </summary>
    public async Task InitAndBeginDownload(AppCastItem item)
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NetSparkleUpdater")).FullName;
        var path = Path.Combine(folder, Path.GetFileName(new Uri(item.DownloadLink).LocalPath));
        try
        {
            DownloadStarted?.Invoke(item, path);

            using var response = await Http.GetAsync(item.DownloadLink, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength ?? 0;

            await using (var source = await response.Content.ReadAsStreamAsync())
            await using (var target = File.Create(path))
            {
                var buffer = new byte[81920];
                long received = 0;
                int read, lastPercentage = -1;
                while ((read = await source.ReadAsync(buffer)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read));
                    received += read;
                    var percentage = total > 0 ? (int)(received * 100 / total) : 0;
                    if (percentage != lastPercentage)
                        DownloadMadeProgress?.Invoke(this, item, new ItemDownloadProgressEventArgs(lastPercentage = percentage));
                }
            }

            DownloadFinished?.Invoke(item, path);
        }
        catch (Exception e)
        {
            DownloadHadError?.Invoke(item, path, e);
        }
    }

    /// <summary>Starts the downloaded installer with CustomInstallerArguments, then raises CloseApplication.</summary>
    public void InstallUpdate(AppCastItem item, string path)
    {
        Process.Start(new ProcessStartInfo(path, CustomInstallerArguments ?? string.Empty) { UseShellExecute = true });
        CloseApplication?.Invoke();
    }
}

/// <summary>
/// Remembers the version that last ran in a file under the local application data folder: on
/// creation it reads the previous one and writes the current one.
/// </summary>
public class Configuration
{
    public Configuration(string installedVersion)
    {
        var name = Assembly.GetEntryAssembly()?.GetName().Name ?? "app";
        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NetSparkleUpdater", name, "lastrun.txt");
        PreviousVersionOfSoftwareRan = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, installedVersion);
    }

    /// <summary>Null on the first run.</summary>
    public string? PreviousVersionOfSoftwareRan { get; }
}
