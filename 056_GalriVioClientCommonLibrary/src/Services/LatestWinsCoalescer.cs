using System;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.CommonLibrary.Services;

/// <summary>
/// Latest-wins coalescing queue:
/// - Post edilen her yeni istek "en son" olarak saklanir.
/// - Bekleyen eski istekler atlanir (drop).
/// - Bir seferde en fazla bir handler calisir.
/// - Processing sirasinda yeni request geldiyse is bittikten sonra en son request islenir.
/// </summary>
public sealed class LatestWinsCoalescer<T> : ILatestWinsCoalescer, IDisposable
    where T : class
{
    private readonly Func<T, CancellationToken, Task> _handler;
    private readonly Action<Exception>? _onError;

    /// <summary>
    /// Each Post adds one count, and the loop drains extra counts before taking a request, so
    /// several Posts during one handler run cause at most one further run.
    /// </summary>
    private readonly SemaphoreSlim _signal = new(0, int.MaxValue);
    private readonly CancellationTokenSource _cts = new();

    private T? _latest;
    private int _started;
    private int _isProcessing;

    public LatestWinsCoalescer(
        Func<T, CancellationToken, Task> handler,
        Action<Exception>? onError = null)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        _onError = onError;
    }

    public void Post(T request)
    {
        // Overwrites any request not yet taken, so only the newest one survives.
        Interlocked.Exchange(ref _latest, request);
        StartLoopIfNeeded();
        _signal.Release();
    }

    /// <summary>
    /// Bekleyen (henuz islenmemis) request varsa temizler. Aktif processing devam edebilir.
    /// </summary>
    public void ClearPending()
    {
        Interlocked.Exchange(ref _latest, null);
    }

    public bool HasPending => Volatile.Read(ref _latest) is not null;
    public bool IsProcessing => Volatile.Read(ref _isProcessing) == 1;

    private void StartLoopIfNeeded()
    {
        // Only the first Post starts the loop, and _started never goes back to 0, so one loop
        // serves this instance for its whole lifetime.
        if (Interlocked.CompareExchange(ref _started, 1, 0) == 0)
        {
            _ = Task.Run(ProcessorLoopAsync);
        }
    }

    private async Task ProcessorLoopAsync()
    {
        var token = _cts.Token;

        try
        {
            while (true)
            {
                // Signal geldiginde uyan; en az bir Post yapilmis demektir.
                await _signal.WaitAsync(token).ConfigureAwait(false);

                // Bekleyen eski signal'lari bosalt.
                while (_signal.Wait(0)) { }

                // su anda en son gelen istegi al
                var request = Interlocked.Exchange(ref _latest, null);
                // Null means ClearPending removed the request or an earlier wake already took it,
                // so this leftover signal is skipped.
                if (request is null)
                {
                    continue;
                }

                try
                {
                    Interlocked.Exchange(ref _isProcessing, 1);
                    // The handler gets the instance token, so Dispose cancels a running handler
                    // and the loop leaves through break.
                    await _handler(request, token).ConfigureAwait(false);
                    await Task.Delay(20);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Failures other than cancellation go to onError and the loop keeps running;
                    // without onError they are dropped.
                    _onError?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref _isProcessing, 0);
                }
                // Loop tekrar basa duser:
                // - islem devam ederken gelen requestler overwrite edilmis olur
                // - en son kalani bir sonraki signalde alinir
            }
        }
        catch (OperationCanceledException)
        {
            // normal cancellation
        }
    }

    public void Dispose()
    {
        if (!_cts.IsCancellationRequested)
        {
            _cts.Cancel();
            _signal.Release(); // loop'u wake-up icin
        }

        _cts.Dispose();
        _signal.Dispose();
    }
}
