using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Api.WhiteLabel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;

/// <summary>
/// Domain-pane view model. Owns the domain address input, the Verify button lifecycle,
/// the last-server-response snapshot (TXT/CNAME/SSL DCV records), and the Reset confirm
/// dialog. All wire-shape records and enums come from GalriVio.UserDataLibrary.Core.
/// </summary>
public class WhiteLabelingDomainViewModel : ObservableObject, IDisposable
{
    private readonly Client.AuthLibrary.UI.MAUI.Blazor.Services.BlazorUserDialogService _userDialogs;
    private readonly SettingsL10n _l10n;
    private readonly WhiteLabelService? _whiteLabelService;
    private readonly IApiClientService? _apiClient;
    private readonly ToastService? _toast;
    private readonly IAppTelemetry _telemetry;

    private string _domainAddress = "";
    /// <summary>
    /// One of idle, loading, success, txtmissing, sslpending, pending, failed, notprovisioned.
    /// Markup binds these exact strings.
    /// </summary>
    private string _verifyState = "idle";
    private string _verifyMessage = string.Empty;

    private WhiteLabelDnsRecord? _dcvDelegation;
    private List<WhiteLabelDnsRecord> _sslValidationRecords = new();
    private bool _hasConflictingTxt;

    public WhiteLabelingDomainViewModel(
        Client.AuthLibrary.UI.MAUI.Blazor.Services.BlazorUserDialogService userDialogs,
        SettingsL10n l10n,
        IAppTelemetry telemetry,
        WhiteLabelService? whiteLabelService = null,
        IApiClientService? apiClient = null,
        ToastService? toast = null)
    {
        _userDialogs = userDialogs;
        _l10n = l10n;
        _telemetry = telemetry;
        _whiteLabelService = whiteLabelService;
        _apiClient = apiClient;
        _toast = toast;
        if (_whiteLabelService is not null)
        {
            _whiteLabelService.WhiteLabelChanged += OnWhiteLabelChanged;
            _whiteLabelService.DomainSaveFailed += OnDomainSaveFailed;
        }
    }

    /// <summary>
    /// Save failures reported by the service override the verify state and show an 8-second error
    /// toast.
    /// </summary>
    private void OnDomainSaveFailed(object? sender, string message)
    {
        _verifyState = "failed";
        _verifyMessage = message;
        OnPropertyChanged(nameof(VerifyState));
        OnPropertyChanged(nameof(VerifyMessage));
        _toast?.Show(message, type: GalriVio.Client.FoundationLibrary.UI.MAUI.Models.ToastType.Error, durationMs: 8000);
    }

    private void OnWhiteLabelChanged(object? sender, GalriVio.UserDataLibrary.Core.Models.Dto.WhiteLabelingDtoModel e)
    {
        var newDomain = e?.DomainAddress ?? string.Empty;

        // Domain change: clear last verify response snapshot.
        if (newDomain != _domainAddress)
        {
            _domainAddress = newDomain;
            OnPropertyChanged(nameof(DomainAddress));
            OnPropertyChanged(nameof(IsValidDomainForVerify));
            ResetVerifyAndSslState();
        }

        // The TXT fields are read from the service on every access, so they are notified on every
        // change, even when the domain is unchanged.
        OnPropertyChanged(nameof(TxtRecordVerifyName));
        OnPropertyChanged(nameof(TxtRecordVerifyId));
        OnPropertyChanged(nameof(HasDnsInstructions));
        if (HasDnsInstructions)
        {
            // This is logged on every change event while instructions exist, not just the first
            // time.
            _telemetry.Log("whitelabel_dns_instructions_ready", ("domain_length", DomainAddress?.Length ?? 0));
        }
    }

    public void Dispose()
    {
        if (_whiteLabelService is not null)
        {
            _whiteLabelService.WhiteLabelChanged -= OnWhiteLabelChanged;
            _whiteLabelService.DomainSaveFailed -= OnDomainSaveFailed;
        }
    }

    public void LoadSettings()
    {
        _domainAddress = ActiveSettings?.DomainAddress ?? string.Empty;
        OnPropertyChanged(nameof(DomainAddress));
        OnPropertyChanged(nameof(IsValidDomainForVerify));
    }

    private WhiteLabelParameters? ActiveSettings => _whiteLabelService?.GetCurrent()?.ResponseObject?.ActiveSettings;

