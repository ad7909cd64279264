/*
 * Shows a lock notice saying a feature is not in the user's plan. It takes one of two forms: a
 * settings-style strip with an upgrade button, or a dark centred booth card without a button.
 * IsLocked decides whether anything renders at all: Visible must be true, and if RequiredFeature
 * is set, the device license must lack that feature. Texts are resolved through
 * LocalizationService from Resource (or Settings), with per-instance key overrides. The button
 * logs telemetry and then calls OnUpgrade or opens the subscription paywall. User-info refresh and
 * culture change events re-render the banner, and Dispose removes both handlers.
 */
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

public class PlanLockedBanner : ComponentBase, System.IDisposable
{
    /// <summary>
    /// Injected as raw markup ahead of either variant, and only while locked, so no stylesheet is
    /// emitted when the banner renders nothing. Both variants' classes sit in this one block. The
    /// radius custom properties carry fallbacks so the layout holds outside the app shell.
    /// </summary>
    private const string BannerStyles =
        "<style>\n" +
        "        /* Kaynak: SettingsStyles \"Plan Locked Banner\" bloğuyla birebir; token'lar kabuk dışı\n" +
        "           kullanım için fallback'li (VariablesStyles: --radius-lg=12px, --radius-md=8px). */\n" +
        "        .plan-locked-banner {\n" +
        "          display: flex; align-items: center; gap: 14px;\n" +
        "          padding: 16px 20px;\n" +
        "          border-radius: var(--radius-lg, 12px);\n" +
        "          border: 1px solid var(--brand-primary-200);\n" +
        "          background: linear-gradient(135deg, var(--brand-primary-50), var(--brand-primary-100));\n" +
        "          transition: box-shadow 200ms ease, transform 200ms ease;\n" +
        "          touch-action: manipulation;\n" +
        "          /* Sekme kabugunun icinde tek basina durunca alt kenara yapisiyordu (Ayla 2026-11-09, Payments sekmesi). */\n" +
        "          margin-bottom: 24px;\n" +
        "        }\n" +
        "        .plan-locked-banner:hover { transform: translateY(-1px); box-shadow: 0 4px 14px rgba(124, 58, 237, 0.12); }\n" +
        "        .plan-locked-banner-icon {\n" +
        "          width: 40px; height: 40px;\n" +
        "          border-radius: var(--radius-md, 8px);\n" +
        "          display: flex; align-items: center; justify-content: center;\n" +
        "          flex-shrink: 0;\n" +
        "          background: linear-gradient(135deg, var(--brand-primary-200), var(--brand-primary-300));\n" +
        "        }\n" +
        "        .plan-locked-banner-icon svg { width: 20px; height: 20px; color: var(--brand-primary-700); }\n" +
        "        .plan-locked-banner-text { flex: 1; }\n" +
        "        .plan-locked-banner-title { font-size: 14px; font-weight: 600; color: var(--brand-primary-900); margin-bottom: 2px; }\n" +
        "        .plan-locked-banner-sub { font-size: 13px; line-height: 1.4; color: var(--brand-primary-800); opacity: 0.85; }\n" +
        "        .plan-locked-banner-btn {\n" +
        "          padding: 7px 16px;\n" +
        "          border-radius: var(--radius-md, 8px);\n" +
        "          font-size: 13px; font-weight: 600;\n" +
        "          cursor: pointer;\n" +
        "          transition: box-shadow 150ms ease, transform 150ms ease;\n" +
        "          white-space: nowrap; border: none; flex-shrink: 0;\n" +
        "          touch-action: manipulation;\n" +
        "          background: linear-gradient(135deg, var(--brand-primary-500), var(--brand-primary-700));\n" +
        "          color: #fff;\n" +
        "          box-shadow: 0 1px 3px rgba(124, 58, 237, 0.3);\n" +
        "        }\n" +
        "        .plan-locked-banner-btn:hover { box-shadow: 0 4px 10px rgba(124, 58, 237, 0.35); transform: translateY(-1px); }\n" +
        "\n" +
        "        /* Booth varyanti: koyu tam-ekran zeminde ortalanmis kart. Ayar seridi burada okunmaz.\n" +
        "           Kaynak: urunun booth ekranindaki inline kopyanin birebir karsiligi (kopya silindi).\n" +
        "           Bu yorum stil blogunun icinde oldugu icin DLL'e metin olarak girer: ozellik adi yazma (#967). */\n" +
        "        .plan-locked-card {\n" +
        "          display: flex; flex-direction: column; align-items: center; gap: 14px;\n" +
        "          max-width: 520px; margin: 0 auto; padding: 32px 36px;\n" +
        "          background: rgba(17, 24, 39, 0.55);\n" +
        "          border: 1px solid rgba(255, 255, 255, 0.18);\n" +
        "          border-radius: 20px;\n" +
        "          backdrop-filter: blur(10px);\n" +
        "          text-align: center;\n" +
        "        }\n" +
        "        .plan-locked-card-icon {\n" +
        "          width: 52px; height: 52px; border-radius: 50%;\n" +
        "          background: rgba(253, 176, 34, 0.15);\n" +
        "          display: flex; align-items: center; justify-content: center;\n" +
        "        }\n" +
        "        .plan-locked-card-icon svg { width: 26px; height: 26px; color: #FDB022; }\n" +
        "        .plan-locked-card-title { font-size: 22px; font-weight: 700; color: #fff; }\n" +
        "        .plan-locked-card-sub { font-size: 14px; color: rgba(255, 255, 255, 0.75); line-height: 1.5; }\n" +
        "        .plan-locked-card-btn {\n" +
        "          margin-top: 6px; padding: 12px 26px; border: none; border-radius: 12px;\n" +
        "          background: linear-gradient(135deg, var(--brand-primary-500), var(--brand-primary-400));\n" +
        "          color: #fff; font-size: 15px; font-weight: 600;\n" +
        "          cursor: pointer; touch-action: manipulation;\n" +
        "        }\n" +
        "    </style>";

