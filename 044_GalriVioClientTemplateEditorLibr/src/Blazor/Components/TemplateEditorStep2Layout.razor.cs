/*
 * Re-renders this step whenever ViewModel raises PropertyChanged or L10n raises CultureChanged,
 * and detaches both handlers in Dispose.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

public partial class TemplateEditorStep2Layout : IDisposable
{
    [Inject] IAppTelemetry Telemetry { get; set; } = null!;

    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, because the event may be
    /// raised on another thread.
    /// </summary>
    private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Unsubscribing drops the publishers' references to this component, so it stops
        // re-rendering once removed.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