    /// <summary>Domain input bound value. Setter persists to WL service and clears any
    /// stale verify/SSL snapshot so the UI doesn't show leftover DNS instructions for a
    /// previous domain.</summary>
    public string DomainAddress
    {
        get => _domainAddress;
        set
        {
            if (SetProperty(ref _domainAddress, value))
            {
                PersistToWhiteLabel(dto => dto.DomainAddress = value);
                OnPropertyChanged(nameof(IsValidDomainForVerify));
                ResetVerifyAndSslState();
                _telemetry.Log(
                    "whitelabel_domain_changed",
                    ("is_valid", IsValidDomainForVerify),
                    ("domain_length", value?.Length ?? 0));
            }
        }
    }

    /// <summary>
    /// Each assignment goes through a setter so bindings refresh. HasSslStep is derived and needs
    /// its own notification.
    /// </summary>
    private void ResetVerifyAndSslState()
    {
        VerifyState = "idle";
        VerifyMessage = string.Empty;
        DcvDelegation = null;
        // A new instance is used because SetProperty compares lists by reference, so clearing in
        // place would raise no notification.
        SslValidationRecords = new List<WhiteLabelDnsRecord>();
        HasConflictingTxt = false;
        OnPropertyChanged(nameof(HasSslStep));
    }

    /// <summary>Soft client-side sanity check that the domain looks like a real host.</summary>
    public bool IsValidDomainForVerify
    {
        get
        {
            // The value is trimmed only for this check. "localhost" fails for having no dot, "a.b"
            // fails for being 3 characters, and "ab.c" passes.
            var v = DomainAddress?.Trim();
            if (string.IsNullOrWhiteSpace(v)) return false;
            if (!v.Contains('.')) return false;
            if (v.Length < 4) return false;
            return true;
        }
    }

    /// <summary>Custom-domain edge hostname shown with the delegation instructions;
    /// the same for every tenant.</summary>
    public string BrandingCnameTarget { get => "origin.branding-edge.example"; }

    /// <summary>Required TXT record name server returned for the domain — null until verify runs.</summary>
    public string? TxtRecordVerifyName { get => ActiveSettings?.TxtRecordVerifyName; }

    /// <summary>Required TXT record value server returned for the domain — null until verify runs.</summary>
    public string? TxtRecordVerifyId { get => ActiveSettings?.TxtRecordVerifyId; }

    /// <summary>
    /// This reads the stored value, which can differ from DomainAddress, the cached input field.
    /// </summary>
    public string WhiteLabelDomainAddress { get => ActiveSettings?.DomainAddress ?? string.Empty; }

    /// <summary>True when both TXT record fields are populated — drives instructions-block visibility.</summary>
    public bool HasDnsInstructions
    {
        get => !string.IsNullOrWhiteSpace(TxtRecordVerifyName) && !string.IsNullOrWhiteSpace(TxtRecordVerifyId);
    }

    /// <summary>Verify button state machine. Mutated by VerifyDomainAsync; pane markup binds the state string.</summary>
    public string VerifyState
    {
        get => _verifyState;
        set => SetProperty(ref _verifyState, value);
    }

    public string VerifyMessage
    {
        get => _verifyMessage;
        set => SetProperty(ref _verifyMessage, value);
    }

    /// <summary>Last DCV delegation record from the verify response. Surfaced as the
    /// primary CNAME instruction. Null until Verify returns one.</summary>
    public WhiteLabelDnsRecord? DcvDelegation
    {
        get => _dcvDelegation;
        private set => SetProperty(ref _dcvDelegation, value);
    }

    /// <summary>SSL validation fallback records from the verify response. Empty list when
    /// the server didn't report any.</summary>
    public List<WhiteLabelDnsRecord> SslValidationRecords
    {
        get => _sslValidationRecords;
        private set => SetProperty(ref _sslValidationRecords, value);
    }

    /// <summary>
    /// Computed from the backing fields, so callers must notify it after changing DcvDelegation or
    /// SslValidationRecords.
    /// </summary>
    public bool HasSslStep { get => _dcvDelegation is not null || _sslValidationRecords.Count > 0; }
    public bool HasConflictingTxt
    {
        get => _hasConflictingTxt;
        private set => SetProperty(ref _hasConflictingTxt, value);
    }