    /// <summary>
    /// AuthService supplies refresh events, Telemetry records upgrade clicks, and PaywallService is
    /// the default upgrade action when no OnUpgrade is given.
    /// </summary>
    [Inject] private IAuthService AuthService { get; set; } = default!;
    [Inject] private IAppTelemetry Telemetry { get; set; } = default!;
    [Inject] private IPaywallService PaywallService { get; set; } = default!;
    // Cihaz-lisans kurali: istemci tarafindaki karar <see cref="IDeviceLicenseInfoManager"/>
    // uzerinden (Current.LicenseData).
    [Inject] private IDeviceLicenseInfoManager LicenseManager { get; set; } = default!;

    // Localization kaynagi - hangi LocalizationKeys'ten key cozulsun. Default "Settings".
    // Baska tab/cagri-yeri eklendiginde yalnizca o call-site `Resource="X"` parametresi
    // verir, banner subclass'lamasi gerekmez.
    [Parameter]
    public string Resource { get; set; }

    // Plan ozelligi gate'i — null => banner her zaman gorunur. Bildirilmisse
    // <see cref="LocalTokenInfoExtensions.HasPlanFeature"/> check'i ile erisim kontrol edilir.
    [Parameter]
    public string? RequiredFeature { get; set; }

    [Parameter]
    public string? PlanHintFeature { get; set; }

    // Title/Sub/Button keylerinin hangi locale dosyasindan cozulecegi. Bos string ise
    // default key'e dusulur.
    [Parameter]
    public string TitleKey { get; set; } = string.Empty;

    /// <summary>
    /// Overrides the default subtitle key; SubText fills a {0} placeholder with the current plan
    /// name when the text has one.
    /// </summary>
    [Parameter]
    public string SubKey { get; set; } = string.Empty;

    /// <summary>
    /// Empty falls back to the UpgradePlan key.
    /// </summary>
    [Parameter]
    public string ButtonKey { get; set; } = string.Empty;

    // Hedef plan tier'i — paywall'a oldugu gibi iletilir.
    [Parameter]
    public string? TargetPlan { get; set; }

    // Banner gosterim/gizleme flag'i. Caller dynamicly toggle edebilir.
    [Parameter]
    public bool Visible { get; set; } = true;

