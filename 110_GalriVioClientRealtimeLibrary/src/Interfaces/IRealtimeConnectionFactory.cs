using GalriVio.Client.RealtimeLibrary.Models;

namespace GalriVio.Client.RealtimeLibrary.Interfaces;

/// <summary>
/// Creates realtime (hub) connections on the API client's active host.
/// </summary>
public interface IRealtimeConnectionFactory
{
    /// <summary>
    /// Creates a connection that is not started yet. <paramref name="path"/> is relative to the
    /// API base (for example "hubs/remote?kioskChannelId=..."); the host is taken anew on every
    /// attempt, so a failover of the API client moves the hub too.
    /// </summary>
    IRealtimeConnection Create(string path, RealtimeConnectionOptions options);
}
