/*
 * Runs the update from the window. Startup arguments choose a package code, an optional
 * compatibility code, an optional version and a connection type; the active app catalogue is
 * fetched, one version is picked and handed with the target folder to the installer. Progress
 * messages arrive through the installer's static InstallationStepCompleted event and appear in
 * ProgressLabel. A CompatibilityException is shown in ErrorLabel and clears the startup arguments,
 * while success shows a message box and shuts the application down.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BRIGHT.Installer.Exceptions;
using static BRIGHT.Installer.Models.BrightApp;
using BRIGHT.Installer.Services;
using BRIGHT.Shared.Abstractions.Settings;
using Microsoft.Win32;
using System.Windows;
using EventArgsInstaller = BRIGHT.Installer.EventArgs;

namespace BRIGHT.Installer.ViewModels;

public partial class UpdaterViewModel : ObservableObject, IUpdateManager
{
    private readonly IStartupArgsProvider _startupArgsProvider;
    private readonly Helpers.Installer _installer;

    [ObservableProperty]
    private string _progressLabel = string.Empty;

    [ObservableProperty]
    private string _errorLabel = "";

    [ObservableProperty]
    private string _applicationPath = "";

    [ObservableProperty]
    private bool _installing;

    public UpdaterViewModel(Helpers.Installer installer, IStartupArgsProvider startupArgsProvider)
    {
        _installer = installer;
        _startupArgsProvider = startupArgsProvider;

        ApplicationPath = GetApplicationPath();
        // The handler is attached to a static event, so the event keeps a reference to this
        // instance.
        Helpers.Installer.InstallationStepCompleted += Installer_InstallationStepCompleted;
    }

    /// <summary>
    /// AllowConcurrentExecutions = false keeps the command from running again while an update is in
    /// progress.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OnUpdate()
    {
        try
        {
            Installing = true;
            ErrorLabel = string.Empty;

            var connectionType = GetConnectionType();
            // brightCode is required, because Get is used and int.Parse throws on a non-numeric
            // value; only CompatibilityException is caught below.
            var brightCode = Helpers.Utility.ToEnum<Package>(int.Parse(_startupArgsProvider.Get("brightCode")));
            var brightCodeAppCompatStr = _startupArgsProvider.TryGet("brightCodeAppCompat");
            Package? brightCodeAppCompat = brightCodeAppCompatStr is not null
                ? Helpers.Utility.ToEnum<Package>(int.Parse(brightCodeAppCompatStr))
                : null;

            var apps = (await HttpClientService.GetBrightApps())
                .Where(x => x.BrightCode == brightCode)
                .SelectMany(x => x.Versions)
                .ToList();

            if (apps.Count == 0)
                throw new CompatibilityException("Geen geschikte apps gevonden");

            var versionStr = _startupArgsProvider.TryGet("version");
            var versionToInstall = versionStr is not null ? Helpers.Utility.ToVersion(versionStr) : null;
            var appVersion = GetAppVersion(apps, versionToInstall);
            var appCompatibility = appVersion?.Compatibility?
                .FirstOrDefault(x => x.BrightCode == brightCodeAppCompat);

            await _installer.Install(ApplicationPath, connectionType, appCompatibility, appVersion);

            MessageBox.Show("Update voltooid", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            System.Windows.Application.Current.Shutdown();
        }
        catch (CompatibilityException e)
        {
            ErrorLabel = e.Message;
            _startupArgsProvider.Clear();
        }
        finally
        {
            Installing = false;
            ProgressLabel = string.Empty;
        }
    }

    private ConnectionType GetConnectionType()
    {
        // access_path takes precedence over database, and with neither present ProvConnect is
        // used.
        if (_startupArgsProvider.HasValue("access_path"))
            return ConnectionType.Access;
        if (_startupArgsProvider.HasValue("database"))
            return ConnectionType.SQL;
        return ConnectionType.ProvConnect;
    }

    private static AppVersion? GetAppVersion(List<AppVersion> apps, Version? versionToInstall)
    {
        // Precedence is an exact version match, then the first version with the same major, then
        // the highest version. For example, versions 2.1, 3.0 and 3.2 with a requested 3.5 yield
        // 3.0, and with no request they yield 3.2. apps is non-empty here because OnUpdate throws
        // first, so Max and First always find an element.
        var maxVersion = apps.Max(x => Helpers.Utility.ToVersion(x));
        return apps.FirstOrDefault(x => Helpers.Utility.ToVersion(x).Equals(versionToInstall))
            ?? apps.FirstOrDefault(x => Helpers.Utility.ToVersion(x).Major == versionToInstall?.Major)
            ?? apps.First(x => Helpers.Utility.ToVersion(x).Equals(maxVersion));
    }

    private string GetApplicationPath()
    {
        try
        {
            return _startupArgsProvider.Get("application_path");
        }
        catch (KeyNotFoundException)
        {
            // Without an application_path argument, the target folder defaults to C:\BRIGHT.
            return "C:\\BRIGHT";
        }
    }

    [RelayCommand]
    private void OnPickFolder()
    {
        var openFolderDialog = new OpenFolderDialog { InitialDirectory = ApplicationPath };
        if (openFolderDialog.ShowDialog() == true)
        {
            ApplicationPath = openFolderDialog.FolderName;
        }
    }

    private void Installer_InstallationStepCompleted(object? sender, EventArgsInstaller.InstallationStepCompletedEventArgs e)
    {
        ProgressLabel = e.Message;
    }
}
