using GalriVio.Client.CaptureLibrary.Diagnostics;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;
using System;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;


/// <summary>
/// Shows a user-facing warning when camera access is DENIED. A warning is not shown:
///   - when no notifier is given
///   - for the Unknown and Unavailable states
///   - more than once per RepeatSuppressSeconds process-wide, because
///     several camera detection paths funnel here and would otherwise stack
///     multiple prompts, unless the caller bypasses the suppression.
/// When access is blocked, the dialog offers to open the app's settings.
/// </summary>
internal static class CameraPermissionPrompt
{
    // Process-wide: one shown warning should silence the others for this
    // window, even from different devices/paths. Short enough that a fresh
    // open moments later can still prompt again.
    private const int RepeatSuppressSeconds = 60;
    /// <summary>
    /// Guards _lastShownUtc so the window check and the stamp below happen as one step across
    /// threads.
    /// </summary>
    private static readonly object _sync = new();
    /// <summary>
    /// MinValue lets the first call pass the window.
    /// </summary>
    private static DateTime _lastShownUtc = DateTime.MinValue;

    /// <summary>
    /// notifier = null just does nothing. state = Unknown or Unavailable returns
    /// immediately. bypassSuppression skips the repeat-suppression window.
    /// </summary>
    public static void ShowDeniedWarning(IUserDialogNotifier? notifier, CameraPermissionState state, bool bypassSuppression = false)
    {
        if (notifier == null)
        {
            return;
        }

        if (state == CameraPermissionState.Unknown)
        {
            return;
        }

        if (state == CameraPermissionState.Unavailable)
        {
            return;
        }

        lock (_sync)
        {
            DateTime now = DateTime.UtcNow;
            // With the 60 s window, a warning shown at t = 0 s silences ordinary calls until t =
            // 60 s.
            if (!bypassSuppression && (now - _lastShownUtc).TotalSeconds < RepeatSuppressSeconds)
            {
                return;
            }

            // Stamped even when bypassing, so a bypassed warning also silences the next 60 s of
            // ordinary calls.
            _lastShownUtc = now;
        }

        // Every state that reaches here other than Blocked gets the plain message and an OK
        // button, with no settings action.
        bool isBlocked = state == CameraPermissionState.Blocked;
        String messageKey = isBlocked
            ? "CameraPermissionBlockedMessage"
            : "CameraPermissionRequiredMessage";

        Func<Task>? openSettings = isBlocked ? OpenAppSettingsAsync : null;

        // Not awaited: the caller continues while the dialog is shown, and dialog failures are not
        // observed here.
        _ = notifier.ShowDialogMessageAsync(
            UserDialogNotifierType.Error,
            messageKey,
            "CameraPermissionTitle",
            isBlocked ? "OpenSettings" : "OK",
            openSettings);
    }

    /// <summary>
    /// Resets the repeat-suppression window so the next open is allowed to
    /// prompt again immediately.
    /// </summary>
    public static void ResetSuppression()
    {
        lock (_sync)
        {
            _lastShownUtc = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Opens the app's settings page. If that fails, falls back to
    /// Launcher.TryOpenAsync (ms-settings:privacy-webcam).
    /// </summary>
    private static async Task OpenAppSettingsAsync()
    {
        try
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
                AppInfo.Current.ShowSettingsUI());
            CameraLogHub.Log("[CameraPermission] ShowSettingsUI invoked");
            return;
        }
        catch (Exception ex)
        {
            CameraLogHub.Log($"[CameraPermission] ShowSettingsUI failed {ex.GetType().Name}: {ex.Message}");
        }

        // Reached only if ShowSettingsUI threw. A failing fallback is swallowed as well.
        try
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
                Launcher.Default.TryOpenAsync(new Uri("ms-settings:privacy-webcam")));
        }
        catch
        {
        }
    }
}
