namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>The record-control lifecycle of ONE camera-triggered video take.
/// Every method takes the caller's own tick count (milliseconds), so the same object runs
/// under the device poll clock and under a scripted clock.</summary>
public sealed class CameraTriggeredVideoSession
{
    /// <summary>The local poll cadence.</summary>
    public const int PollIntervalMs = 250;

    /// <summary>The record-status value that means the camera is recording.</summary>
    public const int RecordingStatus = 4;

    /// <summary>Max wait for the movie to become readable after the camera stopped.</summary>
    public const long FileWaitMs = 20 * 1000;

    private readonly object _lock = new object();
    /// <summary>
    /// A zero or negative maximum stops the recording at the first Tick after it starts.
    /// </summary>
    private readonly long _maxDurationMs;    private bool _armed;          // a not-recording poll has been seen
    private bool _sawFirstStatus;     // the take's first poll result has been seen
    private bool _idleSinceStop;      // a not-recording poll was seen since the last stop
    private CameraTriggeredVideoPhase _phase;
    private long? _startedAtMs;
    private long? _stoppedAtMs;
    private CameraTriggeredVideoStop? _stoppedBy;
    private string _acceptedFile;

    public CameraTriggeredVideoSession(long maxDurationMs)
    {
        _maxDurationMs = maxDurationMs;
    }

    /// <summary>True for the AE mode values treated as movie-capable: 20, 51, 40-44, 61 and 63.</summary>
    public static bool IsMovieAeMode(int? ae)
    {
        // "and" binds tighter than "or", so 40 to 44 is one range among the alternatives; null
        // matches none.
        return ae is 20 or 51 or >= 40 and <= 44 or 61 or 63;
    }

    /// <summary>Whether the dial is in a movie position: the dial reading wins, the AE mode is
    /// the fallback; <c>null</c> when neither is known.</summary>
    public static bool? DialInMovie(int? aeModeDial, int? aeMode) =>
        aeModeDial is int d ? IsMovieAeMode(d) : aeMode is int a ? IsMovieAeMode(a) : null;

    /// <summary>The observable lifecycle phase (<see cref="CameraTriggeredVideoPhase"/>).</summary>
    public CameraTriggeredVideoPhase Phase { get { lock (_lock) return _phase; } }

    /// <summary>When the recording started.</summary>
    public long? StartedAtMs { get { lock (_lock) return _startedAtMs; } }

    /// <summary>When recording ended, if it did; <c>null</c> while recording or before it.</summary>
    public long? StoppedAtMs { get { lock (_lock) return _stoppedAtMs; } }

    /// <summary>Why recording ended, once it has.</summary>
    public CameraTriggeredVideoStop? StoppedBy { get { lock (_lock) return _stoppedBy; } }

    /// <summary>The file id accepted as the clip.</summary>
    public string AcceptedFile { get { lock (_lock) return _acceptedFile; } }

    /// <summary>Recording length from start to stop; <c>null</c> until recording ended.</summary>
    public long? RecordedMs
    {
        get
        {
            lock (_lock)
                return _startedAtMs is long s && _stoppedAtMs is long e ? e - s : null;
        }
    }

    /// <summary>Feeds one record-status poll. A recording seen on the first poll is stale;
    /// a recording counts as started only after a not-recording poll. A stop while recording
    /// is the photographer's; a recording that restarts after an idle poll past the take is
    /// reported for stopping.</summary>
    public CameraTriggeredVideoAction Observe(int? recordStatus, long nowMs)
    {
        // A failed poll (null) changes no state.
        if (recordStatus is not int status) return CameraTriggeredVideoAction.None;
        bool recording = status == RecordingStatus;
        lock (_lock)
        switch (_phase)
        {
            case CameraTriggeredVideoPhase.WaitingForStart:
                if (!_sawFirstStatus)
                {
                    _sawFirstStatus = true;
                    // A recording already running at the first poll is left unarmed, so a real
                    // start needs an idle poll first.
                    if (recording) return CameraTriggeredVideoAction.StopStaleRecording;
                    _armed = true;
                    return CameraTriggeredVideoAction.None;
                }
                if (!_armed)
                {
                    if (!recording) _armed = true;     // a not-recording poll armed us
                    return CameraTriggeredVideoAction.None;
                }
                if (!recording) return CameraTriggeredVideoAction.None;
                _phase = CameraTriggeredVideoPhase.Recording;
                // The start is the poll time, so it may lag the camera's real start by up to one
                // poll interval.
                _startedAtMs = nowMs;
                return CameraTriggeredVideoAction.RecordingStarted;
            case CameraTriggeredVideoPhase.Recording:
                if (recording) return CameraTriggeredVideoAction.None;
                // Recording stopped with the take still active — the photographer stopped it.
                _phase = CameraTriggeredVideoPhase.Stopped;
                _stoppedAtMs = nowMs;
                _stoppedBy = CameraTriggeredVideoStop.Photographer;
                // The idle flag lets a restart on the very next poll be reported for stopping.
                _idleSinceStop = true;          // the stop observation counts as an idle gap
                return CameraTriggeredVideoAction.PhotographerStopped;
            default:
                // A recording after the take needs an idle gap first; one stop is never two clips.
                if (!recording) { _idleSinceStop = true; return CameraTriggeredVideoAction.None; }
                // After our own max-duration stop the flag is false, so polls that still show
                // recording are not reported again.
                if (!_idleSinceStop) return CameraTriggeredVideoAction.None;
                _idleSinceStop = false;
                return CameraTriggeredVideoAction.StopRestartedRecording;
        }
    }

