/*
 * Renders the lead-capture form screen from the state of an injected view model: shared booth
 * style components, a remote-control binding, an inline stylesheet filled with view-model colours,
 * an optional background image or video, a timeout bar, a back button, the form card and an
 * optional consent dialog. Each entry in ViewModel.Fields becomes either a text input or a
 * clickable choice grid. User input, focus, blur and click events are routed back into ViewModel
 * methods. The page re-renders after each handled event and whenever the view model raises
 * StateChanged, so the markup mirrors the current ViewModel values. The remote binding receives
 * BuildRemoteState and ExecuteRemoteAsync, which describe and edit the same fields from a remote
 * screen.
 */
#nullable disable
#pragma warning disable 1591

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages
{
    public partial class PhotoLeadFormPage : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
    {
        /// <summary>
        /// Runs on every render, so each branch below reads the ViewModel afresh. The integer
        /// passed to each builder call is a fixed sequence number that Blazor uses to match frames
        /// between renders, so each call site must keep its own constant number.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothVariables>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\r\n");
            __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles.BoothBase>(2);
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n");
            __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles.BoothComponents>(4);
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\r\n");
            __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles.BoothLayout>(6);
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n");
            __builder.OpenComponent<GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles.PhotoLeadFormStyles>(8);
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\r\n");
            // The consent dialog further down reuses the disclaimer-card, disclaimer-text and
            // disclaimer-actions classes, which the inline rules below only adjust, not define.
            __builder.OpenComponent<GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles.DisclaimerStyles>(10);
            __builder.CloseComponent();
            __builder.AddMarkupContent(11, "\r\n\r\n");
            // Hands the remote-control binding a fixed background key and the current route as the
            // screen key, read at render time. It also passes the two delegates from the other
            // part of this class: BuildRemoteState describes the form, and ExecuteRemoteAsync
            // applies remote commands.
            __builder.OpenComponent<GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components.RemoteScreenBinding>(12);
            __builder.AddComponentParameter(13, "BackgroundKey", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(("PhotoLeadFormScreenBackground")));
            __builder.AddComponentParameter(14, "ScreenKey", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>((Nav.CurrentRoute)));
            __builder.AddComponentParameter(15, "Build", (object?)(new System.Func<GalriVio.RemoteControlLibrary.Core.Models.KioskState>(BuildRemoteState)));
            __builder.AddComponentParameter(16, "Execute", (object?)(new System.Func<string, System.Collections.Generic.IReadOnlyDictionary<string, string>?, System.Threading.Tasks.Task<bool>>(ExecuteRemoteAsync)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(17, "\r\n\r\n");
            // Inline style block whose three custom properties are filled from ViewModel strings
            // on each render. Each string lands verbatim between the property name and the
            // semicolon, so a colour change in the view model takes effect on the next re-render.
            __builder.OpenElement(18, "style");
            __builder.AddMarkupContent(19, "\r\n    :root {\r\n        --booth-bg: ");
            __builder.AddContent(20, ViewModel.BackgroundColorStyle);
            __builder.AddMarkupContent(21, ";\r\n        /* Continue (btn-submit) ve Go Back (cancel-btn) → Button Background rengi (primary değil). */\r\n        --booth-btn-primary: ");
            __builder.AddContent(22, ViewModel.ButtonBgCss);
            __builder.AddMarkupContent(23, ";\r\n        --booth-btn-text: ");
            __builder.AddContent(24, ViewModel.ButtonTextColor);
            // Rules for this page only. Disabled Skip and Continue buttons fade to 0.45 opacity.
            // The real checkbox is shrunk to 1px and made invisible, while a styled box draws its
            // checked state. The consent overlay covers the viewport at z-index 50. A landscape
            // query up to 600px height shrinks the top-left back button.
            __builder.AddMarkupContent(25, ";\r\n    }\r\n\r\n    /* Skip + Continue yazı rengi → Button Text (base'de #fff / secondary'ydi). */\r\n    .survey-actions .btn-skip { color: var(--booth-btn-text); }\r\n    .survey-actions .btn-submit { color: var(--booth-btn-text); }\r\n\r\n    /* Onay işaretlenmeden Devam ve Atla basılmaz → soluk ve hareketsiz. */\r\n    .survey-actions .btn-skip:disabled,\r\n    .survey-actions .btn-submit:disabled {\r\n        opacity: 0.45;\r\n        cursor: not-allowed;\r\n        transform: none;\r\n    }\r\n\r\n    /* ===== Onay kutusu (disclaimer formun altında) ===== */\r\n    .lead-consent {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 6px;\r\n        margin-top: 18px;\r\n    }\r\n    .lead-consent-check {\r\n        display: flex;\r\n        align-items: flex-start;\r\n        gap: 10px;\r\n        cursor: pointer;\r\n        touch-action: manipulation;\r\n    }\r\n    .lead-consent-check input {\r\n        position: absolute;\r\n        opacity: 0;\r\n        width: 1px;\r\n        height: 1px;\r\n        pointer-events: none;\r\n    }\r\n    .lead-consent-box {\r\n        flex: 0 0 auto;\r\n        width: 24px;\r\n        height: 24px;\r\n        border-radius: 7px;\r\n        border: 1.5px solid var(--booth-card-border);\r\n        background: var(--booth-card-bg);\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        transition: background-color 150ms ease, border-color 150ms ease;\r\n    }\r\n    .lead-consent-check input:checked + .lead-consent-box {\r\n        background: var(--booth-btn-primary);\r\n        border-color: transparent;\r\n    }\r\n    .lead-consent-check input:checked + .lead-consent-box::after {\r\n        content: \"\";\r\n        width: 6px;\r\n        height: 12px;\r\n        border: solid var(--booth-btn-text);\r\n        border-width: 0 2.5px 2.5px 0;\r\n        transform: translateY(-1px) rotate(45deg);\r\n    }\r\n    .lead-consent-text {\r\n        font-size: 14px;\r\n        line-height: 1.45;\r\n        padding-top: 2px;\r\n        color: var(--booth-text-primary);\r\n    }\r\n    .lead-consent-link {\r\n        align-self: flex-start;\r\n        margin-left: 34px;\r\n        padding: 0;\r\n        border: none;\r\n        background: none;\r\n        color: var(--booth-accent);\r\n        font-size: 13px;\r\n        font-weight: 600;\r\n        text-decoration: underline;\r\n        cursor: pointer;\r\n        touch-action: manipulation;\r\n    }\r\n\r\n    /* ===== Onay metni penceresi ===== */\r\n    .lead-consent-overlay {\r\n        position: fixed;\r\n        inset: 0;\r\n        z-index: 50;\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        padding: 24px;\r\n        box-sizing: border-box;\r\n        background: rgba(0, 0, 0, 0.55);\r\n    }\r\n    .lead-consent-modal {\r\n        position: relative;\r\n        max-width: 560px;\r\n        max-height: calc(100vh - 48px);\r\n        display: flex;\r\n        flex-direction: column;\r\n        box-sizing: border-box;\r\n    }\r\n    .lead-consent-modal .disclaimer-text {\r\n        flex: 1 1 auto;\r\n        max-height: none;\r\n        overflow-y: auto;\r\n        margin-bottom: 24px;\r\n    }\r\n    .lead-consent-modal .disclaimer-actions .btn-agree { color: var(--booth-btn-text); }\r\n    .lead-consent-close {\r\n        position: absolute;\r\n        top: 14px;\r\n        right: 14px;\r\n        width: 36px;\r\n        height: 36px;\r\n        border-radius: 50%;\r\n        border: none;\r\n        background: var(--booth-glass);\r\n        color: var(--booth-text-primary);\r\n        font-size: 16px;\r\n        line-height: 1;\r\n        cursor: pointer;\r\n        touch-action: manipulation;\r\n    }\r\n\r\n    /* ===== MOBILE — YATAY (landscape) =====\r\n       GO BACK butonu InteractivePromptForm ile aynı konum/boyutta olsun ki\r\n       sayfalar arası tutarlı dursun + kart ile çakışmasın. Sadece bu sayfada\r\n       ve yatayda geçerli (.cancel-btn + attribute → yüksek specificity). */\r\n    @media (orientation: landscape) and (max-height: 600px) {\r\n        .cancel-btn {\r\n            min-height: 36px;\r\n            padding: 8px 16px;\r\n            font-size: 13px;\r\n            border-radius: 12px;\r\n        }\r\n        .cancel-btn[data-position=\"top-left\"] { top: 12px; left: 12px; }\r\n    }\r\n");
            __builder.CloseElement();
            // The background layer is emitted only when the view model reports background media.
            if (ViewModel.HasBackgroundMedia)
            {
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "booth-bg");
                // Opacity uses the invariant culture and the pattern 0.##, so 0.5 gives "opacity:
                // 0.5;", 0.333 gives 0.33 and 1 gives 1. A culture with a comma decimal separator
                // would otherwise produce an invalid CSS number.
                __builder.AddAttribute(28, "style", "opacity: " + ViewModel.BgOpacity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ";");
                // Video sources go through BoothBackgroundVideo; anything else is shown as a plain
                // image with an empty alt.
                if (ViewModel.IsBackgroundVideo)
                {
                    __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothBackgroundVideo>(29);
                    __builder.AddComponentParameter(30, "Src", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((ViewModel.BackgroundMediaSrc)));
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.OpenElement(31, "img");
                    __builder.AddAttribute(32, "src", ViewModel.BackgroundMediaSrc);
                    __builder.AddAttribute(33, "alt");
                    // The image keeps full opacity so that only the wrapper's BgOpacity dims it,
                    // rather than the two being multiplied.
                    __builder.AddAttribute(34, "style", "opacity:1;");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // IsRunning is always true here, so the countdown runs for as long as the page is
            // shown. When it ends, OnTimeoutExpiredAsync navigates home.
            __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.TimeoutBar>(35);
            __builder.AddComponentParameter(36, "IsRunning", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((true)));
            __builder.AddComponentParameter(37, "OnTimedOut", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(OnTimeoutExpiredAsync))));
            __builder.CloseComponent();
            __builder.AddMarkupContent(38, "\r\n\r\n");
            __builder.OpenElement(39, "button");
            __builder.AddAttribute(40, "class", "cancel-btn");
            __builder.AddAttribute(41, "data-position", "top-left");
            // Back is wired straight to ViewModel.GoBack. Because the EventCallback is created
            // with this component as receiver, the page re-renders after the call.
            __builder.AddAttribute(42, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ViewModel.GoBack)));
            __builder.AddContent(43, ViewModel.GoBackButtonText);
            __builder.CloseElement();
            __builder.AddMarkupContent(44, "\r\n\r\n");
            __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothLogoComponent>(45);
            __builder.CloseComponent();
            __builder.AddMarkupContent(46, "\r\n\r\n");
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "survey-screen");
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "survey-card");
            __builder.OpenElement(51, "h2");
            __builder.AddAttribute(52, "class", "survey-title");
            __builder.AddContent(53, ViewModel.Title);
            __builder.CloseElement();
            // The subtitle paragraph is dropped for null, empty or whitespace-only text, while the
            // title heading is always rendered, even when empty.
            if (!string.IsNullOrWhiteSpace(ViewModel.Subtitle))
            {
                __builder.OpenElement(54, "p");
                __builder.AddAttribute(55, "class", "survey-subtitle");
                __builder.AddContent(56, ViewModel.Subtitle);
                __builder.CloseElement();
            }
            // Progress bar with one step div per field, marked by its position relative to
            // ActiveFieldIdx. With four fields and ActiveFieldIdx 2, the classes are "step done",
            // "step done", "step current", "step". An index of -1 leaves every step plain, and one
            // past the end marks every step done.
            if (ViewModel.Fields.Count > 0)
            {
                __builder.OpenElement(57, "div");
                __builder.AddAttribute(58, "class", "survey-progress");
                for (int i = 0; i < ViewModel.Fields.Count; i++)
                {
                    int idx = i;
                    _ = ViewModel.Fields[idx];
                    string stepClass = "step";
                    if (idx < ViewModel.ActiveFieldIdx) { stepClass += " done"; }
                    else if (idx == ViewModel.ActiveFieldIdx) { stepClass += " current"; }
                    __builder.OpenElement(59, "div");
                    __builder.AddAttribute(60, "class", stepClass);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "id", "surveyFields");
            // Each field yields a wrapper with its label, a required-marker span when IsRequired,
            // at most one control and an optional error line.
            foreach (var field in ViewModel.Fields)
            {
                __builder.OpenElement(63, "div");
                __builder.AddAttribute(64, "class", "survey-field");
                __builder.OpenElement(65, "label");
                __builder.AddContent(66, field.Label);
                if (field.IsRequired)
                {
                    __builder.AddMarkupContent(67, "<span class=\"required\">*</span>");
                }
                __builder.CloseElement();
                // A field that is neither a text nor a choice field still gets its label and error
                // line, but no control.
                if (field.IsTextField)
                {
                    // The handlers capture field.Idx, the field's own index in the view model,
                    // copied into a per-iteration local so each lambda keeps its own value.
                    int capturedIdx = field.Idx;
                    __builder.OpenElement(68, "input");
                    __builder.AddAttribute(69, "type", field.InputType);
                    __builder.AddAttribute(70, "class", field.HasError ? "input-error" : "");
                    __builder.AddAttribute(71, "placeholder", ViewModel.PlaceholderFor(field));
                    // The value flows one way: the DOM value is overwritten from field.Value on
                    // render. Each keystroke flows back through oninput, where a null event value
                    // becomes an empty string.
                    __builder.AddAttribute(72, "value", field.Value);
                    // The filter is set as a plain string attribute rather than a .NET callback,
                    // so it runs in the browser before each input without a round trip.
                    __builder.AddAttribute(73, "onbeforeinput", field.InputFilterScript);
                    // Focus moves the progress marker to this field, and blur asks the view model
                    // to validate it.
                    __builder.AddAttribute(74, "onfocus", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, () => ViewModel.SetActiveField(capturedIdx)));
                    __builder.AddAttribute(75, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, () => ViewModel.ValidateFieldOnBlur(capturedIdx)));
                    __builder.AddAttribute(76, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => ViewModel.UpdateFieldText(capturedIdx, e.Value?.ToString() ?? string.Empty)));
                    __builder.CloseElement();
                }
                else if (field.IsChoiceField)
                {
                    // Tek ve çoklu seçim aynı tıklanabilir seçenek ızgarasıyla çizilir.
                    int capturedIdx = field.Idx;
                    __builder.OpenElement(77, "div");
                    __builder.AddAttribute(78, "class", "survey-choices");
                    // One clickable div per choice. A choice present in SelectedChoices gets
                    // "survey-choice selected"; any other gets "survey-choice " with a trailing
                    // space.
                    foreach (var choice in field.Choices)
                    {
                        string capturedChoice = choice;
                        __builder.OpenElement(79, "div");
                        __builder.AddAttribute(80, "class", "survey-choice " + (field.SelectedChoices.Contains(capturedChoice) ? "selected" : ""));
                        __builder.AddAttribute(81, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                        {
                            // The toggle runs first, then the field is made active, so the
                            // progress bar moves to this field along with the selection change.
                            ViewModel.ToggleChoice(capturedIdx, capturedChoice);
                            ViewModel.SetActiveField(capturedIdx);
                        }));
                        __builder.AddContent(82, capturedChoice);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                // An error line needs both HasError and a non-empty message. A flagged field with
                // no message text only shows the input-error class, and only on text inputs.
                if (field.HasError && !string.IsNullOrEmpty(field.ErrorMessage))
                {
                    __builder.OpenElement(83, "div");
                    __builder.AddAttribute(84, "class", "survey-error-msg");
                    __builder.AddContent(85, field.ErrorMessage);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Disclaimer formun altında — checkbox + metni açan buton.
            if (ViewModel.IsConsentRequired)
            {
                // The consent block appears only when consent is required. The checkbox mirrors
                // ConsentChecked, and changes go to OnConsentCheckChanged in the other part of
                // this class.
                __builder.OpenElement(86, "div");
                __builder.AddAttribute(87, "class", "lead-consent");
                __builder.OpenElement(88, "label");
                __builder.AddAttribute(89, "class", "lead-consent-check");
                __builder.OpenElement(90, "input");
                __builder.AddAttribute(91, "type", "checkbox");
                __builder.AddAttribute(92, "checked", ViewModel.ConsentChecked);
                __builder.AddAttribute(93, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>(OnConsentCheckChanged)));
                __builder.CloseElement();
                // The decorative box must stay directly after the input element, because the
                // checked styling uses the "input:checked + .lead-consent-box" adjacent-sibling
                // selector.
                __builder.AddMarkupContent(94, "\r\n                    <span class=\"lead-consent-box\" aria-hidden=\"true\"></span>\r\n                    ");
                __builder.OpenElement(95, "span");
                __builder.AddAttribute(96, "class", "lead-consent-text");
                __builder.AddContent(97, ViewModel.ConsentLabelText);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(98, "\r\n                ");
                // Clicking this opens the consent dialog through OpenConsentText; its label comes
                // from ConsentReadText.
                __builder.OpenElement(99, "button");
                __builder.AddAttribute(100, "type", "button");
                __builder.AddAttribute(101, "class", "lead-consent-link");
                __builder.AddAttribute(102, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ViewModel.OpenConsentText)));
                __builder.AddContent(103, ViewModel.ConsentReadText);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(104, "div");
            __builder.AddAttribute(105, "class", "survey-actions");
            // Skip appears only while IsSkipVisible. BuildRemoteState and ExecuteRemoteAsync check
            // the same flag, so the remote side offers and accepts skip under the same condition.
            if (ViewModel.IsSkipVisible)
            {
                __builder.OpenElement(106, "button");
                __builder.AddAttribute(107, "class", "btn-skip");
                // A boolean disabled attribute is omitted when false and rendered when true, so
                // Skip and Continue are blocked together whenever IsConsentBlocking holds.
                __builder.AddAttribute(108, "disabled", ViewModel.IsConsentBlocking);
                __builder.AddAttribute(109, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ViewModel.Skip)));
                __builder.AddContent(110, L10n["Skip"]);
                __builder.CloseElement();
            }
            __builder.OpenElement(111, "button");
            __builder.AddAttribute(112, "class", "btn-submit");
            __builder.AddAttribute(113, "disabled", ViewModel.IsConsentBlocking);
            // The lambda discards the bool returned by Submit; only ExecuteRemoteAsync uses that
            // result.
            __builder.AddAttribute(114, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ViewModel.Submit()));
            __builder.AddContent(115, L10n["Continue"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The dialog needs both flags, so it stays hidden when consent is not required, even
            // if IsConsentModalOpen is still true.
            if (ViewModel.IsConsentRequired && ViewModel.IsConsentModalOpen)
            {
                __builder.OpenElement(116, "div");
                __builder.AddAttribute(117, "class", "lead-consent-overlay");
                // A click on the dimmed backdrop closes the dialog. The card below stops click
                // propagation, so clicks inside it never reach this handler.
                __builder.AddAttribute(118, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ViewModel.CloseConsentText)));
                __builder.OpenElement(119, "div");
                __builder.AddAttribute(120, "class", "disclaimer-card lead-consent-modal");
                __builder.AddAttribute(121, "role", "dialog");
                __builder.AddAttribute(122, "aria-modal", "true");
                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 123, "onclick", true);
                __builder.OpenElement(124, "button");
                __builder.AddAttribute(125, "type", "button");
                __builder.AddAttribute(126, "class", "lead-consent-close");
                __builder.AddAttribute(127, "aria-label", ViewModel.ConsentCloseText);
                // The close button closes without accepting, and its accessible name comes from
                // ConsentCloseText.
                __builder.AddAttribute(128, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ViewModel.CloseConsentText)));
                __builder.AddMarkupContent(129, "✕");
                __builder.CloseElement();
                __builder.AddMarkupContent(130, "\r\n            ");
                __builder.OpenElement(131, "h2");
                __builder.AddAttribute(132, "class", "survey-title");
                __builder.AddContent(133, ViewModel.ConsentTitle);
                __builder.CloseElement();
                __builder.AddMarkupContent(134, "\r\n            ");
                __builder.OpenElement(135, "div");
                __builder.AddAttribute(136, "class", "disclaimer-text");
                // ConsentHtml is cast to MarkupString, so it is inserted as raw HTML without
                // encoding and its tags render as markup.
                __builder.AddContent(137, (Microsoft.AspNetCore.Components.MarkupString)ViewModel.ConsentHtml);
                __builder.CloseElement();
                __builder.AddMarkupContent(138, "\r\n            ");
                __builder.OpenElement(139, "div");
                __builder.AddAttribute(140, "class", "disclaimer-actions");
                __builder.OpenElement(141, "button");
                __builder.AddAttribute(142, "class", "btn-agree");
                // Agreeing goes through AcceptConsentFromText, which is a separate path from
                // ticking the checkbox.
                __builder.AddAttribute(143, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ViewModel.AcceptConsentFromText)));
                __builder.AddContent(144, ViewModel.AcceptButtonText);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The dashboard button is rendered last, after the optional dialog.
            __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.DashboardButtonComponent>(145);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Supplies the route used as the remote screen key and the home navigation used on
        /// timeout.
        /// </summary>
        [Microsoft.AspNetCore.Components.InjectAttribute] private GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces.ICaptureFlowNavigator Nav { get; set; }
        /// <summary>
        /// Looks up the Skip and Continue labels, here and in the remote action list.
        /// </summary>
        [Microsoft.AspNetCore.Components.InjectAttribute] private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.SettingsL10n L10n { get; set; }
        /// <summary>
        /// Holds all form state and is shared with the other part of this class, which subscribes
        /// to its StateChanged event and disposes it.
        /// </summary>
        [Microsoft.AspNetCore.Components.InjectAttribute] private GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.PhotoLeadFormPageBlazorViewModel ViewModel { get; set; }
    }
}
#pragma warning restore 1591
