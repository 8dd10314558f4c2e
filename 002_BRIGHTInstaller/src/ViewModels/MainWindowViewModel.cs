/*
 * Backs the main window: it sets the title and, when startup arguments exist, joins them into
 * key=value lines for a debug panel and shrinks the window height from 560 to 290. A relay command
 * toggles that panel, and update work is exposed through the injected IUpdateManager.
 */
using BRIGHT.Installer.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;

namespace BRIGHT.Installer.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    private string _applicationTitle = string.Empty;
    private readonly IStartupArgsProvider _startupArgsProvider;
    private bool _isInitialized;

    [ObservableProperty]
    private bool _isDebug;

    [ObservableProperty]
    private string _version = Shared.Implementation.Helpers.VersionHelper.GetVersion();

    [ObservableProperty]
    private string _debugInfo = "No arguments";

    [ObservableProperty]
    private bool _showDebugInfo = false;

    [ObservableProperty]
    private int _windowHeight = 560;

    public string ApplicationTitle { get => _applicationTitle; set => SetProperty(ref _applicationTitle, value); }

    public IUpdateManager UpdateManager { get; }

    public MainWindowViewModel(
        IStartupArgsProvider startupArgsProvider,
        IUpdateManager updateManager)
    {
        _startupArgsProvider = startupArgsProvider;
        UpdateManager = updateManager;
        // _isInitialized is false in a freshly constructed instance, so initialisation runs once
        // per view model.
        if (!_isInitialized)
        {
            InitializeViewModel();
        }
    }

    private void InitializeViewModel()
    {
        ApplicationTitle = "BRIGHT Installer";
        if (_startupArgsProvider.GetArgs().Count > 0)
        {
            // Aggregate without a seed throws on an empty sequence, which the Count > 0 check
            // prevents; arguments a=1 and b=2 become "a=1", a newline, then "b=2".
            DebugInfo = _startupArgsProvider.GetArgs()
                .Select(x => x.Key + "=" + x.Value)
                .Aggregate((x, y) => x + Environment.NewLine + y);
            WindowHeight = 290;
        }
        _isInitialized = true;
    }

    [RelayCommand]
    private void OnToggleDebugInfo() => ShowDebugInfo = !ShowDebugInfo;
}
