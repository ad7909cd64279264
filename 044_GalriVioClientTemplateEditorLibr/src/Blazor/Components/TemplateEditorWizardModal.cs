/*
 * Renders a five-step modal wizard by writing the Blazor render tree directly, and everything it
 * shows is read from the injected view model on each render. The body picks one step by
 * CurrentStep. The footer picks the back or cancel button and the continue, next or create button
 * from the same step number and the view model's flags. The finishing actions run through
 * OpenEditor, which moves to the editor page only when the view model asks for it. Changes to the
 * view model's properties and to the culture both trigger a re-render, and Dispose removes those
 * handlers.
 */
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The template-creation wizard, shown while the editor view model's ShowWizardModal is set: type,
/// a template from the editor's library to start from, format, layout and modes, style and name.
/// Create (or continuing from a picked template) opens the editor on the template.
/// </summary>
public class TemplateEditorWizardModal : ComponentBase, IDisposable
{
    /// <summary>
    /// Steps are numbered 1 to StepCount. The subtitle shows this count, and the footer treats the
    /// step equal to it as the last one, where Create replaces Next.
    /// </summary>
    private const int StepCount = 5;

    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private TemplateEditorViewModel ViewModel { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With the flag cleared the component renders nothing but stays subscribed, so setting the
        // flag later raises PropertyChanged and brings the modal back.
        if (!ViewModel.ShowWizardModal) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-overlay open");
        // A click on the dimmed backdrop closes the wizard, passing "overlay" as the reason.
        builder.AddAttribute(2, "onclick", On(() => ViewModel.CloseWizardModal("overlay")));
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "modal");
        builder.AddAttribute(5, "style", "max-width:860px");
        // Stopping propagation here keeps clicks inside the dialog from reaching the overlay's
        // handler, which would otherwise close the wizard on every click.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "modal-header");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "modal-header-left");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal-title");
        builder.AddContent(13, L10n["CreateNew"]);
        builder.CloseElement();
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "modal-subtitle");
        // The text is built from the key with the current step and the total, so on step 3 the
        // arguments are 3 and 5.
        builder.AddContent(16, L10n.F("StepXofY", ViewModel.CurrentStep, StepCount));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "modal-close");
        builder.AddAttribute(20, "onclick", On(() => ViewModel.CloseWizardModal("close_button")));
        builder.AddMarkupContent(21, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "modal-body");
        // Steps 1, 2 and 4 are child components, and step 3 is built inline. Step 5 and any
        // out-of-range value fall to the default, which renders the inline style cards followed by
        // the TemplateEditorStep3Style component.
        switch (ViewModel.CurrentStep)
        {
            case 1:
                builder.OpenComponent<TemplateEditorStepType>(24);
                builder.CloseComponent();
                break;
            case 2:
                builder.OpenComponent<TemplateEditorStepEditorPick>(25);
                builder.CloseComponent();
                break;
            case 3:
                BuildFormatStep(builder, 26);
                break;
            case 4:
                builder.OpenComponent<TemplateEditorStep2Layout>(27);
                builder.CloseComponent();
                break;
            default:
                BuildStyleStep(builder, 28);
                builder.OpenComponent<TemplateEditorStep3Style>(29);
                builder.CloseComponent();
                break;
        }
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "modal-footer");
        // On step 1 the left button is Cancel and on later steps it is Back. On the right, step 2
        // with a picked library template shows Continue, which skips the remaining steps. Below
        // the last step Next is shown, disabled while CanGoNext is false, and on step 5 Create is
        // shown. For example, on step 2 with nothing picked, Next appears and follows CanGoNext.
        if (ViewModel.CurrentStep > 1)
            AddButton(builder, 32, "btn btn-outline btn-md te-wizard-back", L10n["Back"], On(ViewModel.PreviousStep));
        else
            AddButton(builder, 33, "btn btn-outline btn-md", L10n["Cancel"], On(() => ViewModel.CloseWizardModal("cancel")));
        // A template picked on the library step is copied into the event and edited instead of
        // building a new one.
        if (ViewModel.CurrentStep == 2 && ViewModel.HasSelectedEditorTemplate)
            AddButton(builder, 34, "btn btn-purple-solid btn-md te-wizard-next", L10n["Continue"], On(() => OpenEditor(ViewModel.CloneAndContinueFromEditorTemplate)));
        else if (ViewModel.CurrentStep < StepCount)
            AddButton(builder, 35, "btn btn-purple-solid btn-md te-wizard-next", L10n["Next"], On(ViewModel.NextStep), !ViewModel.CanGoNext);
        else
            AddButton(builder, 36, "btn btn-purple-solid btn-md te-wizard-create", L10n["Create"], On(() => OpenEditor(ViewModel.CreateTemplateFromWizard)));
        // Closes the footer. The next two calls close the dialog and then the overlay, in the
        // reverse of their opening order.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Format cards; the custom format asks for its size.</summary>
    private void BuildFormatStep(RenderTreeBuilder builder, int sequence)
    {
        // The region gives the inner sequence numbers their own scope, so they can restart at 0
        // without clashing with the caller's numbers, and the same numbers are reused for every
        // card in the loop.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "te-format-section");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "te-section-title");
        builder.AddContent(4, L10n["TemplateFormatStep"]);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "te-type-grid");
        foreach (var format in ViewModel.FormatOptions)
        {
            // A localized name is used when a key is present and the plain name otherwise, and any
            // orientation text is appended after a space.
            var name = string.IsNullOrEmpty(format.NameKey) ? format.Name : L10n[format.NameKey];
            if (!string.IsNullOrEmpty(format.OrientationKey)) name += " " + L10n[format.OrientationKey];
            builder.OpenElement(7, "button");
            // Keying by format Id lets the diff match cards by format rather than by position when
            // the option list changes.
            builder.SetKey(format.Id);
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "te-type-card " + (ViewModel.SelectedFormatId == format.Id ? "selected" : ""));
            builder.AddAttribute(10, "data-format-id", format.Id);
            // Each foreach iteration has its own format variable, so every card's handler sets
            // that card's Id.
            builder.AddAttribute(11, "onclick", On(() => ViewModel.SelectedFormatId = format.Id));
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "te-type-label");
            builder.AddContent(14, name);
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "te-hint");
            builder.AddContent(17, string.IsNullOrEmpty(format.DescKey) ? format.Description : L10n[format.DescKey]);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // The size fields appear only for the "custom" format. Switching away hides them but
        // leaves CustomWidth and CustomHeight as they were.
        if (ViewModel.SelectedFormatId == "custom")
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "te-columns");
            AddSizeField(builder, 20, L10n["WidthPx"], ViewModel.CustomWidth, v => ViewModel.CustomWidth = v);
            AddSizeField(builder, 21, L10n["HeightPx"], ViewModel.CustomHeight, v => ViewModel.CustomHeight = v);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>Style cards and the QR code choice.</summary>
    private void BuildStyleStep(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "te-style-section");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "te-section-title");
        builder.AddContent(4, L10n["ChooseAStyle"]);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "te-type-grid");
        foreach (var theme in ViewModel.StyleThemes)
        {
            builder.OpenElement(7, "button");
            builder.SetKey(theme.Id);
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "te-type-card " + (ViewModel.SelectedStyleId == theme.Id ? "selected" : ""));
            builder.AddAttribute(10, "onclick", On(() => ViewModel.SelectedStyleId = theme.Id));
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "te-type-preview");
            // PreviewGradient is placed into the CSS background value as is.
            builder.AddAttribute(13, "style", "width:100%; border-radius:8px; background: " + theme.PreviewGradient + ";");
            builder.CloseElement();
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "te-type-label");
            builder.AddContent(16, theme.Name);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(17, "label");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "checkbox");
        builder.AddAttribute(20, "checked", ViewModel.EnableQr);
        // A checkbox change carries a bool, so the pattern yields true only when it is checked and
        // false for anything else.
        builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.EnableQr = e.Value is true));
        builder.CloseElement();
        builder.AddContent(22, " " + L10n["EnableQRCode"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes a labelled number input for one dimension, reading its value from the caller and
    /// handing accepted edits back through set.
    /// </summary>
    private void AddSizeField(RenderTreeBuilder builder, int sequence, string label, int value, Action<int> set)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "te-hint");
        builder.AddContent(2, label + " ");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "number");
        builder.AddAttribute(5, "min", "1");
        builder.AddAttribute(6, "class", "te-name-input");
        builder.AddAttribute(7, "value", value);
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Only whole numbers above zero are passed on, so "0", "-5", "12.5" or an empty box
            // leave the stored size unchanged.
            if (int.TryParse(e.Value?.ToString(), out var v) && v > 0) set(v);
        }));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes one footer button. It is wrapped in a region so each call site's sequence number
    /// stands for the whole button.
    /// </summary>
    private static void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string text,
        EventCallback<MouseEventArgs> onClick, bool disabled = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        // When disabled is false Blazor leaves the boolean attribute out, so the button stays
        // clickable.
        builder.AddAttribute(3, "disabled", disabled);
        builder.AddAttribute(4, "onclick", onClick);
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>Runs the step that loads or makes the template, then opens the editor on it.</summary>
    private void OpenEditor(Action finish)
    {
        // The finishing action runs first because it is what can set ShouldNavigateToEditor.
        // Reading the flag before the call would miss its new value.
        finish();
        if (!ViewModel.ShouldNavigateToEditor) return;
        // Clearing the flag before navigating means a later call that does not set it again will
        // not navigate a second time.
        ViewModel.ShouldNavigateToEditor = false;
        Nav.NavigateTo("/templateeditor");
    }

    /// <summary>
    /// Creating the callback with this as the receiver makes Blazor re-render this component after
    /// the action runs.
    /// </summary>
    private EventCallback<MouseEventArgs> On(Action action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    protected override void OnInitialized()
    {
        // Both subscriptions are made once here and are matched by the removals in Dispose.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// The event may be raised off the renderer's context, so StateHasChanged is queued through
    /// InvokeAsync instead of being called directly.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) => await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Removing the handlers stops the view model and localizer from calling StateHasChanged on
        // this component after it has been removed.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
