/*
 * Main window; its bindings resolve against the view model passed in.
 */
using System.Windows;
using BRIGHT.Installer.ViewModels;

namespace BRIGHT.Installer;

public partial class MainWindow : Window
{
    public MainWindow(MainWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
