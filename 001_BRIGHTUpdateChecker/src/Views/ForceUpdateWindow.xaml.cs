/*
 * Shows who started the update and when, then asks for a password to force it; the caller reads
 * DialogResult and EnteredPassword after the dialog closes.
 */
using System;
using System.Windows;

namespace BRIGHT.UpdateChecker.Views;

public partial class ForceUpdateWindow
{
    public ForceUpdateWindow(string initializedBy, DateTime initializedTime)
    {
        InitializeComponent();

        Message = $"Update was already started by {initializedBy} at {initializedTime}.{Environment.NewLine}Enter password to force the update:";

        DataContext = this;
    }

    public string Message { get; }

    /// <summary>
    /// Read from the password box on each access rather than stored.
    /// </summary>
    public string EnteredPassword => PasswordBox.Password;

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // True tells the caller to try forcing with the entered password.
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
