/*
 * Counts down a session timeout that restarts on every NotifyActivity call: each call cancels the
 * previous wait, raises ActivyDetected and starts a new background run. That run raises
 * WarnUserLimitExceeded ten seconds before the end and TimedOut at the end, unless it is cancelled
 * first. The length comes from the settings service and is re-read on every activity and whenever
 * the TimeInSeconds or SessionTimeoutEnabled setting changes.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SessionManagementLibrary.UI.MAUI.Services;

public class InactivityTimer
{
    private const int WarnUserSecondsBeforeTimeout = 10;
    public int WarnUserSeconds => WarnUserSecondsBeforeTimeout;
    public event EventHandler? TimedOut;
    public event EventHandler? ActivyDetected;
    public event EventHandler? WarnUserLimitExceeded;

    /// <summary>
    /// Fallback used when TimeInSeconds is zero or negative; it keeps the last positive value read
    /// and starts at 300 seconds.
    /// </summary>
    int _lastValidTimeInSeconds = 300;

    private readonly ISettingsService? _settingsService;
    private TimeSpan _timeout;
    private CancellationTokenSource? _cts;
    private DateTime _lastActivityTime;

    public InactivityTimer(ISettingsService? settingsService = null)
    {
        this._settingsService = settingsService;
        this._lastActivityTime = DateTime.UtcNow;
        this._timeout = GetTimeoutFromSettings();

        if (this._settingsService != null)
            this._settingsService.AnyValueChanged += OnSettingChanged;
    }

    public void SetTimeout(TimeSpan timeout)
    {
        // Anything shorter than the warning window becomes five minutes, so 8 s gives 300 s.
        if (timeout.TotalSeconds < WarnUserSecondsBeforeTimeout)
            timeout = TimeSpan.FromMinutes(5);
        this._timeout = timeout;
        NotifyActivity();
    }

    private TimeSpan GetTimeoutFromSettings()
    {
        if (this._settingsService != null)
        {
            bool? sessionTimeoutEnabled = this._settingsService.GetValue<bool?>("SessionTimeoutEnabled");
            // The lifted negation means only an explicit false disables the timeout; a null value
            // leaves it enabled.
            if (!sessionTimeoutEnabled ?? false)
                return System.Threading.Timeout.InfiniteTimeSpan;

            int value = _settingsService.GetValue<int>("TimeInSeconds");
            if (value > 0)
            {
                // Values up to the warning length are raised to 15 s, which leaves 5 s before the
                // warning; with 8, the warning comes at 5 s and TimedOut at 15 s.
                if (value <= WarnUserSecondsBeforeTimeout) value = 15;
                this._lastValidTimeInSeconds = value;
                return TimeSpan.FromSeconds(value);
            }

            return TimeSpan.FromSeconds(this._lastValidTimeInSeconds);
        }
        return TimeSpan.FromMinutes(5);
    }

    private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key == "TimeInSeconds" || e.Key == "SessionTimeoutEnabled")
        {
            this._timeout = GetTimeoutFromSettings();
            NotifyActivity();
        }
    }

    public void NotifyActivity()
    {
        TimeSpan currentTimeout = GetTimeoutFromSettings();
        if (currentTimeout != this._timeout)
            this._timeout = currentTimeout;

        // Cancelling the old token ends its pending delay, so only the newest run can raise the
        // warning or TimedOut.
        this._cts?.Cancel();
        this._cts = new CancellationTokenSource();
        this._lastActivityTime = DateTime.UtcNow;

        this.ActivyDetected?.Invoke(this, EventArgs.Empty);

        // The task is not awaited; RunAsync swallows its own exceptions.
        _ = RunAsync(this._cts.Token);
    }

    private async Task RunAsync(CancellationToken token)
    {
        try
        {
            // With the timeout disabled, the run only waits until the next NotifyActivity or Stop
            // cancels it.
            if (this._timeout == System.Threading.Timeout.InfiniteTimeSpan)
            {
                await Task.Delay(System.Threading.Timeout.InfiniteTimeSpan, token);
                return;
            }

            // Clamp to just below int max (approx 24.8 days) for Task.Delay
            double maxMs = int.MaxValue - 1000;
            if (this._timeout.TotalMilliseconds > maxMs)
                this._timeout = TimeSpan.FromMilliseconds(maxMs);

            var warningDuration = TimeSpan.FromSeconds(WarnUserSecondsBeforeTimeout);
            // Example: a 300 s timeout waits 290 s, warns, then waits 10 s before TimedOut.
            var waitBeforeWarning = this._timeout.Subtract(warningDuration);

            if (waitBeforeWarning.TotalMilliseconds < 0)
                waitBeforeWarning = TimeSpan.Zero;

            await Task.Delay(waitBeforeWarning, token);

            // Checked after each delay, so a cancellation that lands just as a wait completes
            // still stops the events.
            if (token.IsCancellationRequested) return;

            WarnUserLimitExceeded?.Invoke(this, EventArgs.Empty);

            await Task.Delay(warningDuration, token);

            if (token.IsCancellationRequested) return;

            TimedOut?.Invoke(this, EventArgs.Empty);
        }
        catch (TaskCanceledException) { }
        catch (OperationCanceledException) { }
        catch { }
    }

    /// <summary>
    /// Cancels the pending run without starting a new one; the next NotifyActivity restarts the
    /// count.
    /// </summary>
    public void Stop()
    {
        this._cts?.Cancel();
    }
}
