/*
 * Binds to itself so XAML reaches the update view model, closes when the model asks, and disposes
 * the model once the window has closed.
 */
using System.ComponentModel;
using BRIGHT.UpdateChecker.ViewModels;

namespace BRIGHT.UpdateChecker;

internal partial class UpdateWindow
{
    public UpdateWindow(UpdateViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;

        InitializeComponent();

        viewModel.CloseRequested += (_, _) => Close();

        Closed += (_, _) => ViewModel.Dispose();

        // ??= keeps any close action the model already holds and only fills in Close when none is
        // set.
        viewModel.CloseAction ??= () => Close();
    }

    public UpdateViewModel ViewModel { get; }

    private void UiWindow_Closing(object sender, CancelEventArgs e)
    {
        // Cancelling here keeps the window open while the update is critical.
        if (ViewModel.IsCriticalUpdate)
            e.Cancel = true;
    }
}
