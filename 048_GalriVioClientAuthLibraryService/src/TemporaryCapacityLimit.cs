/*
 * Tracks when a temporary extra seat ends and raises Expired once that moment passes. Apply stores
 * the server's end time, the server's current time and a Stopwatch timestamp. The current time is
 * then estimated as that server time plus monotonic elapsed time, not read from the device clock.
 * A one-shot timer, capped at a day and re-armed by OnTimer, leads to RaiseExpired; if the end has
 * already passed, a background call goes there at once. All state sits behind one lock, and Clear
 * or Apply(null) drop the snapshot, which cancels any pending expiry.
 */
using System.Diagnostics;
using GalriVio.AuthLibrary.Core.Models.OAuth;

namespace GalriVio.Client.AuthLibrary.Services;

/// <summary>
/// Geçici (ek) koltuğun ne zaman dolacağını hatırlar ve süre dolunca
/// <see cref="Expired"/> olayını tetikler.
///
/// Süreyi cihaz kendi saatiyle değil, sunucunun gönderdiği bitiş ve sunucu
/// zamanı ile alındığı andan beri geçen Stopwatch süresine göre sayar;
/// böylece cihaz saatinin değiştirilmesinden etkilenmez.
/// </summary>
public static class TemporaryCapacityLimit
{
    private static readonly object _lock = new();
    private static Snapshot? _snapshot;
    private static Timer? _timer;

    /// <summary>
    /// Geçici koltuğun süresi dolduğunda tetiklenir.
    /// </summary>
    public static event Action? Expired;

    public static bool IsActive
    {
        get
        {
            lock (_lock)
            {
                return _snapshot != null;
            }
        }
    }

    /// <summary>
    /// Kalan süre.
    /// </summary>
    public static TimeSpan? Remaining
    {
        get
        {
            lock (_lock)
            {
                if (_snapshot == null) return null;
                // Example: server now 12:00:00, end 12:10:00, received 90 s ago; the estimated now
                // is 12:01:30, leaving 8:30.
                var remaining = _snapshot.EndsAtUtc - EstimateNow(_snapshot);
                return remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining;
            }
        }
    }

    /// <summary>
    /// Sunucudan gelen geçici koltuk bilgisini uygular; bilgi yoksa sınırı kaldırır.
    /// </summary>
    public static void Apply(OAuthTemporaryCapacity? capacity, string source)
    {
        lock (_lock)
        {
            // The old timer is disposed before anything else, so at most one expiry timer is
            // pending.
            _timer?.Dispose();
            _timer = null;

            if (capacity == null)
            {
                if (_snapshot != null)
                {
                    Trace.WriteLine($"[SEATPASS] {source}: ek koltuk bilgisi yok - temel koltuk ya da pass bitti, sinir kaldirildi");
                }
                _snapshot = null;
                return;
            }

            // AsUtc only relabels non-UTC values as UTC; it does not convert them.
            var snapshot = new Snapshot(AsUtc(capacity.EndsAtUtc), AsUtc(capacity.ServerNowUtc), Stopwatch.GetTimestamp());
            _snapshot = snapshot;
            var remaining = snapshot.EndsAtUtc - EstimateNow(snapshot);
            Trace.WriteLine($"[SEATPASS] {source}: ek koltuk bitisi {snapshot.EndsAtUtc:O} (kalan {(remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero):g})");

            if (remaining <= TimeSpan.Zero)
            {
                // Raised on the thread pool so the handlers never run inside this lock;
                // RaiseExpired waits until Apply releases it.
                _ = Task.Run(RaiseExpired);
                return;
            }

            if (remaining > TimeSpan.FromDays(1))
            {
                // Timer waits are capped at one day; OnTimer re-arms the rest, so three days left
                // means three one-day waits.
                remaining = TimeSpan.FromDays(1);
            }

            // The extra 250 ms makes the recomputed remaining time in OnTimer reach zero rather
            // than land just short of it.
            _timer = new Timer(_ => OnTimer(), null, remaining + TimeSpan.FromMilliseconds(250), Timeout.InfiniteTimeSpan);
        }
    }

    public static void Clear()
    {
        lock (_lock)
        {
            _snapshot = null;
            _timer?.Dispose();
            _timer = null;
        }
    }

    private static void OnTimer()
    {
        bool shouldExpire;
        lock (_lock)
        {
            var snapshot = _snapshot;
            if (snapshot == null) return;

            var remaining = snapshot.EndsAtUtc - EstimateNow(snapshot);
            shouldExpire = remaining <= TimeSpan.Zero;
            if (!shouldExpire)
            {
                var wait = remaining > TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) : remaining;
                _timer = new Timer(_ => OnTimer(), null, wait + TimeSpan.FromMilliseconds(250), Timeout.InfiniteTimeSpan);
            }
        }

        if (shouldExpire)
        {
            RaiseExpired();
        }
    }

    private static void RaiseExpired()
    {
        lock (_lock)
        {
            // Whichever caller clears the snapshot first raises the event; later calls, and any
            // that come after Clear or Apply(null), return here.
            if (_snapshot == null) return;
            _snapshot = null;
            _timer?.Dispose();
            _timer = null;
        }

        Trace.WriteLine("[SEATPASS] ek koltuk suresi doldu - oturum kapatilacak");
        try
        {
            Expired?.Invoke();
        }
        catch
        {
            /* dinleyici hataları yutulur */
        }
    }

    private static DateTime EstimateNow(Snapshot s)
        => s.ServerNowAtReceiptUtc + Stopwatch.GetElapsedTime(s.ReceivedAtTimestamp);

    private static DateTime AsUtc(DateTime value)
        => value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Utc);

    private sealed record Snapshot(DateTime EndsAtUtc, DateTime ServerNowAtReceiptUtc, long ReceivedAtTimestamp);
}
