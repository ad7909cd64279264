using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using System;

namespace GalriVio.Client.SettingsLibrary.Services;

/// <summary>
/// "Etkinlik devam ederken bulut senkronu" politikasının TEK doğruluk kaynağı.
///
/// Mutabakata yalnızca gezinme durumu <c>Operational</c> iken ya da
/// <c>SyncChangesWhileRunning</c> ayarı açıkken izin verilir.
///
/// Ayar ve gezinme hizmetleri (<see cref="ISettingsService"/>, <see cref="ISecureNavigationService"/>)
/// ilk çağrıda çözümlenip önbelleklenir.
/// </summary>
public class EventSyncPolicy
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// A null lookup is not cached, so while a service is unregistered every call asks the provider
    /// again.
    /// </summary>
    private ISettingsService? _settings;
    private ISecureNavigationService? _navigation;

    public EventSyncPolicy(IServiceProvider serviceProvider)
        => _serviceProvider = serviceProvider;

    public bool ShouldReconcileNow(string? context = null)
    {
        var navigation = Navigation;

        var state = navigation?.CurrentNavigationState;

        var isOperational = state == NavigationState.InApp;

        // A missing settings service or an unset value counts as false, so only the Operational
        // state then allows reconciling.
        var allowed = Settings?.GetValue<bool?>("SyncChangesWhileRunning") ?? false;
        return isOperational || allowed;
    }

    /// <summary>
    /// Ayar hizmeti; ilk erişimde servis sağlayıcıdan çözümlenir ve önbelleklenir.
    /// </summary>
    private ISettingsService? Settings
        => _settings ?? (_settings = _serviceProvider.GetService(typeof(ISettingsService)) as ISettingsService);

    /// <summary>
    /// Gezinme hizmeti; ilk erişimde servis sağlayıcıdan çözümlenir ve önbelleklenir.
    /// </summary>
    private ISecureNavigationService? Navigation
        => _navigation ?? (_navigation = _serviceProvider.GetService(typeof(ISecureNavigationService)) as ISecureNavigationService);
}
