/*
 * Renders the disclaimer tab of the session settings: an on/off switch and, while it is on, a
 * required title input and a required rich-text body. Edits go into
 * SessionSettingsDisclaimerViewModel through three small handlers, and every render reads the
 * current values back from that view model. The placeholder key and text resource parameters are
 * handed to the view model before it loads its settings. The component re-renders when the view
 * model raises PropertyChanged and when the culture changes.
 */
using System;
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Run.Session;

public class SessionSettingsDisclaimerTab : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private SessionSettingsDisclaimerViewModel ViewModel { get; set; } = default!;

    /// <summary>
    /// Resolved together with TextResource through L10n.Text on each render, so changing either
    /// parameter changes the hint shown under the editor.
    /// </summary>
    [Parameter] public string WarningTextKey { get; set; } = "DisclaimerWarningGeneric";
    [Parameter] public string TextPlaceholderKey { get; set; } = "DisclaimerTextPlaceholderGeneric";
    /// <summary>
    /// Null by default; passed unchanged both to L10n.Text and to the view model.
    /// </summary>
    [Parameter] public string? TextResource { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, L10n["Disclaimer"]);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n        ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "settings-label-desc");
        builder.AddContent(10, L10n["DisclaimerDesc"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n    ");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "settings-cards");
        builder.OpenComponent<SwitchSettingComponent>(14);
        builder.AddComponentParameter(15, "Key", "Disclaimer");
        // The switch is seeded from the loaded view model state. The chosen value comes back
        // through ValueChanged rather than through two-way binding.
        builder.AddComponentParameter(16, "DefaultValue", ViewModel.DisclaimerEnabled);
        builder.AddComponentParameter(17, "TextOnKey", "On");
        builder.AddComponentParameter(18, "TextOffKey", "Off");
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnDisclaimerToggled));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The title and text sections exist only while the disclaimer is on. After a toggle, the
        // re-render that EventCallback triggers on its own adds or removes them.
        if (ViewModel.DisclaimerEnabled)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "settings-section");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "settings-label");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "settings-label-title");
            builder.AddContent(26, L10n["DisclaimerTitle"]);
            builder.AddContent(27, " ");
            // The required marker is raw markup, so it is not localized.
            builder.AddMarkupContent(28, "<span class=\"required\">*</span>");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n            ");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "settings-label-desc");
            builder.AddContent(32, L10n["DisclaimerTitleDesc"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n        ");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "settings-cards");
            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "type", "text");
            builder.AddAttribute(38, "class", "form-input input-wide");
            builder.AddAttribute(39, "placeholder", L10n["DisclaimerTitlePlaceholder"]);
            builder.AddAttribute(40, "value", ViewModel.DisclaimerTitle);
            // The browser raises onchange when the input commits, on blur or Enter. The view model
            // therefore gets the title once per edit, not on every keystroke.
            builder.AddAttribute(41, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTitleChanged));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "settings-section");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "settings-label");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "settings-label-title");
            builder.AddContent(48, L10n["DisclaimerText"]);
            builder.AddContent(49, " ");
            builder.AddMarkupContent(50, "<span class=\"required\">*</span>");
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n            ");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "settings-label-desc");
            builder.AddContent(54, L10n["DisclaimerTextDesc"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n        ");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "settings-cards");
            builder.OpenComponent<RichTextEditor>(58);
            builder.AddComponentParameter(59, "Value", ViewModel.DisclaimerText);
            builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            // The placeholder and hint go through L10n.Text with TextResource, unlike the fixed
            // labels, which are read with the L10n indexer.
            builder.AddComponentParameter(61, "Placeholder", L10n.Text(TextPlaceholderKey, TextResource));
            builder.AddComponentParameter(62, "HintText", L10n.Text(WarningTextKey, TextResource));
            builder.AddComponentParameter(63, "Rows", 6);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        // Copied into the view model ahead of LoadSettings, so both values are already set when
        // the settings load.
        ViewModel.TextPlaceholderKey = TextPlaceholderKey;
        ViewModel.TextResource = TextResource;
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    private void OnDisclaimerToggled(bool value) => ViewModel.DisclaimerEnabled = value;
    /// <summary>
    /// A null event value is stored as an empty string, so this path never sets the title to null.
    /// </summary>
    private void OnTitleChanged(ChangeEventArgs e) => ViewModel.DisclaimerTitle = e.Value?.ToString() ?? string.Empty;
    private void OnTextChanged(string value) => ViewModel.DisclaimerText = value;

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    /// <summary>
    /// Labels are looked up through L10n during rendering, so a re-render alone is enough to show
    /// the new culture.
    /// </summary>
    private async void OnCultureChanged() =>
        await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Detached before the view model is disposed, so neither event reaches this component
        // after teardown.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
