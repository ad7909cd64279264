/*
 * Renders an option picker over a fixed table of three orientations, bound to the EventsViewModel
 * that the hosting page passes in as a parameter. Because a parameter can be swapped between
 * renders, the component remembers the instance it subscribed to and moves its PropertyChanged
 * handler when a different one arrives.
 */
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventWizard;

/// <summary>
/// Event-wizard step choosing the new event's output orientation on the wizard's view model.
/// </summary>
public class EventWizardOrientationStep : ComponentBase, IDisposable
{
    /// <summary>
    /// Each entry pairs an enum value with a localization key. The enum name becomes the picker
    /// value, and the key is looked up in L10n on every render.
    /// </summary>
    private static readonly (OutputOrientation Value, string LabelKey)[] Options =
    [
        (OutputOrientation.Portrait, "Portrait"),
        (OutputOrientation.Landscape, "Landscape"),
        (OutputOrientation.Both, "OrientationBoth")
    ];

    [Inject] private SettingsL10n L10n { get; set; } = null!;

    /// <summary>The wizard's view model, handed in by the page hosting the step.</summary>
    [Parameter, EditorRequired] public EventsViewModel ViewModel { get; set; } = null!;

    /// <summary>
    /// This is the instance currently carrying OnViewModelChanged; it is null until the first
    /// parameter set.
    /// </summary>
    private EventsViewModel? _subscribed;

    protected override void OnParametersSet()
    {
        // Parameters are set repeatedly, so the same instance arriving again returns early and the
        // handler is never attached twice. For a new instance the old one is unsubscribed first:
        // passing A and then B leaves only B subscribed.
        if (_subscribed == ViewModel) return;
        if (_subscribed != null) _subscribed.PropertyChanged -= OnViewModelChanged;
        _subscribed = ViewModel;
        _subscribed.PropertyChanged += OnViewModelChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-cards");
        builder.OpenComponent<OptionPickerComponent>(2);
        builder.AddComponentParameter(3, "Value", ViewModel.SelectedOrientation.ToString());
        // Values always come from the Options enum names, so Enum.Parse succeeds. After
        // SetOrientation returns, the EventCallback re-renders this component.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => ViewModel.SetOrientation(Enum.Parse<OutputOrientation>(v))));
        // The labels are re-read from L10n each render, so a re-render shows them in the current
        // culture.
        builder.AddComponentParameter(5, "Options", Options.Select(o => new OptionPickerComponent.OptionItem(L10n[o.LabelKey], o.Value.ToString())).ToList());
        builder.CloseComponent();
        builder.CloseElement();
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // This detaches from the last tracked instance only; the view model itself is not disposed
        // here.
        if (_subscribed != null) _subscribed.PropertyChanged -= OnViewModelChanged;
    }
}
