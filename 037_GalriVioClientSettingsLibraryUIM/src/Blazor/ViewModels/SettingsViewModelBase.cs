using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// UI ViewModel base for settings — delegates all DB ops to <see cref="ISettingsService"/>.
///
/// Inherits <see cref="ObservableObject"/> (CommunityToolkit.Mvvm) so Blazor views
/// can bind properties directly and get change notifications. Subclasses call
/// <see cref="ObservableObject.SetProperty{T}(ref T, T, string)"/> in their setters
/// to auto-notify. The base class additionally wires up the
/// <see cref="ISettingsService.ExternalSettingsRefreshed"/> event: when it fires,
/// the settings are reloaded and every property is re-raised so bound controls
/// re-read the new value.
/// </summary>
public abstract class SettingsViewModelBase : ObservableObject, IDisposable
{
    protected readonly ISettingsService SettingsService;

    private bool _disposed;

    protected SettingsViewModelBase(ISettingsService settingsService)
    {
        SettingsService = settingsService;
        // The service may be null; then nothing is subscribed and Dispose skips the unsubscribe.
        if (SettingsService is not null)
            SettingsService.ExternalSettingsRefreshed += OnExternalSettingsRefreshed;
    }

    /// <summary>
    /// Raised by the service when settings change elsewhere; it reloads first so the re-raised
    /// properties read fresh values.
    /// </summary>
    private void OnExternalSettingsRefreshed(object? sender, EventArgs e)
    {
        // No main-thread dispatch here; subclasses that need UI-thread
        // marshalling can override ReloadSettings and dispatch themselves.
        ReloadSettings();
        OnPropertyChanged(string.Empty); // empty name = refresh every bound property
    }

    /// <summary>
    /// Subclasses override to invoke their LoadSettings() equivalent and clear
    /// stale fields before the UI re-reads. Called on external change.
    /// </summary>
    protected virtual void ReloadSettings() { }

    public virtual void Dispose()
    {
        // The flag makes repeated Dispose calls unsubscribe only once.
        if (_disposed) return;
        _disposed = true;
        if (SettingsService is not null)
            SettingsService.ExternalSettingsRefreshed -= OnExternalSettingsRefreshed;
    }
}
