/*
 * Renders a lead-capture form from a survey snapshot, keeps the answers in the snapshot's
 * LeadField objects, and reports the result through four host callbacks. OnInitialized copies the
 * field list and reads the consent setting once. BuildRenderTree then draws the heading, step
 * strip, fields, consent box, actions and consent modal from that state. The input, blur and
 * choice handlers write straight into each field's Value and ErrorKey, and the next render shows
 * the change. Submit checks every field and builds a LeadSubmission from the non-blank answers.
 * Consent goes out separately through OnConsentAccepted, and a disabled survey skips itself after
 * the first render.
 */
using GalriVio.Client.InAppLibrary.Enums;
using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.SettingsLibrary.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using FocusEventArgs = Microsoft.AspNetCore.Components.Web.FocusEventArgs;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.Panels;

/// <summary>
/// The INPUT screen. It shows the survey's lead fields and an optional consent
/// box that is driven by the Disclaimer / DisclaimerTitle / DisclaimerText
/// settings. It collects the answers and hands a <see cref="LeadSubmission"/>
/// to the host.
///
/// Checking the consent box, or accepting the consent modal, hands the consent
/// text to the host. Skip is shown only when every field is optional.
/// </summary>
public class InputPanel : ComponentBase
{
    [Inject] private ISettingsService Settings { get; set; } = null!;
    /// <summary>
    /// Source of every visible string. The indexer supplies labels and error messages (error
    /// messages are looked up by ErrorKey), and Raw supplies the fallback consent body that the
    /// modal renders as markup.
    /// </summary>
    [Inject] private ScreenTexts T { get; set; } = null!;

    /// <summary>survey snapshot: the lead fields this screen collects</summary>
    [Parameter, EditorRequired]
    public SurveyFormSnapshot Survey { get; set; } = new();

    /// <summary>key of the screen background handed to the backdrop</summary>
    [Parameter] public string BackgroundKey { get; set; } = "InputScreenBackground";

    /// <summary>Settings key for the consent gate. A missing value means that
    /// consent is required.</summary>
    [Parameter] public string DisclaimerEnabledKey { get; set; } = "Disclaimer";
    /// <summary>Settings key for the consent modal title.</summary>
    [Parameter] public string DisclaimerTitleKey { get; set; } = "DisclaimerTitle";
    /// <summary>Settings key for the consent text.</summary>
    [Parameter] public string DisclaimerTextKey { get; set; } = "DisclaimerText";

    /// <summary>the filled form</summary>
    [Parameter] public EventCallback<LeadSubmission> OnSubmit { get; set; }

    /// <summary>the lead chose Skip (only offered when no field is required)</summary>
    [Parameter] public EventCallback OnSkip { get; set; }

    /// <summary>operator cancelled</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>the lead accepted consent; carries the consent text</summary>
    [Parameter] public EventCallback<string> OnConsentAccepted { get; set; }

    /// <summary>empty title falls back to ConsentModalTitle</summary>
    private string ConsentTitle
    {
        get
        {
            // Settings are read on every access, so each render picks up the current title. A
            // null, empty or whitespace value gives the localized ConsentModalTitle instead.
            var v = Settings.GetValue<string>(DisclaimerTitleKey);
            return string.IsNullOrWhiteSpace(v) ? T["ConsentModalTitle"] : v!;
        }
    }

    /// <summary>empty text falls back to ConsentModalBody (rendered as markup)</summary>
    private string ConsentBody
    {
        get
        {
            // Follows the same fallback rule as the title. The modal renders this string as
            // markup, and it is also the value passed to OnConsentAccepted, read again at the
            // moment of consent.
            var v = Settings.GetValue<string>(DisclaimerTextKey);
            return string.IsNullOrWhiteSpace(v) ? T.Raw("ConsentModalBody") : v!;
        }
    }

