using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.CommonLibrary.Services;

/// <summary>
/// Calls a handler on a pool thread at a fixed interval until stopped, and sends each run's
/// failures to onError so one failure does not end the loop.
/// </summary>
public sealed class PeriodicRunner : IDisposable
{
    private readonly Func<CancellationToken, Task> _handler;
    private readonly Action<Exception>? _onError;

    private CancellationTokenSource? _cts;
    private int _started;

    public bool IsRunning => _cts is not null && !_cts.IsCancellationRequested;

    /// <summary>
    /// Periyot aralığı. Runtime'da değiştirilirse bir sonraki delay'den itibaren yeni değer uygulanır.
    /// </summary>
    public TimeSpan Interval
    {
        get => _interval;
        set => _interval = value;
    }

    private TimeSpan _interval;

    public PeriodicRunner(TimeSpan interval, Func<CancellationToken, Task> handler, Action<Exception>? onError = null)
    {
        _interval = interval;
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        _onError = onError;
    }

    /// <summary>
    /// Periyodik döngüyü başlatır. Zaten çalışıyorsa hiçbir şey yapmaz.
    /// </summary>
    /// <param name="runImmediately">true ise ilk handler çağrısı hemen yapılır, false ise önce <see cref="Interval"/> beklenir.</param>
    public void Start(bool runImmediately = true)
    {
        // Only the first caller since the loop last ended starts it; later calls return without
        // applying their runImmediately value.
        if (Interlocked.CompareExchange(ref _started, 1, 0) != 0) return;

        var cts = _cts = new CancellationTokenSource();
        var token = cts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                if (runImmediately)
                    await ExecuteOnceAsync(token).ConfigureAwait(false);

                while (!token.IsCancellationRequested)
                {
                    // The delay starts after the handler finishes, so a 5 s interval with a 2 s
                    // handler starts runs about 7 s apart.
                    await Task.Delay(_interval, token).ConfigureAwait(false);
                    await ExecuteOnceAsync(token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // normal cancellation
            }
            finally
            {
                // Döngü sonlandı. Stop() _started'ı kendisi sıfırlar; Reset() veya yeni bir Start()
                // döngünün yerini aldıysa bayrak artık onundur. Yalnızca hâlâ geçerli döngü sıfırlar.
                if (Volatile.Read(ref _cts) == cts)
                    Interlocked.Exchange(ref _started, 0);
            }
        }, token);
    }

    /// <summary>
    /// Periyodik döngüyü durdurur ve CancellationTokenSource'u imha eder.
    /// Tekrar başlatmak için <see cref="Start"/> çağrılmalıdır.
    /// </summary>
    public void Stop()
    {
        // Taking the source out with Exchange means a concurrent Stop or Reset cannot cancel or
        // dispose the same instance twice.
        var cts = Interlocked.Exchange(ref _cts, null);
        if (cts is not null)
        {
            try
            {
                if (!cts.IsCancellationRequested)
                    cts.Cancel();
            }
            finally
            {
                cts.Dispose();
            }
        }
        Interlocked.Exchange(ref _started, 0);
    }

    /// <summary>
    /// Döngü çalışıyorsa mevcut token'ı iptal eder, yenisini oluşturur ve bekleme süresini baştan başlatır.
    /// Döngü başlamamışsa hiçbir şey yapmaz.
    /// </summary>
    public void Reset()
    {
        // CompareExchange with equal values is an atomic read of _started; 0 means no loop is
        // running.
        if (Interlocked.CompareExchange(ref _started, 1, 1) == 0)
        {
            return;
        }

        // Eski token'ı iptal et — dışarıdan Reset çağrıldığını döngüye bildirir
        var old = Interlocked.Exchange(ref _cts, null);
        if (old is not null)
        {
            try
            {
                if (!old.IsCancellationRequested)
                    old.Cancel();
            }
            finally
            {
                old.Dispose();
            }
        }

        // Yeni token ve CancellationTokenSource
        var cts = _cts = new CancellationTokenSource();
        // The restarted loop waits a full interval before its first run and never runs
        // immediately, unlike Start.
        var token = cts.Token;

        // Döngüyü yeni token ile başlat
        _ = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(_interval, token).ConfigureAwait(false);
                    await ExecuteOnceAsync(token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // normal cancellation
            }
            finally
            {
                if (Volatile.Read(ref _cts) == cts)
                    Interlocked.Exchange(ref _started, 0);
            }
        }, token);
    }

    /// <summary>
    /// Handler'ı hemen bir kez çağırır.
    /// Mevcut bir token varsa onu kullanır, yoksa None ile çalışır.
    /// </summary>
    public Task TriggerOnceAsync()
    {
        // Runs on the caller outside the loop, so it can overlap a scheduled run; after Stop it
        // runs with an uncancellable token.
        var token = _cts?.Token ?? CancellationToken.None;
        return ExecuteOnceAsync(token);
    }

    private async Task ExecuteOnceAsync(CancellationToken token)
    {
        try
        {
            await _handler(token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // normal cancellation
        }
        catch (Exception ex)
        {
            // Only cancellation of this token counts as normal; an OperationCanceledException the
            // handler raises while the token is still live reaches onError.
            _onError?.Invoke(ex);
        }
    }

    public void Dispose()
    {
        Stop();
    }
}
