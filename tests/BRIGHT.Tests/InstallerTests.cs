/*
 * Drives the installer through its view models and one real install. The first test builds
 * MainWindowViewModel from a command line and from none, and compares the text and window height
 * each one shows. The second test zips one file in memory and serves it once over loopback. It
 * points TEMP at a new folder and runs Install with no database. It then checks the extracted
 * file, the settings written into the install folder, the update log under TEMP, and that the
 * downloaded zip is gone.
 */
using System.IO.Compression;
using BRIGHT.Installer.Services;
using BRIGHT.Installer.ViewModels;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Settings;
using Xunit;

namespace BRIGHT.Tests;

public class InstallerTests
{
    // The arguments as Windows hands them over from the command line UpdateService.SetUpdaterArguments (001)
    // writes for an application without a database, the quotes around the quoted values removed.
    private static string[] NoDatabaseArgs(string applicationPath, string downloadLink) =>
    [
        "application_path=" + applicationPath,
        "download_link=" + downloadLink,
        "force_framework_update=False",
        "brightCode=1",
        "brightCodeAppCompat=1",
        "version=1.0.0",
        "update=true",
        "installAccessDbEngine=False",
        "installDotNet=False"
    ];

    /// <summary>
    /// A single StartupArgsProvider feeds the installer, the updater view model and the main view
    /// model, so all three see the same arguments.
    /// </summary>
    private static MainWindowViewModel MainWindowViewModelFor(string[] commandLine)
    {
        var args = new StartupArgsProvider(commandLine);
        var installer = new BRIGHT.Installer.Helpers.Installer(args, new Logger());
        return new MainWindowViewModel(args, new UpdaterViewModel(installer, args));
    }

    [Fact]
    public void MainWindow_ShowsTheArgumentsAndShrinks_OrSaysNoArguments()
    {
        var commandLine = NoDatabaseArgs(@"C:\BRIGHT App", "https://downloads.example/app.zip");

        var withArgs = MainWindowViewModelFor(commandLine);
        var withoutArgs = MainWindowViewModelFor([]);

        // With arguments, DebugInfo is every argument on its own line, in order; without any, it
        // is a fixed text.
        Assert.Equal(string.Join(Environment.NewLine, commandLine), withArgs.DebugInfo);
        Assert.Equal(290, withArgs.WindowHeight);
        Assert.Equal(@"C:\BRIGHT App", withArgs.UpdateManager.ApplicationPath);
        Assert.Equal("No arguments", withoutArgs.DebugInfo);
        Assert.Equal(560, withoutArgs.WindowHeight);
    }

    [Fact]
    public async Task Install_WithoutDatabase_ExtractsThePackageWritesSettingsAndLog()
    {
        // A GUID folder per run keeps parallel or repeated runs from sharing files; the test
        // deletes the folder at its end.
        string root = Path.Combine(Path.GetTempPath(), "bright-installer-" + Guid.NewGuid().ToString("N"));
        string appPath = Path.Combine(root, "app");
        Directory.CreateDirectory(appPath);
        // The installer keeps its download under %TEMP%.
        Environment.SetEnvironmentVariable("TEMP", root);
        // TEMP is expanded only after it is set above, so the expected zip path lies under root,
        // where the installer downloads.
        string zipPath = Environment.ExpandEnvironmentVariables("%TEMP%\\BRIGHT-Update.zip");

        // leaveOpen keeps the MemoryStream usable after the archive closes. Closing the writer and
        // the archive before ToArray writes out the entry and the zip directory, so the served
        // bytes form a complete zip.
        var package = new MemoryStream();
        using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(zip.CreateEntry("bin/app.txt").Open()))
            writer.Write("new version");

        // The listener answers any path under the base URL, so the download link can end in any
        // file name.
        var (baseUrl, serving) = Loopback.ServeOnce(package.ToArray());

        // Started by hand without application_path: the installer is handed the folder to install into.
        var args = new StartupArgsProvider(NoDatabaseArgs(appPath, baseUrl + "BRIGHT.zip")[1..]);
        var installer = new BRIGHT.Installer.Helpers.Installer(args, new Logger());

        // The install folder comes in as an argument instead of through application_path, with
        // ProvConnect and no database details.
        await installer.Install(appPath, ConnectionType.ProvConnect, null, null);
        // Awaiting the server ensures the one response was fully sent before the results are
        // checked.
        await serving;

        Assert.Equal("new version", File.ReadAllText(Path.Combine(appPath, "bin", "app.txt")));
        // SettingsService reads from the install folder, so this shows the installer wrote its
        // settings there.
        var settings = new SettingsService(appPath).LoadAppSettings<AppSettings>()!;
        Assert.Equal(ConnectionType.ProvConnect, settings.ConnectionInfo.ConnectionType);
        Assert.Equal(Package.DEBUG, settings.ConnectionInfo.Package);
        // The log is read from root because TEMP was set to root, and the installer writes under
        // TEMP.
        Assert.Contains("Updated successfully!", File.ReadAllText(Path.Combine(root, "BRIGHT-Install", "updatelog.txt")));
        Assert.False(File.Exists(zipPath));
        Directory.Delete(root, true);
    }
}
