/*
 * Renders one row of the survey editor as a flat render tree: a one-based number, a text input for
 * the label, the localized type name, a required checkbox and a remove button. The row keeps no
 * state of its own. Every value it shows comes from the Field and Index parameters, and every edit
 * goes back through the three callbacks. The owner then changes the field and renders the row
 * again with the new values.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.Survey;

/// <summary>
/// One field of the survey editor: its number, its editable label, its type, the required switch
/// and a delete button. Edits are reported to the owner, which holds the field.
/// </summary>
public class SurveyFieldRow : ComponentBase
{
    /// <summary>
    /// Supplies the localized type name and the "Required" and "Remove" texts.
    /// </summary>
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    [Parameter] public SurveyFormField Field { get; set; } = null!;
    /// <summary>
    /// Zero-based position in the owner's list; it is shown plus one, so index 0 reads as 1.
    /// </summary>
    [Parameter] public int Index { get; set; }
    /// <summary>
    /// Invoked with no value, so the owner flips Field.IsRequired itself; the checkbox state is not
    /// passed along.
    /// </summary>
    [Parameter] public EventCallback OnToggleRequired { get; set; }
    [Parameter] public EventCallback OnDelete { get; set; }

    /// <summary>Raised with the new label when the label input is committed.</summary>
    [Parameter] public EventCallback<string> OnLabelSaved { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals that the diff uses to match each element across renders,
    /// so they must stay constant and increasing when elements are added or moved.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "survey-field-row");
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "survey-field-index");
        __builder.AddContent(4, Index + 1);
        __builder.CloseElement();
        __builder.OpenElement(5, "input");
        __builder.AddAttribute(6, "type", "text");
        __builder.AddAttribute(7, "class", "form-input");
        // The shown label is Field.Label as passed through SurveyFieldLabels.Resolve together with
        // the type name, not the stored label read directly.
        __builder.AddAttribute(8, "value", SurveyFieldLabels.Resolve(Field.FieldType.ToString(), Field.Label));
        // onchange fires when the input is committed (blur or Enter), not on each keystroke; a
        // null value is sent as an empty string, so the owner always receives a string.
        __builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnLabelSaved.InvokeAsync(e.Value?.ToString() ?? string.Empty)));
        __builder.CloseElement();
        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "survey-field-type");
        // The resource key is "Field" followed by the enum name; for example, a type named Text
        // looks up "FieldText".
        __builder.AddContent(12, L10n[$"Field{Field.FieldType}"]);
        __builder.CloseElement();
        __builder.OpenElement(13, "label");
        __builder.AddAttribute(14, "class", "toggle-row");
        __builder.OpenElement(15, "span");
        __builder.AddAttribute(16, "class", "toggle-switch");
        __builder.OpenElement(17, "input");
        __builder.AddAttribute(18, "type", "checkbox");
        // Bound one way from Field.IsRequired, so the checkbox shows the new state only after the
        // owner updates the field and renders again.
        __builder.AddAttribute(19, "checked", Field.IsRequired);
        __builder.AddAttribute(20, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => OnToggleRequired.InvokeAsync()));
        __builder.CloseElement();
        __builder.AddMarkupContent(21, "<span class=\"toggle-slider\"></span>");
        __builder.CloseElement();
        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "toggle-text");
        __builder.AddContent(24, L10n["Required"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(25, "button");
        __builder.AddAttribute(26, "type", "button");
        __builder.AddAttribute(27, "class", "btn btn-outline-sm");
        __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync()));
        __builder.AddContent(29, L10n["Remove"]);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
