/*
 * Page-level view model that wraps the connection control's view model. It loads the stored
 * settings when the view loads and saves them only after a live connection test succeeds. Its own
 * save messages and the control's lookup feedback are merged into one FeedbackMessage, with save
 * messages taking priority. Whether saving is allowed is recomputed whenever the form, its
 * validation errors or the control's loading state change. The handlers subscribed in the
 * constructor are removed in OnViewUnloaded.
 */
using BRIGHT.Shared.Abstractions.Database;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Settings;
using BRIGHT.Shared.Resources.Language;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.SqlClient;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace BRIGHT.Shared.UI.ViewModels.Settings
{
   public partial class DatabaseConnectionViewModel : ObservableObject
   {
      /// <summary>
      /// Shown when validation fails on save. ClearRequiredFieldsFeedbackIfPossible compares
      /// against this exact text, so only this message is removed automatically once the errors are
      /// gone.
      /// </summary>
      private const string RequiredFieldsMessage = "Vul alle verplichte velden in.";
      private readonly ISettingsService _settingsService;
      /// <summary>
      /// Empty means there is no save message, and the control's feedback is shown instead.
      /// </summary>
      private string _saveFeedbackMessage = string.Empty;

      [ObservableProperty]
      [NotifyCanExecuteChangedFor(nameof(SaveConnectionCommand))]
      private bool isSaving;

      public DatabaseConnectionControlViewModel Connection { get; }

      /// <summary>
      /// A blank or whitespace-only save message counts as none and falls through to the control's
      /// feedback.
      /// </summary>
      public string FeedbackMessage
      {
         get
         {
            if (!string.IsNullOrWhiteSpace(_saveFeedbackMessage))
            {
               return _saveFeedbackMessage;
            }

            return Connection.FeedbackMessage;
         }
      }

      public event EventHandler? ConnectionSaved;

      public DatabaseConnectionViewModel(IDatabaseService databaseService, ISettingsService settingsService)
      {
         _settingsService = settingsService;
         Connection = new DatabaseConnectionControlViewModel(databaseService);
         Connection.PropertyChanged += Connection_PropertyChanged;
         Connection.Form.PropertyChanged += ConnectionForm_PropertyChanged;
         Connection.Form.ErrorsChanged += ConnectionForm_ErrorsChanged;
      }

      public void SetDatabaseRequired(bool isRequired)
      {
         Connection.SetDatabaseRequired(isRequired);
      }

      /// <summary>
      /// The stored ConnectionInfo may be null, in which case InitializeAsync fills in defaults.
      /// Command availability and FeedbackMessage are then refreshed for the newly filled form.
      /// </summary>
      [RelayCommand]
      private async Task OnViewLoaded()
      {
         IConnectionInfo? connectionInfo = _settingsService.LoadAppSettings<AppSettings>().ConnectionInfo;
         await Connection.InitializeAsync(connectionInfo);
         SaveConnectionCommand.NotifyCanExecuteChanged();
         OnPropertyChanged(nameof(FeedbackMessage));
      }

      /// <summary>
      /// Cleanup runs before the handlers are removed, so the cleared fields still raise these
      /// handlers once.
      /// </summary>
      [RelayCommand]
      private void OnViewUnloaded()
      {
         Connection.Cleanup();
         Connection.PropertyChanged -= Connection_PropertyChanged;
         Connection.Form.PropertyChanged -= ConnectionForm_PropertyChanged;
         Connection.Form.ErrorsChanged -= ConnectionForm_ErrorsChanged;
      }

      /// <summary>
      /// AllowConcurrentExecutions = false stops a second save from starting while the first is
      /// awaiting. Validate can set HasErrors, which is why CanExecute is refreshed right after it.
      /// </summary>
      [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(CanSave))]
      private async Task OnSaveConnection()
      {
         Connection.Form.Validate();
         SaveConnectionCommand.NotifyCanExecuteChanged();

         if (Connection.Form.HasErrors)
         {
            SetSaveFeedback(RequiredFieldsMessage);
            return;
         }

         IsSaving = true;

         try
         {
            ConnectionInfo connectionInfo = Connection.CreateConnectionInfo();
            // Settings are written only if this connection test succeeds. They are reloaded fresh
            // and only ConnectionInfo is replaced, so other stored settings are kept.
            // ConnectionSaved is raised only after the write.
            await connectionInfo.ValidateConnectionAsync();

            AppSettings appSettings = _settingsService.LoadAppSettings<AppSettings>();
            appSettings.ConnectionInfo = connectionInfo;
            _settingsService.SaveAppSettings(appSettings);

            SetSaveFeedback(string.Empty);
            ConnectionSaved?.Invoke(this, EventArgs.Empty);
         }
         catch (SqlException ex) when (ex.Number == -1)
         {
            SetSaveFeedback(Language.SQLSERVER_DOES_NOT_EXIST);
         }
         catch (SqlException ex) when (ex.Number == 18456)
         {
            SetSaveFeedback(Language.SQLSERVER_USER_NAME_ANDOR_PASSWORD_NOT_CORRECT);
         }
         catch (SqlException ex) when (ex.Number == 4060)
         {
            SetSaveFeedback(Language.SQLSERVER_DATABASE_DOES_NOT_EXIST);
         }
         catch (Exception)
         {
            SetSaveFeedback("Onverwachte foutmelding. Graag contact opnemen bij Contoso");
         }
         finally
         {
            // Runs whether the save succeeded or failed, so the button becomes enabled again.
            IsSaving = false;
            SaveConnectionCommand.NotifyCanExecuteChanged();
         }
      }

      /// <summary>
      /// Saving is blocked while a save is running, while the database list is loading, when
      /// required input is missing, or while the form has validation errors.
      /// </summary>
      private bool CanSave()
      {
         return !IsSaving && !Connection.IsDatabaseLoading && HasAllRequiredInput() && !Connection.Form.HasErrors;
      }

      /// <summary>
      /// For example, if a database is required and Database is blank, this returns false. If no
      /// database is required, server, username and password are enough.
      /// </summary>
      private bool HasAllRequiredInput()
      {
         if (!HasLookupInput())
         {
            return false;
         }

         return !Connection.Form.IsDatabaseRequired || !string.IsNullOrWhiteSpace(Connection.Form.Database);
      }

      private bool HasLookupInput()
      {
         return !string.IsNullOrWhiteSpace(Connection.Form.Server)
             && !string.IsNullOrWhiteSpace(Connection.Form.Username)
             && !string.IsNullOrWhiteSpace(Connection.Form.Password);
      }

      /// <summary>
      /// Forwards the control's feedback so the merged FeedbackMessage updates, and rechecks Save
      /// because it is disabled while the list is loading.
      /// </summary>
      private void Connection_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
      {
         if (e?.PropertyName == nameof(DatabaseConnectionControlViewModel.FeedbackMessage))
         {
            OnPropertyChanged(nameof(FeedbackMessage));
         }

         if (e?.PropertyName == nameof(DatabaseConnectionControlViewModel.IsDatabaseLoading))
         {
            SaveConnectionCommand.NotifyCanExecuteChanged();
         }
      }

      private void ConnectionForm_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
      {
         ClearRequiredFieldsFeedbackIfPossible();
         SaveConnectionCommand.NotifyCanExecuteChanged();
      }

      private void ConnectionForm_ErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
      {
         ClearRequiredFieldsFeedbackIfPossible();
         SaveConnectionCommand.NotifyCanExecuteChanged();
      }

      private void ClearRequiredFieldsFeedbackIfPossible()
      {
         if (!Connection.Form.HasErrors && _saveFeedbackMessage == RequiredFieldsMessage)
         {
            SetSaveFeedback(string.Empty);
         }
      }

      /// <summary>
      /// Setting the same text again returns early, so no redundant change notification is raised.
      /// </summary>
      private void SetSaveFeedback(string message)
      {
         if (_saveFeedbackMessage == message)
         {
            return;
         }

         _saveFeedbackMessage = message;
         OnPropertyChanged(nameof(FeedbackMessage));
      }
   }
}
