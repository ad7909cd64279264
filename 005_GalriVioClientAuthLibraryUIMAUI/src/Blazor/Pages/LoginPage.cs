/*
 * Renders the sign-in screen from LoginViewModel properties and forwards every click and keystroke
 * to that view model. OnInitialized subscribes to PropertyChanged and starts the view model's
 * startup without awaiting it. Each notification queues a full re-render through the dispatcher,
 * and BuildRenderTree rebuilds the whole tree from current values. ActiveView chooses the section:
 * the sign-in buttons, the e-mail entry or the code entry. Banners, the general error, social
 * proof, the footer, the purchase overlay and the dialog host are drawn around that section. The
 * JS runtime is attached to telemetry after the first render, and Dispose detaches it,
 * unsubscribes and disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AuthLibrary.UI.MAUI.Localization;
using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Pages
{
    /// <summary>
    /// Giriş ekranı: OAuth ile giriş, e-posta kodu (OTP) ile giriş, dil seçimi ve yasal bağlantılar.
    /// Tüm durum <see cref="LoginViewModel"/>'de; sayfa yalnızca onu çizer ve olaylarını ona iletir.
    /// </summary>
    public class LoginPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Same names, same order as the switch in LoginViewModel.SetLanguage.
        /// </summary>
        private static readonly string[] Languages =
        [
            "English (US)", "Deutsch", "Español", "Français", "Italiano", "Português",
            "Română", "Türkçe", "Polski", "Русский", "Čeština"
        ];

        /// <summary>
        /// Dispose disposes this instance, so the page ends its lifetime; nothing that outlives the
        /// page should keep using it.
        /// </summary>
        [Inject]
        private LoginViewModel ViewModel { get; set; } = null!;

        /// <summary>
        /// Read through Value on every render in BuildSocialProof, where Show decides whether the
        /// block appears at all.
        /// </summary>
        [Inject]
        private IOptions<LoginSocialProofOptions> SocialProof { get; set; } = null!;

        [Inject]
        private IAppTelemetry Telemetry { get; set; } = null!;

        [Inject]
        private IJSRuntime JS { get; set; } = null!;

        /// <summary>
        /// Looks the key up in the "Auth" resource set on every call. A re-render after a language
        /// change therefore shows the new strings. Callers pass nameof(AuthResource.X), so the key
        /// is the resource property's name.
        /// </summary>
        private static string T(string key) => LocalizationService.GetValue(key, "Auth");

        protected override void OnInitialized()
        {
            // Every view-model change, from any thread, re-renders through the dispatcher.
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            // InitializeAsync stays pending until the startup flow ends, so it is not awaited:
            // the page renders (with the sign-in button disabled) while it waits.
            _ = ViewModel.InitializeAsync();
        }

        /// <summary>
        /// The check attaches the runtime once per page instance; Dispose detaches the same
        /// instance.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Telemetry sends its bridge calls through this page's runtime once it is attached.
            if (firstRender)
                Telemetry.AttachJsRuntime(JS);
        }

        /// <summary>
        /// The task is discarded. InvokeAsync runs StateHasChanged on the renderer's dispatcher, so
        /// notifications raised on other threads still render on the right one.
        /// </summary>
        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
            => _ = InvokeAsync(StateHasChanged);

        /// <summary>
        /// Unsubscribing first means that any PropertyChanged raised while the view model is
        /// disposed no longer queues a render of this page.
        /// </summary>
        public void Dispose()
        {
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            Telemetry.DetachJsRuntime(JS);
            ViewModel.Dispose();
        }

        /// <summary>
        /// Brand colours as CSS variables on the page root; an empty value adds nothing, so the
        /// stylesheet defaults apply.
        /// </summary>
        private string BrandingStyle
        {
            // Builds a semicolon-separated declaration list. For example, BrandedButtonBg
            // "#112233" with the other two empty gives "--branded-btn-bg:#112233;". If all three
            // are empty the result is an empty string, and the var() fallbacks in AuthStyles
            // apply.
            get
            {
                var sb = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(ViewModel.BrandedButtonBg))
                    sb.Append("--branded-btn-bg:").Append(ViewModel.BrandedButtonBg).Append(';');
                if (!string.IsNullOrEmpty(ViewModel.BrandedButtonText))
                    sb.Append("--branded-btn-text:").Append(ViewModel.BrandedButtonText).Append(';');
                if (!string.IsNullOrEmpty(ViewModel.BrandedPrimaryText))
                    sb.Append("--branded-primary-text:").Append(ViewModel.BrandedPrimaryText).Append(';');
                return sb.ToString();
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per call site, so the diff can match elements from one render
        /// to the next. The styles component is emitted first, ahead of the page markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Styles.AuthStyles>(0);
            __builder.CloseComponent();

            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "auth-page");
            // Custom properties set inline on the root are inherited by every element below, which
            // is how the branded colours reach the buttons and links.
            __builder.AddAttribute(3, "style", BrandingStyle);

            BuildLanguagePicker(__builder);

            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "auth-card");

            // Logo and brand name
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "auth-logo");
            __builder.OpenElement(14, "img");
            __builder.AddAttribute(15, "src", ViewModel.LogoSrcExpanded);
            // A null app name gives an empty alt, so the attribute is still present.
            __builder.AddAttribute(16, "alt", ViewModel.DisplayAppName ?? string.Empty);
            __builder.CloseElement();
            __builder.CloseElement();
            // The name row appears only when the name has non-whitespace text.
            if (!string.IsNullOrWhiteSpace(ViewModel.DisplayAppName))
            {
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "auth-app-name");
                __builder.AddContent(19, ViewModel.DisplayAppName);
                __builder.CloseElement();
            }

            // Connection banner: no internet, or the startup flow still running.
            if (!ViewModel.InternetConnected)
            {
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "auth-banner");
                __builder.AddContent(22, T(nameof(AuthResource.WaitingForInternet)));
                __builder.CloseElement();
            }
            else if (!ViewModel.AppReady && !ViewModel.IsLoading)
            {
                // This banner needs a connection, an app that is not ready and no sign-in running.
                // During a pending sign-in the progress row takes its place, so at most one banner
                // shows.
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "auth-banner");
                __builder.AddContent(25, T(nameof(AuthResource.CheckingAccount)));
                __builder.CloseElement();
            }

            // Any value other than "otp-email" or "otp-verify", including "login", falls to the
            // sign-in view.
            switch (ViewModel.ActiveView)
            {
                case "otp-email":
                    BuildOtpEmailView(__builder);
                    break;
                case "otp-verify":
                    BuildOtpVerifyView(__builder);
                    break;
                default:
                    BuildLoginView(__builder);
                    break;
            }

            // Drawn below whichever section is active, so the message stays visible across view
            // switches for as long as GeneralError is non-empty.
            if (!string.IsNullOrEmpty(ViewModel.GeneralError))
            {
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "auth-error");
                __builder.AddContent(32, ViewModel.GeneralError);
                __builder.CloseElement();
            }

            BuildSocialProof(__builder);
            BuildFooter(__builder);

            __builder.CloseElement(); // auth-card

            // Purchase completing: covers the page until the paywall flow ends.
            if (ViewModel.IsProcessingPurchase)
            {
                // Emitted after the card but inside the page root; its fixed position and z-index
                // 50 cover the card while a purchase is processing.
                __builder.OpenElement(40, "div");
                __builder.AddAttribute(41, "class", "auth-overlay");
                __builder.AddMarkupContent(42, "<div class=\"auth-spinner\"></div>");
                __builder.OpenElement(43, "div");
                __builder.AddContent(44, T(nameof(AuthResource.CompletingPurchase)));
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The dialog host is added after the page root closes. Its own overlay, at z-index
            // 10001, lies above the purchase overlay.
            __builder.CloseElement(); // auth-page

            // Dialogs opened while the sign-in screen is shown (the paywall notices).
            __builder.OpenComponent<GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Components.UserDialogHost>(45);
            __builder.CloseComponent();
        }

        /// <summary>
        /// The toggle always shows SelectedLanguage. When the dropdown is open, a backdrop and then
        /// the menu are emitted. With the stylesheet's z-index -1, the backdrop lies under the
        /// menu, so a click outside the menu closes the dropdown.
        /// </summary>
        private void BuildLanguagePicker(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(100, "div");
            __builder.AddAttribute(101, "class", "auth-lang");
            __builder.OpenElement(102, "button");
            __builder.AddAttribute(103, "type", "button");
            __builder.AddAttribute(104, "class", "auth-lang-toggle");
            __builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ToggleLangDropdown));
            __builder.AddContent(106, ViewModel.SelectedLanguage);
            __builder.CloseElement();
            if (ViewModel.IsLangDropdownOpen)
            {
                __builder.OpenElement(113, "div");
                __builder.AddAttribute(114, "class", "auth-lang-backdrop");
                __builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseLangDropdown));
                __builder.CloseElement();
                __builder.OpenElement(107, "ul");
                __builder.AddAttribute(108, "class", "auth-lang-menu");
                foreach (var lang in Languages)
                {
                    __builder.OpenElement(109, "li");
                    // Keys each item by language name, so the diff matches items by name rather
                    // than by position; keys must be unique, and the names in Languages are.
                    __builder.SetKey(lang);
                    // A null class value omits the attribute, so only the item equal to
                    // SelectedLanguage gets "selected".
                    __builder.AddAttribute(110, "class", lang == ViewModel.SelectedLanguage ? "selected" : null);
                    // Each foreach iteration has its own lang variable, so each item's lambda
                    // passes its own entry. For example, the eighth item passes "Türkçe".
                    __builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SetLanguage(lang)));
                    __builder.AddContent(112, lang);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        /// <summary>
        /// Draws either the pending sign-in state or the idle buttons, never both: the IsLoading
        /// branch returns before any button is added.
        /// </summary>
        private void BuildLoginView(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(200, "h1");
            __builder.AddAttribute(201, "class", "auth-title");
            __builder.AddContent(202, T(nameof(AuthResource.LoginWelcomeBack)));
            __builder.CloseElement();
            __builder.OpenElement(203, "p");
            __builder.AddAttribute(204, "class", "auth-subtitle");
            __builder.AddContent(205, T(nameof(AuthResource.LoginPageSubtitle)));
            __builder.CloseElement();

            if (ViewModel.IsLoading)
            {
                // Browser sign-in pending: progress, cancel, and after the wait the recovery hint.
                __builder.OpenElement(210, "div");
                __builder.AddAttribute(211, "class", "auth-progress");
                __builder.AddMarkupContent(212, "<div class=\"auth-spinner\"></div>");
                __builder.OpenElement(213, "span");
                __builder.AddContent(214, ViewModel.LoadingMessage);
                __builder.CloseElement();
                __builder.CloseElement();

                // Try again and the e-mail code option appear only once the view model sets
                // ShowOAuthWaitHint; Cancel is offered for the whole time IsLoading is true.
                if (ViewModel.ShowOAuthWaitHint)
                {
                    __builder.OpenElement(215, "button");
                    __builder.AddAttribute(216, "type", "button");
                    __builder.AddAttribute(217, "class", "btn-primary");
                    __builder.AddAttribute(218, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.RetryOAuthLogin));
                    __builder.AddContent(219, T(nameof(AuthResource.TryAgain)));
                    __builder.CloseElement();
                    __builder.OpenElement(220, "button");
                    __builder.AddAttribute(221, "type", "button");
                    __builder.AddAttribute(222, "class", "btn-secondary");
                    __builder.AddAttribute(223, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.SwitchToEmailCodeLogin));
                    __builder.AddContent(224, T(nameof(AuthResource.LoginWithOtp)));
                    __builder.CloseElement();
                }

                __builder.OpenElement(225, "button");
                __builder.AddAttribute(226, "type", "button");
                __builder.AddAttribute(227, "class", "btn-link");
                __builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CancelOAuthLogin));
                __builder.AddContent(229, T(nameof(AuthResource.Cancel)));
                __builder.CloseElement();
                return;
            }

            __builder.OpenElement(230, "button");
            __builder.AddAttribute(231, "type", "button");
            __builder.AddAttribute(232, "class", "btn-primary");
            // Blazor writes a bool attribute only when it is true, so disabled appears while
            // CanLogin is false. Both sign-in routes use the same condition.
            __builder.AddAttribute(233, "disabled", !ViewModel.CanLogin);
            __builder.AddAttribute(234, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.LoginAsync));
            __builder.AddContent(235, T(nameof(AuthResource.LoginWithGalriVio)));
            __builder.CloseElement();

            __builder.OpenElement(236, "div");
            __builder.AddAttribute(237, "class", "auth-divider");
            __builder.OpenElement(238, "span");
            __builder.AddContent(239, T(nameof(AuthResource.Or)));
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(240, "button");
            __builder.AddAttribute(241, "type", "button");
            __builder.AddAttribute(242, "class", "btn-secondary");
            __builder.AddAttribute(243, "disabled", !ViewModel.CanLogin);
            __builder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ShowView("otp-email")));
            __builder.AddContent(245, T(nameof(AuthResource.LoginWithOtp)));
            __builder.CloseElement();
        }

        /// <summary>
        /// Email is bound by hand: the value comes from the view model, and oninput writes every
        /// keystroke back, with null becoming an empty string. Enter in the field calls
        /// SendOtpAsync, and any other key returns a completed task.
        /// </summary>
        private void BuildOtpEmailView(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(300, "h1");
            __builder.AddAttribute(301, "class", "auth-title");
            __builder.AddContent(302, T(nameof(AuthResource.OtpLoginTitle)));
            __builder.CloseElement();
            __builder.OpenElement(303, "p");
            __builder.AddAttribute(304, "class", "auth-subtitle");
            __builder.AddContent(305, T(nameof(AuthResource.OtpLoginDescription)));
            __builder.CloseElement();

            __builder.OpenElement(306, "label");
            __builder.AddAttribute(307, "class", "auth-label");
            __builder.AddContent(308, T(nameof(AuthResource.TextEmail)));
            __builder.CloseElement();
            __builder.OpenElement(309, "input");
            __builder.AddAttribute(310, "type", "email");
            // The invalid class is added whenever EmailError is non-empty, in step with the error
            // text rendered below the field.
            __builder.AddAttribute(311, "class", string.IsNullOrEmpty(ViewModel.EmailError) ? "auth-input" : "auth-input invalid");
            __builder.AddAttribute(312, "placeholder", T(nameof(AuthResource.PlaceholderEmailAddress)));
            __builder.AddAttribute(313, "value", ViewModel.Email);
            __builder.AddAttribute(314, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.Email = e.Value?.ToString() ?? string.Empty));
            __builder.AddAttribute(315, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => e.Key == "Enter" ? ViewModel.SendOtpAsync() : Task.CompletedTask));
            __builder.AddAttribute(316, "disabled", ViewModel.IsLoading);
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(ViewModel.EmailError))
            {
                __builder.OpenElement(317, "div");
                __builder.AddAttribute(318, "class", "auth-field-error");
                __builder.AddContent(319, ViewModel.EmailError);
                __builder.CloseElement();
            }

            __builder.OpenElement(320, "button");
            __builder.AddAttribute(321, "type", "button");
            __builder.AddAttribute(322, "class", "btn-primary");
            // Send is disabled while a request runs, while the resend cooldown runs, or while
            // there is no connection.
            __builder.AddAttribute(323, "disabled", ViewModel.IsLoading || ViewModel.IsResendDisabled || !ViewModel.InternetConnected);
            __builder.AddAttribute(324, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.SendOtpAsync));
            // The label picks the loading message first, then the countdown form, then the plain
            // text. For example, a running cooldown with ResendCountdownSeconds 30 shows the
            // SendOtpCode text followed by " (30)".
            __builder.AddContent(325, ViewModel.IsLoading
                ? ViewModel.LoadingMessage
                : ViewModel.IsResendDisabled
                    ? $"{T(nameof(AuthResource.SendOtpCode))} ({ViewModel.ResendCountdownSeconds})"
                    : T(nameof(AuthResource.SendOtpCode)));
            __builder.CloseElement();

            __builder.OpenElement(326, "button");
            __builder.AddAttribute(327, "type", "button");
            __builder.AddAttribute(328, "class", "btn-link");
            __builder.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ShowView("login")));
            __builder.AddContent(330, T(nameof(AuthResource.BtnBackSignIn)));
            __builder.CloseElement();
        }

        /// <summary>
        /// Uses the same hand-made binding as the e-mail view, here on LicenseCode, and Enter calls
        /// VerifyOtpAsync. IsCodeInputDisabled locks the field and the verify button even when
        /// nothing is loading.
        /// </summary>
        private void BuildOtpVerifyView(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(400, "h1");
            __builder.AddAttribute(401, "class", "auth-title");
            __builder.AddContent(402, T(nameof(AuthResource.VerifyOtpTitle)));
            __builder.CloseElement();
            __builder.OpenElement(403, "p");
            __builder.AddAttribute(404, "class", "auth-subtitle");
            __builder.AddContent(405, T(nameof(AuthResource.PleaseEnterVerificationCode)));
            __builder.OpenElement(406, "strong");
            // The leading space separates the address from the localized prompt that precedes it
            // in the same paragraph.
            __builder.AddContent(407, " " + ViewModel.Email);
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(408, "label");
            __builder.AddAttribute(409, "class", "auth-label");
            __builder.AddContent(410, T(nameof(AuthResource.OtpCodeLabel)));
            __builder.CloseElement();
            __builder.OpenElement(411, "input");
            __builder.AddAttribute(412, "type", "text");
            // numeric inputmode asks for a digit keyboard, and one-time-code lets the platform
            // offer a received code. The type stays text, so the raw string, leading zeros
            // included, is what oninput hands back.
            __builder.AddAttribute(413, "inputmode", "numeric");
            __builder.AddAttribute(414, "autocomplete", "one-time-code");
            __builder.AddAttribute(415, "class", string.IsNullOrEmpty(ViewModel.CodeError) ? "auth-input" : "auth-input invalid");
            __builder.AddAttribute(416, "value", ViewModel.LicenseCode);
            __builder.AddAttribute(417, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.LicenseCode = e.Value?.ToString() ?? string.Empty));
            __builder.AddAttribute(418, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => e.Key == "Enter" ? ViewModel.VerifyOtpAsync() : Task.CompletedTask));
            __builder.AddAttribute(419, "disabled", ViewModel.IsLoading || ViewModel.IsCodeInputDisabled);
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(ViewModel.CodeError))
            {
                __builder.OpenElement(420, "div");
                __builder.AddAttribute(421, "class", "auth-field-error");
                __builder.AddContent(422, ViewModel.CodeError);
                __builder.CloseElement();
            }

            __builder.OpenElement(423, "button");
            __builder.AddAttribute(424, "type", "button");
            __builder.AddAttribute(425, "class", "btn-primary");
            __builder.AddAttribute(426, "disabled", ViewModel.IsLoading || ViewModel.IsCodeInputDisabled || !ViewModel.InternetConnected);
            __builder.AddAttribute(427, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.VerifyOtpAsync));
            __builder.AddContent(428, ViewModel.IsLoading ? ViewModel.LoadingMessage : T(nameof(AuthResource.VerifyAndSignIn)));
            __builder.CloseElement();

            __builder.OpenElement(429, "div");
            __builder.AddAttribute(430, "class", "auth-row");
            __builder.OpenElement(431, "button");
            __builder.AddAttribute(432, "type", "button");
            __builder.AddAttribute(433, "class", "btn-link");
            // Resend is disabled during the cooldown and while loading, but not while offline; its
            // label carries the remaining seconds the same way the send button does.
            __builder.AddAttribute(434, "disabled", ViewModel.IsResendDisabled || ViewModel.IsLoading);
            __builder.AddAttribute(435, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ResendOtpAsync));
            __builder.AddContent(436, ViewModel.IsResendDisabled
                ? $"{T(nameof(AuthResource.ResendOtpCode))} ({ViewModel.ResendCountdownSeconds})"
                : T(nameof(AuthResource.ResendOtpCode)));
            __builder.CloseElement();
            __builder.OpenElement(437, "button");
            __builder.AddAttribute(438, "type", "button");
            __builder.AddAttribute(439, "class", "btn-link");
            // Returns to the e-mail view, where the same Email property fills the input, so the
            // entered address is still there.
            __builder.AddAttribute(440, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ShowView("otp-email")));
            __builder.AddContent(441, T(nameof(AuthResource.ChangeEmail)));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        private void BuildSocialProof(RenderTreeBuilder __builder)
        {
            var proof = SocialProof.Value;
            if (!proof.Show)
                return;

            __builder.OpenElement(500, "div");
            __builder.AddAttribute(501, "class", "auth-social-proof");
            __builder.OpenElement(502, "div");
            __builder.AddAttribute(503, "class", "auth-rating");
            __builder.OpenElement(504, "span");
            __builder.AddAttribute(505, "class", "auth-rating-value");
            __builder.AddContent(506, "★ " + proof.Rating);
            __builder.CloseElement();
            __builder.OpenElement(507, "span");
            // ReviewCount is optional. With a value, N0 formats it with the current culture's
            // group separators, so 12345 gives "12,345" under en-US, and the label follows.
            // Without one, only the label appears.
            __builder.AddContent(508, proof.ReviewCount is int count
                ? $"{count:N0} {T(nameof(AuthResource.FromReviewCount))}"
                : T(nameof(AuthResource.FromReviewCount)));
            __builder.CloseElement();
            __builder.CloseElement();
            // The brands count is a string shown as given, with no formatting, and only when it
            // has non-whitespace text.
            if (!string.IsNullOrWhiteSpace(proof.BrandsCount))
            {
                __builder.OpenElement(509, "div");
                __builder.AddAttribute(510, "class", "auth-brands");
                __builder.OpenElement(511, "span");
                __builder.AddAttribute(512, "class", "auth-rating-value");
                __builder.AddContent(513, proof.BrandsCount);
                __builder.CloseElement();
                __builder.OpenElement(514, "span");
                __builder.AddContent(515, T(nameof(AuthResource.BrandsLabel)));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        private void BuildFooter(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(600, "div");
            __builder.AddAttribute(601, "class", "auth-footer");
            // The value passed as which, "privacy" or "terms", is what OnPolicyLinkClick receives,
            // so the view model can tell the two links apart.
            BuildPolicyLink(__builder, "privacy", LoginViewModel.PrivacyPolicyUrl, T(nameof(AuthResource.PrivacyPolicy)));
            __builder.AddMarkupContent(602, "<span class=\"auth-footer-sep\">·</span>");
            BuildPolicyLink(__builder, "terms", LoginViewModel.TermsUrl, T(nameof(AuthResource.TermsConditions)));
            __builder.CloseElement();

            // The version row is left out when AppVersionText is null or empty.
            string version = ViewModel.AppVersionText;
            if (!string.IsNullOrEmpty(version))
            {
                __builder.OpenElement(603, "div");
                __builder.AddAttribute(604, "class", "auth-version");
                __builder.AddContent(605, version);
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Where the view model opens policies in the app, the link only reports the click;
        /// elsewhere it opens the page in the browser as well.
        /// </summary>
        private void BuildPolicyLink(RenderTreeBuilder __builder, string which, string url, string text)
        {
            __builder.OpenElement(700, "a");
            __builder.AddAttribute(701, "class", "auth-link");
            // onclick is attached in both cases. Without href the anchor does not navigate, so the
            // view model alone handles the click.
            if (!ViewModel.OpensPolicyLinksInApp)
            {
                __builder.AddAttribute(702, "href", url);
                __builder.AddAttribute(703, "target", "_blank");
            }
            __builder.AddAttribute(704, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.OnPolicyLinkClick(which)));
            __builder.AddContent(705, text);
            __builder.CloseElement();
        }
    }
}
