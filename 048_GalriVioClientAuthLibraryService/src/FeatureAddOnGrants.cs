/*
 * Holds the server's latest list of time-limited feature add-on grants in a process-wide snapshot
 * and answers per-feature status queries against an estimated server clock. Apply replaces the
 * snapshot, or clears it on null, and records each grant in a last-seen map. ScheduleBoundaryCheck
 * then arms a one-shot timer for the next start, end or recheck moment. RaiseIfChanged fires
 * Changed only when the sorted per-feature status signature differs from the previous one. One
 * lock guards all shared state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalriVio.AuthLibrary.Core.Models.OAuth;

namespace GalriVio.Client.AuthLibrary.Services;

/// <summary>
/// Süreli özellik add-on hakları — tek doğruluk kaynağı.
///
/// İstemci sistem saatine GÜVENMEZ: şimdiki zaman, sunucunun bildirdiği ServerNowUtc
/// üzerine yanıttan bu yana geçen süre (monoton Stopwatch) eklenerek tahmin edilir.
/// </summary>
public static class FeatureAddOnGrants
{
    /// <summary>
    /// A C# lock is reentrant, so RaiseIfChanged can call GetStatus while it already holds this
    /// lock.
    /// </summary>
    private static readonly object _lock = new();
    private static Snapshot? _snapshot;
    private static System.Threading.Timer? _boundaryTimer;
    /// <summary>
    /// Keeps the latest grant per feature key, compared case-insensitively, even after the grant
    /// drops out of a later snapshot. Only Clear empties it, and this map is what lets GetStatus
    /// report Ended instead of None.
    /// </summary>
    private static readonly Dictionary<string, OAuthFeatureAddOnGrant> _lastSeen =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Starts empty, which is also the signature when no key has been seen, so an empty state
    /// raises nothing.
    /// </summary>
    private static string _lastSignature = "";

    /// <summary>Hak durumu değişti (kayıt yenilendi VEYA bir sınır süresi doldu).</summary>
    public static event Action? Changed;

    /// <summary>
    /// ŞU AN tahmin edilen sunucu saati (UTC) — istemcinin yerel saati değil.
    /// </summary>
    public static DateTime? ServerNowUtc
    {
        get
        {
            lock (_lock) return EstimateNow(_snapshot);
        }
    }

    /// <summary>
    /// Sunucunun yeniden sorulması gerekir dediği an (UTC).
    /// Hiç aktif satır yoksa null.
    /// </summary>
    public static DateTime? RecheckAtUtc
    {
        get
        {
            lock (_lock)
                return _snapshot is { Grants.Count: > 0 } ? _snapshot.RecheckAtUtc : null;
        }
    }

    /// <summary>Yeniden kontrole kalan süre — süresi geçtiyse sıfır, bilinmiyorsa null.</summary>
    public static TimeSpan? TimeUntilRecheck
    {
        get
        {
            lock (_lock)
            {
                var s = _snapshot;
                var now = EstimateNow(s);
                if (s is null || now is null || s.Grants.Count == 0 || !s.RecheckAtUtc.HasValue)
                    return null;
                var remaining = s.RecheckAtUtc.Value - now.Value;
                return remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining;
            }
        }
    }

    /// <summary>Özelliğin şu an etkin bir hakkı var mı?</summary>
    public static bool IsGranted(string featureKey) => GetStatus(featureKey) is FeatureAddOnStatus.Active;

    public static FeatureAddOnStatus GetStatus(string featureKey)
    {
        DateTime? now;
        lock (_lock)
        {
            FeatureAddOnGrants.Snapshot? snapshot = _snapshot;
            now = EstimateNow(snapshot);

            // Takes the first grant for the key that has not ended yet. The no-clock branch only
            // applies when there is no snapshot, and then the result is null anyway.
            var active = snapshot?.Grants.FirstOrDefault(g =>
                g.FeatureKey.Equals(featureKey, StringComparison.OrdinalIgnoreCase) &&
                (!now.HasValue || g.EndsAtUtc > now.Value));
            if (snapshot is not null && now.HasValue && active is not null)
            {
                // Active requires the estimated now to be strictly before RecheckAtUtc. With no
                // recheck time, or once it has passed, a started grant is only Unverified.
                // Example: a grant from 10:00 to 12:00 with recheck at 11:00 gives Active at 10:30
                // and Unverified at 11:30.
                var recheckDue = snapshot.RecheckAtUtc.HasValue && now.Value < snapshot.RecheckAtUtc.Value;
                // A grant that has not started yet gives None, not Ended.
                return active.StartsAtUtc <= now.Value ? (recheckDue ? FeatureAddOnStatus.Active : FeatureAddOnStatus.Unverified) : FeatureAddOnStatus.None;
            }

            // With no current grant, the result is Ended if the key was seen since the last Clear,
            // and None otherwise.
            return _lastSeen.ContainsKey(featureKey) ? FeatureAddOnStatus.Ended : FeatureAddOnStatus.None;
        }
    }

    /// <summary>Son görülen hakkın bitiş anı — hiç görülmediyse null.</summary>
    public static DateTime? GetEndsAtUtc(string featureKey)
    {
        lock (_lock) return _lastSeen.TryGetValue(featureKey, out var g) ? g.EndsAtUtc : null;
    }

    internal static void Apply(OAuthFeatureAddOns? addOns, string source)
    {
        lock (_lock)
        {
            if (addOns is null)
            {
                _snapshot = null;
            }
            else
            {
                // Grants with a blank key are dropped, so they never reach the last-seen map or
                // the boundary list.
                var grants = (addOns.Grants ?? []).Where(g => !string.IsNullOrWhiteSpace(g.FeatureKey)).ToList();
                // This monotonic receipt timestamp lets EstimateNow add the elapsed time to the
                // server's reported now.
                var receivedAtTimestamp = Stopwatch.GetTimestamp();
                _snapshot = new Snapshot(
                    grants,
                    AsUtc(addOns.ServerNowUtc),
                    receivedAtTimestamp,
                    addOns.RecheckAtUtc is { } recheckAt ? AsUtc(recheckAt) : null);
                // When two grants share a key, the later one in the list overwrites the earlier
                // one here.
                foreach (var g in grants) _lastSeen[g.FeatureKey] = g;
            }

            Trace.WriteLine(
                $"[FEATUREADDON] {source}: " +
                (_snapshot is null
                    ? "alan yok -> sureli hak yok"
                    : $"serverNow={_snapshot.ServerNowAtReceiptUtc:o} recheck={_snapshot.RecheckAtUtc:o} grants=" +
                      string.Join(",", _snapshot.Grants.Select(g =>
                          $"{g.FeatureKey}[{g.StartsAtUtc:o}..{g.EndsAtUtc:o}]"))));
        }

        // Both calls run after the lock is released, and each takes the lock itself.
        ScheduleBoundaryCheck();
        RaiseIfChanged();
    }

    internal static void Clear()
    {
        lock (_lock)
        {
            _snapshot = null;
            _lastSeen.Clear();
            _boundaryTimer?.Dispose();
            _boundaryTimer = null;
        }

        RaiseIfChanged();
    }

    private static DateTime? EstimateNow(Snapshot? s)
    {
        if (s is null) return null;
        // Example: the server said 10:00:00 and the Stopwatch has measured 90 s since receipt, so
        // now is 10:01:30, whatever the local clock shows.
        var elapsed = Stopwatch.GetElapsedTime(s.ReceivedAtTimestamp);
        return s.ServerNowAtReceiptUtc + elapsed;
    }

    private static DateTime AsUtc(DateTime d) =>
        d.Kind == DateTimeKind.Utc ? d : DateTime.SpecifyKind(d, DateTimeKind.Utc);

    /// <summary>Durumun değişebileceği bir sonraki sınıra (satırların startsAtUtc / endsAtUtc'i
    /// veya recheckAtUtc) bir zamanlayıcı kurar; en fazla bir gün ileriye.</summary>
    private static void ScheduleBoundaryCheck()
    {
        lock (_lock)
        {
            _boundaryTimer?.Dispose();
            _boundaryTimer = null;

            var s = _snapshot;
            var now = EstimateNow(s);
            if (s is null || now is null || s.Grants.Count == 0)
                return;

            // Candidates are every grant start and end plus RecheckAtUtc. Without a recheck time,
            // now is appended instead and then removed by the strict b > now filter.
            var boundaries = s.Grants
                .SelectMany(g => new[] { g.StartsAtUtc, g.EndsAtUtc })
                .Append(s.RecheckAtUtc ?? now.Value)
                .Where(b => b > now.Value)
                .ToList();
            if (boundaries.Count == 0)
                return;

            // Sınır geçer geçmez: timer sonrası Changed raise + bir sonraki sınır planlanır.
            var due = boundaries.Min() - now.Value + TimeSpan.FromMilliseconds(250);
            // Far boundaries are reached in daily steps, because each firing simply reschedules.
            if (due > TimeSpan.FromDays(1)) due = TimeSpan.FromDays(1);

            // This is a one-shot timer with an infinite period. Its callback plans the next
            // boundary first and then raises.
            _boundaryTimer = new System.Threading.Timer(_ =>
            {
                ScheduleBoundaryCheck();
                RaiseIfChanged();
            }, null, due, System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    private static void RaiseIfChanged()
    {
        string signature;
        lock (_lock)
        {
            // The signature lists feature=status for every last-seen key in case-insensitive
            // order, for example "a=Active,b=Ended". A timer tick that changes no status yields
            // the same string and raises nothing.
            signature = string.Join(",", _lastSeen.Keys
                .OrderBy(k => k, StringComparer.OrdinalIgnoreCase)
                .Select(k => $"{k}={GetStatus(k)}"));
            if (signature == _lastSignature) return;
            _lastSignature = signature;
        }

        // Tracing and the event run outside the lock, so subscribers can call back into this
        // class. An exception thrown by a subscriber is swallowed.
        Trace.WriteLine($"[FEATUREADDON] durum degisti: {(signature.Length == 0 ? "-" : signature)}");
        try { Changed?.Invoke(); } catch { /* abone hatası yutulur */ }
    }

    /// <summary>
    /// Fixed at receipt: the grants, the server's now, the Stopwatch timestamp and the optional
    /// recheck moment.
    /// </summary>
    private sealed record Snapshot(IReadOnlyList<OAuthFeatureAddOnGrant> Grants, DateTime ServerNowAtReceiptUtc, long ReceivedAtTimestamp, DateTime? RecheckAtUtc);
}
