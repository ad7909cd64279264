/*
 * Renders one settings section with a localized title and description and a single
 * SwitchSettingComponent for the "TouchStartsSession" key, passed true as its default and the "On"
 * and "Off" text keys. It subscribes to the localizer's CultureChanged event when initialized, so
 * its texts render again in the new language. It removes the handler when disposed.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Settings section for "TouchStartsSession": whether touching the welcome screen starts a session
/// (on unless switched off).
/// </summary>
public class TouchToStartSetting : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    /// <summary>
    /// Subscribed here and removed in Dispose, so the pair must stay together.
    /// </summary>
    protected override void OnInitialized() => L10n.CultureChanged += OnCultureChanged;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "settings-section");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "settings-label");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "settings-label-title");
        __builder.AddContent(6, L10n["TouchStartsSession"]);
        __builder.CloseElement();
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "settings-label-desc");
        __builder.AddContent(9, L10n["TouchToStartDesc"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "settings-cards");
        __builder.OpenComponent<SwitchSettingComponent>(12);
        __builder.AddComponentParameter(13, "Key", "TouchStartsSession");
        // The default handed to the switch is true, matching the rule that touching starts a
        // session unless switched off.
        __builder.AddComponentParameter(14, "DefaultValue", true);
        __builder.AddComponentParameter(15, "TextOnKey", "On");
        __builder.AddComponentParameter(16, "TextOffKey", "Off");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, so the culture change can be
    /// raised from any thread.
    /// </summary>
    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing drops the localizer's reference to this component, which it would otherwise
    /// keep after the component is gone.
    /// </summary>
    public void Dispose() => L10n.CultureChanged -= OnCultureChanged;
}
