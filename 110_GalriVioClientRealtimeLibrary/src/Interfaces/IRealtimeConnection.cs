using GalriVio.Client.RealtimeLibrary.Models;

namespace GalriVio.Client.RealtimeLibrary.Interfaces;

/// <summary>
/// One hub connection with its own retry loop. Handlers are attached before
/// <see cref="StartAsync"/> and stay in place across reconnects.
/// </summary>
public interface IRealtimeConnection : IAsyncDisposable
{
    RealtimeConnectionState State { get; }

    /// <summary>
    /// The API host of the current link; null while not connected.
    /// </summary>
    string? ConnectedBaseUrl { get; }

    /// <summary>
    /// Raised on every state transition; the sender is this connection.
    /// </summary>
    event EventHandler<RealtimeStateChangedEventArgs>? StateChanged;

    /// <summary>
    /// Handles a hub method that the server invokes with one argument.
    /// </summary>
    void On<T>(string methodName, Action<T> handler);

    /// <summary>
    /// Handles a hub method that the server invokes without arguments.
    /// </summary>
    void On(string methodName, Func<Task> handler);

    /// <summary>
    /// Makes the first attempt. When it fails the connection goes on retrying in the background
    /// (state Reconnecting) and this returns; only cancellation and disposal throw.
    /// </summary>
    Task StartAsync(CancellationToken ct);

    /// <summary>
    /// Invokes a hub method without waiting for its result. Throws when not connected.
    /// </summary>
    Task SendAsync(string methodName, object payload, CancellationToken ct);
}
