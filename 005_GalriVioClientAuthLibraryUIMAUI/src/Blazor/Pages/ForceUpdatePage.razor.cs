/*
 * Shows a full-screen "update required" screen driven entirely by an injected view model: a shared
 * style component, a page style block, a logo, a message card, an optional current-versus-minimum
 * version panel, an update button and an optional error box. Each render reads the view model's
 * current values, so what appears depends on its state at that moment. The button runs
 * HandleUpdateAsync, which awaits the view model's update-opening operation and then re-renders so
 * changes to IsOpening and ErrorMessage show up. Branding values become CSS custom properties on
 * the root div, and the button styles read them with fallbacks.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.ViewModels;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Pages
{
    public class ForceUpdatePage : ComponentBase
    {
        /// <summary>
        /// Filled from dependency injection when the component is created, before any render; the
        /// null-forgiving initializer only silences the nullable warning.
        /// </summary>
        [Inject]
        private ForceUpdateViewModel ViewModel { get; set; } = null!;

        /// <summary>
        /// Sequence numbers are fixed per source position, not per element emitted, so Blazor's
        /// diffing matches frames across renders even when the conditional blocks below are
        /// skipped.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // The page styles reference --brand-surface-deepest and --brand-primary-400, which
            // this component does not set itself.
            __builder.OpenComponent<GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Styles.AuthStyles>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\r\n\r\n");
            // .btn-update reads var(--branded-btn-bg, …) and var(--branded-btn-text, #fff), so
            // when BrandingStyle leaves a variable out the gradient or white default applies.
            __builder.AddMarkupContent(2, "<style>\r\n    .force-update-page {\r\n        min-height: 100vh;\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: center;\r\n        justify-content: center;\r\n        padding: 32px 24px;\r\n        background: linear-gradient(180deg, var(--brand-surface-deepest) 0%, #1A1632 100%);\r\n        color: #fff;\r\n        font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;\r\n    }\r\n\r\n    .force-update-card {\r\n        max-width: 480px;\r\n        width: 100%;\r\n        background: rgba(255,255,255,0.06);\r\n        border: 1px solid rgba(255,255,255,0.1);\r\n        border-radius: 18px;\r\n        padding: 40px 32px;\r\n        text-align: center;\r\n        backdrop-filter: blur(20px);\r\n    }\r\n\r\n    .force-update-icon {\r\n        width: 72px;\r\n        height: 72px;\r\n        margin: 0 auto 20px;\r\n        border-radius: 50%;\r\n        background: rgba(255,180,60,0.12);\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        font-size: 36px;\r\n    }\r\n\r\n    .force-update-title {\r\n        font-size: 26px;\r\n        font-weight: 700;\r\n        margin: 0 0 12px 0;\r\n        color: #fff;\r\n    }\r\n\r\n    .force-update-subtitle {\r\n        font-size: 15px;\r\n        color: rgba(255,255,255,0.7);\r\n        line-height: 1.5;\r\n        margin: 0 0 28px 0;\r\n    }\r\n\r\n    .force-update-version-info {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 8px;\r\n        margin-bottom: 28px;\r\n        padding: 16px;\r\n        background: rgba(0,0,0,0.2);\r\n        border-radius: 10px;\r\n        font-size: 13px;\r\n        color: rgba(255,255,255,0.6);\r\n    }\r\n\r\n    .force-update-version-info .version-row {\r\n        display: flex;\r\n        justify-content: space-between;\r\n    }\r\n\r\n    .force-update-version-info .version-row .label { opacity: 0.7; }\r\n    .force-update-version-info .version-row .value { font-weight: 600; color: #fff; }\r\n\r\n    .btn-update {\r\n        width: 100%;\r\n        padding: 16px 24px;\r\n        border: none;\r\n        border-radius: 12px;\r\n        font-size: 16px;\r\n        font-weight: 600;\r\n        cursor: pointer;\r\n        background: var(--branded-btn-bg, linear-gradient(135deg, #6E5BFF 0%, var(--brand-primary-400) 100%));\r\n        color: var(--branded-btn-text, #fff);\r\n        transition: transform 150ms ease, box-shadow 150ms ease;\r\n        touch-action: manipulation;\r\n    }\r\n    .btn-update:hover { transform: translateY(-1px); box-shadow: 0 8px 24px rgba(110,91,255,0.35); }\r\n    .btn-update:disabled { opacity: 0.6; cursor: not-allowed; transform: none; }\r\n\r\n    .force-update-error {\r\n        margin-top: 14px;\r\n        padding: 12px;\r\n        border-radius: 8px;\r\n        background: rgba(255,80,80,0.12);\r\n        border: 1px solid rgba(255,80,80,0.3);\r\n        color: #ffb4b4;\r\n        font-size: 13px;\r\n    }\r\n\r\n    .force-update-logo {\r\n        margin-bottom: 24px;\r\n        opacity: 0.9;\r\n    }\r\n    .force-update-logo img { height: 40px; }\r\n</style>\r\n\r\n");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "force-update-page");
            // BrandingStyle can be an empty string, which leaves the root div with no inline
            // branding.
            __builder.AddAttribute(5, "style", BrandingStyle);
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "force-update-logo");
            __builder.OpenElement(8, "img");
            __builder.AddAttribute(9, "src", ViewModel.LogoSrc);
            // A name-only attribute is a boolean true attribute, so alt is present with no text.
            __builder.AddAttribute(10, "alt");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n\r\n    ");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "force-update-card");
            __builder.AddMarkupContent(14, "<div class=\"force-update-icon\">⬆</div>\r\n        ");
            __builder.AddMarkupContent(15, "<h1 class=\"force-update-title\">Update Required</h1>\r\n        ");
            __builder.AddMarkupContent(16, "<p class=\"force-update-subtitle\">\r\n            A newer version of this app is required to continue. Please update to keep using the service.\r\n        </p>");
            // The panel appears only when a minimum version is known; CurrentAppVersion is then
            // shown as is, and a null value renders as an empty cell.
            if (!string.IsNullOrEmpty(ViewModel.MinimumSupportedVersion)) {
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "force-update-version-info");
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "version-row");
                __builder.AddMarkupContent(21, "<span class=\"label\">Current version</span>\r\n                    ");
                __builder.OpenElement(22, "span");
                __builder.AddAttribute(23, "class", "value");
                __builder.AddContent(24, ViewModel.CurrentAppVersion);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\r\n                ");
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "version-row");
                __builder.AddMarkupContent(28, "<span class=\"label\">Required (minimum)</span>\r\n                    ");
                __builder.OpenElement(29, "span");
                __builder.AddAttribute(30, "class", "value");
                __builder.AddContent(31, ViewModel.MinimumSupportedVersion);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "class", "btn-update");
            // The callback is created with this component as receiver, so Blazor also re-renders
            // once the handler's task completes, and once in between if the handler yields before
            // finishing.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(34, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (System.Func<System.Threading.Tasks.Task>)(HandleUpdateAsync)));
            // Blazor omits a false boolean attribute, so the button is clickable unless IsOpening
            // is true at render time; the label below switches on the same flag.
            __builder.AddAttribute(35, "disabled", ViewModel.IsOpening);
            __builder.AddContent(36, ViewModel.IsOpening ? "Opening..." : "Update Now");
            __builder.CloseElement();
            // The error box is rendered only for a non-empty message, so clearing ErrorMessage in
            // the view model hides it on the next render.
            if (!string.IsNullOrEmpty(ViewModel.ErrorMessage)) {
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "force-update-error");
                __builder.AddContent(39, ViewModel.ErrorMessage);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Builds the inline style from the two optional branding values, each as name:value; only
        /// non-empty values are added. Example: BrandedButtonBg "#123456" and empty
        /// BrandedButtonText give "--branded-btn-bg:#123456;"; both empty give "".
        /// </summary>
        private string BrandingStyle {
            get {
                var sb = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(ViewModel.BrandedButtonBg))
                    sb.Append("--branded-btn-bg:").Append(ViewModel.BrandedButtonBg).Append(';');
                if (!string.IsNullOrEmpty(ViewModel.BrandedButtonText))
                    sb.Append("--branded-btn-text:").Append(ViewModel.BrandedButtonText).Append(';');
                return sb.ToString();
            }
        }

        /// <summary>
        /// Awaiting first means any failure from OpenUpdateAsync propagates before StateHasChanged;
        /// on success, the explicit re-render shows the view model's updated IsOpening and
        /// ErrorMessage.
        /// </summary>
        private async Task HandleUpdateAsync() {
            await ViewModel.OpenUpdateAsync();
            StateHasChanged();
        }
    }
}
