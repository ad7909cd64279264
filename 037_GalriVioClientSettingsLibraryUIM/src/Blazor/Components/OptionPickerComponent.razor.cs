/*
 * Wraps the Foundation library's single-choice option picker so Settings pages can pass their own
 * option list. OnParametersSet copies each incoming option into the Foundation item type and
 * caches the list in _options. BuildRenderTree forwards that list to the Foundation picker along
 * with the value, the header toggle settings and Disabled. Selection changes and header toggle
 * changes go straight to the caller's callbacks, so `@bind-Value` on this wrapper reaches the
 * parent property.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;
using FoundationComponents = GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

// Tek-secimli (radio) secenek seridi — Foundation OptionPickerComponent'ini Ayarlar icin sarar.
//
//   <OptionPickerComponent
//       @bind-Value="_selectedFormat"
//       Options="@_formatOptions" />
public class OptionPickerComponent : ComponentBase
{
    /// <summary>
    /// Settings-side option shape; before rendering, it is copied field by field into the
    /// Foundation picker's own OptionItem type.
    /// </summary>
    public record OptionItem(string Label, string Value);

    [Parameter, EditorRequired] public string Value { get; set; } = "";
    [Parameter, EditorRequired] public EventCallback<string> ValueChanged { get; set; }

    [Parameter, EditorRequired] public IReadOnlyList<OptionItem> Options { get; set; } = System.Array.Empty<OptionItem>();

    // -- Header tetikleyici --
    [Parameter] public bool ShowHeaderToggle { get; set; } = false;
    [Parameter] public string HeaderToggleLabel { get; set; } = "";
    [Parameter] public bool HeaderToggleValue { get; set; } = false;
    [Parameter] public EventCallback<bool> HeaderToggleValueChanged { get; set; }

    // -- Genel UX hook --
    [Parameter] public bool Disabled { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FoundationComponents.OptionPickerComponent>(0);
        builder.AddComponentParameter(1, "Value", Value);
        // Hands the caller's callback on to the Foundation picker, so a selection there reaches
        // the bound parent value.
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, ValueChanged));
        // Passes the converted list, not Options, because the Foundation picker takes its own item
        // type.
        builder.AddComponentParameter(3, "Options", _options);
        builder.AddComponentParameter(4, "ShowHeaderToggle", ShowHeaderToggle);
        builder.AddComponentParameter(5, "HeaderToggleLabel", HeaderToggleLabel);
        builder.AddComponentParameter(6, "HeaderToggleValue", HeaderToggleValue);
        builder.AddComponentParameter(7, "HeaderToggleValueChanged", EventCallback.Factory.Create<bool>(this, HeaderToggleValueChanged));
        builder.AddComponentParameter(8, "Disabled", Disabled);
        builder.CloseComponent();
    }

    /// <summary>
    /// Rebuilt each time parameters are set, so the forwarded list follows the latest Options; an
    /// empty Options gives an empty list.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Ayarlar secenekleri Foundation picker'in secenek tipine cevrilir.
        _options = Options.Select(o => new FoundationComponents.OptionPickerComponent.OptionItem(o.Label, o.Value)).ToList();
    }

    /// <summary>
    /// Converted options cache; empty until the first parameter set fills it.
    /// </summary>
    private IReadOnlyList<FoundationComponents.OptionPickerComponent.OptionItem> _options = System.Array.Empty<FoundationComponents.OptionPickerComponent.OptionItem>();
}
