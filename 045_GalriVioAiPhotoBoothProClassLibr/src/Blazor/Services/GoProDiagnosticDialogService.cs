/*
 * Backs the GoPro download-recovery dialog. Show starts a dialog and returns a handle. The capture
 * code uses that handle to report attempts, close with success, and wait for the user's choice of
 * Retry, ForceReconnect or Skip. The UI reads the exposed state and calls the Trigger methods,
 * which complete the pending wait. A generation counter ties each handle to the dialog that
 * created it, so a late dispose from an older dialog cannot clear a newer one. Every change raises
 * PropertyChanged with the name "State" so the view can re-render.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Enums;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Interfaces;
using System.ComponentModel;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;

public sealed class GoProDiagnosticDialogService : IGoProDiagnosticDialog, INotifyPropertyChanged
{
    private readonly IAppTelemetry _telemetry;
    private readonly object _tcsLock = new();
    private readonly object _stateLock = new();
    private readonly List<AttemptLine> _recent = new();
    private GoProDiagnosticContext? _ctx;
    private TaskCompletionSource<GoProDiagnosticAction>? _waitTcs;
    private string? _currentStatus;
    private bool _showSuccessOverlay;
    /// <summary>
    /// Incremented by each Show. Handles compare against it on dispose.
    /// </summary>
    private int _generation;

    public GoProDiagnosticDialogService(IAppTelemetry telemetry) => _telemetry = telemetry;

    public GoProDiagnosticContext? Context => _ctx;
    /// <summary>
    /// Returns a copy taken under the lock, so the UI can enumerate it while a handle is inserting
    /// attempts.
    /// </summary>
    public IReadOnlyList<AttemptLine> RecentAttempts { get { lock (_stateLock) return _recent.ToArray(); } }
    public string? CurrentStatus => _currentStatus;
    public bool ShowSuccessOverlay => _showSuccessOverlay;
    public bool IsActive => _ctx != null;

    public event PropertyChangedEventHandler? PropertyChanged;
    private void NotifyChange() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));

    public IGoProDiagnosticHandle Show(GoProDiagnosticContext ctx)
    {
        // Releases any waiter of a previous dialog with Skip before the context is replaced, so
        // that waiter does not hang.
        Trigger(GoProDiagnosticAction.Skip);
        _ctx = ctx;
        // Must happen before the Handle is created, since the handle captures the current value.
        _generation++;
        lock (_stateLock) _recent.Clear();
        _currentStatus = string.Format(
            GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("GoProAutoRetrying", "Settings"),
            ctx.InitialAttempts);
        _showSuccessOverlay = false;
        NotifyChange();
        _telemetry.Log("gopro_download_recovery_shown",
            ("mode", ctx.Mode.ToString()), ("initial_attempts", ctx.InitialAttempts));
        return new Handle(this);
    }

    /// <summary>
    /// Concurrent waiters share one pending source. A new one is made only when none exists or the
    /// last one has already completed. RunContinuationsAsynchronously keeps the awaiting code from
    /// running inline on the thread that calls Trigger.
    /// </summary>
    private TaskCompletionSource<GoProDiagnosticAction> EnsureWaitTcs()
    {
        lock (_tcsLock)
        {
            if (_waitTcs == null || _waitTcs.Task.IsCompleted)
                _waitTcs = new TaskCompletionSource<GoProDiagnosticAction>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _waitTcs;
        }
    }

    /// <summary>
    /// The source is detached under the lock and completed outside it. TrySetResult makes a second
    /// completion, such as a cancellation racing a click, harmless. If nobody is waiting yet, the
    /// action is dropped.
    /// </summary>
    private void Trigger(GoProDiagnosticAction action)
    {
        TaskCompletionSource<GoProDiagnosticAction>? tcs;
        lock (_tcsLock) { tcs = _waitTcs; _waitTcs = null; }
        tcs?.TrySetResult(action);
    }

    public void TriggerRetry()
    {
        _telemetry.Log("gopro_recovery_action_clicked",
            ("action", "retry"), ("mode", _ctx?.Mode.ToString() ?? ""), ("attempts_shown", RecentAttempts.Count));
        Trigger(GoProDiagnosticAction.Retry);
    }

    public void TriggerForceReconnect()
    {
        _telemetry.Log("gopro_recovery_action_clicked",
            ("action", "force_reconnect"), ("mode", _ctx?.Mode.ToString() ?? ""), ("attempts_shown", RecentAttempts.Count));
        Trigger(GoProDiagnosticAction.ForceReconnect);
    }

    public void TriggerSkip()
    {
        _telemetry.Log("gopro_recovery_skip_shot",
            ("mode", _ctx?.Mode.ToString() ?? ""), ("attempts_shown", RecentAttempts.Count));
        Trigger(GoProDiagnosticAction.Skip);
    }

    public IReadOnlyList<string> GetRecentLogs(int count) => GalriVio.Client.CaptureLibrary.GoProLibrary.Services.GoProLogRingBuffer.GetRecent(count);

    public sealed record AttemptLine(int Number, bool Success, string Status, long ElapsedMs, DateTime At);

    private sealed class Handle : IGoProDiagnosticHandle, IAsyncDisposable
    {
        private readonly GoProDiagnosticDialogService _svc;
        private readonly int _gen;
        public Handle(GoProDiagnosticDialogService svc) { _svc = svc; _gen = svc._generation; }

        public Task<GoProDiagnosticAction> WaitForUserActionAsync(CancellationToken ct)
        {
            var tcs = _svc.EnsureWaitTcs();
            return AwaitWithCancellation(tcs, ct);
        }

        private static async Task<GoProDiagnosticAction> AwaitWithCancellation(
            TaskCompletionSource<GoProDiagnosticAction> tcs, CancellationToken ct)
        {
            // Cancellation resolves as Skip instead of throwing. Because the source is shared,
            // every other waiter on it also receives Skip.
            using var reg = ct.Register(() => tcs.TrySetResult(GoProDiagnosticAction.Skip));
            return await tcs.Task.ConfigureAwait(false);
        }

        public void ReportAttempt(int n, bool success, string statusMsg, long elapsedMs)
        {
            lock (_svc._stateLock)
            {
                // Newest attempt first, capped at five. After attempts 1 to 7 the list holds 7, 6,
                // 5, 4, 3. A null status is stored as an empty string.
                _svc._recent.Insert(0, new AttemptLine(n, success, statusMsg ?? "", elapsedMs, DateTime.Now));
                while (_svc._recent.Count > 5) _svc._recent.RemoveAt(_svc._recent.Count - 1);
            }
            // Fills a localized template. The success text gets the attempt number and elapsed ms.
            // The failure text also gets the status message, between those two values.
            _svc._currentStatus = success
                ? string.Format(
                    GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("GoProAttemptSuccess", "Settings"),
                    n, elapsedMs)
                : string.Format(
                    GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("GoProAttemptStatus", "Settings"),
                    n, statusMsg, elapsedMs);
            _svc.NotifyChange();
        }

        public void CloseWithSuccess()
        {
            _svc._showSuccessOverlay = true;
            _svc._currentStatus = GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("GoProDownloadSuccess", "Settings");
            _svc.NotifyChange();
            // AutoSucceeded releases the waiter after the success overlay is already set.
            _svc.Trigger(GoProDiagnosticAction.AutoSucceeded);
        }

        public async ValueTask DisposeAsync()
        {
            // Keeps the success overlay visible for 900 ms before the state is cleared. Any
            // exception from the delay is swallowed so disposal always continues.
            if (_svc._showSuccessOverlay)
            {
                try { await Task.Delay(900).ConfigureAwait(false); } catch { }
            }
            // A handle from an earlier dialog leaves the newer dialog's state untouched.
            if (_svc._generation != _gen) return;
            _svc._ctx = null;
            // Drops the reference without completing it. Any completion still owed to a waiter
            // must already have come from Trigger.
            lock (_svc._tcsLock) _svc._waitTcs = null;
            lock (_svc._stateLock) _svc._recent.Clear();
            _svc._currentStatus = null;
            _svc._showSuccessOverlay = false;
            _svc.NotifyChange();
        }
    }
}
