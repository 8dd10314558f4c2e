/*
 * Holds the editable connection form and the list of databases fetched from the server for the
 * entered credentials. InitializeAsync copies a stored connection into the form and keeps it as a
 * template for the fields the form does not edit. CreateConnectionInfo merges that template with
 * the trimmed form values. Changing Server, Username or Password clears the chosen database and
 * the fetched list, and a version counter makes lookups started before the change drop their
 * results. Lookup errors are reported through FeedbackMessage.
 */
using BRIGHT.Shared.Abstractions.Database;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Settings;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace BRIGHT.Shared.UI.ViewModels.Settings
{
   public partial class DatabaseConnectionControlViewModel : ObservableObject
   {
      private readonly IDatabaseService _databaseService;
      /// <summary>
      /// AccessPath and Package come only from this template and are copied into every
      /// CreateConnectionInfo result.
      /// </summary>
      private IConnectionInfo _connectionInfoTemplate = new ConnectionInfo();
      /// <summary>
      /// While true, Form_PropertyChanged does not reset anything, so filling Server, Username and
      /// Password during InitializeAsync keeps the restored Database.
      /// </summary>
      private bool _isInitializing;
      /// <summary>
      /// Incremented by InvalidateDatabaseLookupCache, so a lookup started for earlier values
      /// drops its result.
      /// </summary>
      private int _lookupVersion;

      [ObservableProperty]
      private bool isDatabaseLoading;

      [ObservableProperty]
      private string feedbackMessage = string.Empty;

      [ObservableProperty]
      private IReadOnlyList<string> databases = Array.Empty<string>();

      public DatabaseConnectionForm Form { get; } = new();

      public DatabaseConnectionControlViewModel(IDatabaseService databaseService)
      {
         _databaseService = databaseService;
         Form.PropertyChanged += Form_PropertyChanged;
      }

      /// <summary>
      /// Turning the requirement off drops any running lookup and the fetched list and clears the
      /// feedback. Turning it on leaves the list empty until the next on-demand load.
      /// </summary>
      public void SetDatabaseRequired(bool isRequired)
      {
         Form.IsDatabaseRequired = isRequired;
         _connectionInfoTemplate.IsDatabaseRequired = isRequired;

         if (!isRequired)
         {
            InvalidateDatabaseLookupCache();
            SetFeedback(string.Empty);
            return;
         }
      }

      /// <summary>
      /// The template's IsDatabaseRequired is overwritten with the form's current flag, so the
      /// host's setting takes priority over the stored one. The method finishes synchronously. The
      /// try/finally clears _isInitializing even if a setter throws. The invalidation at the end
      /// discards results from any earlier lookup.
      /// </summary>
      public Task InitializeAsync(IConnectionInfo? connectionInfo)
      {
         _connectionInfoTemplate = CloneConnectionInfo(connectionInfo);
         _connectionInfoTemplate.IsDatabaseRequired = Form.IsDatabaseRequired;

         _isInitializing = true;
         try
         {
            Form.Server = connectionInfo?.Server ?? ".\\SQLEXPRESS";
            Form.Username = connectionInfo?.Username ?? "BRIGHT";
            Form.Password = connectionInfo?.Password ?? string.Empty;
            Form.Database = Form.IsDatabaseRequired
               ? connectionInfo?.Database?.Trim() ?? string.Empty
               : string.Empty;
            SetFeedback(string.Empty);
         }
         finally
         {
            _isInitializing = false;
         }

         InvalidateDatabaseLookupCache();
         return Task.CompletedTask;
      }

      /// <summary>
      /// Invalidating first stops a running lookup from filling the list again. Clearing Server and
      /// the other fields afterwards also goes through Form_PropertyChanged, which invalidates once
      /// more and empties Database.
      /// </summary>
      public void Cleanup()
      {
         InvalidateDatabaseLookupCache();
         Form.Server = string.Empty;
         Form.Username = string.Empty;
         Form.Password = string.Empty;
         Form.Database = string.Empty;
         SetFeedback(string.Empty);
      }

      /// <summary>
      /// ConnectionType is always SQL. Password is not trimmed, unlike the other text fields.
      /// Database is empty when no database is required.
      /// </summary>
      public ConnectionInfo CreateConnectionInfo()
      {
         return new ConnectionInfo
         {
            AccessPath = _connectionInfoTemplate.AccessPath,
            Package = _connectionInfoTemplate.Package,
            ConnectionType = ConnectionType.SQL,
            Server = Form.Server.Trim(),
            Database = Form.IsDatabaseRequired ? Form.Database?.Trim() : string.Empty,
            Username = Form.Username.Trim(),
            Password = Form.Password,
            IsDatabaseRequired = Form.IsDatabaseRequired
         };
      }

      /// <summary>
      /// When a lookup is not allowed, the list and feedback are cleared rather than left showing
      /// results from earlier input.
      /// </summary>
      public async Task LoadDatabasesOnDemandAsync()
      {
         if (!CanLoadDatabasesOnDemand())
         {
            Databases = Array.Empty<string>();
            SetFeedback(string.Empty);
            return;
         }

         await LoadDatabasesAsync();
      }

      public bool CanLoadDatabasesOnDemand()
      {
         return Form.IsDatabaseRequired && HasDatabaseLookupFields();
      }

      /// <summary>
      /// Only edits to Server, Username or Password reset the lookup. For example, changing Server
      /// from A to B drops the list fetched from A and clears the selected database, because it may
      /// not exist on B. Editing Database itself resets nothing.
      /// </summary>
      private void Form_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
      {
         if (_isInitializing || !ShouldResetDatabase(e?.PropertyName))
         {
            return;
         }

         InvalidateDatabaseLookupCache();
         Form.Database = string.Empty;
         SetFeedback(string.Empty);
      }

      private bool HasDatabaseLookupFields()
      {
         return !string.IsNullOrWhiteSpace(Form.Server)
             && !string.IsNullOrWhiteSpace(Form.Username)
             && !string.IsNullOrWhiteSpace(Form.Password);
      }

      /// <summary>
      /// The version is captured before the await and compared afterwards. For example, the lookup
      /// captures 3, the user edits Password, and the counter moves to 4. The result for 3 is then
      /// discarded, and IsDatabaseLoading is left as version 4 set it.
      /// </summary>
      private async Task LoadDatabasesAsync()
      {
         int lookupVersion = _lookupVersion;
         try
         {
            IsDatabaseLoading = true;
            IReadOnlyList<string> databases = await _databaseService.GetDatabasesAsync(CreateLookupConnectionInfo());
            if (lookupVersion != _lookupVersion)
            {
               return;
            }

            Databases = databases;

            // A selected database missing from the new list is cleared. The comparison ignores
            // case, so "Sales" is kept when the list contains "SALES".
            if (!string.IsNullOrWhiteSpace(Form.Database)
                && !databases.Any(db => string.Equals(db, Form.Database, StringComparison.OrdinalIgnoreCase)))
            {
               Form.Database = string.Empty;
            }
         }
         catch (Exception ex)
         {
            if (lookupVersion != _lookupVersion)
            {
               return;
            }

            // On failure the list is emptied and the exception message becomes the feedback.
            Databases = Array.Empty<string>();
            SetFeedback(ex.Message);
         }
         finally
         {
            // A newer lookup owns the flag once this one is dropped.
            if (lookupVersion == _lookupVersion)
            {
               IsDatabaseLoading = false;
            }
         }
      }

      /// <summary>
      /// IsDatabaseLoading is reset here because a dropped lookup's finally block will not reset
      /// it.
      /// </summary>
      private void InvalidateDatabaseLookupCache()
      {
         _lookupVersion++;
         IsDatabaseLoading = false;
         Databases = Array.Empty<string>();
      }

      /// <summary>
      /// The lookup connects without a database, so the list can be fetched before one is chosen.
      /// </summary>
      private ConnectionInfo CreateLookupConnectionInfo()
      {
         ConnectionInfo connectionInfo = CreateConnectionInfo();
         connectionInfo.IsDatabaseRequired = false;
         connectionInfo.Database = string.Empty;

         return connectionInfo;
      }

      /// <summary>
      /// Returns a field-by-field copy, or a default ConnectionInfo for null, so later changes to
      /// the template's properties do not reach the caller's object.
      /// </summary>
      private static IConnectionInfo CloneConnectionInfo(IConnectionInfo? connectionInfo)
      {
         return connectionInfo is not null
             ? new ConnectionInfo
             {
                AccessPath = connectionInfo.AccessPath,
                ConnectionType = connectionInfo.ConnectionType,
                Database = connectionInfo.Database,
                IsDatabaseRequired = connectionInfo.IsDatabaseRequired,
                Package = connectionInfo.Package,
                Password = connectionInfo.Password,
                Server = connectionInfo.Server,
                Username = connectionInfo.Username
             }
             : new ConnectionInfo();
      }

      private static bool ShouldResetDatabase(string? propertyName)
      {
         return propertyName is nameof(DatabaseConnectionForm.Server)
                  or nameof(DatabaseConnectionForm.Username)
                  or nameof(DatabaseConnectionForm.Password);
      }

      private void SetFeedback(string message)
      {
         FeedbackMessage = message;
      }
   }
}
