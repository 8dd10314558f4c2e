using CommunityToolkit.Mvvm.Input;

namespace BRIGHT.Installer.Services;

/// <summary>
/// The updater part of the main window: the folder to install into, the Update command and its progress.
/// </summary>
public interface IUpdateManager
{
    string ApplicationPath { get; set; }

    string ProgressLabel { get; }

    string ErrorLabel { get; }

    bool Installing { get; }

    IAsyncRelayCommand UpdateCommand { get; }

    IRelayCommand PickFolderCommand { get; }
}
