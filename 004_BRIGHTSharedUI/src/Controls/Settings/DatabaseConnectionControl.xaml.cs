/*
 * Hosts the database connection editor and keeps its IsDatabaseRequired flag in step with the
 * bound view model. Whichever of the two is set later, the flag is pushed into the view model, so
 * the order of setting them does not matter. When the combo box gets focus, the view model is
 * asked to load the database list on demand. A left mouse press on the combo box opens its popup.
 */
using BRIGHT.Shared.UI.Controls.Edits;
using BRIGHT.Shared.UI.ViewModels.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRIGHT.Shared.UI.Controls.Settings
{
   public partial class DatabaseConnectionControl : UserControl
   {
      /// <summary>
      /// The callback only acts when a view model is assigned. Setting the property to null does
      /// nothing, because there is no view model to receive the flag.
      /// </summary>
      public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          nameof(ViewModel),
          typeof(DatabaseConnectionControlViewModel),
          typeof(DatabaseConnectionControl),
          new PropertyMetadata(null, OnStateChanged));

      /// <summary>
      /// The default is true, so a view model assigned without ever setting this flag is still told
      /// that a database is required.
      /// </summary>
      public static readonly DependencyProperty IsDatabaseRequiredProperty = DependencyProperty.Register(
          nameof(IsDatabaseRequired),
          typeof(bool),
          typeof(DatabaseConnectionControl),
          new PropertyMetadata(true, OnIsDatabaseRequiredChanged));

      public DatabaseConnectionControlViewModel? ViewModel
      {
         get => (DatabaseConnectionControlViewModel)GetValue(ViewModelProperty);
         set => SetValue(ViewModelProperty, value);
      }

      public bool IsDatabaseRequired
      {
         get => (bool)GetValue(IsDatabaseRequiredProperty);
         set => SetValue(IsDatabaseRequiredProperty, value);
      }

      public DatabaseConnectionControl()
      {
         InitializeComponent();
      }

      private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         if (d is not DatabaseConnectionControl control)
         {
            return;
         }

         if (e.NewValue is DatabaseConnectionControlViewModel)
         {
            control.ApplyControlSettingsToState();
         }
      }

      private static void OnIsDatabaseRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         if (d is DatabaseConnectionControl control)
         {
            control.ApplyControlSettingsToState();
         }
      }

      /// <summary>
      /// Both property callbacks call this method. While ViewModel is still null, the flag is not
      /// lost: it is applied once a view model is assigned.
      /// </summary>
      private void ApplyControlSettingsToState()
      {
         ViewModel?.SetDatabaseRequired(IsDatabaseRequired);
      }

      /// <summary>
      /// Skips the lookup when a load is already running, when a database is not required, or when
      /// server, username or password is blank. Lookup failures end up in the view model's
      /// FeedbackMessage, not here.
      /// </summary>
      private void BsComboBoxEdit_GotFocus(object? sender, RoutedEventArgs? e)
      {
         if (ViewModel is null)
         {
            return;
         }

         if (ViewModel.IsDatabaseLoading)
         {
            return;
         }

         if (!ViewModel.CanLoadDatabasesOnDemand())
         {
            return;
         }

         ViewModel.LoadDatabasesOnDemandAsync();
      }

      /// <summary>
      /// This runs on the preview event, before the combo box handles the press itself. A popup
      /// that is already open is left as it is, and senders of any other type are ignored.
      /// </summary>
      private void BsComboBoxEdit_PreviewMouseLeftButtonDown(object? sender, MouseButtonEventArgs? e)
      {
         if (sender is not BsComboBoxEdit comboBox)
         {
            return;
         }

         if (!comboBox.IsPopupOpen)
         {
            comboBox.IsPopupOpen = true;
         }
      }
   }
}
