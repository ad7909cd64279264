/*
 * Presents the white-labeling state from the device license, together with the tab that is open.
 * The license-based properties are worked out again on each read; if the manager, its current
 * license or the license data is null, they give false, the default status or an empty name. When
 * an auth service is supplied, a refresh of user info raises change notifications on the main
 * thread, and Dispose removes that handler. OpenPaywall logs the current plan and then opens the
 * subscription paywall.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;

public class WhiteLabelingViewModel : SettingsViewModelBase
{
    private const string DefaultTab = "domain";

    private readonly IDeviceLicenseInfoManager? _licenseManager;
    private readonly IPaywallService? _paywallService;
    private readonly IAuthService? _authService;
    private readonly ISettingsService _settingsService;
    private readonly IAppTelemetry _telemetry;

    private string _activeTab = DefaultTab;

    public WhiteLabelingViewModel(
        IDeviceLicenseInfoManager? licenseManager,
        IPaywallService? paywallService,
        ISettingsService settingsService,
        IAppTelemetry telemetry,
        IAuthService? authService = null,
        WhiteLabelingPageOptions? pageOptions = null)
        : base(settingsService)
    {
        _licenseManager = licenseManager;
        _paywallService = paywallService;
        _settingsService = settingsService;
        _telemetry = telemetry;
        _authService = authService;

        // A missing stored tab falls back to "domain".
        _activeTab = _settingsService.GetValue<string>("WhiteLabelingActiveTab") ?? DefaultTab;

        if (_authService is not null)
            _authService.UserInfoRefreshed += OnUserInfoRefreshed;
    }

    /// <summary>
    /// The notifications are posted to the main thread, because UI bindings react to them and the
    /// refresh event may come from another thread.
    /// </summary>
    private void OnUserInfoRefreshed() => MainThread.BeginInvokeOnMainThread(() =>
    {
        OnPropertyChanged(nameof(IsAllowed));
        OnPropertyChanged(nameof(CurrentPlanDisplayName));
        OnPropertyChanged(nameof(AddOnStatus));
    });

    public override void Dispose()
    {
        base.Dispose();
        if (_authService is not null)
            _authService.UserInfoRefreshed -= OnUserInfoRefreshed;
    }

    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // Telemetry is logged and the tab saved only when the value actually changes; the save
            // is not awaited.
            if (SetProperty(ref _activeTab, value))
            {
                _telemetry.Log("whitelabel_tab_switched", ("tab", value));
                _settingsService.SaveSettingAsync("WhiteLabelingActiveTab", value);
            }
        }
    }

    /// <summary>
    /// Comparing with true turns a null anywhere in the chain into false.
    /// </summary>
    public bool IsAllowed => _licenseManager?.Current?.LicenseData?.IsWhiteLabelActive() == true;

    public FeatureAddOnStatus AddOnStatus => _licenseManager?.Current?.LicenseData?.GetFeatureAddOnStatus("whitelabeling") ?? default;

    public DateTime? AddOnEndsAtLocal
    {
        get
        {
            // The end date comes from FeatureAddOnGrants, not from the license manager. It is
            // converted from UTC to local time, and null stays null.
            var endsAt = FeatureAddOnGrants.GetEndsAtUtc("whitelabeling");
            return endsAt?.ToLocalTime();
        }
    }

    public string CurrentPlanDisplayName => _licenseManager?.Current?.LicenseData?.GetPlanDisplayName() ?? string.Empty;

    public void OpenPaywall()
    {
        _telemetry.Log("whitelabel_upgrade_clicked", ("current_plan", CurrentPlanDisplayName));
        // The paywall service must be non-null when this is called. The returned task is not
        // awaited.
        _paywallService!.ShowSubscriptionPaywallAsync(null);
    }
}
