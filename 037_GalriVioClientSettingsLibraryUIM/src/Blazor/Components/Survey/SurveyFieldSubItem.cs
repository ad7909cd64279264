using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.Survey;

/// <summary>
/// One option of a choice field in the survey editor: its editable value, and buttons to add an
/// option after it or delete it. Edits are reported to the owner, which holds the option.
/// </summary>
public class SurveyFieldSubItem : ComponentBase
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    [Parameter] public SurveySubItem SubItem { get; set; } = null!;

    /// <summary>Position of the option within its field.</summary>
    [Parameter] public int Index { get; set; }

    /// <summary>Position of the field the option belongs to.</summary>
    [Parameter] public int FieldIndex { get; set; }

    [Parameter] public EventCallback OnAdd { get; set; }
    [Parameter] public EventCallback OnDelete { get; set; }

    /// <summary>Raised with the new value when the value input is committed.</summary>
    [Parameter] public EventCallback<string> OnValueSaved { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "survey-sub-item");
        __builder.AddAttribute(2, "data-field", FieldIndex);
        __builder.OpenElement(3, "input");
        __builder.AddAttribute(4, "type", "text");
        __builder.AddAttribute(5, "class", "form-input");
        __builder.AddAttribute(6, "placeholder", $"{L10n["Option"]} {Index + 1}");
        __builder.AddAttribute(7, "value", SubItem.Value);
        __builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnValueSaved.InvokeAsync(e.Value?.ToString() ?? string.Empty)));
        __builder.CloseElement();
        __builder.OpenElement(9, "button");
        __builder.AddAttribute(10, "type", "button");
        __builder.AddAttribute(11, "class", "btn btn-outline-sm");
        __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAdd.InvokeAsync()));
        __builder.AddContent(13, L10n["Add"]);
        __builder.CloseElement();
        __builder.OpenElement(14, "button");
        __builder.AddAttribute(15, "type", "button");
        __builder.AddAttribute(16, "class", "btn btn-outline-sm");
        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync()));
        __builder.AddContent(18, L10n["Remove"]);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
