/*
 * Sends one-time funnel events per user to the telemetry/funnelevent endpoint in the background.
 * Report accepts only client-reported event names and needs a current user id. It skips events
 * whose persisted install flag is already set and blocks concurrent duplicates through an
 * in-flight set. The flag is written only after the server reports success, so failed sends are
 * retried on a later Report call.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.TelemetryLibrary.Core.Constants;
using GalriVio.TelemetryLibrary.Core.Models;

namespace GalriVio.Client.AuthLibrary.Services;

public class FunnelEventReporter : IFunnelEventReporter
{
    private readonly IApiClientService _apiClient;
    private readonly IInstallFlagStore _installFlags;
    private readonly IAccountInfoManager _accountInfo;
    /// <summary>
    /// Used as a concurrent set of keys whose send is still running; the byte value carries no
    /// meaning.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _inFlight = new();

    public FunnelEventReporter(IApiClientService apiClient, IInstallFlagStore installFlags, IAccountInfoManager accountInfo)
    {
        _apiClient = apiClient;
        _installFlags = installFlags;
        _accountInfo = accountInfo;
    }

    public void Report(string eventName, string? detail = null, string? eventCloudId = null)
    {
        if (Array.IndexOf(FunnelEventNames.ClientReported, eventName) < 0)
            return;
        var userId = _accountInfo.Current?.UserId;
        if (string.IsNullOrEmpty(userId))
            return;
        // The key is per event and per user, in the form funnel:{event}:{userId}, so a different
        // user on the same install sends the event again.
        var flagKey = "funnel:" + eventName + ":" + userId;
        if (_installFlags.Get(flagKey, false))
            return;
        if (!_inFlight.TryAdd(flagKey, 0))
            return; // Bu olay için zaten bir gönderim sürüyor.
        // OccurredAtUtc is taken when Report is called, not when the request goes out, and an
        // empty cloud id is sent as null.
        var request = new FunnelEventRequest
        {
            Event = eventName,
            OccurredAtUtc = DateTime.UtcNow,
            EventCloudId = string.IsNullOrEmpty(eventCloudId) ? null : eventCloudId,
            // Detay en fazla 64 karaktere kırpılır.
            Detail = detail is { Length: > 64 } ? detail[..64] : detail
        };
        // This is fire-and-forget: the task is not awaited, so Report returns before the send
        // completes.
        _ = Task.Run(async () =>
        {
            try
            {
                var response = await _apiClient.SendPostRequest<FunnelEventRequest, FunnelEventResponse>(
                    "telemetry/funnelevent", request, 60);
                if (response?.Success == true)
                {
                    _installFlags.Set(flagKey, true);
                    System.Diagnostics.Trace.WriteLine($"[FUNNEL] {eventName} gonderildi recorded={response.Recorded} detail={request.Detail}");
                }
                else
                {
                    // Başarısızsa bayrak yazılmaz → sonraki fırsatta tekrar denenir.
                    System.Diagnostics.Trace.WriteLine($"[FUNNEL] {eventName} kabul edilmedi (yanit={(response == null ? "yok" : "basarisiz")}) - sonraki firsatta tekrar");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[FUNNEL] {eventName} gonderilemedi: {ex.GetType().Name} - sonraki firsatta tekrar");
            }
            finally
            {
                // The key is removed in every outcome so that a later Report can retry. After a
                // success, the flag written earlier stops that retry at the flag check.
                _inFlight.TryRemove(flagKey, out _);
            }
        });
    }
}
