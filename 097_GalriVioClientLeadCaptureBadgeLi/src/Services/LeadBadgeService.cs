/*
 * Turns a scanned badge barcode into a participant by checking local settings, posting to the
 * resolve endpoint and mapping the reply, while publishing progress through Status and
 * StatusChanged. ScanAsync admits one scan at a time via a lock-guarded flag and calls
 * ResolveAsync. On success it stores the result as pending, and a later TakePending call hands it
 * out if it is younger than PendingLifetime. Settings back the enabled, auto-start and provider
 * options. The license manager, when supplied, gates the feature.
 */
using System.Diagnostics;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LeadCaptureBadgeLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.LeadCaptureBadgeLibrary.Core.Enums;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Api;
using GalriVio.LicensingLibrary.Core;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.Services;

public sealed class LeadBadgeService
{
    /// <summary>
    /// Passed to SendPostRequest with the resolve call; the caller's token is applied separately
    /// through WaitAsync.
    /// </summary>
    public const int ResolveTimeoutSeconds = 15;

    /// <summary>
    /// TakePending discards a pending result whose ScannedAtUtc is older than this.
    /// </summary>
    public static readonly TimeSpan PendingLifetime = TimeSpan.FromMinutes(3);

    private readonly ISettingsService _settings;

    private readonly IApiClientService _api;

    private readonly IDeviceLicenseInfoManager? _license;

    /// <summary>
    /// Guards _pending and _resolving; it is never held across an await.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// Last successful scan waiting to be taken; a newer success overwrites it.
    /// </summary>
    LeadBadgeScanResult? _pending;

    /// <summary>
    /// True while a ScanAsync call is in flight; scans arriving in that window return null.
    /// </summary>
    bool _resolving;

    public LeadBadgeScanStatus Status { get; private set; } = LeadBadgeScanStatus.Ready;

    public LeadBadgeService(ISettingsService settings, IApiClientService api, IDeviceLicenseInfoManager? license = null)
    {
        _settings = settings;
        _api      = api;
        _license  = license;
    }

    public event EventHandler<LeadBadgeScanStatus>? StatusChanged;

    /// <summary>
    /// All three must hold: an event is selected, the setting is stored as true (a missing value
    /// counts as off), and the license check passes.
    /// </summary>
    public bool IsScanningEnabled => _settings.IsEventSelected() && _settings.GetValue<bool?>("LeadBadgeScanningEnabled") == true && IsLicensed;

    /// <summary>
    /// False when no license manager was injected, when there is no current license, or when the
    /// feature is not allowed.
    /// </summary>
    public bool IsLicensed => _license?.Current?.LicenseData.IsFeatureAllowed(LicenseFeatureKeys.LeadCaptureSurveys) == true;

    /// <summary>
    /// Defaults to true when the setting has never been saved.
    /// </summary>
    public bool AutoStartSession => _settings.GetValue<bool?>("LeadBadgeAutoStartSession") ?? true;

    public BadgeApiProviderType? Provider
    {
        get
        {
            // A stored integer that matches no enum member reads as null, the same as no value, so
            // ResolveAsync then reports NotConfigured.
            int? raw = _settings.GetValue<int?>("LeadBadgeProvider");
            return raw is { } value && Enum.IsDefined(typeof(BadgeApiProviderType), value) ? (BadgeApiProviderType) value : null;
        }
    }

    /// <summary>
    /// Null clears the stored value; otherwise the enum is stored as its integer.
    /// </summary>
    public Task SetProviderAsync(BadgeApiProviderType? provider) => _settings.SaveSettingAsync("LeadBadgeProvider", provider is { } value ? (int?) value : null);

    /// <summary>
    /// A missing value, or any exception while reading or converting the setting, yields a fresh
    /// default instance, so callers never get null.
    /// </summary>
    public T GetProviderInfo<T>(string infoKey) where T : class, new()
    {
        try
        {
            return _settings.GetValue<T>(infoKey) ?? new T();
        }
        catch
        {
            return new T();
        }
    }

    public Task SaveProviderInfoAsync<T>(string infoKey, T info) where T : class => _settings.SaveSettingAsync(infoKey, info);

    /// <summary>
    /// Returns null without touching Status when another scan is still resolving; otherwise it
    /// returns the result and moves Status to Registered or Failed. A cancellation exception from
    /// ResolveAsync propagates and leaves Status at Resolving.
    /// </summary>
    public async Task<LeadBadgeScanResult?> ScanAsync(string barcode, CancellationToken ct = default)
    {
        lock (_gate)
        {
            // Check and set happen inside one lock so two concurrent scans cannot both pass.
            if (_resolving)
            {
                Trace.WriteLine($"[LEADBADGE] okutma yok sayildi (onceki cozuluyor) len={barcode?.Length}");
                return null;
            }

            _resolving = true;
        }

        try
        {
            SetStatus(new LeadBadgeScanStatus(LeadBadgeScanState.Resolving));

            LeadBadgeScanResult result = await ResolveAsync(barcode ?? "", ct).ConfigureAwait(false);
            if (result.Success)
            {
                lock (_gate)
                {
                    _pending = result;
                }

                // WaitingForSession is the inverse of AutoStartSession as read at this moment.
                SetStatus(new LeadBadgeScanStatus(LeadBadgeScanState.Registered, DisplayName: result.DisplayName, WaitingForSession: !AutoStartSession));
            }
            else
            {
                SetStatus(new LeadBadgeScanStatus(LeadBadgeScanState.Failed, result.Error, ServerMessage: result.ServerMessage));
            }

            return result;
        }
        finally
        {
            // Cleared in finally so an exception or cancellation does not block every later scan.
            lock (_gate)
            {
                _resolving = false;
            }
        }
    }

