/*
 * Renders a booth form screen that asks the guest for whichever prompt inputs the view model's
 * PromptNeeds flags request (name, number, color, interests, scene, weather, custom prompt). Every
 * keystroke, chip click and button press is handed to InteractivePromptFormBlazorViewModel, which
 * holds all form values and flags; the component only reads from it and re-renders. It subscribes
 * to the view model's StateChanged event on initialization and unsubscribes and disposes the view
 * model when Blazor disposes the component. The same form is mirrored to an operator tablet:
 * BuildRemoteState turns the current view-model values into a KioskState, and ExecuteRemoteAsync
 * applies a remote action back onto the view model using the same field ids.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Keeps no form values of its own: every value, visibility flag, label and button text comes from
/// the injected view model. That lets the on-screen form and the remote mirror always describe the
/// same state.
/// </summary>
public class InteractivePromptFormPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only by OnTimeoutExpiredAsync to leave the flow when the timeout bar runs out; every
    /// other navigation goes through the view model's Submit, Skip and GoBack.
    /// </summary>
    [Inject] private GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces.ICaptureFlowNavigator AppNav { get; set; } = default!;
    /// <summary>
    /// Supplies the section labels by the fixed keys "Name", "Number", "Color", "Interests",
    /// "Scene", "Weather" and "CustomPrompt"; the remote fields use the same keys, so tablet and
    /// screen labels match.
    /// </summary>
    [Inject] SettingsL10n L10n { get; set; } = default!;
    /// <summary>
    /// The component disposes this view model in Dispose, so its lifetime ends with the page.
    /// </summary>
    [Inject] private InteractivePromptFormBlazorViewModel ViewModel { get; set; } = default!;

    // === Remote Control (operator tablet) ayna alan/buton kimlikleri ===
    // interest çok seçimli ⇒ id "interest::<kayıt>", Value "true"/"false".
    private const string SepId = "::";
    /// <summary>
    /// These ids are the contract with the remote side: BuildRemoteState publishes fields under
    /// them and ExecuteRemoteAsync looks up the returned args by the same strings, so renaming one
    /// breaks remote input for that field.
    /// </summary>
    private static readonly string IdName = "name";
    private static readonly string IdNumber = "number";
    private static readonly string IdColor = "color";
    private static readonly string IdScene = "scene";
    private static readonly string IdWeather = "weather";
    private static readonly string IdPrompt = "prompt";
    /// <summary>
    /// Never sent alone; it is always joined with SepId and an option value, so an option "Music"
    /// becomes the field id "interest::Music".
    /// </summary>
    private static readonly string IdInterest = "interest";

    /// <summary>
    /// Lays out, in order: style components, the remote binding, a style block of CSS variables,
    /// optional background media, the timeout bar, the go-back button, the logo, the form card and
    /// the dashboard button. Each builder call has its own fixed sequence number, and the chip
    /// loops reuse the same numbers on every pass; Blazor's diff relies on these staying stable, so
    /// new markup needs new unique numbers rather than renumbering existing ones.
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
        __builder.OpenComponent<GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles.DisclaimerStyles>(8);
        __builder.CloseComponent();
        __builder.AddMarkupContent(9, "\r\n\r\n");
        // Registers this screen with the remote control under the key "interactivepromptform",
        // handing it the state builder and the action executor below as delegates.
        __builder.OpenComponent<GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components.RemoteScreenBinding>(10);
        __builder.AddComponentParameter(11, "ScreenKey", "interactivepromptform");
        // The explicit delegate casts make the method groups match the parameter types the binding
        // expects.
        __builder.AddComponentParameter(12, "Build", (System.Func<GalriVio.RemoteControlLibrary.Core.Models.KioskState>)(BuildRemoteState));
        __builder.AddComponentParameter(13, "Execute", (System.Func<System.String, System.Collections.Generic.IReadOnlyDictionary<System.String, System.String>, System.Threading.Tasks.Task<System.Boolean>>)(ExecuteRemoteAsync));
        __builder.CloseComponent();
        __builder.AddMarkupContent(14, "\r\n\r\n");
        // CSS custom properties are filled from the view model on every render, so a color change
        // in the view model shows up on the next StateHasChanged. Several variables reuse one
        // value, e.g. --booth-accent repeats PrimaryColor and --booth-btn-primary repeats
        // ButtonBgCss.
        __builder.OpenElement(15, "style");
        __builder.AddMarkupContent(16, "\r\n    :root {\r\n        --booth-bg: ");
        __builder.AddContent(17, ViewModel.BackgroundColorStyle);
        __builder.AddMarkupContent(18, ";\r\n        --ak-bg: ");
        __builder.AddContent(19, ViewModel.BackgroundColor);
        __builder.AddMarkupContent(20, ";\r\n        --ak-primary: ");
        __builder.AddContent(21, ViewModel.PrimaryColor);
        __builder.AddMarkupContent(22, ";\r\n        --ak-secondary: ");
        __builder.AddContent(23, ViewModel.SecondaryColor);
        __builder.AddMarkupContent(24, ";\r\n        --ak-btn-bg: ");
        __builder.AddContent(25, ViewModel.ButtonBgCss);
        __builder.AddMarkupContent(26, ";\r\n        --ak-btn-bg-solid: ");
        __builder.AddContent(27, ViewModel.ButtonBgColor);
        __builder.AddMarkupContent(28, ";\r\n        --ak-btn-text: ");
        __builder.AddContent(29, ViewModel.ButtonTextColor);
        __builder.AddMarkupContent(30, ";\r\n        --booth-accent: ");
        __builder.AddContent(31, ViewModel.PrimaryColor);
        __builder.AddMarkupContent(32, ";\r\n        --booth-btn-primary: ");
        __builder.AddContent(33, ViewModel.ButtonBgCss);
        __builder.AddMarkupContent(34, ";\r\n        --booth-text-secondary: ");
        __builder.AddContent(35, ViewModel.ButtonTextColor);
        // Builds a two-stop gradient from the view model, e.g. primary "#111" and secondary "#222"
        // give "linear-gradient(135deg, #111 0%, #222 100%)".
        __builder.AddMarkupContent(36, ";\r\n        --booth-cta-gradient: linear-gradient(135deg, ");
        __builder.AddContent(37, ViewModel.PrimaryColor);
        __builder.AddContent(38, " 0%, ");
        __builder.AddContent(39, ViewModel.SecondaryColor);
        // The rest of the stylesheet is static. The portrait rule pulls the scrolling text area
        // out to the card edge, and the landscape rule for short screens hides the icon, shrinks
        // padding and buttons and moves the top-left cancel button so SKIP and SUBMIT stay
        // visible.
        __builder.AddMarkupContent(40, " 100%);\r\n    }\r\n\r\n    .disclaimer-card {\r\n        max-width: 640px;\r\n        max-height: 85vh;\r\n        padding: 48px;\r\n        display: flex;\r\n        flex-direction: column;\r\n    }\r\n    .disclaimer-title { font-size: 28px; margin-bottom: 24px; }\r\n    .disclaimer-text {\r\n        max-height: none;\r\n        flex: 1 1 auto;\r\n        overflow-y: auto;\r\n        padding-right: 8px;\r\n    }\r\n\r\n    .ip-section { margin-bottom: 22px; }\r\n    .ip-section:last-of-type { margin-bottom: 0; }\r\n    .ip-label {\r\n        display: block;\r\n        font-size: 14px; font-weight: 600;\r\n        color: var(--ak-btn-text); opacity: 0.9;\r\n        margin-bottom: 10px;\r\n        letter-spacing: 0.3px;\r\n    }\r\n    .ip-input {\r\n        width: 100%;\r\n        padding: 14px 16px;\r\n        border-radius: 12px;\r\n        border: 1px solid var(--booth-card-border);\r\n        background: var(--booth-glass-strong);\r\n        color: var(--ak-btn-text);\r\n        font-size: 15px;\r\n        outline: none;\r\n        transition: border-color 0.2s, background 0.2s;\r\n    }\r\n    .ip-input:focus { border-color: var(--ak-primary); background: var(--booth-card-bg); }\r\n    .ip-input::placeholder { color: var(--ak-btn-text); opacity: 0.45; }\r\n    textarea.ip-input { resize: vertical; min-height: 80px; font-family: inherit; }\r\n\r\n    .ip-chips { display: flex; flex-wrap: wrap; gap: 8px; }\r\n    .ip-chip {\r\n        padding: 10px 16px;\r\n        border-radius: 999px;\r\n        border: 1.5px solid var(--booth-card-border);\r\n        background: transparent;\r\n        color: var(--ak-btn-text);\r\n        font-size: 14px; font-weight: 500;\r\n        cursor: pointer;\r\n        transition: all 0.2s;\r\n        opacity: 0.85;\r\n    }\r\n    .ip-chip:hover { opacity: 1; border-color: var(--ak-primary); }\r\n    .ip-chip.selected {\r\n        background: var(--ak-primary);\r\n        color: var(--ak-btn-text);\r\n        border-color: var(--ak-primary);\r\n        opacity: 1;\r\n    }\r\n    .ip-chip-dot {\r\n        display: inline-block;\r\n        width: 10px; height: 10px;\r\n        border-radius: 50%;\r\n        margin-right: 8px;\r\n        vertical-align: middle;\r\n        border: 1px solid rgba(255,255,255,0.25);\r\n    }\r\n\r\n    .disclaimer-actions { gap: 12px; }\r\n    .disclaimer-actions .btn-skip {\r\n        flex: 1; padding: 16px; border-radius: 14px;\r\n        font-size: 16px; font-weight: 600;\r\n        border: 1.5px solid var(--booth-card-border);\r\n        background: transparent;\r\n        color: var(--ak-btn-text);\r\n        cursor: pointer; transition: all 0.2s;\r\n        opacity: 0.85;\r\n    }\r\n    .disclaimer-actions .btn-skip:hover { opacity: 1; border-color: var(--ak-btn-bg-solid); }\r\n    /* Submit/Continue (dolu buton) → Button Background rengi. */\r\n    .disclaimer-actions .btn-agree {\r\n        flex: 2;\r\n        background: var(--ak-btn-bg);\r\n        color: var(--ak-btn-text);\r\n    }\r\n\r\n    /* ===== MOBILE — DİKEY (portrait) =====\r\n       Scroll çubuğunu kart kenarına kaydır: kart padding'i kadar negatif margin\r\n       ver, içeriği scrollbar'dan ayırmak için padding-right bırak. */\r\n    @media (max-width: 600px) {\r\n        .disclaimer-card { padding: 32px 24px; }\r\n        .disclaimer-text {\r\n            margin-right: -24px;\r\n            padding-right: 14px;\r\n        }\r\n    }\r\n\r\n    /* ===== MOBILE — YATAY (landscape) =====\r\n       Telefon yatayken dikey alan çok az kalıyor; ikon + kalın padding içeriği\r\n       eziyordu. Kromu kıs, genişliği sınırla, metin alanı scroll'la dolsun,\r\n       SKIP/SUBMIT her zaman görünür kalsın. */\r\n    @media (orientation: landscape) and (max-height: 600px) {\r\n        .disclaimer-screen { padding: 12px; }\r\n        .disclaimer-card {\r\n            max-width: 560px;\r\n            max-height: 94vh;\r\n            padding: 16px 24px;\r\n        }\r\n        .disclaimer-icon { display: none; }\r\n        .disclaimer-title { font-size: 20px; margin-bottom: 12px; }\r\n        .ip-section { margin-bottom: 14px; }\r\n        .ip-label { margin-bottom: 6px; }\r\n        .disclaimer-text {\r\n            margin-right: -24px;\r\n            padding-right: 14px;\r\n        }\r\n        .disclaimer-actions .btn-skip { padding: 12px; font-size: 15px; }\r\n        .disclaimer-actions .btn-agree { padding: 12px; font-size: 15px; }\r\n\r\n        /* GO BACK butonu: yatayda küçült + köşeye çek ki kart ile çakışmasın.\r\n           .cancel-btn + attribute → global [data-position] kuralından daha yüksek\r\n           specificity, sadece bu sayfada ve yatayda geçerli. */\r\n        .cancel-btn {\r\n            min-height: 36px;\r\n            padding: 8px 16px;\r\n            font-size: 13px;\r\n            border-radius: 12px;\r\n        }\r\n        .cancel-btn[data-position=\"top-left\"] { top: 12px; left: 12px; }\r\n    }\r\n");
        __builder.CloseElement();
        // The background wrapper is rendered only when the view model reports media; otherwise
        // nothing is emitted and the CSS background variables alone color the page.
        if (ViewModel.HasBackgroundMedia)
        {
            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "booth-bg");
            // The wrapper's opacity attribute is written through a local alias of the builder with
            // its own sequence number, 43.
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder styleBuilder = __builder;
            int sequence = 43;
            string? attributeName = "style";
            string? opacityPrefix = "opacity: ";
            double opacity = ViewModel.BgOpacity;
            // Formats with at most two decimals and the invariant culture so CSS always gets a dot
            // separator: 0.5 gives "opacity: 0.5;", 0.333 gives "opacity: 0.33;", and 1 gives
            // "opacity: 1;".
            styleBuilder.AddAttribute(sequence, attributeName, opacityPrefix + opacity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ";");
            // A video source goes through BoothBackgroundVideo and anything else is shown as a
            // plain img; both read the same BackgroundMediaSrc.
            if (ViewModel.IsBackgroundVideo)
            {
                __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothBackgroundVideo>(44);
                __builder.AddComponentParameter(45, "Src", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(ViewModel.BackgroundMediaSrc));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(46, "img");
                __builder.AddAttribute(47, "src", ViewModel.BackgroundMediaSrc);
                // Adds alt with no value, and the image is pinned to full opacity so any fading
                // comes only from the wrapper's opacity.
                __builder.AddAttribute(48, "alt");
                __builder.AddAttribute(49, "style", "opacity:1;");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // IsRunning is passed as a constant true, so the bar always runs while this page is shown
        // and fires OnTimeoutExpiredAsync when it expires.
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.TimeoutBar>(50);
        __builder.AddComponentParameter(51, "IsRunning", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        __builder.AddComponentParameter(52, "OnTimedOut", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnTimeoutExpiredAsync)));
        __builder.CloseComponent();
        __builder.AddMarkupContent(53, "\r\n\r\n");
        __builder.OpenElement(54, "button");
        __builder.AddAttribute(55, "class", "cancel-btn");
        __builder.AddAttribute(56, "data-position", "top-left");
        // The go-back button's position comes from the data-position attribute, which the
        // landscape CSS rule targets together with the cancel-btn class.
        __builder.AddAttribute(57, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnGoBackClicked));
        __builder.AddContent(58, ViewModel.GoBackButtonText);
        __builder.CloseElement();
        __builder.AddMarkupContent(59, "\r\n\r\n");
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothLogoComponent>(60);
        __builder.CloseComponent();
        __builder.AddMarkupContent(61, "\r\n\r\n");
        __builder.OpenElement(62, "div");
        __builder.AddAttribute(63, "class", "disclaimer-screen");
        __builder.OpenElement(64, "div");
        __builder.AddAttribute(65, "class", "disclaimer-card");
        // The icon SVG is static markup and is hidden by the landscape media rule.
        __builder.AddMarkupContent(66, "<div class=\"disclaimer-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 2l1.5 4.5L18 8l-4.5 1.5L12 14l-1.5-4.5L6 8l4.5-1.5L12 2z\"></path>\r\n                <path d=\"M19 14l.75 2.25L22 17l-2.25.75L19 20l-.75-2.25L16 17l2.25-.75L19 14z\"></path>\r\n                <path d=\"M5 16l.75 2.25L8 19l-2.25.75L5 22l-.75-2.25L2 19l2.25-.75L5 16z\"></path></svg></div>\r\n\r\n        ");
        __builder.OpenElement(67, "h2");
        __builder.AddAttribute(68, "class", "disclaimer-title");
        __builder.AddContent(69, ViewModel.Title);
        __builder.CloseElement();
        __builder.AddMarkupContent(70, "\r\n\r\n        ");
        __builder.OpenElement(71, "div");
        __builder.AddAttribute(72, "class", "disclaimer-text");
        // Each section below is rendered only when its PromptNeeds flag is set, and the sections
        // always appear in the order name, number, color, interests, scene, weather, custom
        // prompt.
        if (ViewModel.PromptNeeds.Name)
        {
            __builder.OpenElement(73, "div");
            __builder.AddAttribute(74, "class", "ip-section");
            __builder.OpenElement(75, "label");
            __builder.AddAttribute(76, "class", "ip-label");
            __builder.AddContent(77, L10n["Name"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(78, "\r\n                    ");
            __builder.OpenElement(79, "input");
            __builder.AddAttribute(80, "class", "ip-input");
            __builder.AddAttribute(81, "type", "text");
            __builder.AddAttribute(82, "value", ViewModel.Name);
            // Fires on every keystroke and pushes the whole text to the view model; a null event
            // value becomes an empty string. The input's value is re-read from the view model on
            // each render.
            __builder.AddAttribute(83, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
            {
                ViewModel.UpdateName(e.Value?.ToString() ?? string.Empty);
            }
            ));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (ViewModel.PromptNeeds.Number)
        {
            __builder.OpenElement(84, "div");
            __builder.AddAttribute(85, "class", "ip-section");
            __builder.OpenElement(86, "label");
            __builder.AddAttribute(87, "class", "ip-label");
            __builder.AddContent(88, L10n["Number"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(89, "\r\n                    ");
            __builder.OpenElement(90, "input");
            __builder.AddAttribute(91, "class", "ip-input");
            __builder.AddAttribute(92, "type", "text");
            __builder.AddAttribute(93, "value", ViewModel.Number);
            // Despite the name, the number field is a plain text input, so any text reaches
            // UpdateNumber unchecked here.
            __builder.AddAttribute(94, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
            {
                ViewModel.UpdateNumber(e.Value?.ToString() ?? string.Empty);
            }
            ));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (ViewModel.PromptNeeds.Color)
        {
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "ip-section");
            __builder.OpenElement(97, "label");
            __builder.AddAttribute(98, "class", "ip-label");
            __builder.AddContent(99, L10n["Color"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(100, "\r\n                    ");
            __builder.OpenElement(101, "div");
            __builder.AddAttribute(102, "class", "ip-chips");
            // One chip per option from the view model's static ColorOptions list; the chip's
            // identity is the raw option string, and only its label is localized.
            foreach (string color in InteractivePromptFormBlazorViewModel.ColorOptions)
            {
                // The click lambda closes over this local, so each chip sends its own option
                // rather than the last one in the loop.
                string captured = color;
                // Single choice by plain string equality: at most one chip matches, and when
                // SelectedColor is null or not in the list no chip is marked.
                bool isSelected = ViewModel.SelectedColor == captured;
                __builder.OpenElement(103, "button");
                __builder.AddAttribute(104, "type", "button");
                // An unselected chip gets the class "ip-chip " with a trailing space, which the
                // browser ignores; a selected one gets "ip-chip selected".
                __builder.AddAttribute(105, "class", "ip-chip " + (isSelected ? "selected" : ""));
                __builder.AddAttribute(106, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    ViewModel.SelectColor(captured);
                }
                ));
                __builder.OpenElement(107, "span");
                __builder.AddAttribute(108, "class", "ip-chip-dot");
                // The dot color comes from ColorHex, so an option missing from its switch still
                // renders, with the fallback value.
                __builder.AddAttribute(109, "style", "background:" + ColorHex(captured) + ";");
                __builder.CloseElement();
                __builder.AddMarkupContent(110, "\r\n                                ");
                __builder.AddContent(111, ViewModel.LocalizeOption(captured));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (ViewModel.PromptNeeds.Interest)
        {
            __builder.OpenElement(112, "div");
            __builder.AddAttribute(113, "class", "ip-section");
            __builder.OpenElement(114, "label");
            __builder.AddAttribute(115, "class", "ip-label");
            __builder.AddContent(116, L10n["Interests"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(117, "\r\n                    ");
            __builder.OpenElement(118, "div");
            __builder.AddAttribute(119, "class", "ip-chips");
            // Interests are multi-choice: a chip counts as selected when the set contains it, so
            // any number of chips can be highlighted at once.
            foreach (string interest in InteractivePromptFormBlazorViewModel.InterestOptions)
            {
                string captured = interest;
                bool isSelected = ViewModel.SelectedInterests.Contains(captured);
                __builder.OpenElement(120, "button");
                __builder.AddAttribute(121, "type", "button");
                __builder.AddAttribute(122, "class", "ip-chip " + (isSelected ? "selected" : ""));
                __builder.AddAttribute(123, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    // Each click flips membership for that one interest and leaves the others
                    // unchanged.
                    ViewModel.ToggleInterest(captured);
                }
                ));
                __builder.AddContent(124, ViewModel.LocalizeOption(captured));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (ViewModel.PromptNeeds.Scene)
        {
            __builder.OpenElement(125, "div");
            __builder.AddAttribute(126, "class", "ip-section");
            __builder.OpenElement(127, "label");
            __builder.AddAttribute(128, "class", "ip-label");
            __builder.AddContent(129, L10n["Scene"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(130, "\r\n                    ");
            __builder.OpenElement(131, "div");
            __builder.AddAttribute(132, "class", "ip-chips");
            // Scene chips follow the same single-choice pattern as color, without a color dot.
            foreach (string scene in InteractivePromptFormBlazorViewModel.SceneOptions)
            {
                string captured = scene;
                bool isSelected = ViewModel.SelectedScene == captured;
                __builder.OpenElement(133, "button");
                __builder.AddAttribute(134, "type", "button");
                __builder.AddAttribute(135, "class", "ip-chip " + (isSelected ? "selected" : ""));
                __builder.AddAttribute(136, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    ViewModel.SelectScene(captured);
                }
                ));
                __builder.AddContent(137, ViewModel.LocalizeOption(captured));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (ViewModel.PromptNeeds.Weather)
        {
            __builder.OpenElement(138, "div");
            __builder.AddAttribute(139, "class", "ip-section");
            __builder.OpenElement(140, "label");
            __builder.AddAttribute(141, "class", "ip-label");
            __builder.AddContent(142, L10n["Weather"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(143, "\r\n                    ");
            __builder.OpenElement(144, "div");
            __builder.AddAttribute(145, "class", "ip-chips");
            // Weather chips follow the same single-choice pattern as scene.
            foreach (string weather in InteractivePromptFormBlazorViewModel.WeatherOptions)
            {
                string captured = weather;
                bool isSelected = ViewModel.SelectedWeather == captured;
                __builder.OpenElement(146, "button");
                __builder.AddAttribute(147, "type", "button");
                __builder.AddAttribute(148, "class", "ip-chip " + (isSelected ? "selected" : ""));
                __builder.AddAttribute(149, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    ViewModel.SelectWeather(captured);
                }
                ));
                __builder.AddContent(150, ViewModel.LocalizeOption(captured));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The custom prompt is a multi-line textarea that, like the name field, pushes its full
        // text on every input event.
        if (ViewModel.PromptNeeds.CustomPrompt)
        {
            __builder.OpenElement(151, "div");
            __builder.AddAttribute(152, "class", "ip-section");
            __builder.OpenElement(153, "label");
            __builder.AddAttribute(154, "class", "ip-label");
            __builder.AddContent(155, L10n["CustomPrompt"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(156, "\r\n                    ");
            __builder.OpenElement(157, "textarea");
            __builder.AddAttribute(158, "class", "ip-input");
            __builder.AddAttribute(159, "value", ViewModel.CustomPrompt);
            __builder.AddAttribute(160, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
            {
                ViewModel.UpdateCustomPrompt(e.Value?.ToString() ?? string.Empty);
            }
            ));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(161, "\r\n\r\n        ");
        __builder.OpenElement(162, "div");
        __builder.AddAttribute(163, "class", "disclaimer-actions");
        // Skip appears only when the view model allows it; ExecuteRemoteAsync checks the same
        // flag, so the remote cannot skip when the button is hidden.
        if (ViewModel.IsSkipVisible)
        {
            __builder.OpenElement(164, "button");
            __builder.AddAttribute(165, "class", "btn-skip");
            __builder.AddAttribute(166, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSkipClicked));
            __builder.AddContent(167, ViewModel.SkipButtonText);
            __builder.CloseElement();
        }
        // The submit button is always rendered, whether or not any field has a value.
        __builder.OpenElement(168, "button");
        __builder.AddAttribute(169, "class", "btn-agree");
        __builder.AddAttribute(170, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSubmitClicked));
        __builder.AddContent(171, ViewModel.SubmitButtonText);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(172, "\r\n\r\n");
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.DashboardButtonComponent>(173);
        __builder.CloseComponent();
    }
    /// <summary>
    /// Maps a color option to the hex value used for its chip dot by exact, case-sensitive match:
    /// "Red" gives "#EF4444", while "red" or any unlisted name falls through to the last value.
    /// </summary>
    private static string ColorHex(string name) => name switch
    {
        "Red" => "#EF4444",
        "Orange" => "#F97316",
        "Yellow" => "#EAB308",
        "Green" => "#22C55E",
        "Blue" => "#3B82F6",
        "Purple" => "#A855F7",
        _ => "#9CA3AF",
    };
    /// <summary>
    /// Navigates home first and then asks for a re-render through InvokeAsync, which runs it on the
    /// renderer's context.
    /// </summary>
    private async Task OnTimeoutExpiredAsync()
    {
        AppNav.NavigateToHome();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Subscribes once per component instance; the matching unsubscribe is in Dispose, and without
    /// it the view model would keep calling into a removed component.
    /// </summary>
    protected override void OnInitialized()
    {
        ViewModel.StateChanged += OnStateChanged;
    }

    /// <summary>
    /// The view model may raise StateChanged off the renderer's context, so the re-render is
    /// marshalled through InvokeAsync; the returned Task is discarded.
    /// </summary>
    private void OnStateChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// The three button handlers only forward to the view model, which decides what submit, skip
    /// and back do.
    /// </summary>
    private void OnSubmitClicked() => ViewModel.Submit();
    private void OnSkipClicked() => ViewModel.Skip();
    private void OnGoBackClicked() => ViewModel.GoBack();

    /// <summary>
    /// Blazor calls this when the component is removed. It unsubscribes before disposing the view
    /// model, so a late StateChanged cannot reach this component during disposal.
    /// </summary>
    void IDisposable.Dispose()
    {
        ViewModel.StateChanged -= OnStateChanged;
        ViewModel.Dispose();
    }

    // ------------------------------------------------------------------
    // === Remote Control (operator tablet) ayna ===
    //
    // Operatör tableti bu ekranı aşağıdaki kimliklerle sürer:
    //   • name/number   → metin alanı.
    //   • color/scene/weather → seçenekler Id=ham değer; etiket=yerel.
    //   • interest      → ÇOK SEÇİMLİ: her kayıt bağımsız iki-değerli alan
    //     (Id "interest::<kayıt>", Value "true"/"false").
    //   • prompt        → serbest metin.
    //   • submitFields  → args alanlara uygulanır, ardından Submit().
    //   • skip/back     → Skip()/GoBack().
    // ------------------------------------------------------------------

    /// <summary>Seçenek listesi → <see cref="RemoteChoice"/> (kimlik = ham değer, etiket = anlık yerel).</summary>
    private List<RemoteChoice> Opts(IEnumerable<string> values) =>
        values.Select(v => new RemoteChoice { Id = v, Label = ViewModel.LocalizeOption(v) }).ToList();

    /// <summary>
    /// Builds the remote mirror from the view model's current values. Fields follow the on-screen
    /// order and flags, select fields carry raw option ids with localized labels, interests are
    /// split into one checkbox per option, and actions hold back plus skip when it is visible.
    /// </summary>
    private KioskState BuildRemoteState()
    {
        KioskState state = new()
        {
            Title = ViewModel.Title,
            Fields = new List<RemoteField>(),
        };

        // Read once, so every field in this snapshot is decided from the same set of flags.
        InteractivePromptNeeds needs = ViewModel.PromptNeeds;

        if (needs.Name)
        {
            state.Fields.Add(new RemoteField
            {
                Id = IdName,
                Label = L10n["Name"],
                Kind = RemoteFieldKind.Text,
                Value = ViewModel.Name,
            });
        }
        if (needs.Number)
        {
            // Published with the Number kind even though the on-screen input is plain text; the
            // value is sent as the raw string.
            state.Fields.Add(new RemoteField
            {
                Id = IdNumber,
                Label = L10n["Number"],
                Kind = RemoteFieldKind.Number,
                Value = ViewModel.Number,
            });
        }
        if (needs.Color)
        {
            // Value is the raw selected option (possibly null), and the Options ids are raw
            // values, so the tablet returns a value that ExecuteRemoteAsync can check against
            // ColorOptions.
            state.Fields.Add(new RemoteField
            {
                Id = IdColor,
                Label = L10n["Color"],
                Kind = RemoteFieldKind.Select,
                Value = ViewModel.SelectedColor,
                Options = Opts(InteractivePromptFormBlazorViewModel.ColorOptions),
            });
        }
        // With options "Music" and "Sport" and only "Music" selected, this adds two fields,
        // "interest::Music" = "true" and "interest::Sport" = "false", each labeled with "Interests
        // - " plus the localized option.
        if (needs.Interest)
        {
            // Çok seçimli küme ⇒ her kayıt bağımsız iki-değerli bir Toggle:
            // Id "interest::<kayıt adı>", Value "true"/"false" (canlı SelectedInterests).
            foreach (string interest in InteractivePromptFormBlazorViewModel.InterestOptions)
            {
                state.Fields.Add(new RemoteField
                {
                    Id = IdInterest + SepId + interest,
                    Label = L10n["Interests"] + " - " + ViewModel.LocalizeOption(interest),
                    Kind = RemoteFieldKind.Checkbox,
                    Value = ViewModel.SelectedInterests.Contains(interest) ? "true" : "false",
                });
            }
        }
        if (needs.Scene)
        {
            state.Fields.Add(new RemoteField
            {
                Id = IdScene,
                Label = L10n["Scene"],
                Kind = RemoteFieldKind.Select,
                Value = ViewModel.SelectedScene,
                Options = Opts(InteractivePromptFormBlazorViewModel.SceneOptions),
            });
        }
        if (needs.Weather)
        {
            state.Fields.Add(new RemoteField
            {
                Id = IdWeather,
                Label = L10n["Weather"],
                Kind = RemoteFieldKind.Select,
                Value = ViewModel.SelectedWeather,
                Options = Opts(InteractivePromptFormBlazorViewModel.WeatherOptions),
            });
        }
        if (needs.CustomPrompt)
        {
            state.Fields.Add(new RemoteField
            {
                Id = IdPrompt,
                Label = L10n["CustomPrompt"],
                Kind = RemoteFieldKind.Textarea,
                Value = ViewModel.CustomPrompt,
            });
        }

        // Back + (varsa) Skip.
        state.Actions.Add(new RemoteAction
        {
            Id = "back",
            Label = ViewModel.GoBackButtonText,
            Style = RemoteActionStyle.Secondary,
        });
        // Skip is published only when visible, matching the on-screen button; back is always
        // published.
        if (ViewModel.IsSkipVisible)
        {
            state.Actions.Add(new RemoteAction
            {
                Id = "skip",
                Label = ViewModel.SkipButtonText,
                Style = RemoteActionStyle.Secondary,
            });
        }

        // No submit action is added to Actions; the "submitFields" id is handled directly by
        // ExecuteRemoteAsync.
        return state;
    }

    /// <summary>
    /// Returns true when the action was carried out and false for unknown actions. "back" and a
    /// visible "skip" run straight away; "submitFields" first applies the supplied args to each
    /// field the form currently asks for and then submits. Keys for hidden fields or unknown ids
    /// are ignored.
    /// </summary>
    private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string> args)
    {
        if (actionId == "back")
        {
            ViewModel.GoBack();
            return Task.FromResult(true);
        }
        // A "skip" sent while skip is hidden fails this check, falls through to the next test and
        // returns false without changing anything.
        if (actionId == "skip"
            && ViewModel.IsSkipVisible)
        {
            ViewModel.Skip();
            return Task.FromResult(true);
        }
        if (actionId != "submitFields")
        {
            return Task.FromResult(false);
        }

        // A null args map is treated as empty, so "submitFields" with no args just submits the
        // current values.
        args ??= new Dictionary<string, string>();
        // Args are applied only for fields the form currently requests; a "name" key is ignored
        // when the name section is hidden.
        InteractivePromptNeeds needs = ViewModel.PromptNeeds;

        // 1) Önce her sunulan alanı uygula.
        if (needs.Name && args.TryGetValue(IdName, out string? nameV))
        {
            // A present key with a null value clears the field to an empty string, while an absent
            // key leaves it untouched.
            ViewModel.UpdateName(nameV ?? string.Empty);
        }
        if (needs.Number && args.TryGetValue(IdNumber, out string? numberV))
        {
            ViewModel.UpdateNumber(numberV ?? string.Empty);
        }
        // Select values must be one of the listed raw options; an unknown value such as a
        // localized label is silently skipped and the current selection kept.
        if (needs.Color && args.TryGetValue(IdColor, out string? colorV)
            && InteractivePromptFormBlazorViewModel.ColorOptions.Contains(colorV))
        {
            ViewModel.SelectColor(colorV);
        }
        if (needs.Scene && args.TryGetValue(IdScene, out string? sceneV)
            && InteractivePromptFormBlazorViewModel.SceneOptions.Contains(sceneV))
        {
            ViewModel.SelectScene(sceneV);
        }
        if (needs.Weather && args.TryGetValue(IdWeather, out string? weatherV)
            && InteractivePromptFormBlazorViewModel.WeatherOptions.Contains(weatherV))
        {
            ViewModel.SelectWeather(weatherV);
        }
        if (needs.CustomPrompt && args.TryGetValue(IdPrompt, out string? promptV))
        {
            ViewModel.UpdateCustomPrompt(promptV ?? string.Empty);
        }
        // Each interest is set to an absolute state rather than flipped blindly, so repeating the
        // same command is harmless.
        if (needs.Interest)
        {
            // Çok seçimli küme ⇒ kayıt başına bağımsız "true"/"false". Yalnız istenen
            // durum mevcut seçimden farklıysa toggle et.
            foreach (string interest in InteractivePromptFormBlazorViewModel.InterestOptions)
            {
                // Toggles only when the wanted state differs from the current one. Example:
                // "interest::Sport" = "TRUE" (case-insensitive) with Sport unselected toggles it
                // on; "false" or any other text with Sport selected toggles it off; an absent key
                // leaves it unchanged.
                if (args.TryGetValue(IdInterest + SepId + interest, out string? flagV)
                    && string.Equals(flagV, "true", StringComparison.OrdinalIgnoreCase)
                    != ViewModel.SelectedInterests.Contains(interest))
                {
                    ViewModel.ToggleInterest(interest);
                }
            }
        }

        // 2) Alanlar uygulandı → Submit.
        ViewModel.Submit();
        // Reports success once Submit has been called, even if some supplied values were skipped
        // as invalid.
        return Task.FromResult(true);
    }
}
