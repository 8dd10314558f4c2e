using System.Threading.Tasks;
using NetSparkleUpdater;
using BRIGHT.UpdateChecker.EventArguments;
using BRIGHT.UpdateChecker.Models;
using BRIGHT.UpdateChecker.Delegates;
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.UpdateChecker.Services;

/// <summary>
/// Interface defining required elements for Update handling.
/// </summary>
public interface IUpdateService
{
    /// <summary>
    /// Event handler to notify user that product update is available.
    /// </summary>
    event AsyncEventHandler<AppCast>? UpdateAvailable;

    /// <summary>
    /// Event Handler for just before an update is to be performed.
    /// </summary>
    /// <remarks>
    /// The event handlers are async, and the underlying NetSparkleUpdater assemblies are not async aware,
    /// and do not wait for those async events to finish before continuing processing.  be cautious
    /// about breaking code up into separate steps via async events as those might not execute
    /// in the order you expect, breaking the processing flow.
    /// </remarks>
    event AsyncEventHandler<UpdateEventArgs>? BeforeBeginUpdate;

    /// <summary>
    /// Event Handler for when the use is prompted and elects to be reminded later.
    /// </summary>
    event AsyncEventHandler<string>? RemindMeLaterEvent;

    /// <summary>
    /// Event Handler for when the "Remind me later about update" timer elapsed.
    /// </summary>
    event AsyncEventHandler<UpdateDelayedEventArgs>? UpdateDelayed;

    /// <summary>
    /// Event Handler for when the user opted to skip upgrading.
    /// </summary>
    event AsyncEventHandler<string>? UpdateCancelled;

    /// <summary>
    /// Event Handler for when an error occurs, and update needs to be cancelled.
    /// </summary>
    event AsyncEventHandler<UpdateErrorEventArgs>? UpdateError;

    /// <summary>
    /// Event Handler for when an error occurs due to update already in progress.
    /// </summary>
    event AsyncEventHandler<string>? UpdateInitializedByOtherUser;

    /// <summary>
    /// Configures/Initializes data members for the Update Checker Service.
    /// </summary>
    /// <param name="appCastUrl">URL of the AppCast file to use</param>
    /// <param name="brightCode">Settings for the BRIGHT Software Update Service.</param>
    /// <returns>True if successful in initializing, false if not.</returns>
    Task<bool> Initialize(string appCastUrl,
                          Package brightCode,
                          Package brightCodeAppCompat);

    /// <summary>
    /// Configures/Initializes data members for the Update Checker Service.
    /// </summary>
    /// <param name="appCastUrl">URL of the AppCast file to use</param>
    /// <param name="accessPath">Path to the Microsoft Access Database file to use</param>
    /// <param name="brightCode">Settings for the BRIGHT Software Update Service.</param>
    /// <returns>True if successful in initializing, false if not.</returns>
    Task<bool> Initialize(string appCastUrl,
                          string accessPath,
                          Package brightCode,
                          Package brightCodeAppCompat);

    /// <summary>
    /// Configures/Initializes data members for the Update Checker Service.
    /// </summary>
    /// <param name="appCastUrl">URL of the AppCast file to use</param>
    /// <param name="sqlServer">SQL Server Hostname to use</param>
    /// <param name="sqlDatabase">SQL Server Database to use</param>
    /// <param name="sqlUsername">SQL Server Username to use</param>
    /// <param name="sqlPassword">SQL Server Password to use</param>
    /// <param name="brightCode">Settings for the BRIGHT Software Update Service.</param>
    /// <returns>True if successful in initializing, false if not.</returns>
    Task<bool> Initialize(string appCastUrl,
                          string sqlServer,
                          string sqlDatabase,
                          string sqlUsername,
                          string sqlPassword,
                          Package brightCode,
                          Package brightCodeAppCompat);

    /// <summary>
    /// Checks for product updates
    /// </summary>
    Task CheckForUpdates();

    /// <summary>
    /// Commences BRIGHT Software Update.
    /// </summary>
    /// <returns>Task</returns>
    Task<bool> BeginUpdate();

    /// <summary>
    /// Performs a "Remind Me Later" action.
    /// </summary>
    Task RemindMeLater();

    /// <summary>
    /// Launches the UpdateInfo HTML Window
    /// </summary>
    void ShowUpdateInfoWindow();
}

/// <summary>
/// Internal implementation/methods for the Update Service
/// </summary>
internal interface IUpdateServiceInternal : IUpdateService
{
    /// <summary>
    /// Returns the NetSparkle Updater object.
    /// </summary>
    SparkleUpdater Updater { get; }

    /// <summary>
    /// Returns the Update object, if one exists.
    /// </summary>
    AppCastItem? GetUpdate();
}
