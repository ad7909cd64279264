/*
 * A Blazor tab that displays a sharing-activation view model and re-renders when that view model
 * or the localization culture changes. Initialization subscribes to both events, loads settings,
 * then reads a white-label override flag; Dispose removes the same two handlers and disposes both
 * view models.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.Sharing;
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages.Sharing;

public partial class SharingActivationTab : ComponentBase, IDisposable
{
    [Inject] private IServiceProvider Services { get; set; } = default!;
    /// <summary>
    /// Looked up on every read; when no options object is registered, the screen is shown by
    /// default.
    /// </summary>
    private bool _showInAppShareScreen =>
        (Services.GetService(typeof(GalriVio.Client.SharingLibrary.UI.MAUI.Models.SharingSettingsUiOptions)) as GalriVio.Client.SharingLibrary.UI.MAUI.Models.SharingSettingsUiOptions)?.ShowInAppShareScreenSettings ?? true;

    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private WhiteLabelingViewModel WhiteLabel { get; set; } = default!;
    [Inject] private SharingActivationViewModel ViewModel { get; set; } = default!;

    private bool _whiteLabelOverride;

    protected override void OnInitialized()
    {
        // Subscribing before LoadSettings lets any property changes raised while loading trigger a
        // re-render.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        ViewModel.LoadSettings();
        _whiteLabelOverride = ViewModel.LoadWhiteLabelOverride();
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, as Blazor requires,
        // whatever thread raised the event.
        await InvokeAsync(StateHasChanged);
    }

    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Detaching first stops later events from re-rendering a disposed component.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
        ((SettingsViewModelBase)WhiteLabel).Dispose();
    }
}
