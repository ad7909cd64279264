/*
 * Shows one modal dialog at a time to a Blazor UI and lets the caller await the user's answer.
 * ShowDialogMessageAsync logs a telemetry event, queues on a lock, stores a completion source and
 * the button callbacks, and then publishes the dialog through Active, whose PropertyChanged event
 * tells the UI to render it. ConfirmPrimaryAsync, ConfirmSecondaryAsync or DismissActive complete
 * that source. The finally block of the show method then clears all dialog state and releases the
 * lock for the next queued caller.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;

public sealed class BlazorUserDialogService : INotifyPropertyChanged
{
    /// <summary>
    /// Static, so it is shared by every instance: only one dialog is open app-wide, and other
    /// callers wait in WaitAsync until the current one closes.
    /// </summary>
    private static readonly SemaphoreSlim DialogLock = new(1, 1);

    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// These four fields describe the dialog on screen. They are set only while the lock is held
    /// and are cleared in the show method's finally block.
    /// </summary>
    private ActiveDialogModel? _active;
    private TaskCompletionSource<bool>? _tcs;
    private Func<Task>? _onPrimary;
    private Func<Task>? _onSecondary;

    public BlazorUserDialogService(IAppTelemetry telemetry)
    {
        _telemetry = telemetry;
    }

    public ActiveDialogModel? Active
    {
        get => _active;
        private set
        {
            // Skips the notification when the value is unchanged. For example, a confirm method
            // sets Active to null, and the finally block later sets null again, so the UI is
            // notified only once.
            if (ReferenceEquals(_active, value))
                return;

            _active = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Active)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public async Task ShowDialogMessageAsync(
        UserDialogNotifierType type,
        string message,
        string title,
        string primaryButtonText = "OK",
        Func<Task>? onPrimary = null,
        string? secondaryButtonText = null,
        Func<Task>? onSecondary = null,
        [CallerMemberName] string caller = "",
        [CallerFilePath] string sourceFile = "")
    {
        _telemetry.Log("ui_message_shown", new (string, object?)[]
        {
            ("surface", "dialog"),
            ("severity", type.ToString()),
            ("caller", caller),
            ("source_file", Path.GetFileName(sourceFile)),
            ("title", TelemetryScrub.Scrub(title)),
            ("message", TelemetryScrub.Scrub(message)),
        });

        await DialogLock.WaitAsync().ConfigureAwait(false);

        // With RunContinuationsAsynchronously, TrySetResult does not run the awaiting show
        // method's cleanup and lock release inline. Without it, the next queued dialog could start
        // inside a confirm call.
        _tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _onPrimary = onPrimary;
        _onSecondary = onSecondary;

        Active = new ActiveDialogModel
        {
            Type = type,
            Title = title,
            Message = message,
            PrimaryText = primaryButtonText,
            SecondaryText = secondaryButtonText,
            ShowSecondary = !string.IsNullOrEmpty(secondaryButtonText)
        };

        try
        {
            // The bool result is discarded here. The wait ends when any of the two confirm methods
            // or DismissActive completes the source.
            await _tcs.Task.ConfigureAwait(false);
        }
        finally
        {
            Active = null;
            _tcs = null;
            _onPrimary = null;
            _onSecondary = null;
            DialogLock.Release();
        }
    }

    public bool DismissActive(Func<ActiveDialogModel, bool> predicate, string reason)
    {
        var tcs = _tcs;
        var active = _active;

        // Returns false when no dialog is open or it has already been answered. If the predicate
        // rejects the active dialog, the method also returns false.
        if (tcs is null || active is null || tcs.Task.IsCompleted)
            return false;

        if (!predicate(active))
            return false;

        Active = null;
        tcs.TrySetResult(false);
        return true;
    }

    public async Task ConfirmPrimaryAsync()
    {
        var tcs = _tcs;
        if (tcs is null || _active is null || tcs.Task.IsCompleted)
            return;

        // Active is cleared before the callback is awaited, so a second tap fails the _active
        // guard above and returns early.
        var cb = _onPrimary;
        Active = null;

        try
        {
            if (cb is not null)
                await MainThread.InvokeOnMainThreadAsync(cb).ConfigureAwait(false);
        }
        finally
        {
            // The source completes even if the callback throws, so the show method still releases
            // the lock; the exception reaches the caller of this method.
            tcs.TrySetResult(true);
        }
    }

    public async Task ConfirmSecondaryAsync()
    {
        var tcs = _tcs;
        if (tcs is null || _active is null || tcs.Task.IsCompleted)
            return;

        var cb = _onSecondary;
        Active = null;

        try
        {
            if (cb is not null)
                await MainThread.InvokeOnMainThreadAsync(cb).ConfigureAwait(false);
        }
        finally
        {
            // Completes with false, the same result DismissActive gives.
            tcs.TrySetResult(false);
        }
    }
}
