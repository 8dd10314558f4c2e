/*
 * Tells the user who started the update and when, and returns through DialogResult whether they
 * chose to force it.
 */
using System;
using System.Windows;

namespace BRIGHT.UpdateChecker.Views;

public partial class UpdateAlreadyStartedWindow
{
    public UpdateAlreadyStartedWindow(string initializedBy, DateTime initializedTime)
    {
        InitializeComponent();

        Message = $"Update was already started by {initializedBy} at {initializedTime}.";

        DataContext = this;
    }

    public string Message { get; }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // OK only acknowledges the message, so false tells the caller not to force the update.
        DialogResult = false;
        Close();
    }

    private void ForceUpdate_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