    /// <summary>
    /// Working list taken from Survey.Fields in OnInitialized. The handlers edit its LeadField
    /// items in place, and BuildRenderTree and Submit read them back.
    /// </summary>
    private List<LeadField> _fields = new();
    /// <summary>
    /// Mirrors the consent checkbox; while consent is required and this is false, the Continue
    /// button is disabled.
    /// </summary>
    private bool _consentChecked;
    /// <summary>
    /// Only toggles the modal's open class; the modal markup itself exists whenever consent is
    /// required.
    /// </summary>
    private bool _consentOpen;
    private bool _skipVisible;
    /// <summary>
    /// Decides whether the consent box and the modal are rendered at all; it is set once from
    /// settings.
    /// </summary>
    private bool _consentRequired;
    /// <summary>
    /// Stops the disabled-survey auto-skip from firing OnSkip more than once.
    /// </summary>
    private bool _autoSkipped;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff renders reliably;
    /// elements built inside loops reuse the same numbers for each item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<InAppScreenStyles>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n\r\n");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "inapp-screen inapp-page-input");
        builder.OpenComponent<ScreenBackdrop>(4);
        builder.AddComponentParameter(5, "ScreenKey", BackgroundKey);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "inapp-screen__body");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "inapp-input-layout");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "inapp-card inapp-input-card");

        // heading
        builder.OpenElement(13, "header");
        builder.AddAttribute(14, "class", "inapp-input-head");
        builder.OpenElement(15, "h1");
        builder.AddAttribute(16, "class", "inapp-display inapp-input-title inapp-fill-text");
        // Only a null title falls back to InputTitle; an empty string is rendered as it is.
        builder.AddContent(17, Survey.Title ?? T["InputTitle"]);
        builder.CloseElement();
        var subtitle = Survey.Subtitle;
        if (!string.IsNullOrEmpty(subtitle))
        {
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "inapp-input-sub inapp-fill-text");
            builder.AddContent(20, subtitle);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n\r\n                ");

        // step strip
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "inapp-progress");
        builder.AddAttribute(24, "aria-hidden", "true");
        // Draws one step per field; StepClass marks each step as done, current or pending.
        for (var i = 0; i < _fields.Count; i++)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "inapp-progress__step " + StepClass(i));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n\r\n                ");

        // fields
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "inapp-card__scroll");
        foreach (var field in _fields)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "inapp-field");
            if (!string.IsNullOrEmpty(field.Label))
            {
                builder.OpenElement(32, "label");
                builder.AddAttribute(33, "class", "inapp-field__label");
                // The for value matches the id that text inputs get below, so clicking the label
                // focuses that input.
                builder.AddAttribute(34, "for", "f-" + field.Key);
                builder.OpenElement(35, "span");
                builder.AddContent(36, field.Label);
                builder.CloseElement();
                if (field.IsRequired)
                {
                    builder.AddMarkupContent(37, "<span class=\"inapp-field__required\">*</span>");
                }
                builder.CloseElement();
            }

            // Choice fields render one button per option instead of an input; IsChoiceSelected
            // decides which ones get the selected class.
            if (field.IsChoice)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "inapp-choices");
                foreach (var choice in field.Choices)
                {
                    builder.OpenElement(40, "button");
                    builder.AddAttribute(41, "type", "button");
                    builder.AddAttribute(42, "class",
                        "inapp-choice " + (field.IsChoiceSelected(choice) ? "selected" : null));
                    // foreach gives each iteration its own field and choice variables, so every
                    // button's lambda calls Choose with its own pair.
                    builder.AddAttribute<MouseEventArgs>(43, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(field, choice)));
                    builder.AddContent(44, choice);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(45, "input");
                builder.AddAttribute(46, "class",
                    "inapp-field__input " + (field.ErrorKey != null ? "is-error" : null));
                builder.AddAttribute(47, "id", "f-" + field.Key);
                builder.AddAttribute(48, "type", InputType(field.Kind));
                builder.AddAttribute(49, "inputmode", InputMode(field.Kind));
                builder.AddAttribute(50, "autocomplete", "off");
                // Value is written back from field.Value on each render, so a value changed in
                // code also shows in the box.
                builder.AddAttribute(51, "value", field.Value);
                // Fires on every keystroke; OnInput stores the text and clears the field's error
                // at once.
                builder.AddAttribute<ChangeEventArgs>(52, "oninput",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnInput(field, e)));
                builder.AddAttribute<FocusEventArgs>(53, "onblur",
                    EventCallback.Factory.Create<FocusEventArgs>(this, () => OnBlur(field)));
                // PhoneGuard returns null for non-phone fields, and a null collection adds no
                // attributes.
                builder.AddMultipleAttributes(54, PhoneGuard(field));
                builder.CloseElement();
            }

            if (field.ErrorKey != null)
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "inapp-field__error");
                // ErrorKey is a text key such as InputErrorRequired or InputErrorEmail, resolved
                // through ScreenTexts.
                builder.AddContent(57, T[field.ErrorKey]);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // consent box
        if (_consentRequired)
        {
            // The checkbox's checked state comes from _consentChecked, so accepting in the modal
            // also shows the box as checked.
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "inapp-input-consent");
            builder.OpenElement(60, "label");
            builder.AddAttribute(61, "class", "inapp-check");
            builder.AddAttribute(62, "for", "f-consent");
            builder.OpenElement(63, "input");
            builder.AddAttribute(64, "class", "inapp-check__input");
            builder.AddAttribute(65, "id", "f-consent");
            builder.AddAttribute(66, "type", "checkbox");
            builder.AddAttribute(67, "checked", _consentChecked);
            builder.AddAttribute<ChangeEventArgs>(68, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, OnConsentChanged));
            builder.CloseElement();
            builder.AddMarkupContent(69,
                "\r\n                            <span class=\"inapp-check__box\" aria-hidden=\"true\"></span>\r\n                            ");
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "inapp-check__text");
            builder.OpenElement(72, "span");
            builder.AddContent(73, T["InputConsentLabel"]);
            builder.CloseElement();
            builder.AddMarkupContent(74, "\r\n                                ");
            builder.OpenElement(75, "button");
            builder.AddAttribute(76, "type", "button");
            builder.AddAttribute(77, "class", "inapp-check__link");
            // The link opens the modal rather than setting consent; consent is given by the
            // checkbox or by the modal's Accept button.
            builder.AddAttribute<MouseEventArgs>(78, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenConsent));
            builder.AddContent(79, T["InputConsentLink"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // primary actions
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "inapp-actions");
        // Fixed in OnInitialized: shown when no field is required.
        if (_skipVisible)
        {
            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "type", "button");
            builder.AddAttribute(84, "class", "inapp-btn inapp-btn--ghost inapp-actions__skip");
            builder.AddAttribute<MouseEventArgs>(85, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSkip.InvokeAsync()));
            builder.AddContent(86, T["InputSkip"]);
            builder.CloseElement();
        }
        builder.OpenElement(87, "button");
        builder.AddAttribute(88, "type", "button");
        builder.AddAttribute(89, "class", "inapp-btn inapp-actions__submit");
        // The renderer leaves out disabled when the value is false, so the button can be clicked
        // unless consent is required and not yet given.
        builder.AddAttribute(90, "disabled", _consentRequired && !_consentChecked);
        builder.AddAttribute<MouseEventArgs>(91, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        builder.AddContent(92, T["InputContinue"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(93, "\r\n\r\n                ");

        // secondary actions
        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "inapp-actions inapp-actions--secondary");
        builder.OpenElement(96, "button");
        builder.AddAttribute(97, "type", "button");
        builder.AddAttribute(98, "class", "inapp-btn inapp-btn--quiet inapp-input-cancel");
        builder.AddAttribute<MouseEventArgs>(99, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddContent(100, T["InputCancel"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // consent modal
        if (_consentRequired)
        {
            // Drawn whenever consent is required; opening and closing only switch the open class
            // on this element.
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "inapp-modal " + (_consentOpen ? "open" : null));
            builder.AddAttribute(103, "role", "dialog");
            builder.AddAttribute(104, "aria-modal", "true");
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "inapp-modal__panel");

            builder.OpenElement(107, "header");
            builder.AddAttribute(108, "class", "inapp-modal__head");
            builder.OpenElement(109, "h2");
            builder.AddAttribute(110, "class", "inapp-display inapp-title");
            builder.AddContent(111, ConsentTitle);
            builder.CloseElement();
            builder.AddMarkupContent(112, "\r\n                ");
            builder.OpenElement(113, "button");
            builder.AddAttribute(114, "type", "button");
            builder.AddAttribute(115, "class", "inapp-btn inapp-btn--quiet");
            builder.AddAttribute<MouseEventArgs>(116, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, CloseConsent));
            builder.AddContent(117, T["ConsentModalClose"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(118, "\r\n            ");

            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "inapp-modal__content");
            builder.OpenElement(121, "div");
            // The MarkupString cast makes the body render as HTML instead of escaped text.
            builder.AddContent(122, (MarkupString)ConsentBody);
            builder.CloseElement();
            builder.AddMarkupContent(123,
                "\r\n                <div class=\"inapp-modal__fade\" aria-hidden=\"true\"></div>");
            builder.CloseElement();
            builder.AddMarkupContent(124, "\r\n            ");

            builder.OpenElement(125, "footer");
            builder.AddAttribute(126, "class", "inapp-modal__foot");
            builder.OpenElement(127, "button");
            builder.AddAttribute(128, "type", "button");
            builder.AddAttribute(129, "class", "inapp-btn");
            builder.AddAttribute(130, "style", "width:100%");
            builder.AddAttribute<MouseEventArgs>(131, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, AcceptConsent));
            builder.AddContent(132, T["ConsentModalAccept"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        // Takes a snapshot of the field list; fields added to the survey later are not picked up.
        _fields = Survey.Fields.ToList();
        // A missing (null) setting counts as true, so consent is required unless the setting is
        // explicitly false.
        _consentRequired = Settings.GetValue<bool?>(DisclaimerEnabledKey) ?? true;
        // With zero fields, Any is false, so Skip is shown; with two optional fields and one
        // required field, it is hidden.
        _skipVisible = !_fields.Any(f => f.IsRequired);
    }

    /// <summary>Survey disabled → there is nothing to collect: skip straight
    /// through once, after the first render, via the same OnSkip path the Skip
    /// button uses.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only after the first render, and the _autoSkipped flag keeps a later first-render
        // call from skipping twice.
        if (firstRender && !Survey.Enabled && !_autoSkipped)
        {
            _autoSkipped = true;
            // Uses the same OnSkip callback as the Skip button, so the host handles a disabled
            // survey like a skipped one.
            await OnSkip.InvokeAsync();
        }
    }

    /// <summary>step strip: done / current / pending</summary>
    private string StepClass(int index)
    {
        // current = first field still empty (display only; required-ness is
        // validated at submit)
        var current = _fields.FindIndex(f => string.IsNullOrWhiteSpace(f.Value));
        // When every field has a value, no step is current and all are done. Example with values
        // "a", "", "": current is 1, so step 0 is done, step 1 is current and step 2 is pending.
        if (current < 0) current = _fields.Count;
        // An empty class string marks a step as pending.
        return index < current ? "done" : index == current ? "current" : string.Empty;
    }

    /// <summary>
    /// Maps Email to "email", Phone to "tel", and every other kind to "text".
    /// </summary>
    private static string InputType(LeadFieldKind kind) => kind switch
    {
        LeadFieldKind.Email => "email",
        LeadFieldKind.Phone => "tel",
        _ => "text"
    };

    /// <summary>
    /// Sets the on-screen keyboard hint, using the same mapping as InputType.
    /// </summary>
    private static string InputMode(LeadFieldKind kind) => kind switch
    {
        LeadFieldKind.Email => "email",
        LeadFieldKind.Phone => "tel",
        _ => "text"
    };

    /// <summary>
    /// No names/letters in phone fields: block disallowed characters BEFORE they
    /// enter the value (digits, +, -, space, parentheses pass).
    /// </summary>
    private static Dictionary<string, object>? PhoneGuard(LeadField field)
        => field.Kind == LeadFieldKind.Phone
            ? new Dictionary<string, object>
              {
                  // typed/dropped text precheck
                  ["onbeforeinput"] =
                      "const d=event.data??(event.dataTransfer?event.dataTransfer.getData('text'):'');" +
                      "if(d)if(!/^[0-9+() -]+$/.test(d))event.preventDefault();"
              }
            : null;

    private void OnInput(LeadField field, ChangeEventArgs e)
    {
        // A null event value becomes an empty string. The error is cleared while typing, and an
        // email address is checked again on blur and at submit.
        field.Value = e.Value?.ToString() ?? string.Empty;
        field.ErrorKey = null;
    }

    private void OnBlur(LeadField field)
    {
        // Only non-blank email fields are checked on blur; blank required fields are flagged at
        // submit.
        if (field.Kind != LeadFieldKind.Email || string.IsNullOrWhiteSpace(field.Value)) return;
        field.ErrorKey = LeadField.LooksLikeEmail(field.Value) ? null : "InputErrorEmail";
    }

    private void Choose(LeadField field, string choice)
    {
        // MultiSelect hands the choice to ToggleChoice and returns early, so its ErrorKey is left
        // as it was.
        if (field.Kind == LeadFieldKind.MultiSelect) { field.ToggleChoice(choice); return; }
        // Single choice works as a toggle: with Value "Yes", clicking "Yes" empties it, and
        // clicking "No" sets it to "No".
        field.Value = field.Value == choice ? string.Empty : choice;
        field.ErrorKey = null;
    }

    private async Task OnConsentChanged(ChangeEventArgs e)
    {
        // Anything other than a boolean true in the event value counts as unchecked.
        _consentChecked = e.Value is bool b && b;
        // checking the box hands the consent text to the host
        if (_consentChecked)
        {
            // Only checking the box notifies the host; unchecking just clears the flag, which
            // disables Continue again.
            await OnConsentAccepted.InvokeAsync(ConsentBody);
        }
    }

    private void OpenConsent() => _consentOpen = true;
    private void CloseConsent() => _consentOpen = false;

    /// <summary>modal Accept: check the box and hand over the consent text</summary>
    private async Task AcceptConsent()
    {
        // The flag is set before awaiting the host, and the modal closes only after the callback
        // finishes.
        _consentChecked = true;
        await OnConsentAccepted.InvokeAsync(ConsentBody);
        _consentOpen = false;
    }

    private async Task Submit()
    {
        // validate: required, email shape (phone shape is enforced by the input
        // filter)
        var valid = true;
        // Every field is checked rather than stopping at the first failure, so all errors show
        // together. Fields that pass keep whatever ErrorKey they already had.
        foreach (var f in _fields)
        {
            // The else-if gives a field at most one error, and the required-field error comes
            // first.
            if (f.IsRequired && string.IsNullOrWhiteSpace(f.Value))
            {
                f.ErrorKey = "InputErrorRequired";
                valid = false;
            }
            else if (f.Kind == LeadFieldKind.Email && !string.IsNullOrWhiteSpace(f.Value)
                     && !LeadField.LooksLikeEmail(f.Value))
            {
                f.ErrorKey = "InputErrorEmail";
                valid = false;
            }
        }

        // Returning leaves the error keys set, so the next render shows the messages and OnSubmit
        // is not called.
        if (!valid) return;

        var answers = new Dictionary<string, string>();
        foreach (var f in _fields)
        {
            // Blank answers are left out; if two fields share a key, the later field's value wins.
            if (!string.IsNullOrWhiteSpace(f.Value)) answers[f.Key] = f.Value;
        }

        // Picks the first field whose Kind is the enum's default value. Its value is passed as the
        // second argument, or null when there is no such field or its value is blank.
        var primary = _fields.FirstOrDefault(f => f.Kind == default(LeadFieldKind))?.Value;
        await OnSubmit.InvokeAsync(new LeadSubmission(
            answers,
            string.IsNullOrWhiteSpace(primary) ? null : primary));
    }
}
