/*
 * Runs build-then-apply passes for the newest request and collapses bursts of requests into one
 * more pass. Request bumps a version counter and starts the loop if none is running. Each pass
 * records the version it began from and repeats while the counter has moved on. A forced request
 * cancels a build in progress but never an apply.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.CommonLibrary.Services;

public sealed class UiLatestQueueWorker<TPlan> : IDisposable
{
    private readonly Func<CancellationToken, Task<TPlan>> _buildAsync;
    private readonly Func<TPlan, Task> _applyAsync;

    private int _latestVersion;
    private readonly object _lock = new();
    private volatile bool _running;
    private CancellationTokenSource? _cts;

    public WorkerPhase Phase { get; private set; }

    public UiLatestQueueWorker(
        Func<CancellationToken, Task<TPlan>> buildAsync,
        Func<TPlan, Task> applyAsync)
    {
        _buildAsync = buildAsync ?? throw new ArgumentNullException(nameof(buildAsync));
        _applyAsync = applyAsync ?? throw new ArgumentNullException(nameof(applyAsync));
    }

    public void Request(bool force = false)
    {
        Interlocked.Increment(ref _latestVersion);

        if (force && Phase == WorkerPhase.Building)
        {
            _cts?.Cancel();
        }

        if (!_running)
        {
            lock (_lock)
            {
                if (!_running)
                {
                    _running = true;
                    // The loop runs synchronously until its first incomplete await, and without
                    // ConfigureAwait(false) later steps resume on the caller's synchronization
                    // context if there is one.
                    _ = RunLoopAsync();
                }
            }
        }
    }

    private async Task RunLoopAsync()
    {
        while (true)
        {
            var startVersion = Volatile.Read(ref _latestVersion);
            using var cts = new CancellationTokenSource();
            _cts = cts;
            try
            {
                Phase = WorkerPhase.Building;
                var plan = await _buildAsync(cts.Token);
                // Drops a plan whose build finished without honouring a cancellation that arrived
                // in the meantime.
                cts.Token.ThrowIfCancellationRequested();

                Phase = WorkerPhase.Applying;
                await _applyAsync(plan);
            }
            catch (OperationCanceledException)
            {
                // latest version build otomatik iptal edilmistir uygulamaya gerek yok.
            }
            catch (Exception)
            {
                // A failed pass is dropped so the worker stays available for later requests.
            }
            finally
            {
                Phase = WorkerPhase.Idle;
                _cts = null;
            }

            // Example: at version 1, two requests during the pass raise it to 3, so the loop runs
            // once more from 3.
            if (Volatile.Read(ref _latestVersion) == startVersion)
            {
                _running = false;
                // Reading again after clearing _running catches a Request that still saw _running
                // true and skipped starting a loop.
                if (Volatile.Read(ref _latestVersion) == startVersion)
                {
                    break;
                }

                _running = true;
            }
        }
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
