/*
 * Opens the account-deletion web page on iOS, Android and Mac Catalyst, putting the signed-in
 * user's access token in the URL when one exists, and logs telemetry for each attempt. When there
 * is both a token and an auth service, it sets a one-shot flag before opening the page, then asks
 * the auth service to recheck the session once the user comes back. On Mac Catalyst and iOS that
 * check starts right after the awaited page or browser call returns; on Android it starts from the
 * first window's Activated or Resumed event. An atomic exchange on the flag lets only the first
 * trigger run the check, and window subscriptions are added and removed on the main thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Opens the delete-account web page per platform. Mac Catalyst shows it
    /// in an in-app web view page; iOS and Android open it in the system browser.
    /// </summary>
    public sealed class AccountDeletionService : IAccountDeletionService
    {
        private const string DeleteAccountUrl = "https://v3.app-host.example/Account/DeleteAccount";

        private readonly IAppTelemetry _telemetry;
        /// <summary>
        /// Optional; when null, OpenAsync finds no token, so the URL carries none and no return
        /// check is armed.
        /// </summary>
        private readonly IDeviceLicenseInfoManager _licenseManager;
        /// <summary>
        /// Optional; without it no return check is armed and RunReturnCheckAsync returns early.
        /// </summary>
        private readonly IAuthService _authService;

        // Return-detection state: armed when the web page opens while signed in,
        // consumed by the first return check so only one recheck runs.
        private int _recheckPending;
        /// <summary>
        /// The single window currently subscribed for return events; it is read and changed only
        /// inside callbacks posted to the main thread.
        /// </summary>
        private Window _watchedWindow;

        public AccountDeletionService(
            IAppTelemetry telemetry,
            IDeviceLicenseInfoManager licenseManager = null,
            IAuthService authService = null)
        {
            _telemetry = telemetry;
            _licenseManager = licenseManager;
            _authService = authService;
        }

        /// <summary>
        /// Windows and other platforms report false, so OpenAsync returns without logging or
        /// opening anything.
        /// </summary>
        public bool IsAvailable =>
            DeviceInfo.Platform == DevicePlatform.iOS
            || DeviceInfo.Platform == DevicePlatform.MacCatalyst
            || DeviceInfo.Platform == DevicePlatform.Android;

        /// <summary>
        /// A null, empty or whitespace token gives the bare page address; otherwise the token is
        /// percent-encoded into a Token query parameter, so for example "a+b/c" becomes
        /// "a%2Bb%2Fc".
        /// </summary>
        public static string BuildUrl(string accessToken)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                return DeleteAccountUrl;
            }

            return DeleteAccountUrl + "?Token=" + Uri.EscapeDataString(accessToken);
        }

        public async Task OpenAsync(string source)
        {
            if (!IsAvailable)
            {
                return;
            }

            var accessToken = _licenseManager?.Current?.LicenseData?.AccessToken;
            _telemetry.Log("delete_account_opened", ("source", source), ("signed_in", !string.IsNullOrWhiteSpace(accessToken)));

            // Re-check the session when the user comes back so a completed
            // deletion is reconciled locally right away.
            var returnAware = !string.IsNullOrWhiteSpace(accessToken) && _authService is not null;
            // The flag is armed before the page opens, so it is already set when any return
            // trigger fires.
            if (returnAware)
            {
                ArmReturnCheck();
            }

            try
            {
                if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                {
                    await InAppWebViewPage.ShowAsync(BuildUrl(accessToken), "GalriVio");
                    // Control returns the moment the page closes.
                    if (returnAware)
                    {
                        // The check starts without being awaited, so OpenAsync finishes at once;
                        // its errors are caught inside RunReturnCheckAsync.
                        _ = RunReturnCheckAsync("mac_page_closed");
                    }
                    return;
                }

                // On Android nothing runs the check here; it waits for the window watch attached
                // by ArmReturnCheck.
                await Browser.Default.OpenAsync(new Uri(BuildUrl(accessToken)), BrowserLaunchMode.SystemPreferred);

                // On iOS control returns here once the sheet has closed.
                if (returnAware && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    _ = RunReturnCheckAsync("ios_sheet_closed");
                }
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged. The flag is cleared and any window watch
                // removed, so a failed launch leaves no pending recheck.
                _telemetry.Log("delete_account_open_failed", ("error", ex.GetType().Name));
                DisarmReturnCheck();
            }
        }

        private void ArmReturnCheck()
        {
            // Set atomically because the flag is also cleared from event handlers and from tasks
            // nobody awaits.
            Interlocked.Exchange(ref _recheckPending, 1);

            // On iOS and Mac Catalyst control returns to our code once the page
            // has closed. Other platforms watch for the window activating.
            if (DeviceInfo.Platform == DevicePlatform.iOS
                || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                return;
            }

            // Window lookup and event subscription are posted to the main thread.
            MainThread.BeginInvokeOnMainThread(AttachReturnWatch);
        }

        private void DisarmReturnCheck()
        {
            // The flag is cleared first, so any window event that still fires finds nothing
            // pending.
            Interlocked.Exchange(ref _recheckPending, 0);
            MainThread.BeginInvokeOnMainThread(UnwatchWindow);
        }

        private void UnwatchWindow()
        {
            if (_watchedWindow is null)
            {
                return;
            }

            _watchedWindow.Activated -= OnWindowReturned;
            _watchedWindow.Resumed -= OnWindowReturned;
            _watchedWindow = null;
        }

        /// <summary>
        /// Activated and Resumed may both fire for one return; the flag exchange in
        /// RunReturnCheckAsync lets only the first of them run the check.
        /// </summary>
        private void OnWindowReturned(object sender, EventArgs e)
        {
            _ = RunReturnCheckAsync("window_returned");
        }

        private async Task RunReturnCheckAsync(string trigger)
        {
            // Exchange sets the flag to 0 and returns its old value in one step, so when two
            // triggers race, only the one that reads 1 goes on and the other returns.
            if (Interlocked.Exchange(ref _recheckPending, 0) == 0 || _authService is null)
            {
                return;
            }

            // Once the flag is consumed the window watch is no longer needed, so it is removed on
            // the main thread.
            MainThread.BeginInvokeOnMainThread(UnwatchWindow);

            try
            {
                // Because of ConfigureAwait(false), the telemetry call after this may run off the
                // main thread.
                var sessionValid = await _authService.RecheckSessionAsync("delete_account_return").ConfigureAwait(false);
                _telemetry.Log(
                    "delete_account_return_check",
                    ("trigger", trigger),
                    ("session_valid", sessionValid));
            }
            catch (Exception ex)
            {
                // Errors are logged by type name and not rethrown, since every caller discards the
                // returned task.
                _telemetry.Log("delete_account_return_check_failed", ("error", ex.GetType().Name));
            }
        }

        private void AttachReturnWatch()
        {
            var window = Application.Current?.Windows.FirstOrDefault();
            // Watching the same window again would add duplicate handlers, so a window already
            // being watched is left as it is.
            if (window is null || window == _watchedWindow)
            {
                return;
            }

            // A different window watched earlier is unsubscribed first, so at most one window
            // holds the handlers.
            UnwatchWindow();
            _watchedWindow = window;
            window.Activated += OnWindowReturned;
            window.Resumed += OnWindowReturned;
        }
    }
}
