/*
 * Re-renders the voices tab whenever the injected view model reports a property change or the
 * localization service reports a culture change, and unsubscribes from both when disposed.
 */
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages.ScreenSettings;

public partial class ScreenSettingsVoicesTab : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n                                    L10n      { get; set; } = null!;
    [Inject] private ScreenSettingsVoicesViewModel                   ViewModel { get; set; } = null!;

    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged       += OnCultureChanged;
    }

    /// <summary>
    /// Events may fire on a non-renderer thread, so InvokeAsync marshals StateHasChanged onto the
    /// component's dispatcher; async void matches the event handler signature.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
        => await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged()
        => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Unsubscribing stops the services from keeping this disposed component alive or asking it
        // to render.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged       -= OnCultureChanged;
        // This ties the injected view model's disposal to this component's lifetime.
        ViewModel.Dispose();
    }
}
