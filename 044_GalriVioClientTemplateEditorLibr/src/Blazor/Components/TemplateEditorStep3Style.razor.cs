/*
 * Re-renders the style step on ViewModel property changes and L10n culture changes, and removes
 * the same handlers in Dispose.
 */
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

public partial class TemplateEditorStep3Style : IDisposable
{
    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // These must match the handlers added in OnInitialized, or the publishers keep calling
        // into a disposed component.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
