/*
 * Renders the email-sharing settings tab as a Blazor component whose markup is built directly on a
 * RenderTreeBuilder and whose state lives in an injected SharingEmailViewModel. Every input writes
 * back into a view model property or calls one of its async commands. The component re-renders
 * when the view model raises PropertyChanged or the SettingsL10n localizer raises CultureChanged.
 * OnInitialized subscribes to both events and then asks the view model to load settings, and
 * Dispose removes the same two subscriptions. Most of the tab stays hidden until email is enabled,
 * and the chosen provider and view model flags decide which account or SMTP fields appear.
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.EmailServiceLibrary.UI.MAUI.Blazor.Pages;
public class SharingEmailTab : ComponentBase, System.IDisposable
{
    /// <summary>
    /// Localizer for every visible label. The indexer takes a resource key such as "EnableEmail".
    /// Dependency injection sets it before OnInitialized runs, so default! only silences the
    /// nullable warning until then.
    /// </summary>
    [Inject] private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.SettingsL10n L10n { get; set; } = default!;
    /// <summary>
    /// Holds all the state this tab reads and writes. The component subscribes to its
    /// PropertyChanged event in OnInitialized and unsubscribes in Dispose, so a change made
    /// anywhere on the view model triggers a re-render here.
    /// </summary>
    [Inject] private GalriVio.Client.EmailServiceLibrary.UI.MAUI.Blazor.ViewModels.SharingEmailViewModel ViewModel { get; set; } = default!;

    /// <summary>
    /// Builds the whole tab on each render. The enable-email section is always emitted, and
    /// everything inside the EmailEnabled branch is emitted only while that flag is true. Each
    /// integer argument is a sequence number that the renderer uses to match frames between
    /// renders. The numbers must stay fixed for a given call site, or diffing will treat elements
    /// as new and lose focus or input state.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "settings-section");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "settings-label");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "settings-label-title");
        __builder.AddContent(6, L10n["EnableEmail"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\r\n        ");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "settings-label-desc");
        __builder.AddContent(10, L10n["EnableEmailDesc"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\r\n    ");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "settings-cards");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "toggle-row");
        __builder.OpenElement(16, "label");
        __builder.AddAttribute(17, "class", "toggle-switch");
        __builder.OpenElement(18, "input");
        __builder.AddAttribute(19, "type", "checkbox");
        // A boolean attribute value makes the renderer emit checked only when the value is true,
        // so the box reflects EmailEnabled on every render.
        __builder.AddAttribute(20, "checked", ViewModel.EmailEnabled);
        // The callback's receiver is this component, so after the handler runs, the component
        // re-renders and the dependent sections appear or disappear.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(21, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, delegate(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            // The cast assumes a checkbox change event carries a boolean in Value. Setting the
            // property is the whole effect here, and any saving is left to the view model.
            ViewModel.EmailEnabled = (bool)e.Value!;
        }));
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\r\n                <span class=\"toggle-slider\"></span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\r\n            ");
        __builder.OpenElement(24, "span");
        __builder.AddAttribute(25, "class", "toggle-text");
        // Shows the localized On or Off text beside the switch, read from the same flag that
        // drives the checkbox.
        __builder.AddContent(26, ViewModel.EmailEnabled ? L10n["On"] : L10n["Off"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        // Every section from here to the end of the method exists only while email is enabled.
        // Turning the toggle off removes the provider, SMTP, test, attachment and template
        // sections from the tree entirely rather than just hiding them.
        if (ViewModel.EmailEnabled)
        {
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "settings-section");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "settings-label");
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "settings-label-title");
            __builder.AddContent(33, L10n["EmailSettings"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\r\n            ");
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "settings-label-desc");
            __builder.AddContent(37, L10n["EmailSettingsDesc"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n        ");
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "settings-cards");
            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "form-group");
            __builder.OpenElement(43, "label");
            __builder.AddAttribute(44, "class", "form-label");
            __builder.AddContent(45, L10n["EmailProvider"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n                ");
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "select-wrapper");
            __builder.OpenElement(49, "select");
            __builder.AddAttribute(50, "class", "form-select");
            // BindConverter formats the current provider string for the select's value, so the
            // matching option shows as selected.
            __builder.AddAttribute(51, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(ViewModel.EmailProvider));
            // CreateBinder turns the string that the change event delivers into a call to the
            // setter. The third argument is the existing value, which the binder uses as the
            // fallback when conversion fails.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(52, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, delegate(string __value)
            {
                ViewModel.EmailProvider = __value;
            }, ViewModel.EmailProvider));
            // Tells the renderer that the browser itself changes the value attribute through this
            // event. The next diff then compares against the user's choice rather than the value
            // from the last render.
            __builder.SetUpdatesAttributeName("value");
            // One option per entry in Providers, with the same string used as value and text. The
            // loop reuses one sequence number for every option and supplies no keys, so options
            // are matched by position. An empty Providers list yields a select with no options.
            foreach (var provider in ViewModel.Providers)
            {
                __builder.OpenElement(53, "option");
                __builder.AddAttribute(54, "value", provider);
                __builder.AddContent(55, provider);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(56, "\r\n                    ");
            __builder.AddMarkupContent(57, "<svg class=\"select-arrow\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" width=\"16\" height=\"16\"><polyline points=\"6 9 12 15 18 9\"></polyline></svg>");
            __builder.CloseElement();
            __builder.CloseElement();
            // The Google account card appears only when the provider string is exactly "Gmail",
            // compared case-sensitively, and the view model reports OAuth support. If OAuth is
            // unsupported with Gmail selected, no card is shown, and the sender fields further
            // down are skipped as well.
            if (ViewModel.EmailProvider == "Gmail" && ViewModel.IsGmailOAuthSupported)
            {
                __builder.OpenElement(58, "div");
                __builder.AddAttribute(59, "class", "form-group gmail-oauth-section");
                // Connected and unconnected states are mutually exclusive. Connected shows the
                // account address and a disconnect button, and otherwise a connect button is
                // shown.
                if (ViewModel.IsGmailOAuthConnected)
                {
                    __builder.OpenElement(60, "div");
                    __builder.AddAttribute(61, "class", "gmail-connected-card");
                    __builder.AddMarkupContent(62, "<div class=\"gmail-connected-icon\"><svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" fill=\"none\" stroke=\"#22c55e\" stroke-width=\"2.5\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n                            ");
                    __builder.OpenElement(63, "div");
                    __builder.AddAttribute(64, "class", "gmail-connected-info");
                    __builder.OpenElement(65, "span");
                    __builder.AddAttribute(66, "class", "gmail-connected-label");
                    __builder.AddContent(67, L10n["GoogleAccountConnected"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(68, "\r\n                                ");
                    __builder.OpenElement(69, "span");
                    __builder.AddAttribute(70, "class", "gmail-connected-email");
                    __builder.AddAttribute(71, "style", "color: #15803d;");
                    // The address comes straight from the view model. If ConnectedGmailAddress is
                    // null or empty, the span renders with no text.
                    __builder.AddContent(72, ViewModel.ConnectedGmailAddress);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(73, "\r\n                            ");
                    __builder.OpenElement(74, "button");
                    __builder.AddAttribute(75, "class", "btn-gmail-disconnect");
                    // The callback wraps the view model's async method and awaits the returned
                    // task. Because the receiver is this component, it re-renders once the task
                    // completes, even without a PropertyChanged notification.
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(76, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ViewModel.DisconnectGmailAsync));
                    __builder.AddContent(77, L10n["DisconnectAccount"]);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(78, "\r\n                        ");
                    __builder.OpenElement(79, "div");
                    __builder.AddAttribute(80, "class", "gmail-oauth-info");
                    __builder.AddContent(81, L10n["OAuthEmailInfo"]);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(82, "div");
                    __builder.AddAttribute(83, "class", "gmail-connect-card");
                    __builder.OpenElement(84, "div");
                    __builder.AddAttribute(85, "class", "gmail-connect-text");
                    __builder.OpenElement(86, "div");
                    __builder.AddAttribute(87, "class", "gmail-connect-title");
                    __builder.AddContent(88, L10n["SendEmail"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(89, "\r\n                                ");
                    __builder.OpenElement(90, "div");
                    __builder.AddAttribute(91, "class", "gmail-connect-desc");
                    __builder.AddContent(92, L10n["SignInWithGoogle"]);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(93, "\r\n                            ");
                    __builder.OpenElement(94, "button");
                    __builder.AddAttribute(95, "class", "btn-gmail-connect");
                    // The button is disabled while a connection attempt runs, so repeated clicks
                    // cannot start a second attempt. When the flag is false, the renderer leaves
                    // the disabled attribute out.
                    __builder.AddAttribute(96, "disabled", ViewModel.IsConnectingGmail);
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(97, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ViewModel.ConnectGmailAsync));
                    // During a connection attempt, a spinner and the "Connecting" text replace the
                    // logo and label. The same flag drives the disabled state above, so both flip
                    // together.
                    if (ViewModel.IsConnectingGmail)
                    {
                        __builder.AddMarkupContent(98, "<span class=\"btn-spinner\"></span>\r\n                                    ");
                        __builder.OpenElement(99, "span");
                        __builder.AddContent(100, L10n["Connecting"]);
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddMarkupContent(101, "<svg viewBox=\"0 0 24 24\" width=\"18\" height=\"18\" fill=\"currentColor\"><path d=\"M22.56 12.25c0-.78-.07-1.53-.2-2.25H12v4.26h5.92c-.26 1.37-1.04 2.53-2.21 3.31v2.77h3.57c2.08-1.92 3.28-4.74 3.28-8.09z\" fill=\"#4285F4\"></path><path d=\"M12 23c2.97 0 5.46-.98 7.28-2.66l-3.57-2.77c-.98.66-2.23 1.06-3.71 1.06-2.86 0-5.29-1.93-6.16-4.53H2.18v2.84C3.99 20.53 7.7 23 12 23z\" fill=\"#34A853\"></path><path d=\"M5.84 14.09c-.22-.66-.35-1.36-.35-2.09s.13-1.43.35-2.09V7.07H2.18C1.43 8.55 1 10.22 1 12s.43 3.45 1.18 4.93l3.66-2.84z\" fill=\"#FBBC05\"></path><path d=\"M12 5.38c1.62 0 3.06.56 4.21 1.64l3.15-3.15C17.45 2.09 14.97 1 12 1 7.7 1 3.99 3.47 2.18 7.07l3.66 2.84c.87-2.6 3.3-4.53 6.16-4.53z\" fill=\"#EA4335\"></path></svg>\r\n                                    ");
                        __builder.OpenElement(102, "span");
                        __builder.AddContent(103, L10n["ConnectWithGoogle"]);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // Mirrors the Gmail block for the exact provider string "Outlook" and reuses the same
            // gmail-* CSS classes. Only the localized keys, the address shown and the view model
            // commands differ.
            if (ViewModel.EmailProvider == "Outlook" && ViewModel.IsOutlookOAuthSupported)
            {
                __builder.OpenElement(104, "div");
                __builder.AddAttribute(105, "class", "form-group gmail-oauth-section");
                if (ViewModel.IsOutlookOAuthConnected)
                {
                    __builder.OpenElement(106, "div");
                    __builder.AddAttribute(107, "class", "gmail-connected-card");
                    __builder.AddMarkupContent(108, "<div class=\"gmail-connected-icon\"><svg viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" fill=\"none\" stroke=\"#22c55e\" stroke-width=\"2.5\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n                            ");
                    __builder.OpenElement(109, "div");
                    __builder.AddAttribute(110, "class", "gmail-connected-info");
                    __builder.OpenElement(111, "span");
                    __builder.AddAttribute(112, "class", "gmail-connected-label");
                    __builder.AddContent(113, L10n["MicrosoftAccountConnected"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(114, "\r\n                                ");
                    __builder.OpenElement(115, "span");
                    __builder.AddAttribute(116, "class", "gmail-connected-email");
                    __builder.AddAttribute(117, "style", "color: #15803d;");
                    // Displays the Outlook account address, which the view model supplies
                    // separately from the Gmail address.
                    __builder.AddContent(118, ViewModel.ConnectedOutlookAddress);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(119, "\r\n                            ");
                    __builder.OpenElement(120, "button");
                    __builder.AddAttribute(121, "class", "btn-gmail-disconnect");
                    // Disconnecting goes through the view model's Outlook command. The re-render
                    // after the awaited task switches this block back to the connect card once
                    // IsOutlookOAuthConnected turns false.
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(122, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ViewModel.DisconnectOutlookAsync));
                    __builder.AddContent(123, L10n["DisconnectAccount"]);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(124, "\r\n                        ");
                    __builder.OpenElement(125, "div");
                    __builder.AddAttribute(126, "class", "gmail-oauth-info");
                    __builder.AddContent(127, L10n["OAuthEmailInfo"]);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(128, "div");
                    __builder.AddAttribute(129, "class", "gmail-connect-card");
                    __builder.OpenElement(130, "div");
                    __builder.AddAttribute(131, "class", "gmail-connect-text");
                    __builder.OpenElement(132, "div");
                    __builder.AddAttribute(133, "class", "gmail-connect-title");
                    __builder.AddContent(134, L10n["SendEmail"]);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(135, "\r\n                                ");
                    __builder.OpenElement(136, "div");
                    __builder.AddAttribute(137, "class", "gmail-connect-desc");
                    __builder.AddContent(138, L10n["SignInWithMicrosoft"]);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(139, "\r\n                            ");
                    __builder.OpenElement(140, "button");
                    __builder.AddAttribute(141, "class", "btn-gmail-connect");
                    // Disabled while IsConnectingOutlook is true, which blocks overlapping sign-in
                    // attempts in the same way as the Gmail button.
                    __builder.AddAttribute(142, "disabled", ViewModel.IsConnectingOutlook);
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(143, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ViewModel.ConnectOutlookAsync));
                    // The inline gradient overrides the background that the shared
                    // btn-gmail-connect class gives this button.
                    __builder.AddAttribute(144, "style", "background: linear-gradient(135deg, #0078d4, #005a9e);");
                    if (ViewModel.IsConnectingOutlook)
                    {
                        __builder.AddMarkupContent(145, "<span class=\"btn-spinner\"></span>\r\n                                    ");
                        __builder.OpenElement(146, "span");
                        __builder.AddContent(147, L10n["Connecting"]);
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddMarkupContent(148, "<svg viewBox=\"0 0 24 24\" width=\"18\" height=\"18\" fill=\"white\"><path d=\"M21.17 2.06H10.84L.61 4.35V19.65l10.23 2.29h10.33A.84.84 0 0022 21.1V2.9a.84.84 0 00-.83-.84zM10.1 17.4L2.6 16.1V7.9l7.5-1.3zm9.9.6h-8V6h8z\"></path><path d=\"M7.46 10.65a2.64 2.64 0 00-1.56.42 2.73 2.73 0 00-.96 1.16 3.84 3.84 0 00-.33 1.63 3.5 3.5 0 00.32 1.53 2.52 2.52 0 00.9 1.06 2.4 2.4 0 001.38.39 2.6 2.6 0 001.53-.43 2.7 2.7 0 00.94-1.14 3.75 3.75 0 00.33-1.6 3.65 3.65 0 00-.31-1.55 2.5 2.5 0 00-.88-1.07 2.35 2.35 0 00-1.36-.4z\" fill=\"white\"></path></svg>\r\n                                    ");
                        __builder.OpenElement(149, "span");
                        __builder.AddContent(150, L10n["ConnectWithOutlook"]);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // Sender name and address entries appear for every provider except the two OAuth
            // providers. For example, with the provider "SMTP" both entries render, while with
            // "Gmail" neither does, whatever the OAuth state.
            if (ViewModel.EmailProvider != "Gmail" && ViewModel.EmailProvider != "Outlook")
            {
                // Each EntrySettingComponent is identified by its Key string. Reading and storing
                // the value is left to that component, and this tab passes only the key, labels
                // and input hints.
                __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(151);
                __builder.AddComponentParameter(152, "Key", "SenderDisplayName");
                __builder.AddComponentParameter(153, "Label", L10n["SenderName"]);
                __builder.AddComponentParameter(154, "Placeholder", L10n["SenderNamePlaceholder"]);
                __builder.CloseComponent();
                __builder.AddMarkupContent(155, "\r\n                ");
                __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(156);
                __builder.AddComponentParameter(157, "Key", "SenderEmailAddress");
                __builder.AddComponentParameter(158, "Label", L10n["EmailAddress"]);
                __builder.AddComponentParameter(159, "Placeholder", L10n["SenderEmailAddressPlaceholder"]);
                // The email input type lets the browser offer an email keyboard and its own format
                // hints. This component does no validation of its own.
                __builder.AddComponentParameter(160, "InputType", "email");
                __builder.CloseComponent();
            }

            // The SMTP credential and server fields depend only on ShowSmtpPasswordFields,
            // independent of the provider checks above. That lets them appear alongside either the
            // OAuth cards or the sender fields.
            if (ViewModel.ShowSmtpPasswordFields)
            {
                __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(161);
                __builder.AddComponentParameter(162, "Key", "SmtpUsername");
            __builder.AddComponentParameter(163, "Label", L10n["SmtpUsername"]);
            __builder.AddComponentParameter(164, "Placeholder", L10n["SmtpUsernamePlaceholder"]);
            __builder.AddComponentParameter(165, "HelperText", L10n["SmtpUsernameHelper"]);
            __builder.CloseComponent();
            __builder.AddMarkupContent(166, "\r\n                ");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(167);
            __builder.AddComponentParameter(168, "Key", "SmtpPassword");
            __builder.AddComponentParameter(169, "Label", L10n["Password"]);
            __builder.AddComponentParameter(170, "Placeholder", L10n["AppPassword"]);
            // Password input type masks the typed characters. The placeholder shows the localized
            // "AppPassword" text rather than a value.
            __builder.AddComponentParameter(171, "InputType", "password");
            __builder.CloseComponent();
            __builder.AddMarkupContent(172, "\r\n                ");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(173);
            __builder.AddComponentParameter(174, "Key", "SenderEmailHost");
            __builder.AddComponentParameter(175, "Label", L10n["SmtpServer"]);
            // The host string is only placeholder text shown in an empty field. It is not a stored
            // default.
            __builder.AddComponentParameter(176, "Placeholder", "smtp.gmail.com");
            __builder.CloseComponent();
            __builder.AddMarkupContent(177, "\r\n                ");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(178);
            __builder.AddComponentParameter(179, "Key", "SenderEmailPort");
            __builder.AddComponentParameter(180, "Label", L10n["Port"]);
            // "587" is likewise only a placeholder. The field is narrow and asks for a numeric
            // keypad, but nothing here converts or range-checks the port.
            __builder.AddComponentParameter(181, "Placeholder", "587");
            __builder.AddComponentParameter(182, "InputWidth", "narrow");
            __builder.AddComponentParameter(183, "InputMode", "numeric");
            __builder.CloseComponent();
            }
            // The divider and the test-mail controls below render for every provider whenever
            // email is enabled.
            __builder.AddMarkupContent(184, "<div class=\"inner-divider\"></div>\r\n\r\n            ");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(185);
            // The test recipient address is a separate setting key, so a test mail does not go to
            // the sender address unless the user enters it here.
            __builder.AddComponentParameter(186, "Key", "EmailTestAddress");
            __builder.AddComponentParameter(187, "Label", L10n["TestMail"]);
            __builder.AddComponentParameter(188, "Placeholder", L10n["TestEmailAddressPlaceholder"]);
            __builder.AddComponentParameter(189, "InputType", "email");
            __builder.CloseComponent();
            __builder.AddMarkupContent(190, "\r\n            ");
            __builder.OpenElement(191, "div");
            __builder.AddAttribute(192, "class", "form-group");
            __builder.AddAttribute(193, "style", "margin-top: -8px;");
            __builder.OpenElement(194, "div");
            __builder.AddAttribute(195, "class", "test-email-row");
            __builder.OpenElement(196, "button");
            __builder.AddAttribute(197, "class", "btn-test");
            // Disabling during IsSendingTest keeps a second test send from starting while the
            // first is still awaited.
            __builder.AddAttribute(198, "disabled", ViewModel.IsSendingTest);
            // The callback awaits SendTestEmailAsync, and this component re-renders when it
            // finishes, which updates the spinner, badge and message below.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(199, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ViewModel.SendTestEmailAsync));
            if (ViewModel.IsSendingTest)
            {
                // The inline spinner animates only if the page's styles define keyframes named
                // testSpin. The label that follows stays visible next to it.
                __builder.AddMarkupContent(200, "<span class=\"btn-test-spinner\" style=\"width:16px; height:16px; border:2px solid rgba(255,255,255,0.3); border-top-color:#fff; border-radius:50%; animation: testSpin 0.7s linear infinite;\"></span>");
            }
            __builder.OpenElement(201, "span");
            __builder.AddAttribute(202, "class", "btn-test-label");
            __builder.AddContent(203, L10n["SendTestMail"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // The success badge and the message are independent checks, so both can show at once,
            // or neither.
            if (ViewModel.TestSuccess)
            {
                __builder.OpenElement(204, "span");
                __builder.AddAttribute(205, "class", "test-success-badge");
                __builder.AddContent(206, L10n["Success"]);
                __builder.CloseElement();
            }
            // TestMessage is treated as a localization key, not as display text. It is looked up
            // through L10n, so the view model must set a key that the localizer knows, and null or
            // empty hides the span.
            if (!string.IsNullOrEmpty(ViewModel.TestMessage))
            {
                __builder.OpenElement(207, "span");
                __builder.AddAttribute(208, "class", "test-success-message");
                __builder.AddContent(209, L10n[ViewModel.TestMessage]);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The attachment toggle section sits inside the EmailEnabled branch. It follows the
            // same checkbox pattern as the enable switch, bound to SendAsAttachment.
            __builder.OpenElement(210, "div");
            __builder.AddAttribute(211, "class", "settings-section");
            __builder.OpenElement(212, "div");
            __builder.AddAttribute(213, "class", "settings-label");
            __builder.OpenElement(214, "div");
            __builder.AddAttribute(215, "class", "settings-label-title");
            __builder.AddContent(216, L10n["EmailSendAsAttachment"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(217, "\r\n            ");
            __builder.OpenElement(218, "div");
            __builder.AddAttribute(219, "class", "settings-label-desc");
            __builder.AddContent(220, L10n["EmailSendAsAttachmentDesc"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(221, "\r\n        ");
            __builder.OpenElement(222, "div");
            __builder.AddAttribute(223, "class", "settings-cards");
            __builder.OpenElement(224, "div");
            __builder.AddAttribute(225, "class", "toggle-row");
            __builder.OpenElement(226, "label");
            __builder.AddAttribute(227, "class", "toggle-switch");
            __builder.OpenElement(228, "input");
            __builder.AddAttribute(229, "type", "checkbox");
            __builder.AddAttribute(230, "checked", ViewModel.SendAsAttachment);
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(231, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, delegate(Microsoft.AspNetCore.Components.ChangeEventArgs e)
            {
                // Writes the new checkbox state back, relying on the change event to carry a
                // boolean just as the enable toggle does.
                ViewModel.SendAsAttachment = (bool)e.Value!;
            }));
            __builder.CloseElement();
            __builder.AddMarkupContent(232, "\r\n                    <span class=\"toggle-slider\"></span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(233, "\r\n                ");
            __builder.OpenElement(234, "span");
            __builder.AddAttribute(235, "class", "toggle-text");
            // Reads the same flag as the checked attribute, so the On or Off text always matches
            // the switch after a re-render.
            __builder.AddContent(236, ViewModel.SendAsAttachment ? L10n["On"] : L10n["Off"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(237, "div");
            __builder.AddAttribute(238, "class", "settings-section");
            __builder.OpenElement(239, "div");
            __builder.AddAttribute(240, "class", "settings-label");
            __builder.OpenElement(241, "div");
            __builder.AddAttribute(242, "class", "settings-label-title");
            __builder.AddContent(243, L10n["EmailTemplate"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(244, "\r\n            ");
            __builder.OpenElement(245, "div");
            __builder.AddAttribute(246, "class", "settings-label-desc");
            __builder.AddContent(247, L10n["EmailTemplateDesc"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(248, "\r\n        ");
            __builder.OpenElement(249, "div");
            __builder.AddAttribute(250, "class", "settings-cards");
            // The rich text editor gets the body and the subject as value/changed pairs. Edits
            // come back through OnEmailBodyChanged and OnEmailSubjectChanged, which write to the
            // view model. The next render then passes those values back down.
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.RichTextEditor>(251);
            __builder.AddComponentParameter(252, "Value", ViewModel.EmailBody);
            __builder.AddComponentParameter(253, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnEmailBodyChanged));
            __builder.AddComponentParameter(254, "SubjectValue", ViewModel.EmailSubject);
            __builder.AddComponentParameter(255, "SubjectValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnEmailSubjectChanged));
            __builder.AddComponentParameter(256, "SubjectPlaceholder", L10n["SubjectLine"]);
            // Rows sets the editor's visible height at eight rows.
            __builder.AddComponentParameter(257, "Rows", 8);
            __builder.CloseComponent();
            __builder.AddMarkupContent(258, "\r\n            ");
            __builder.OpenElement(259, "div");
            __builder.AddAttribute(260, "class", "usable-variables");
            __builder.AddContent(261, L10n["UsableVariables"]);
            __builder.AddContent(262, ": ");
            // The variable names are rendered as literal code text for the user to copy into the
            // template. This component does not substitute them.
            __builder.AddMarkupContent(263, "<code>{{media}}</code> ");
            __builder.AddMarkupContent(264, "<code>{{cloud_link}}</code> ");
            __builder.AddMarkupContent(265, "<code>{{media_url}}</code>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Subscribes before LoadSettings, so any PropertyChanged raised while or after the settings
    /// load reaches OnViewModelChanged and triggers a re-render.
    /// </summary>
    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        // Loads the stored settings into the view model. BuildRenderTree reads the resulting
        // property values on the first render and on every later one.
        ViewModel.LoadSettings();
    }

    /// <summary>
    /// The event handler signature must return void, hence async void. InvokeAsync moves
    /// StateHasChanged onto the renderer's dispatcher, because the view model may raise
    /// PropertyChanged from another thread.
    /// </summary>
    private async void OnViewModelChanged(System.Object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Re-renders after a culture switch so every L10n lookup in BuildRenderTree picks up the new
    /// language. It marshals the call through InvokeAsync like the view model handler.
    /// </summary>
    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Receives the subject from the rich text editor's SubjectValueChanged callback and stores it
    /// on the view model as is.
    /// </summary>
    private void OnEmailSubjectChanged(System.String subject)
    {
        ViewModel.EmailSubject = subject;
    }

    /// <summary>
    /// Receives the editor body as an HTML string and stores it unchanged in EmailBody.
    /// </summary>
    private void OnEmailBodyChanged(System.String html)
    {
        ViewModel.EmailBody = html;
    }

    /// <summary>
    /// Removes both subscriptions. If the view model or localizer outlives this component, their
    /// events would otherwise keep it reachable and keep calling StateHasChanged after it leaves
    /// the page.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