    /// <summary>
    /// Kullanici "UpgradePlan" butonuna basinca calistirilacak callback (opsiyonel).
    /// Verilmezse default olarak paywall acilir.
    /// </summary>
    [Parameter]
    public EventCallback OnUpgrade { get; set; }

    /// <summary>
    /// Telemetry context'i — banner ne gosteriliyor (ornek "webhook_banner_locked",
    /// "booth_manual_banner_locked"). Default generic.
    /// </summary>
    [Parameter]
    public string TelemetrySource { get; set; } = "plan_locked_banner";

    /// <summary>
    /// Banner stili. <see cref="PlanLockVariant.Card"/> = Ayarlar sekmelerindeki seritli kart;
    /// <see cref="PlanLockVariant.Booth"/> = koyu tam-ekran zeminde ortalanmis kart (booth ekrani).
    /// </summary>
    [Parameter]
    public PlanLockVariant Variant { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style block is added only when one of the two branches below will render content.
        if (IsLocked)
            builder.AddMarkupContent(0, BannerStyles);

        // The booth card has no button and returns early. Any Variant value other than Booth takes
        // the strip path below.
        if (IsLocked && Variant == PlanLockVariant.Booth)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "plan-locked-card");
            builder.AddMarkupContent(3, LockIconMarkup("plan-locked-card-icon"));
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "plan-locked-card-title");
            builder.AddContent(6, BoothTitleText);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n        ");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "plan-locked-card-sub");
            builder.AddContent(10, BoothSubText);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The strip path renders nothing when unlocked, matching the booth branch's condition.
        if (!IsLocked) return;

        // Sequence numbers continue from the booth branch's, so every element keeps a unique,
        // stable number across both branches for Blazor's diffing.
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "plan-locked-banner");
        builder.AddMarkupContent(13, LockIconMarkup("plan-locked-banner-icon"));
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "plan-locked-banner-text");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "plan-locked-banner-title");
        builder.AddContent(18, TitleText);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n            ");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "plan-locked-banner-sub");
        builder.AddContent(22, SubText);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n        ");
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "plan-locked-banner-btn");
        // Clicks run HandleUpgradeAsync with this component as the receiver, so the banner
        // re-renders after the handler completes.
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUpgradeAsync));
        builder.AddContent(27, ButtonText);
        builder.CloseElement();
        builder.CloseElement();
    }

    // Kilit ikonu (her iki varyantta ayni SVG, yalniz kapsayici sinifi farkli).
    private static string LockIconMarkup(string iconClass) =>
        "<div class=\"" + iconClass + "\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\"></rect>\n" +
        "                <path d=\"M7 11V7a5 5 0 0 1 10 0v4\"></path></svg></div>\n        ";

    /// <summary>
    /// Visible false hides the banner whatever the plan is. With a feature set, a missing manager,
    /// license or license data makes the null-conditional chain yield null, which is not true, so
    /// it counts as locked. Example: RequiredFeature "X" and LicenseData null give null != true, so
    /// the banner shows.
    /// </summary>
    private bool IsLocked
    {
        get
        {
            if (!Visible) return false;
            if (RequiredFeature == null) return true; // no gate; only Visible toggle controls
            return LicenseManager?.Current?.LicenseData?.HasPlanFeature(RequiredFeature) != true;
        }
    }

    /// <summary>
    /// Prefers the plan name from the license data. When that is null, it falls back to a localized
    /// trial label or a generic subscription label, chosen by IsTrialSubscription.
    /// </summary>
    private string CurrentPlanDisplayName
    {
        get
        {
            var info = LicenseManager?.Current?.LicenseData;
            return info.GetPlanDisplayName()
                ?? Resolve(info.IsTrialSubscription() ? "TrialSubscription" : "SubscriptionLabel");
        }
    }

    /// <summary>
    /// An empty TitleKey uses the FeatureNotInPlanTitle key.
    /// </summary>
    private string TitleText =>
        string.IsNullOrEmpty(TitleKey) ? Resolve("FeatureNotInPlanTitle") : Resolve(TitleKey);

    /// <summary>
    /// Returns the template unchanged instead of throwing during render when its placeholders do
    /// not fit the arguments. Example: a translation containing {1} given one argument comes back
    /// as written.
    /// </summary>
    private static string Format(string template, params object[] args)
    {
        try { return string.Format(template, args); }
        catch (System.FormatException) { return template; }
    }

    /// <summary>
    /// A custom SubKey is formatted only when its text contains {0}, so fixed sentences pass
    /// through untouched. The default key always goes through the guarded Format. Example: "Not in
    /// {0}" with plan name "Pro" becomes "Not in Pro".
    /// </summary>
    private string SubText
    {
        get
        {
            if (!string.IsNullOrEmpty(SubKey))
            {
                var v = Resolve(SubKey);
                // Custom key verilirse "{0}" placeholder beklenir; yeni call-site
                // {0} yerine sabit metin verirse placeholder yok, format atlanır.
                return v.Contains("{0}") ? string.Format(v, CurrentPlanDisplayName) : v;
            }

            return Format(Resolve("FeatureNotInPlanSub"), CurrentPlanDisplayName);
        }
    }

    // Booth varyanti — karanlik zeminde okunur varsayilan metin (locale key verilmezse).
    private string BoothTitleText =>
        string.IsNullOrEmpty(TitleKey) ? Resolve("BoothFeatureLockedTitle") : Resolve(TitleKey);

    /// <summary>
    /// With a SubKey, the booth card reuses SubText, plan-name substitution included. Without one,
    /// it shows the booth default text unformatted.
    /// </summary>
    private string BoothSubText =>
        string.IsNullOrEmpty(SubKey) ? Resolve("BoothFeatureLockedSub") : SubText;

    private string ButtonText =>
        string.IsNullOrEmpty(ButtonKey) ? Resolve("UpgradePlan") : Resolve(ButtonKey);

    private string? EffectiveTargetPlan => TargetPlan;

    /// <summary>
    /// The event name is built from TelemetrySource, so the default yields
    /// "plan_locked_banner_upgrade_clicked". It is logged before either upgrade action runs.
    /// </summary>
    private async Task HandleUpgradeAsync()
    {
        // Telemetry — upgrade-clicked event'i.
        Telemetry.Log($"{TelemetrySource}_upgrade_clicked", new (string, object)[]
        {
            ("current_plan", CurrentPlanDisplayName)
        });

        // Parent component's OnUpgrade callback verilmisse onu kullan
        if (OnUpgrade.HasDelegate)
        {
            // A supplied OnUpgrade replaces the paywall entirely.
            await OnUpgrade.InvokeAsync();
            return;
        }

        // The paywall task is discarded rather than awaited, so the click handler returns without
        // waiting for the paywall.
        _ = PaywallService.ShowSubscriptionPaywallAsync(EffectiveTargetPlan);
    }

    protected override void OnInitialized()
    {
        // Kullanici bilgisi yenilenince banner yeniden cizilir.
        AuthService.UserInfoRefreshed += OnUserInfoRefreshed;
        // Dil degisince Banner/Sub/Button text'lerini LocalizationService.GetValue ile yeniden handle
        // et; CultureChanged subscribe olmazsa banner eski dilden kalici kalir.
        LocalizationService.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// The event can be raised outside the renderer's context, so the re-render is scheduled
    /// through InvokeAsync; the returned task is discarded.
    /// </summary>
    private void OnUserInfoRefreshed() => _ = InvokeAsync(StateHasChanged);

    private void OnCultureChanged(object? sender, System.EventArgs e) => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removes both handlers so the services stop calling into this component after it is disposed.
    /// </summary>
    public void Dispose()
    {
        AuthService.UserInfoRefreshed -= OnUserInfoRefreshed;
        LocalizationService.CultureChanged -= OnCultureChanged;
    }

    // Resource override: caller per-instance kendi kapsaminda key cozar. Default null = "Settings"
    // kaynagi; verilirse o spesifik kaynaktan okunur.
    private string Resolve(string key) =>
        string.IsNullOrEmpty(key) ? string.Empty : LocalizationService.GetValue(key, Resource ?? "Settings");
}
