/*
 * Renders two labelled fields bound to the injected view model: an event name input with an error
 * state, and a description textarea. Each keystroke writes straight into the view model. The view
 * model's PropertyChanged event and the localization service's CultureChanged event both re-render
 * the component through its dispatcher. Initialize runs once before the first render, and Dispose
 * unhooks both events before disposing the view model.
 */
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement;

/// <summary>
/// Main tab of the event settings: the current event's name and description. The view model
/// saves shortly after typing stops.
/// </summary>
public class EventSettingsMain : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private EventSettingsMainViewModel ViewModel { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Initialize runs before the handlers are attached, so property changes it makes here
        // cause no extra re-render. The first render reads the loaded values anyway.
        ViewModel.Initialize();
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
        builder.AddContent(6, L10n["EventNameLabel"]);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-label-desc");
        builder.AddContent(9, L10n["EventNameHelper"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-cards");
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "type", "text");
        // The error class and the message below both follow ShowNameError, so the red border and
        // the required text always appear and disappear together.
        builder.AddAttribute(14, "class", "form-input input-wide" + (ViewModel.ShowNameError ? " input-error" : ""));
        builder.AddAttribute(15, "placeholder", L10n["EventNamePlaceholderSettings"]);
        builder.AddAttribute(16, "value", ViewModel.EventName);
        // This is a one-way binding: the value comes from the view model and every input event
        // writes it back. A null event value becomes an empty string, so this handler never sets
        // EventName to null.
        builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.EventName = e.Value?.ToString() ?? ""));
        builder.CloseElement();
        if (ViewModel.ShowNameError)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "form-error-msg");
            builder.AddContent(20, L10n["EventNameRequired"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "settings-section");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "settings-label");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "settings-label-title");
        builder.AddContent(27, L10n["EventDescriptionLabel"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "settings-cards");
        builder.OpenElement(30, "textarea");
        builder.AddAttribute(31, "class", "form-input input-wide");
        builder.AddAttribute(32, "rows", "3");
        builder.AddAttribute(33, "placeholder", L10n["EventDescriptionPlaceholder"]);
        builder.AddAttribute(34, "value", ViewModel.EventDescription);
        builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.EventDescription = e.Value?.ToString() ?? ""));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher. Blazor requires this
    /// whenever the notification is raised from a thread other than the renderer's.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // The handlers are removed before the view model is disposed, so nothing it raises while
        // shutting down reaches this component any more.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
