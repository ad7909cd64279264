/*
 * Keeps a per-effect cache of the server's content-rejection summary for a seven-day window, keyed
 * by effect cloud id, and exposes only effects rejected at least Threshold times. RefreshAsync
 * fetches at most every five minutes unless forced. A zero-wait semaphore drops calls that overlap
 * a running fetch. A login status change clears the cache, raises Changed and, on login, starts a
 * forced refresh.
 */
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using System.Diagnostics;

namespace GalriVio.Client.AiEffectLibrary.Services;

/// <summary>
/// Sunucunun içerik-ret özetini efekt bazında tekilleştirir. 3+ redli efektler liste
/// karelerinde uyarı rozetiyle işaretlenir.
/// </summary>
public sealed class AiEffectContentRejectionService
{
    /// <summary>
    /// Sent as the request's Days value.
    /// </summary>
    public const int WindowDays = 7;
    /// <summary>
    /// FlaggedEffects and FlaggedCount use this as an inclusive bound: a count of 3 is flagged, a
    /// count of 2 is not.
    /// </summary>
    public const int Threshold = 3;
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(5);

    private readonly IApiClientService _api;
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Replaced by a new dictionary on each successful refresh and on each login change, never
    /// edited in place.
    /// </summary>
    private Dictionary<string, AiEffectContentRejectionSummary> _byCloudId = new(StringComparer.Ordinal);
    private DateTime _lastFetchUtc = DateTime.MinValue;

    public AiEffectContentRejectionService(IApiClientService api, IAuthReadOnly auth)
    {
        _api = api;
        auth.LoginStatusChanged += (_, loggedIn) =>
        {
            _byCloudId = new Dictionary<string, AiEffectContentRejectionSummary>(StringComparer.Ordinal);
            _lastFetchUtc = DateTime.MinValue;
            Changed?.Invoke(this, EventArgs.Empty);
            // Not awaited; RefreshAsync catches its own exceptions.
            if (loggedIn) _ = RefreshAsync(force: true);
        };
    }

    /// <summary>Özet her değiştiğinde (refresh, oturum değişimi)</summary>
    public event EventHandler? Changed;

    /// <summary>Eşiği geçen efektlerin özeti (en çok reddedilen üstte)</summary>
    public IReadOnlyList<AiEffectContentRejectionSummary> FlaggedEffects
        => _byCloudId.Values.Where(x => x.ContentRejectedCount >= Threshold).OrderByDescending(x => x.ContentRejectedCount).ToList();

    /// <summary>Efektin reddedilme sayısı (Threshold altındaysa 0)</summary>
    public int FlaggedCount(string? effectCloudId)
        => !string.IsNullOrEmpty(effectCloudId) && _byCloudId.TryGetValue(effectCloudId, out var x) && x.ContentRejectedCount >= Threshold ? x.ContentRejectedCount : 0;

    /// <summary>Sunucudan özeti tazele (zorla: oturum açılışı; yoksa beş dakikada bir gider)</summary>
    public async Task RefreshAsync(bool force = false)
    {
        // A forced call skips this time check but still goes through the gate below.
        if (!force && DateTime.UtcNow - _lastFetchUtc < RefreshInterval) return;
        // WaitAsync(0) returns false at once when another refresh holds the gate, so the
        // overlapping call ends without touching the timestamp or the cache.
        if (!await _gate.WaitAsync(0)) return;   // özet görevdeyken üstüne gitme — zaman damgasını bile harcama
        try
        {
            var response = await _api.SendPostRequest<GetContentRejectionsRequest, GetContentRejectionsResponse>(
                "aieffect/getcontentrejections", new GetContentRejectionsRequest { Days = WindowDays });

            if (response?.Success != true)
            {
                // A failed response also starts the five-minute wait, so non-forced calls do not
                // retry right away.
                _lastFetchUtc = DateTime.UtcNow; // art arda denemeye düşmesin
                Trace.WriteLine($"[CONTENTREJECT] ozet alinamadi status={(int?)response?.StatusCode} code={response?.ResultCode}");
                return;
            }

            // A null list becomes empty, and entries with no id are dropped. For a duplicate id,
            // the first entry wins: A(2), A(5), B(4) gives A→2 and B→4, so only B is flagged.
            _byCloudId = (response.Effects ?? new List<AiEffectContentRejectionSummary>())
                .Where(x => !string.IsNullOrEmpty(x.EffectCloudId))
                .GroupBy(x => x.EffectCloudId!, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
            _lastFetchUtc = DateTime.UtcNow;
            Trace.WriteLine($"[CONTENTREJECT] ozet: {_byCloudId.Count} efektte red, esigi gecen {FlaggedEffects.Count}");
            // Raised only after a successful fetch; a failure or exception keeps the previous
            // cache and raises nothing.
            Changed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[CONTENTREJECT] ozet hatasi: {ex.GetType().Name}: {ex.Message}");
        }
        finally
        {
            // Runs only for a caller that acquired the gate, because calls that failed to acquire
            // it returned earlier.
            _gate.Release();
        }
    }
}
