namespace GalriVio.Client.RealtimeLibrary.Models;

/// <summary>
/// Life cycle of one realtime connection.
/// </summary>
public enum RealtimeConnectionState
{
    /// <summary>
    /// Not started, stopped, or given up after the last retry.
    /// </summary>
    Disconnected = 0,

    /// <summary>
    /// The first attempt of StartAsync is under way.
    /// </summary>
    Connecting = 1,

    Connected = 2,

    /// <summary>
    /// The link failed and the connection waits for, or runs, its next attempt.
    /// </summary>
    Reconnecting = 3
}
