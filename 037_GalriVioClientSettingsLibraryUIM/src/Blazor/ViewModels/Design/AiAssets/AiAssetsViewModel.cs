using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.AiAssets;

/// <summary>
/// Owns the active tab state for the AI Assets settings page and exposes the
/// <c>aifeatures</c> license gate so the Blazor markup can toggle between the
/// locked CTA view and the unlocked feature cards.
/// </summary>
public class AiAssetsViewModel : SettingsViewModelBase
{
    /// <summary>
    /// Used when AiAssetsActiveTab is missing.
    /// </summary>
    private const string DefaultTab = "effects";

    private readonly IDeviceLicenseInfoManager _licenseManager;
    private readonly IPaywallService _paywallService;
    private readonly ISettingsService _settingsService;

    private string _activeTab = DefaultTab;

    public AiAssetsViewModel(
        IDeviceLicenseInfoManager licenseManager,
        IPaywallService paywallService,
        ISettingsService settingsService) : base(settingsService)
    {
        // IsAllowed and CurrentPlanDisplayName accept a null at every step of the license chain.
        _licenseManager = licenseManager;
        _paywallService = paywallService;
        _settingsService = settingsService;
        // The tab is restored once, at construction.
        _activeTab = _settingsService.GetValue<string>("AiAssetsActiveTab") ?? DefaultTab;
    }

    /// <summary>
    /// Persists which AI Assets tab the operator was last viewing so the next
    /// visit restores it. Updated via <see cref="SetTab"/>.
    /// </summary>
    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // Saves only when the value actually changes.
            if (SetProperty(ref _activeTab, value))
            {
                _settingsService.SaveSettingAsync("AiAssetsActiveTab", value);
            }
        }
    }

    /// <summary>
    /// True when the active license grants the <c>aifeatures</c> capability.
    /// Missing info or a missing feature key both resolve to false so the
    /// locked CTA view renders by default for any unknown state.
    /// </summary>
    public bool IsAllowed => _licenseManager?.Current?.LicenseData?.IsFeatureAllowed("aifeatures") ?? false;

    /// <summary>
    /// Human-readable plan label from the current device license. Empty
    /// string whenever the license info has not resolved yet.
    /// </summary>
    public string CurrentPlanDisplayName => _licenseManager?.Current?.LicenseData?.GetPlanDisplayName() ?? string.Empty;

    /// <summary>Opens the subscription paywall.</summary>
    public void OpenPaywall()
    {
        // The task is discarded. No change notification for IsAllowed is raised here; it reads the
        // license again each time it is accessed.
        _ = _paywallService.ShowSubscriptionPaywallAsync();
    }
}
