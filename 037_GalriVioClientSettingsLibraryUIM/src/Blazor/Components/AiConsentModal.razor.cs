/*
 * Shows a full-screen consent dialog for the AI feature, with localized texts and accept and
 * decline buttons, while AiConsentService.IsVisible is true. The component subscribes to the
 * service's StateChanged and to culture changes at initialization, then calls Evaluate after its
 * first render; the service decides visibility and signals back, and the component re-renders
 * through InvokeAsync. Accept and decline are passed directly to the service, and the policy link
 * notifies the service before opening the page. Dispose removes both subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// AI Photo Booth'a özel ilk açılış modalı: rızadan önce hangi verinin gönderildiğini,
/// kimlerin gördüğünü, nasıl kullanıldığını ve misafirler için ne anlama geldiğini yazar.
/// Görünürlüğü <see cref="AiConsentService"/> belirler.
/// </summary>
public class AiConsentModal : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private AiConsentService Consent { get; set; } = default!;

    /// <summary>
    /// Address of the privacy policy page that OpenPrivacyPolicyAsync opens.
    /// </summary>
    private const string PrivacyPolicyUrl = "https://galrivio.com/ai-photo-booth-pro-privacy-policy";

    /// <summary>
    /// The overlay is fixed across the viewport with a high z-index so it covers the app. The card
    /// is limited to 86% of the viewport height, and only the body scrolls, which keeps the accept
    /// and decline buttons in view.
    /// </summary>
    private const string Styles = """
        <style>
                .aic-overlay {
                    position: fixed; inset: 0; z-index: 100200;
                    background: rgba(15, 23, 42, 0.72);
                    display: flex; align-items: center; justify-content: center;
                    padding: 24px;
                }
                .aic-card {
                    background: #fff; border-radius: 16px;
                    width: 100%; max-width: 560px; max-height: 86vh;
                    display: flex; flex-direction: column;
                    box-shadow: 0 20px 60px rgba(0, 0, 0, 0.3);
                }
                .aic-head { padding: 24px 26px 12px; }
                .aic-icon {
                    width: 44px; height: 44px; border-radius: 12px; margin-bottom: 14px;
                    background: var(--brand-primary-50); color: var(--brand-primary-500);
                    display: flex; align-items: center; justify-content: center;
                }
                .aic-icon svg { width: 22px; height: 22px; }
                .aic-title { font-size: 19px; font-weight: 700; color: var(--neutral-900, #111827); }
                .aic-body { padding: 4px 26px 8px; overflow-y: auto; }
                .aic-intro { font-size: 14px; line-height: 1.55; color: var(--neutral-600, #4B5563); margin: 0 0 16px; }
                .aic-row { display: flex; gap: 10px; margin-bottom: 14px; }
                .aic-dot {
                    flex: 0 0 6px; width: 6px; height: 6px; border-radius: 50%; margin-top: 7px;
                    background: var(--brand-primary-500);
                }
                .aic-row-text { font-size: 13.5px; line-height: 1.55; color: var(--neutral-600, #4B5563); }
                .aic-row-title { font-weight: 700; color: var(--neutral-900, #111827); display: block; margin-bottom: 2px; }
                .aic-policy {
                    background: none; border: none; padding: 0; cursor: pointer;
                    font-size: 13.5px; color: var(--brand-primary-500);
                    text-decoration: underline; touch-action: manipulation;
                }
                .aic-foot {
                    padding: 14px 26px 20px; border-top: 1px solid var(--neutral-100, #F3F4F6);
                    display: flex; flex-direction: column; gap: 10px;
                }
                .aic-btn {
                    border-radius: 10px; padding: 12px 18px; font-size: 14.5px; font-weight: 600;
                    cursor: pointer; touch-action: manipulation; width: 100%;
                    transition: background 150ms ease, color 150ms ease, border-color 150ms ease;
                }
                .aic-btn-accept { background: var(--brand-primary-500); color: #fff; border: 1px solid var(--brand-primary-500); }
                .aic-btn-accept:hover { background: var(--brand-primary-600); }
                .aic-btn-decline {
                    background: #fff; color: var(--neutral-600, #4B5563);
                    border: 1px solid var(--neutral-200, #E5E7EB);
                }
                .aic-btn-decline:hover { background: var(--neutral-50, #F9FAFB); }
                .aic-decline-note { font-size: 12px; color: var(--neutral-400, #9CA3AF); text-align: center; margin: 0; }
            </style>
        """;

    /// <summary>
    /// Shield icon together with its rounded wrapper, inserted as raw markup in the header.
    /// </summary>
    private const string ShieldIcon =
        "<div class=\"aic-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
        "<path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\"></path></svg></div>";

    /// <summary>
    /// Bullet marker reused at the start of each of the four explanation rows.
    /// </summary>
    private const string Dot = "<span class=\"aic-dot\"></span>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While the service says hidden, nothing is rendered at all, not even the style block.
        if (!Consent.IsVisible) return;

        builder.AddMarkupContent(0, Styles);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "aic-overlay");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "aic-card");

        // Başlık
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "aic-head");
        builder.AddMarkupContent(7, ShieldIcon);
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "aic-title");
        builder.AddContent(10, L10n["AiConsentTitle"]);
        builder.CloseElement();
        builder.CloseElement();

        // Gövde: giriş + dört madde + gizlilik politikası bağlantısı
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "aic-body");

        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "aic-intro");
        // The localized intro is a format string whose {0} receives the service's product name.
        builder.AddContent(16, string.Format(L10n["AiConsentIntro"], Consent.ProductName));
        builder.CloseElement();

        // Four rows follow with the same shape, a bold title span followed by body text; only the
        // localization keys differ.
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "aic-row");
        builder.AddMarkupContent(20, Dot);
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "aic-row-text");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "aic-row-title");
        builder.AddContent(25, L10n["AiConsentWhatTitle"]);
        builder.CloseElement();
        builder.AddContent(27, L10n["AiConsentWhatBody"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "aic-row");
        builder.AddMarkupContent(31, Dot);
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "aic-row-text");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "aic-row-title");
        builder.AddContent(36, L10n["AiConsentWhoTitle"]);
        builder.CloseElement();
        builder.AddContent(38, L10n["AiConsentWhoBody"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "aic-row");
        builder.AddMarkupContent(42, Dot);
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "aic-row-text");
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "class", "aic-row-title");
        builder.AddContent(47, L10n["AiConsentUseTitle"]);
        builder.CloseElement();
        builder.AddContent(49, L10n["AiConsentUseBody"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "aic-row");
        builder.AddMarkupContent(53, Dot);
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "aic-row-text");
        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "aic-row-title");
        builder.AddContent(58, L10n["AiConsentGuestTitle"]);
        builder.CloseElement();
        builder.AddContent(60, L10n["AiConsentGuestBody"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "type", "button");
        builder.AddAttribute(64, "class", "aic-policy");
        // A button styled as an underlined link, so it takes taps like the other controls and
        // calls OpenPrivacyPolicyAsync.
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPrivacyPolicyAsync));
        builder.AddContent(66, L10n["AiConsentPrivacyPolicyLink"]);
        builder.CloseElement();

        builder.CloseElement();

        // Alt kısım: kabul / ret
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "aic-foot");

        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "type", "button");
        builder.AddAttribute(72, "class", "aic-btn aic-btn-accept");
        // The service's Accept is wired directly; any visibility change comes back through
        // StateChanged.
        builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Consent.Accept));
        builder.AddContent(74, L10n["AiConsentAccept"]);
        builder.CloseElement();

        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "type", "button");
        builder.AddAttribute(78, "class", "aic-btn aic-btn-decline");
        // Decline is also handled by the service; the note below the buttons shows its localized
        // text.
        builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Consent.Decline));
        builder.AddContent(80, L10n["AiConsentDecline"]);
        builder.CloseElement();

        builder.OpenElement(82, "p");
        builder.AddAttribute(83, "class", "aic-decline-note");
        builder.AddContent(84, L10n["AiConsentDeclineNote"]);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Subscribing here, before the first render, ensures that the StateChanged raised by the
        // Evaluate call in OnAfterRender reaches this component.
        Consent.StateChanged += OnConsentStateChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // İlk çizimden sonra rıza durumu değerlendirilir.
        if (firstRender)
        {
            // Evaluation runs once, after the first render; until the service changes visibility
            // the component shows whatever IsVisible returned at that render.
            Consent.Evaluate();
        }
    }

    /// <summary>
    /// Either event may be raised off the renderer's thread, so StateHasChanged is dispatched
    /// through InvokeAsync and the returned task is not awaited.
    /// </summary>
    private void OnConsentStateChanged() => InvokeAsync(StateHasChanged);
    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// The service is told first, before any await, so it learns of the click even if opening the
    /// page fails. iOS and Mac Catalyst show the page in an in-app web view; other platforms hand
    /// the address to the system launcher. Any exception is dropped so the dialog stays usable.
    /// </summary>
    private async Task OpenPrivacyPolicyAsync()
    {
        Consent.NotifyPolicyOpened();
        try
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                await InAppWebViewPage.ShowAsync(PrivacyPolicyUrl, "GalriVio");
            }
            else
            {
                await Launcher.OpenAsync(PrivacyPolicyUrl);
            }
        }
        catch { }
    }

    /// <summary>
    /// Removes both subscriptions so the service and the localizer stop calling into this component
    /// once it is removed.
    /// </summary>
    public void Dispose()
    {
        Consent.StateChanged -= OnConsentStateChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
