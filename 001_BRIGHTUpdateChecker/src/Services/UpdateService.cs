using System.IO;
using System.Windows;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.UpdateChecker.Delegates;
using BRIGHT.UpdateChecker.EventArguments;
using BRIGHT.UpdateChecker.Exceptions;
using BRIGHT.UpdateChecker.ExtensionsMethods;
using BRIGHT.UpdateChecker.Factories;
using BRIGHT.UpdateChecker.Interfaces;
using BRIGHT.UpdateChecker.Models;
using BRIGHT.UpdateChecker.Utility;
using BRIGHT.UpdateChecker.Views;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using Application = System.Windows.Application;

namespace BRIGHT.UpdateChecker.Services;

/// <summary>
/// Service class that handles the update logic.
/// </summary>
/// <seealso cref="IUpdateService" />
public class UpdateService : IUpdateService, IUpdateServiceInternal
{
    private Package _brightCode;
    private Package _brightCodeAppCompat;
    
    private string? _accessPath;
    private string? _sqlServer;
    private string? _sqlDatabase;
    private string? _sqlUsername;
    private string? _sqlPassword;
    
    /// <summary>
    /// The URL that will be called to extract the update information from.
    /// </summary>
    private string? _appCastUrl;

    private readonly IServiceProvider _serviceProvider; // Injected dependencies
    private readonly ITimerService _timerService; // Injected dependencies
    private IDatabaseConnector? _databaseConnector;

    private AppCast? _appCast;
    private UpdateInfo? _updateInfo;

