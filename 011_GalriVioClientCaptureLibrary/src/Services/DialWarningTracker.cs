/*
 * Tracks one warning's on/off state and its total active time. The warning is active whenever
 * inMovie equals the configured flag. Active time accumulates across separate intervals. Every
 * field is read and written under one lock.
 */
namespace GalriVio.Client.CaptureLibrary.Services;

// Tracks whether the warning is active, whether it was ever shown, and its accumulated duration.
public sealed class DialWarningTracker
{
    readonly object _lock = new();
    readonly bool _warnWhenInMovie;
    DateTimeOffset? _warningSince;
    TimeSpan _closedWarnings;
    bool _shown;

    public DialWarningTracker(bool warnWhenInMovie)
    {
        _warnWhenInMovie = warnWhenInMovie;
    }

    public bool WarningShown
    {
        get
        {
            lock (_lock)
            {
                return _shown;
            }
        }
    }

    public bool WarningActive
    {
        get
        {
            lock (_lock)
            {
                return _warningSince is not null;
            }
        }
    }

    public void Update(bool inMovie, DateTimeOffset now)
    {
        var warningActive = inMovie == _warnWhenInMovie;
        lock (_lock)
        {
            // The start time is set only on the first active update, so repeated active updates do
            // not reset the interval.
            if (warningActive)
            {
                // Once shown, the warning stays marked as shown.
                _warningSince ??= now;
                _shown = true;
                return;
            }

            if (_warningSince is { } since)
            {
                // Closing folds the open interval into the total. For example, active from
                // 10:00:00 to 10:00:30 adds 30 s.
                _closedWarnings += now - since;
                _warningSince = null;
            }
        }
    }

    public TimeSpan WarningDuration(DateTimeOffset now)
    {
        lock (_lock)
        {
            // Adds the still-open interval, measured up to the caller's now, to the closed total.
            return _closedWarnings + (_warningSince is { } since ? now - since : TimeSpan.Zero);
        }
    }
}
