using System.Threading;

namespace GalriVio.Client.ApiClientLibrary.Interfaces;

/// <summary>
/// Represents an abstraction for checking and monitoring internet connectivity.
/// </summary>
public interface IInternetConnectivityService
{
    /// <summary>
    /// Indicates whether the application is currently online (internet reachable).
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Indicates whether monitoring is active.
    /// </summary>
    bool IsStartedWorking { get; }

    /// <summary>
    /// Occurs when the connectivity state changes.
    /// </summary>
    event EventHandler<bool>? ConnectivityChanged;

    /// <summary>
    /// Performs a one-off connectivity check.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<bool> CheckInternetConnectivityAsync(CancellationToken cancellationToken);
}
