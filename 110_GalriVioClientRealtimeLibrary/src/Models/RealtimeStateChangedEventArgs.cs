namespace GalriVio.Client.RealtimeLibrary.Models;

/// <summary>
/// One state transition of a realtime connection.
/// </summary>
public class RealtimeStateChangedEventArgs : EventArgs
{
    public RealtimeStateChangedEventArgs(RealtimeConnectionState oldState, RealtimeConnectionState newState, string reason, string? baseUrl, TimeSpan? nextAttemptIn = null, Exception? error = null)
    {
        OldState = oldState;
        NewState = newState;
        Reason = reason;
        BaseUrl = baseUrl;
        NextAttemptIn = nextAttemptIn;
        Error = error;
    }

    public RealtimeConnectionState OldState { get; }

    public RealtimeConnectionState NewState { get; }

    /// <summary>
    /// Short text for the log: why the state changed.
    /// </summary>
    public string Reason { get; }

    /// <summary>
    /// The API host the transition happened on (null before the first attempt).
    /// </summary>
    public string? BaseUrl { get; }

    /// <summary>
    /// Set while reconnecting: the wait before the next attempt.
    /// </summary>
    public TimeSpan? NextAttemptIn { get; }

    /// <summary>
    /// The failure that caused the transition, if any.
    /// </summary>
    public Exception? Error { get; }
}
