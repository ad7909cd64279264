/*
 * Renders one option picker bound to an injected booth-mode view model. The picker's value is the
 * mode's enum name, and a picked name is parsed back to BoothMode and passed to SelectModeAsync.
 * The component re-renders on view-model and culture changes, and disposes the view model along
 * with its own subscriptions.
 */
using System.ComponentModel;
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventSettings;

/// <summary>
/// Event-mode tab of the event settings: picks the current event's booth mode.
/// </summary>
public class EventSettingsMode : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private EventSettingsModeViewModel ViewModel { get; set; } = null!;

    protected override void OnInitialized()
    {
        // No load call is made here; the picker renders whatever SelectedMode and Modes already
        // hold.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, L10n["BoothMode"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-cards");
        builder.OpenComponent<OptionPickerComponent>(9);
        builder.AddComponentParameter(10, "Value", ViewModel.SelectedMode.ToString());
        // Option values are produced by m.ToString() below, so Enum.Parse only receives names it
        // can parse. The EventCallback awaits the returned Task before re-rendering.
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ViewModel.SelectModeAsync(Enum.Parse<BoothMode>(v))));
        // The list is rebuilt on every render, so a re-render caused by a culture change
        // recomputes each label through EventSettingsModeViewModel.Label.
        builder.AddComponentParameter(12, "Options", ViewModel.Modes.Select(m => new OptionPickerComponent.OptionItem(EventSettingsModeViewModel.Label(m), m.ToString())).ToList());
        // With no event selected the picker is disabled, though it still shows SelectedMode.
        builder.AddComponentParameter(13, "Disabled", !ViewModel.IsEventSelected);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // Disposing after unsubscribing keeps a change raised during disposal from reaching this
        // component.
        ViewModel.Dispose();
    }
}