    /// <summary>
    /// Leaves Status and _pending untouched. Local checks run in order: event cloud id, then
    /// provider, then barcode. The first failure decides the error, so an empty barcode with no
    /// provider reports NotConfigured.
    /// </summary>
    public async Task<LeadBadgeScanResult> ResolveAsync(string barcode, CancellationToken ct = default)
    {
        DateTime started = DateTime.UtcNow;

        string? eventId = _settings.GetEventDbInfo()?.CloudId;
        if (string.IsNullOrWhiteSpace(eventId))
        {
            return Fail(LeadBadgeScanError.EventNotSynced, "event has no cloud id");
        }

        if (Provider is null)
        {
            return Fail(LeadBadgeScanError.NotConfigured, "no provider");
        }

        if (string.IsNullOrWhiteSpace(barcode))
        {
            return Fail(LeadBadgeScanError.InvalidBarcode, "empty");
        }

        LeadBadgeResolveResponse? response;
        try
        {
            LeadBadgeResolveRequest request = new()
            {
                EventCloudId = eventId!,
                Barcode      = barcode
            };

            // WaitAsync lets the caller's token abandon the wait. Cancellation is rethrown rather
            // than mapped. Any other exception becomes Network, and only the exception type name
            // goes to the trace.
            response = await _api.SendPostRequest<LeadBadgeResolveRequest, LeadBadgeResolveResponse>("leadbadge/resolve", request, ResolveTimeoutSeconds)
                                 .WaitAsync(ct)
                                 .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            return Fail(LeadBadgeScanError.Network, ex.GetType().Name);
        }

        // Measured from the start of the method, so it includes the settings checks; it is only
        // logged.
        int ms = (int) (DateTime.UtcNow - started).TotalMilliseconds;

        if (response is null)
        {
            return Fail(LeadBadgeScanError.Network, "null response");
        }

        // Success needs the flag, the Success code and a participant together.
        if (response.Success && response.ResultCode == LeadBadgeResolveResultCode.Success && response.Participant is not null)
        {
            var rows = ParticipantRowMapper.Map(response.Participant);
            Trace.WriteLine($"[LEADBADGE] cozuldu provider={response.Provider} rows={rows.Rows.Count} ms={ms}");

            // Raw JSON prefers the response's copy and falls back to the participant's own.
            return new LeadBadgeScanResult { Success = true, Participant = response.Participant, RawJson = response.RawJson ?? response.Participant.RawJson, Rows = rows, DisplayName = ParticipantRowMapper.DisplayName(response.Participant) };
        }

        // A reply that reports failure while carrying the Success code becomes Network; other
        // cases go through MapCode. For example, Success=true with BadgeNotFound gives
        // BadgeNotFound, and Success=true with the Success code but no participant maps Success,
        // which falls to ProviderError.
        var error = !response.Success && response.ResultCode == LeadBadgeResolveResultCode.Success ? LeadBadgeScanError.Network : MapCode(response.ResultCode);
        Trace.WriteLine($"[LEADBADGE] cozulemedi code={response.ResultCode} http={(int) response.StatusCode} error={error} ms={ms}");

        return new LeadBadgeScanResult { Success = false, Error = error, ServerMessage = response.Message };
    }

    /// <summary>
    /// Clears the slot before checking age, so an expired result is dropped too and a second call
    /// returns null.
    /// </summary>
    public LeadBadgeScanResult? TakePending()
    {
        LeadBadgeScanResult? pending;
        lock (_gate)
        {
            pending  = _pending;
            _pending = null;
        }

        if (pending is null)
        {
            return null;
        }

        if (DateTime.UtcNow - pending.ScannedAtUtc > PendingLifetime)
        {
            Trace.WriteLine("[LEADBADGE] bekleyen katilimcinin suresi dolmus -> oturuma baglanmadi");
            return null;
        }

        return pending;
    }

    public void ResetStatus() => SetStatus(LeadBadgeScanStatus.Ready);

    /// <summary>
    /// Status is updated before listeners run. An exception from a handler is swallowed, and any
    /// handlers after it in the invocation list are not reached.
    /// </summary>
    void SetStatus(LeadBadgeScanStatus status)
    {
        Status = status;
        try
        {
            StatusChanged?.Invoke(this, status);
        }
        catch
        {
            /*ignore*/
        }
    }

    /// <summary>
    /// Failures built here carry no ServerMessage; the reason goes only to the trace.
    /// </summary>
    static LeadBadgeScanResult Fail(LeadBadgeScanError error, string why)
    {
        Trace.WriteLine($"[LEADBADGE] cozulemedi error={error} ({why})");
        return new LeadBadgeScanResult { Success = false, Error = error };
    }

    /// <summary>
    /// Codes with no match, including Success itself, fall back to ProviderError.
    /// </summary>
    static LeadBadgeScanError MapCode(LeadBadgeResolveResultCode code) => code switch
                                                                          {
                                                                              LeadBadgeResolveResultCode.BadgeNotFound   => LeadBadgeScanError.BadgeNotFound,
                                                                              LeadBadgeResolveResultCode.InvalidBarcode  => LeadBadgeScanError.InvalidBarcode,
                                                                              LeadBadgeResolveResultCode.ProviderError   => LeadBadgeScanError.ProviderError,
                                                                              LeadBadgeResolveResultCode.NotConfigured   => LeadBadgeScanError.NotConfigured,
                                                                              LeadBadgeResolveResultCode.NotAuthorized   => LeadBadgeScanError.NotAuthorized,
                                                                              LeadBadgeResolveResultCode.Timeout         => LeadBadgeScanError.Timeout,
                                                                              LeadBadgeResolveResultCode.EventNotFound   => LeadBadgeScanError.EventNotFound,
                                                                              _                                          => LeadBadgeScanError.ProviderError
                                                                          };
}
