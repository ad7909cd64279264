/*
 * Implements the connectivity contract with fixed answers: it always reports connected and
 * started, every check returns true, starting completes at once, Dispose releases nothing, and
 * this class never raises ConnectivityChanged.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Connectivity service that always reports being online.
    /// </summary>
    public class AlwaysOnlineConnectivityService : IInternetConnectivityService
    {
        public bool IsConnected => true;

        public bool IsStartedWorking => true;

        public event EventHandler<bool> ConnectivityChanged;

        public Task<bool> CheckInternetConnectivityAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(true);

        public Task StartAsync(CancellationToken stoppingToken = default) => Task.CompletedTask;

        public void Dispose()
        {
        }
    }
}
