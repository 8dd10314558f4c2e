/*
 * Backs the update dialog. The constructor fills the display texts from the pending app cast item
 * and listens for delay notices. The start command then drives a NetSparkle download whose events
 * move the dialog through waiting, downloading, installing and shutdown. Download events are
 * attached only while an attempt runs, to the single SparkleUpdater held in _subscribedUpdater,
 * and are detached on failure or disposal. A failed start or a download error clears the flags and
 * restores the critical flag from the app cast, so the user can try again. After Dispose, the
 * handlers ignore late events.
 */
using BRIGHT.UpdateChecker.EventArguments;
using BRIGHT.UpdateChecker.ExtensionsMethods;
using BRIGHT.UpdateChecker.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NetSparkleUpdater;
using NetSparkleUpdater.Events;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace BRIGHT.UpdateChecker.ViewModels
{
    public partial class UpdateViewModel : ObservableObject, IDisposable
    {
        #region Fields, Properties & Commands

        /// <summary>
        /// This is the same instance passed to the constructor, kept through its internal interface
        /// for BeginUpdate, GetUpdate and Updater.
        /// </summary>
        private readonly IUpdateServiceInternal _updateService;

        /// <summary>
        /// The remind-me-later command invokes this without a null check, so the view must set it
        /// before that command can run.
        /// </summary>
        public Action CloseAction { get; set; }
        public event EventHandler CloseRequested;

        #region Dialog panel

        [ObservableProperty]
        public partial string Title { get; set; } = "";

        [ObservableProperty]
        public partial string Subtitle { get; set; } = "";

        [ObservableProperty]
        public partial string ReleaseDate { get; set; } = "";

        [ObservableProperty]
        public partial string ReleaseNotes { get; set; } = "";

        [ObservableProperty]
        public partial string Version { get; set; } = "";

        [ObservableProperty]
        public partial string DelayReason { get; set; } = "Checking if update can be ran";

        [ObservableProperty]
        public partial List<string> UsersStillActive { get; set; } = new();

        [ObservableProperty]
        public partial int ProgressPercentage { get; set; }

        [ObservableProperty]
        public partial bool DownloadStarted { get; set; }

        [ObservableProperty]
        public partial bool IsCriticalUpdate { get; set; }

        [ObservableProperty]
        public partial bool UpdateProcessStarted { get; set; }

        [ObservableProperty]
        public partial bool WaitingForUsers { get; set; }

        #endregion

        #region Commands

        [RelayCommand]
        private async Task OnStartUpdate()
        {
            // Without an updater there are no download events to follow, so the command does
            // nothing.
            if (_disposed || _updateService.Updater == null) return;

            // Detach from any previously started download before starting a new one.
            UnsubscribeFromDownload();

            _subscribedUpdater = _updateService.Updater;
            _subscribedUpdater.DownloadStarted += OnDownloadStart;
            _subscribedUpdater.DownloadFinished += OnDownloadFinish;
            _subscribedUpdater.DownloadHadError += OnDownloadError;
            _subscribedUpdater.DownloadMadeProgress += OnDownloadProgress;

            ProgressPercentage = 0;
            _hasDownloadFinished = false;

            // IsCriticalUpdate is forced to true while an attempt runs. ResetUpdateState sets it
            // back to the value from the app cast item.
            IsCriticalUpdate = true;
            UpdateProcessStarted = true;
            WaitingForUsers = true;

            // A false result is handled here. Progress, completion and errors arrive through the
            // updater events attached above.
            bool success = await _updateService.BeginUpdate();

            if (!success)
            {
                ResetUpdateState("Update process was cancelled or failed.\nYou can try again by clicking 'Update now!'", "Update Cancelled");
            }
        }

        [RelayCommand]
        private void OnRemindMeLater()
        {
            _updateService.RemindMeLater();
            CloseAction.Invoke();
        }

        #endregion

        #endregion

        #region Constructor

        public UpdateViewModel(IUpdateService updateService)
        {
            // The view model needs GetUpdate, BeginUpdate and Updater from the internal interface,
            // so any other service makes construction fail.
            if (updateService is not IUpdateServiceInternal updateServiceInternal)
            {
                throw new Exception($"{nameof(IUpdateService)} should implement {nameof(IUpdateServiceInternal)}");
            }

            var appCastItem = updateServiceInternal.GetUpdate();

            // The app cast value is kept so that ResetUpdateState can restore it after the start
            // command forces the flag to true.
            IsCriticalUpdate = _isCriticalUpdateFromAppCast = appCastItem.IsCriticalUpdate;
            Title = $"A new version of {appCastItem.AppName} is available";
            Subtitle = $"{appCastItem.AppName} {appCastItem.Version} is now available (you have {appCastItem.AppVersionInstalled}). Would you like to download it now?";
            ReleaseDate = appCastItem.PublicationDate.ToLongDateString();
            // This runs during construction. A null or malformed ReleaseNotesLink makes the Uri
            // constructor throw, and the view model is not created.
            ReleaseNotes = GetReleaseNotes(appCastItem);
            Version = appCastItem.Version;

            _updateService = updateServiceInternal;

            updateService.UpdateDelayed += UpdateService_UpdateDelayed;
        }

        #endregion

        #region Private methods

        private async Task UpdateService_UpdateDelayed(object sender, UpdateDelayedEventArgs e)
        {
            // A notice without a reason keeps the previous text, which starts as the initial
            // checking message.
            DelayReason = e.DelayReason ?? DelayReason;
            await Task.CompletedTask;
        }

        private string GetReleaseNotes(AppCastItem update)
        {
            using var httpClient = new HttpClient();
            return httpClient.GetString(new Uri(update.ReleaseNotesLink));
        }

        private void OnDownloadStart(AppCastItem item, string path)
        {
            if (_disposed) return;
            // Once the download starts, the wait for other users is over, so the waiting state
            // gives way to progress.
            WaitingForUsers = false;
            DownloadStarted = true;
        }

        private void OnDownloadProgress(object sender, AppCastItem item, ItemDownloadProgressEventArgs e)
        {
            // Once the download has finished we stop tracking progress so a late
            // progress event cannot overwrite the final 100% value.
            if (!_disposed && !_hasDownloadFinished)
            {
                ProgressPercentage = e.ProgressPercentage;
            }
        }

        private void OnDownloadFinish(AppCastItem item, string path)
        {
            // A finish that arrives after the updater was detached, by a reset or by Dispose, is
            // ignored.
            if (_disposed || _subscribedUpdater == null) return;

            _hasDownloadFinished = true;
            ProgressPercentage = 100;

            // Removing the handler before adding it keeps a single CloseApplication subscription
            // even if finish is raised more than once.
            _subscribedUpdater.CloseApplication -= OnCloseApplication;
            _subscribedUpdater.CloseApplication += OnCloseApplication;
            _subscribedUpdater.InstallUpdate(_updateService.GetUpdate(), path);
        }

        private void OnCloseApplication()
        {
            // Invoke runs the shutdown on the application's dispatcher thread, whatever thread
            // raises the event.
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        private void OnDownloadError(AppCastItem item, string path, Exception exception)
        {
            if (_disposed) return;
            ResetUpdateState($"Something went wrong, call Contoso:\r\n {exception.Message}", "Download Error");
        }

        private void ResetUpdateState(string message, string title)
        {
            UnsubscribeFromDownload();
            // Marks the download as finished so that a progress event already underway cannot
            // change ProgressPercentage after the reset.
            _hasDownloadFinished = true;

            UpdateProcessStarted = false;
            WaitingForUsers = false;
            DownloadStarted = false;
            ProgressPercentage = 0;
            // Restores the value saved in the constructor, undoing the forced true set by the
            // start command.
            IsCriticalUpdate = _isCriticalUpdateFromAppCast;

            MessageBox.Show(
                message,
                title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Does nothing when no updater is attached, so the start command, ResetUpdateState and
        /// Dispose can all call it.
        /// </summary>
        private void UnsubscribeFromDownload()
        {
            if (_subscribedUpdater == null) return;

            _subscribedUpdater.DownloadStarted -= OnDownloadStart;
            _subscribedUpdater.DownloadFinished -= OnDownloadFinish;
            _subscribedUpdater.DownloadHadError -= OnDownloadError;
            _subscribedUpdater.DownloadMadeProgress -= OnDownloadProgress;
            _subscribedUpdater.CloseApplication -= OnCloseApplication;

            // With the field cleared, OnDownloadFinish can tell that the attempt was detached.
            _subscribedUpdater = null;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// The updater whose download events are attached. It is null between attempts and after
        /// Dispose.
        /// </summary>
        private SparkleUpdater _subscribedUpdater;
        private bool _disposed;
        /// <summary>
        /// Set on finish, reset or disposal to block further progress updates, and cleared when a
        /// new attempt starts.
        /// </summary>
        private bool _hasDownloadFinished;
        private readonly bool _isCriticalUpdateFromAppCast;

        public void Dispose()
        {
            // Repeat calls return early, so the handlers are detached only once.
            if (_disposed) return;
            _disposed = true;
            _hasDownloadFinished = true;

            UnsubscribeFromDownload();
            _updateService.UpdateDelayed -= UpdateService_UpdateDelayed;
        }

        #endregion
    }
}