    /// <summary>Kicks off the verify call. Updates VerifyState to loading → (success|txtmissing|sslpending|pending|failed|notprovisioned).</summary>
    public async Task VerifyDomainAsync()
    {
        // An invalid domain returns without changing state or logging telemetry.
        if (!IsValidDomainForVerify)
            return;

        if (_apiClient is null)
        {
            VerifyState = "failed";
            VerifyMessage = "API client unavailable.";
            // This early exit skips the finally block below, so it logs on its own.
            _telemetry.Log("whitelabel_domain_verify", ("verify_state", VerifyState), ("has_conflicting_txt", HasConflictingTxt), ("has_ssl_step", HasSslStep));
            return;
        }

        VerifyState = "loading";
        VerifyMessage = string.Empty;

        try
        {
            // No request body is sent, so the domain being checked is not taken from this view
            // model's field.
            var response = await _apiClient.SendPostRequest<VerifyWhiteLabelDomainResponse>("/userdata/verifywhitelabeldomain", 30, null);

            // The snapshot is applied before the Success check, so a failed response's message and
            // records are still shown.
            VerifyMessage = response?.Message ?? string.Empty;
            DcvDelegation = response?.DcvDelegation;
            SslValidationRecords = response?.SslValidationRecords ?? new List<WhiteLabelDnsRecord>();
            HasConflictingTxt = response?.HasConflictingTxt ?? false;
            // Ordering matters: this must follow the DcvDelegation and SslValidationRecords
            // assignments.
            OnPropertyChanged(nameof(HasSslStep));

            if (response is null || !response.Success)
            {
                VerifyState = "failed";
                return;
            }

            // Any status not listed here, including future ones, maps to "notprovisioned".
            VerifyState = response.VerificationStatus switch
            {
                WhiteLabelDomainVerificationStatus.Verified => "success",
                WhiteLabelDomainVerificationStatus.TxtMissing => "txtmissing",
                WhiteLabelDomainVerificationStatus.SslPending => "sslpending",
                WhiteLabelDomainVerificationStatus.Pending => "pending",
                WhiteLabelDomainVerificationStatus.Failed => "failed",
                _ => "notprovisioned"
            };
        }
        catch (Exception ex)
        {
            // Records already assigned from an earlier verify or this response stay in place. Only
            // the state and message change.
            VerifyState = "failed";
            VerifyMessage = ex.Message;
        }
        finally
        {
            // This logs once per verify that passed both guards, whatever the outcome.
            _telemetry.Log(
                "whitelabel_domain_verify",
                ("verify_state", VerifyState),
                ("has_conflicting_txt", HasConflictingTxt),
                ("has_ssl_step", HasSslStep));
        }
    }

    /// <summary>Opens the destructive Reset confirm dialog. On confirm, clears the
    /// domain field (which persists the change) and clears last verify state.</summary>
    public async Task ShowResetConfirmationAsync()
    {
        // The title is formatted with the domain as it is before the reset.
        var dialogTitle = _l10n.F("ResetDomainTitle", DomainAddress);
        await _userDialogs.ShowDialogMessageAsync(
            GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Warning,
            _l10n["ResetDomainDesc"],
            dialogTitle,
            _l10n["Reset"],
            ApplyDomainResetAsync,
            _l10n["Cancel"]);
    }

    private Task ApplyDomainResetAsync()
    {
        // The setter resets verify state only when the value changes. The explicit call below
        // covers a domain that was already empty.
        DomainAddress = string.Empty;
        ResetVerifyAndSslState();
        return Task.CompletedTask;
    }

    /// <summary>Telemetry hook for DNS record copy buttons fired from markup.</summary>
    public void LogDnsRecordCopied(string recordKind)
    {
        _telemetry.Log("whitelabel_dns_record_copied", ("record_kind", recordKind));
    }

    public void LogCnameCopied()
    {
        _telemetry.Log("whitelabel_cname_copied");
    }

    public void LogSslFallbackToggled(bool expanded)
    {
        _telemetry.Log(
            "whitelabel_ssl_fallback_toggled",
            ("expanded", expanded),
            ("ssl_record_count", SslValidationRecords.Count));
    }

    /// <summary>
    /// Same read-modify-write as the app pane. Failures are swallowed, and save errors surface only
    /// through DomainSaveFailed.
    /// </summary>
    private void PersistToWhiteLabel(Action<GalriVio.UserDataLibrary.Core.Models.Dto.WhiteLabelingDtoModel> mutator)
    {
        if (_whiteLabelService is null)
            return;
        try
        {
            var entity = _whiteLabelService.GetCurrent()?.ResponseObject;
            if (entity is null)
                return;
            var dto = entity.GetDtoModel();
            if (dto is null)
                return;
            mutator(dto);
            _whiteLabelService.Save(dto);
        }
        catch { }
    }
}