    /// <summary>
    /// Folder passed to the installer as application_path. A trailing backslash is dropped, and an
    /// executable inside a "UI" subfolder maps to its parent. For example, "C:\App\UI\" becomes
    /// "C:\App", and "C:\App\" becomes "C:\App".
    /// </summary>
    private static string APPLICATION_PATH
    {
        get
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory ?? string.Empty;
            // Trimming first lets the "\UI" suffix test match. It also stops the quoted argument
            // from ending in a backslash right before its closing quote, which standard Windows
            // argument parsing reads as an escaped quote.
            baseDir = baseDir.EndsWith('\\') ? baseDir.TrimEnd('\\') : baseDir;

            // If the executable is inside a subfolder ("UI"), return the parent folder.
            if (baseDir.EndsWith("\\UI", StringComparison.OrdinalIgnoreCase))
            {
                var parent = Path.GetDirectoryName(baseDir);
                if (!string.IsNullOrEmpty(parent))
                    return parent;
            }

            // Otherwise return the app's base directory (trimmed of trailing backslash).
            return baseDir;
        }
    }

    /// <summary>
    /// Gets or sets the updater.
    /// </summary>
    /// <value>
    /// The updater.
    /// </value>
    public SparkleUpdater? Updater { get; private set; }
        
    /// <summary>
    /// Occurs when an update is available.
    /// </summary>
    public event AsyncEventHandler<AppCast?>? UpdateAvailable;

    /// <summary>
    /// Occurs before the update is beginned to allow for the user to cancel or delay it with a given message.
    /// </summary>
    public event AsyncEventHandler<UpdateEventArgs?>? BeforeBeginUpdate;

    /// <summary>
    /// Occurs when an update is delayed.
    /// </summary>
    public event AsyncEventHandler<UpdateDelayedEventArgs?>? UpdateDelayed;

    /// <summary>
    /// Occurs when a delayed update is canceled.
    /// </summary>
    public event AsyncEventHandler<string?>? UpdateCancelled;

    /// <summary>
    /// Occurs when an error happens during an update.
    /// </summary>
    public event AsyncEventHandler<UpdateErrorEventArgs?>? UpdateError;

    /// <summary>
    /// Occurs when an update is already initialized by another user.
    /// </summary>
    public event AsyncEventHandler<string?>? UpdateInitializedByOtherUser;

    /// <summary>
    /// Event that fires when user clicks "remind me later" button in UpdateWindow
    /// </summary>
    public event AsyncEventHandler<string?>? RemindMeLaterEvent;

    /// <summary>
    /// Gets a value indicating whether the updater will install an update and the current application will be stopped and replaced by the new version.
    /// </summary>
    /// <value>
    /// <c>true</c> if [initialize user]; otherwise, <c>false</c>.
    /// </value>
    public bool IsInitializingUser { get; private set; }

    private bool _isInitialized = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateService"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <param name="timerService">The timer service.</param>
    public UpdateService(
        IServiceProvider serviceProvider,
        ITimerService timerService)
    {
        _serviceProvider = serviceProvider;
        _timerService = timerService;
    }
        
    /// <summary>
    /// Initialize the service with the given parameters.
    /// </summary>
    /// <param name="appCastUrl">The url that contains the information about the update.</param>
    /// <param name="brightCode">bright code projectnumber</param>
    /// <param name="brightCodeAppCompat">bright verze number</param>
    public async Task<bool> Initialize(string appCastUrl, Package brightCode, Package brightCodeAppCompat)
    {
        try
        {
            // A null package throws here and is reported through UpdateError as an unexpected
            // error. No Initialize overload lets an exception escape; each returns false instead.
            ArgumentNullException.ThrowIfNull(brightCode);
            ArgumentNullException.ThrowIfNull(brightCodeAppCompat);
            // Stored before Init, which reads _brightCode when it touches the update table.
            _brightCode = brightCode;
            _brightCodeAppCompat = brightCodeAppCompat;

            // No database: we don't track database-driven update state
            _databaseConnector = new NoDatabaseConnector();

            await Init(appCastUrl);
            
            return true;
        }
        catch (InitializationException e)
        {
            await OnUpdateError("One or more components weren't initialized correctly.", e);
        }
        catch (Exception e)
        {
            await OnUpdateError("Unexpected error.", e);
        }

        return false;
    }

    /// <summary>
    /// Initializes the service for use with an access database connection
    /// </summary>
    /// <param name="appCastUrl">The URL pointing to the appcast.</param>
    /// <param name="accessPath">The path to the access database.</param>
    /// <param name="brightCode">bright code number</param>
    /// <param name="brightCodeAppCompat">bright verze number</param>
    /// <returns></returns>
    public async Task<bool> Initialize(string appCastUrl, string accessPath, Package brightCode, Package brightCodeAppCompat)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(brightCode);
            ArgumentNullException.ThrowIfNull(brightCodeAppCompat);
            _brightCode = brightCode;
            _brightCodeAppCompat = brightCodeAppCompat;
            _accessPath = accessPath;
            var connectionString = UpdaterExtensions.BuildAccessConnectionString(accessPath);
            // The constructor validates the string and throws InvalidConnectionStringException,
            // which is caught below.
            _databaseConnector = new OleDbDatabaseConnector(connectionString);

            await Init(appCastUrl);

            return true;
        }
        catch (InvalidConnectionStringException e)
        {
            await OnUpdateError("The connectionstring was invalid.", e);
        }
        catch (InitializationException e)
        {
            await OnUpdateError("One or more components weren't initialized correctly.", e);
        }
        catch (Exception e)
        {
            await OnUpdateError("Unexpected error.", e);
        }

        return false;
    }

    /// <summary>
    /// Initializes the service for use with an SQL database connection
    /// </summary>
    /// <param name="appCastUrl">The URL pointing to the appcast.</param>
    /// <param name="sqlServer">The SQL database hostname</param>
    /// <param name="sqlDatabase">The database name</param>
    /// <param name="sqlUsername">Username for Trusted_Connection=False</param>
    /// <param name="sqlPassword">The database password</param>
    /// <param name="brightCode">bright code number</param>
    /// <param name="brightCodeAppCompat">bright verze number</param>
    /// <returns></returns>
    public async Task<bool> Initialize(string appCastUrl, string sqlServer, string sqlDatabase, string sqlUsername, string sqlPassword, Package brightCode, Package brightCodeAppCompat)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(brightCode);
            ArgumentNullException.ThrowIfNull(brightCodeAppCompat);
            _brightCode = brightCode;
            _brightCodeAppCompat = brightCodeAppCompat;
            _sqlServer = sqlServer;
            _sqlDatabase = sqlDatabase;
            _sqlUsername = sqlUsername;
            _sqlPassword = sqlPassword;
            var connectionString = UpdaterExtensions.BuildSqlConnectionString(sqlServer,sqlDatabase,sqlUsername,sqlPassword);
            _databaseConnector = new SQLDatabaseConnector(connectionString);

            await Init(appCastUrl);

            return true;
        }
        catch (InvalidConnectionStringException e)
        {
            await OnUpdateError("The connectionstring was invalid.", e);
        }
        catch (InitializationException e)
        {
            await OnUpdateError("One or more fields weren't initialized correctly.", e);
        }
        catch (Exception e)
        {
            await OnUpdateError("Unexpected error.", e);
        }

        return false;
    }


    /// <summary>
    /// Order matters. The updater must exist before IsRestartAfterUpdate, which throws without it.
    /// _isInitialized is set only after every step succeeds, so after a failed Init,
    /// CheckForUpdates and BeginUpdate refuse to run.
    /// </summary>
    private async Task Init(string appCastUrl)
    {
        if (_databaseConnector is null)
            throw new InitializationException("Database connector was not properly initialized.");

        _appCastUrl = appCastUrl;
        Updater = SparkleUpdaterFactory.Create(appCastUrl);

        // Check if update is a restart
        if (IsRestartAfterUpdate())
        {
            var curr = Updater.GetInstalledVersion();
            // A version change since the last run means the installer finished, so the row is
            // moved to Completed. The connector only advances a row that sits one progress step
            // below the new value.
            await _databaseConnector.SetUpdateProgress(UpdateProgress.Completed, SystemUtility.CurrentUser, _brightCode, curr);
        }
        else
        {
            // Check if someone initialized a failed update
            // If this update was initialized by us, reset all initialized flags
            var result = await _databaseConnector.GetUpdateInProgress(_brightCode);
            if (result is UpdateStartedInfo updateStartedInfo)
            {
                // Only a row started by the current user is marked Failed here. Another user's row
                // is left for HandleInitializeUpdate, which offers a takeover.
                if (updateStartedInfo.InitializedBy == SystemUtility.CurrentUser)
                    await ResetFailedUpdate(updateStartedInfo.InitializedBy);
            }
        }

        // Check if update is initialized after our check (GetUpdateInProgress()) and wait for it to finish
        _timerService.SetTimer(TimeSpan.FromSeconds(5), CheckIfUpdateInitializedByOtherUser);

        _isInitialized = true;
    }

    /// <summary>
    /// Runs from the timer set in Init. Rows from the current user are skipped because Init already
    /// handled them.
    /// </summary>
    private async Task CheckIfUpdateInitializedByOtherUser()
    {
        if (_databaseConnector is null)
            throw new InitializationException("Database connector was not properly initialized");

        var result = await _databaseConnector.GetUpdateInProgress(_brightCode);
        if (result is UpdateStartedInfo updateStartedInfo)
        {
            if (updateStartedInfo.InitializedBy != SystemUtility.CurrentUser)
                await OnUpdateInitializedByOtherUser(updateStartedInfo);
        }
    }

    private async Task OnUpdateInitializedByOtherUser(UpdateStartedInfo updateStartedInfo)
    {
        // The null check is needed because awaiting the null that ?. yields would throw. With
        // several subscribers, only the last handler's task is awaited.
        if (UpdateInitializedByOtherUser is not null)
            await UpdateInitializedByOtherUser?.Invoke(this, updateStartedInfo.InitializedBy)!;
    }

    private async Task ResetFailedUpdate(string initializedBy)
    {
        if (_databaseConnector is null)
            throw new InitializationException("Database connector was not properly initialized.");

        await _databaseConnector.SetUpdateProgress(UpdateProgress.Failed, initializedBy, _brightCode);
    }

    /// <summary>
    /// Checks for updates.
    /// </summary>
    public async Task CheckForUpdates()
    {
        try
        {
            if (!_isInitialized)
                throw new InitializationException("Initialize() should be called before running any update logic.");

            if (Updater is null || string.IsNullOrWhiteSpace(_appCastUrl))
                throw new InitializationException("Database connector was not properly initialized.");

            // Nothing is stored and no event is raised unless an update is available. Until then,
            // BeginUpdate fails its checks.
            var updateInfo = await Updater.CheckForUpdatesQuietly(false);
            

            if (updateInfo is not null)
            {
                if (updateInfo.Status == UpdateStatus.UpdateAvailable)
                {
                    _updateInfo = updateInfo;
                    // The feed is loaded again as an AppCast because SetUpdaterArguments reads the
                    // channel link, framework flag and item version from this model.
                    _appCast = await AppCast.LoadFromUrl(_appCastUrl);

                    await OnUpdateAvailable();
                }
            }
        }
        catch (InitializationException e)
        {
            await OnUpdateError("One or more fields weren't initialized correctly.", e);
        }
        catch (InvalidCastException e)
        {
            await OnUpdateError("Something went wrong trying to read the update information", e);
        }
        catch (Exception e) 
        {
            await OnUpdateError("Unexpected error.", e);
        }
    }

    /// <summary>
    /// Fires the remind me later event
    /// </summary>
    public async Task RemindMeLater()
    {
        if (RemindMeLaterEvent is not null)
            await RemindMeLaterEvent?.Invoke(this, string.Empty)!;
    }

    private async Task OnUpdateAvailable()
    {
        if (_appCast is null)
            throw new InitializationException("AppCast was not properly initialized.");

        if (UpdateAvailable is not null)
            await UpdateAvailable?.Invoke(this, _appCast)!;
    }

    /// <summary>
    /// Initiates the update.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> BeginUpdate()
    {
        try
        {
            if (!_isInitialized)
                throw new InitializationException("Initialize() needs to be called before executing any update logic!");

            if (Updater is null)
                throw new InitializationException("The updater was not properly initialized.");

            if (_appCast is null)
                throw new InitializationException("Appcast was not properly initialized.");

            if (_updateInfo is null)
                throw new InitializationException("UpdateInfo was not properly initialized.");

            // A new UpdateEventArgs is created on every round, so a handler must set its choice
            // again each time.
            var updateEventArgs = await OnBeforeBeginUpdate();

            // User wants us to delay. Recall the begin update method after waiting
            if (updateEventArgs.ContinuationOptions == UpdateEventArgs.UpdateContinuationOptions.Delay)
            {
                // A delay re-raises BeforeBeginUpdate after waiting. There is no limit on how
                // often this repeats, and each round nests another await of BeginUpdate.
                await OnUpdateDelayed(new UpdateDelayedEventArgs(updateEventArgs.Message, updateEventArgs.DelayInterval));

                await Task.Delay(updateEventArgs.DelayInterval);

                return await BeginUpdate();
            }

            // User wants to cancel the update
            if (updateEventArgs.ContinuationOptions == UpdateEventArgs.UpdateContinuationOptions.Cancel)
            {
                await OnUpdateCancelled(updateEventArgs);
                return false;
            }

            // User wants to continue the update
            if (updateEventArgs.ContinuationOptions == UpdateEventArgs.UpdateContinuationOptions.Continue)
            {
                return await OnUpdateContinue(updateEventArgs);
            }
        }
        catch (InitializationException e)
        {
            await OnUpdateError("One or more fields weren't initialized correctly.", e);
        }
        catch (Exception e)
        {
            await OnUpdateError("Unexpected error.", e);
        }

        // Also reached when none of the three options matched; false is then returned without any
        // event.
        return false;
    }

    private async Task<UpdateEventArgs> OnBeforeBeginUpdate()
    {
        var updateEventArgs = new UpdateEventArgs();

        if (BeforeBeginUpdate is not null)
            await BeforeBeginUpdate?.Invoke(this, updateEventArgs)!;

        return updateEventArgs;
    }

    private async Task OnUpdateDelayed(UpdateDelayedEventArgs e)
    {
        if (UpdateDelayed is not null)
            await UpdateDelayed?.Invoke(this, e)!;
    }

    private async Task OnUpdateCancelled(UpdateEventArgs updateEventArgs)
    {
        if (UpdateCancelled is not null)
        {
            // The box appears only when UpdateCancelled has a subscriber, and it blocks until
            // closed before the event fires.
            MessageBox.Show(updateEventArgs.Message, "Update Cancelled", MessageBoxButton.OK, MessageBoxImage.Information);
            await UpdateCancelled?.Invoke(this, updateEventArgs.Message)!;
        }
    }

    private async Task<bool> OnUpdateContinue(UpdateEventArgs updateEventArgs)
    {
        if (Updater is null)
            throw new InitializationException("Updater was not properly initialized.");

        // From here the table holds an Initialized row for the current user. Any failure in the
        // callback or when starting the download marks that row Failed and rethrows, so
        // BeginUpdate reports it through UpdateError.
        var updateInitialized = await HandleInitializeUpdate();

        if (!updateInitialized)
            return false;

        try
        {
            await HandleContinuationCallback(updateEventArgs);
            await StartUpdate();
            return true;
        }
        catch (Exception)
        {
            await ResetFailedUpdate(SystemUtility.CurrentUser);
            throw;
        }
    }

    private async Task StartUpdate()
    {
        if (Updater is null)
            throw new InitializationException("Updater was not properly initialized.");

        // Arguments are set before the download begins so the installer launched afterwards
        // receives them.
        SetUpdaterArguments();

        var update = GetUpdate();
        // Recorded before the download so other users see the update as Started. If this process
        // ends before the restart, the next Init by the same user marks the row Failed.
        await _databaseConnector!.SetUpdateProgress(UpdateProgress.Started, SystemUtility.CurrentUser, _brightCode, update.Version);

        await Updater.InitAndBeginDownload(update);
    }

    private async Task HandleContinuationCallback(UpdateEventArgs updateEventArgs)
    {
        if (updateEventArgs.CanContinueUpdateCallback != null)
        {
            CanContinueUpdateResult result;

            // Fire callback until the user wants to proceed
            do
            {
                result = await updateEventArgs.CanContinueUpdateCallback?.Invoke()!;

                // Waits DelayInterval (from the arguments chosen in BeforeBeginUpdate) before
                // asking again; UpdateDelayed subscribers are told why.
                if (!result.CanContinue)
                {
                    await OnUpdateDelayed(new UpdateDelayedEventArgs(result.Message, updateEventArgs.DelayInterval));

                    await Task.Delay(updateEventArgs.DelayInterval);
                }

            } while (!result.CanContinue);
        }
    }

    private async Task<bool> HandleInitializeUpdate()
    {
        var result = await _databaseConnector!.GetUpdateInProgress(_brightCode);
        // Both Started and Initialized rows block, including rows from the current user. A second
        // BeginUpdate in the same process therefore also asks for a takeover.
        if (result is UpdateStartedInfo updateStartedInfo && updateStartedInfo.Progress is UpdateProgress.Started or UpdateProgress.Initialized)
        {
            // Dialogs run on the UI thread through the dispatcher, and Invoke blocks this method
            // until the window closes. A dialog closed without confirming counts as no.
            var forceUpdateRequested = Application.Current.Dispatcher.Invoke<bool>(() =>
            {
                var updateAlreadyStartedWindow = new UpdateAlreadyStartedWindow(updateStartedInfo.InitializedBy, updateStartedInfo.InitializedTime) { Owner = Application.Current.MainWindow };

                return updateAlreadyStartedWindow.ShowDialog().GetValueOrDefault();
            });

            if (!forceUpdateRequested)
                return false;

            var enteredPassword = Application.Current.Dispatcher.Invoke(() =>
            {
                var forceUpdateWindow = new ForceUpdateWindow(updateStartedInfo.InitializedBy, updateStartedInfo.InitializedTime) { Owner = Application.Current.MainWindow, Height = 200 };

                // A cancelled password window yields null, which fails the check below.
                return forceUpdateWindow.ShowDialog().GetValueOrDefault() ? forceUpdateWindow.EnteredPassword : null;
            });

            if (!string.IsNullOrWhiteSpace(enteredPassword) && ValidateForceUpdatePassword(enteredPassword))
            {
                // The other user's row is marked Failed before a new Initialized row is written
                // for the current user.
                await ResetFailedUpdate(updateStartedInfo.InitializedBy);

                await InitializeUpdate();

                return true;
            }

            return false;
        }

        await InitializeUpdate();

        return true;
    }

    private static string FORCEUPDATEPASSWORD = "<FORCE_UPDATE_PASSWORD>";

    /// <summary>
    /// Exact, case-sensitive ordinal comparison.
    /// </summary>
    private bool ValidateForceUpdatePassword(string password)
    {
        return FORCEUPDATEPASSWORD == password;
    }

    private async Task InitializeUpdate()
    {
        if (Updater is null || _databaseConnector is null)
            throw new InitializationException("Updater was not properly initialized.");

        await _databaseConnector.SetUpdateInitializedFlag(GetUpdate(), _brightCode);

        // Set only after the row is written, so a database failure leaves it false.
        IsInitializingUser = true;
    }

    private bool IsRestartAfterUpdate()
    {
        if (Updater is null)
            throw new InitializationException("Updater was not properly initialized");

        var previousVersion = Updater.Configuration.PreviousVersionOfSoftwareRan;

        var currentVersion = Updater.GetInstalledVersion();

        if (string.IsNullOrEmpty(previousVersion)) // This is the first time the application is running
            return false;

        var previousVersionNumbers = previousVersion.Split('.');
        var currentVersionNumbers = currentVersion.Split('.');

        var majorDifferent = false;
        var minorDifferent = false;
        var buildDifferent = false;

        // With fewer than three parts, comparisons made before the missing index keep their result
        // and the rest stay false. "1.2" to "1.3" gives true, while "1.2" to "1.2.5" gives false.
        try
        {
            majorDifferent = previousVersionNumbers[0] != currentVersionNumbers[0];
            minorDifferent = previousVersionNumbers[1] != currentVersionNumbers[1];
            buildDifferent = previousVersionNumbers[2] != currentVersionNumbers[2];
        }
        catch (IndexOutOfRangeException)
        {
            // Ignore
        }

        return majorDifferent || minorDifferent || buildDifferent;
    }

    /// <summary>
    /// Shows the update information window.
    /// </summary>
    public void ShowUpdateInfoWindow()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Nothing is shown if UpdateWindow is not registered with the service provider.
            if (_serviceProvider.GetService(typeof(UpdateWindow)) is UpdateWindow updateWindow)
                updateWindow.ShowDialog();
        });
    }

    /// <summary>
    /// Returns the update from the update information.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="BRIGHT.UpdateChecker.Exceptions.InitializationException">UpdateInfo was not initialized.</exception>
    public AppCastItem GetUpdate()
    {
        if (_updateInfo is null || !_updateInfo.Updates.Any())
            throw new InitializationException("UpdateInfo was not initialized.");

        // Only the first entry of Updates is used, and an empty list throws above.
        return _updateInfo.Updates.First();
    }

    /// <summary>
    /// Sets the updater arguments.
    /// </summary>
    /// <exception cref="BRIGHT.UpdateChecker.Exceptions.InitializationException">AppCast or updater were not initialized correctly.</exception>
    private void SetUpdaterArguments()
    {
        if (_appCast is null || Updater is null)
            throw new InitializationException("AppCast or updater were not initialized correctly.");

        // Joined as key=value pairs separated by spaces, e.g. application_path="C:\App" ...
        // update=true. Values that may hold spaces are quoted here, so unquoted values must
        // contain none. A bool renders as True or False, and a null leaves nothing after "=". The
        // version here comes from the AppCast item, while the table receives the version from
        // GetUpdate().
        var arguments = new Dictionary<string, object?>
        {
            { "application_path", "\"" + APPLICATION_PATH + "\"" },
            { "download_link", _appCast.Channel.Link },
            { "force_framework_update", _appCast.Channel.ForceFrameworkUpdate },
            { "brightCode", (int)_brightCode },
            { "brightCodeAppCompat", (int)_brightCodeAppCompat },
            { "version", "\"" + _appCast.Channel.Item!.Enclosure!.Version + "\"" },
            { "update", "true" }
        };

        // SQL Server connection details are passed as arguments, and Access passes only its file
        // path. Without a database, installAccessDbEngine and installDotNet are both passed as
        // False.
        if (_databaseConnector is SQLDatabaseConnector)
        {
            arguments.Add("database", "\"" + _sqlServer + "\"");
            arguments.Add("catalog", "\"" + _sqlDatabase + "\"");
            arguments.Add("sqlUsername", "\"" + _sqlUsername + "\"");
            arguments.Add("sqlPassword", "\"" + _sqlPassword + "\"");
            arguments.Add("installAccessDbEngine", false);
        }
        else if (_databaseConnector is OleDbDatabaseConnector)
        {   
            arguments.Add("access_path", "\"" + _accessPath + "\"");
        }
        else if (_databaseConnector is NoDatabaseConnector)
        {   
            arguments.Add("installAccessDbEngine", false);
            arguments.Add("installDotNet", false);
        }

        var customUpdaterArguments = string.Join(" ", arguments.Select(kv => kv.Key + "=" + kv.Value));

        Updater.CustomInstallerArguments = customUpdaterArguments;
    }

    /// <summary>
    /// When UpdateError has no subscriber, errors are swallowed without any notice.
    /// </summary>
    private async Task OnUpdateError(string message, Exception exception)
    {
        if (UpdateError is not null)
            await UpdateError?.Invoke(this, new UpdateErrorEventArgs(message, exception))!;
    }
}

/// <summary>
/// No-op database connector used when the parent application doesn't need database operations.
/// </summary>
internal class NoDatabaseConnector : IDatabaseConnector
{
    /// <summary>
    /// Returning null means no update is in progress, so every coordination check passes.
    /// </summary>
    public Task<UpdateStartedInfo?> GetUpdateInProgress( Package brightCode)
        => Task.FromResult<UpdateStartedInfo?>(null);

    public Task SetUpdateInitializedFlag(NetSparkleUpdater.AppCastItem appCastItem, Package brightCode)
        => Task.CompletedTask;

    public Task SetUpdateProgress(UpdateProgress progress, string initializedBy, Package brightCode, string? version = null)
        => Task.CompletedTask;
}
