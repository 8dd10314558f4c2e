/*
 * Builds the installer's objects by hand from the command-line arguments and shows the main
 * window.
 */
using System.Windows;
using BRIGHT.Installer.Services;
using BRIGHT.Installer.ViewModels;

namespace BRIGHT.Installer;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // One parsed argument set is shared by the installer and both view models.
        var startupArgsProvider = new StartupArgsProvider(e.Args);
        var installer = new Helpers.Installer(startupArgsProvider, new Logger());
        var updaterViewModel = new UpdaterViewModel(installer, startupArgsProvider);
        var mainWindowViewModel = new MainWindowViewModel(startupArgsProvider, updaterViewModel);

        MainWindow = new MainWindow(mainWindowViewModel);
        MainWindow.Show();
    }
}
