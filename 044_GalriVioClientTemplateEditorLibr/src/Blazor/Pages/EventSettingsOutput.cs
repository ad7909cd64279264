/*
 * Shows a read-only output summary for the current event, taken from an injected view model,
 * together with a button that leads to the templates page. It subscribes to the view model before
 * calling Initialize and re-renders on every property change. On dispose it both unsubscribes and
 * disposes the view model, so this component owns the view model for its lifetime.
 */
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// The EventSettings "output" tab: the read-only format and type summary of the current event's
/// templates, with a link to the templates page.
/// </summary>
public class EventSettingsOutput : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private EventSettingsOutputViewModel ViewModel { get; set; } = null!;

    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        // Initialize runs after the handler is attached, so any change it announces triggers a
        // render.
        ViewModel.Initialize();
    }

    /// <summary>
    /// async void is forced by the PropertyChanged delegate. InvokeAsync moves the render onto the
    /// component's dispatcher.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private void OpenTemplates()
    {
        // TemplatesLinkClicked gets a fixed source string and runs before NavigateTo, which then
        // leaves this page.
        ViewModel.TemplatesLinkClicked("event_settings_output");
        Nav.NavigateTo("/templates");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, L10n["Output"]);
        builder.CloseElement();
        // When HasAny is false, the label shows the empty-state text and no cards are built. Both
        // checks read HasAny, so within one render the label and the card block always agree.
        if (!ViewModel.HasAny)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "settings-label-desc");
            builder.AddContent(9, L10n["NoTemplatesYet"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (ViewModel.HasAny)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "settings-cards");
            // Each card is emitted only for a non-empty value. With HasAny true but both strings
            // empty, the settings-cards container renders with nothing inside.
            if (!string.IsNullOrEmpty(ViewModel.TemplateFormat))
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "settings-label");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "settings-label-title");
                builder.AddContent(16, L10n["Format"]);
                builder.CloseElement();
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "settings-label-desc");
                builder.AddContent(19, ViewModel.TemplateFormat);
                builder.CloseElement();
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(ViewModel.EventType))
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "settings-label");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "settings-label-title");
                builder.AddContent(24, L10n["EventType"]);
                builder.CloseElement();
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "settings-label-desc");
                builder.AddContent(27, ViewModel.EventType);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The templates button sits outside both HasAny branches, so it always renders. It closes
        // inside the outer settings-section element.
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "class", "settings-link");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenTemplates));
        builder.AddContent(31, L10n["Templates"]);
        builder.CloseElement();
        builder.CloseElement();
    }

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        // Unsubscribing before disposing means a notification raised during the view model's
        // Dispose no longer reaches this component.
        ViewModel.Dispose();
    }
}