    /// <summary>The time tick (call every poll while recording): the max duration has
    /// elapsed since recording began → stop.</summary>
    public CameraTriggeredVideoAction Tick(long nowMs)
    {
        lock (_lock)
        {
            // Example: max 30000 and started at 1000, the first Tick at 31000 or later stops.
            if (_phase == CameraTriggeredVideoPhase.Recording && _startedAtMs is { } s
                && nowMs - s >= _maxDurationMs)
            {
                _phase = CameraTriggeredVideoPhase.Stopped;
                _stoppedAtMs = nowMs;
                _stoppedBy = CameraTriggeredVideoStop.MaxDuration;
                _idleSinceStop = false;         // our own stop is not an idle gap
                return CameraTriggeredVideoAction.StopForMaxDuration;
            }
            return CameraTriggeredVideoAction.None;
        }
    }

    /// <summary>Ends the take; asks for a stop (<see cref="CameraTriggeredVideoAction.StopForMaxDuration"/>)
    /// when it was recording.</summary>
    public CameraTriggeredVideoAction Cancel()
    {
        lock (_lock)
        {
            bool wasRecording = _phase == CameraTriggeredVideoPhase.Recording;
            // From WaitingForStart, being armed counts as an idle gap; from Recording it is false
            // because the stop is ours; Stopped keeps its flag.
            _idleSinceStop = !wasRecording
                && (_phase == CameraTriggeredVideoPhase.WaitingForStart ? _armed : _idleSinceStop);
            // Cancel sets no stop time, so RecordedMs stays null and FileWaitExpired never fires
            // once Finished.
            _phase = CameraTriggeredVideoPhase.Finished;
            _stoppedBy = CameraTriggeredVideoStop.Cancelled;
            // The max-duration action doubles as the stop request here, while StoppedBy stays
            // Cancelled.
            return wasRecording ? CameraTriggeredVideoAction.StopForMaxDuration : CameraTriggeredVideoAction.None;
        }
    }

    /// <summary>Offers a downloaded file. A non-movie is refused, a movie before the recording
    /// start stays pending, and the first movie at or after it is accepted.</summary>
    public CameraTriggeredVideoFileDecision OfferFile(string fileId, bool isMovie, long nowMs)
    {
        if (string.IsNullOrEmpty(fileId) || !isMovie) return CameraTriggeredVideoFileDecision.NotMovie;
        lock (_lock)
        {
            // The offer time, not the file's own time, is compared with the start, and there is no
            // upper bound.
            if (_startedAtMs is not long s || nowMs < s) return CameraTriggeredVideoFileDecision.BeforeRecording;
            if (_acceptedFile != null) return CameraTriggeredVideoFileDecision.AlreadyHaveFile;
            _acceptedFile = fileId;
            return CameraTriggeredVideoFileDecision.Accept;
        }
    }

    /// <summary>True once the session has stopped and more than <see cref="FileWaitMs"/> has
    /// passed without an accepted file.</summary>
    public bool FileWaitExpired(long nowMs)
    {
        // The comparison is strict: stopped at 50000, the wait expires from 70001.
        lock (_lock)
            return _phase == CameraTriggeredVideoPhase.Stopped && _acceptedFile == null
                && _stoppedAtMs is { } s && nowMs - s > FileWaitMs;
    }
}
