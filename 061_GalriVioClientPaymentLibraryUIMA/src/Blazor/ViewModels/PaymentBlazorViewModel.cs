/*
 * Backs a MAUI Blazor payment screen where a guest chooses print and download quantities and pays
 * by QR or card reader. Prices, labels, colours and the background come from the settings service,
 * with the current session result taking precedence for prices, and most properties re-read these
 * values on every access instead of caching them. The commands log telemetry and then hand a
 * PaymentRequest to the payment service or ask the session service to proceed or go back. Setting
 * and session events, plus quantity and card-reader state changes, raise StateChanged so the page
 * re-renders. The constructor subscribes to those events, ResetState prepares a fresh visit, and
 * Dispose detaches the handlers.
 */
using System;
using System.IO;
using System.Windows.Input;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Enums;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Services;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Maui.Controls;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Connected payment account info for NFC setup.
/// </summary>
public class ConnectedPaymentAccount
{
    /// <summary>
    /// All three properties start as empty strings, so a new instance never holds null; this view
    /// model itself never reads or writes this type.
    /// </summary>
    public string ProviderName { get; set; } = string.Empty;
    public string AccountId { get; set; } = string.Empty;
    public string MaskedId { get; set; } = string.Empty;
}

public class PaymentBlazorViewModel : IDisposable
{
    private readonly GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService _settingsService;
    private readonly IPaymentSession _sessionManagerService;
    private readonly GalriVio.Client.PaymentLibrary.UI.MAUI.Services.SessionPaymentService _payment;
    private readonly GalriVio.Client.InAppLibrary.Interfaces.IGuestTexts _texts;
    private readonly SharingDataInfoService _sharingDataInfoService;
    private readonly GalriVio.Client.InAppLibrary.Interfaces.ISharingNavigator _appNavManager;
    /// <summary>
    /// This field and the next may hold null when the optional constructor arguments are omitted;
    /// they are only passed on to the background resolver.
    /// </summary>
    private readonly GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers.FileTypeMauiMapper _fileTypeMapper;
    private readonly GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService _mediaServer;
    private readonly GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry _telemetry;

    /// <summary>
    /// Carries no payload: listeners are expected to re-read whichever properties they render.
    /// </summary>
    public event Action? StateChanged;

    //Limits
    private int _maxPrintQuantityAllowed => RecalculatePrintLimits();

    /// <summary>
    /// Returns how many prints are allowed based on the discount counts,
    /// original max versus updated max. 
    /// </summary>
    private int RecalculatePrintLimits()
    {
        int result = 0;

        // Without a session result the limit is 0 and the current quantity is left untouched.
        if (_sessionManagerService.CurrentResult == null)
        {
            result = 0;
            return result;
        }

        result = (int)_sharingDataInfoService.MaxPrintQuantityAllowed;

        // Example: quantity 5 with a limit of 3 becomes 3 and 3 is returned; with a limit of 0 the
        // quantity stays 5. The field is written directly, so no StateChanged is raised for the
        // clamp.
        if (_printQuantity > result && result > 0)
        {
            //If our current quantity exceeds the discount maximum, clamp it to the maximum ONLY if the maximum is greater than 0. 
            _printQuantity = result;
        }

        return result;
    }

    // Background media (already selected/resolved by CSS/Logos) ─
    public string BackgroundMediaSrc { get; private set; } = GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers.BoothBackgroundDefaults.Sample;

    // ── UI state ──────────────────────────────────────────────────────────
    private int _printQuantity = 1;

    // ── Constructor ──────────────────────────────────────────────────────
    public PaymentBlazorViewModel(
        GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService settingsService,
        IPaymentSession sessionManagerService,
        GalriVio.Client.PaymentLibrary.UI.MAUI.Services.SessionPaymentService payment,
        GalriVio.Client.InAppLibrary.Interfaces.IGuestTexts texts,
        SharingDataInfoService sharingDataInfoService,
        GalriVio.Client.InAppLibrary.Interfaces.ISharingNavigator appNavManager,
        GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry telemetry,
        GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers.FileTypeMauiMapper? fileTypeMapper = null,
        GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService? mediaServer = null)
    {
        _settingsService = settingsService;
        _sessionManagerService = sessionManagerService;
        _payment = payment;
        _texts = texts;
        _sharingDataInfoService = sharingDataInfoService;
        _appNavManager = appNavManager;
        _telemetry = telemetry;
        _fileTypeMapper = fileTypeMapper!;
        _mediaServer = mediaServer!;

        // Both subscriptions are removed in Dispose; until then the services hold a reference to
        // this instance through the handlers.
        _settingsService.AnyValueChanged += OnAnySettingChanged;
        _sessionManagerService.SessionChanged += OnSessionChanged;

        // The telemetry calls run before the try block. Any exception from proceeding or from the
        // payment request is discarded, leaving the screen as it was.
        PayButtonCommand = new Command(async () =>
        {
            _telemetry.Event("payment_pay_clicked");
            _telemetry.Log("payment_pay_clicked", ("total_price", TotalPrice), ("print_quantity", PrintQuantity),
                ("is_free_proceed", IsFreeProceed), ("is_print_option_enabled", IsPrintOptionEnabled),
                ("is_download_option_enabled", IsDownloadOptionEnabled));
            try
            {
                // A zero total happens when both options are disabled or prices are 0, e.g.
                // PrintOnly with quantity 2 at price 0; the session then moves on without any
                // payment request.
                if (TotalPrice <= 0)
                {
                    _sessionManagerService.ProceedWithoutPayment();
                    return;
                }

                // DownloadQuantity is 1 only when downloads are enabled and the session price is
                // not yet paid, otherwise 0.
                await _payment.SetPaymentRequest(new PaymentRequest(PrintQuantity, DownloadQuantity));
            }
            catch
            {
                // swallow
            }
        });

        PayByCardCommand = new Command(async () =>
        {
            _telemetry.Event("payment_card_selected");
            _telemetry.Log("payment_card_selected", ("total_price", TotalPrice), ("print_quantity", PrintQuantity),
                ("qr_timeout_seconds", QrTimeoutSeconds));
            // The flag is set before the await below, so taps that arrive while a reader request
            // is pending return here.
            if (IsCardReaderProcessing) return;
            if (TotalPrice == 0) return;

            IsCardReaderProcessing = true;
            try
            {
                await _payment.SetReaderPaymentRequest(
                    new PaymentRequest(PrintQuantity, DownloadQuantity));
            }
            catch { }
            finally { IsCardReaderProcessing = false; }
        });

        GoToBackCommand = new Command(() =>
        {
            _telemetry.Event("payment_back");
            _telemetry.Log("payment_back", ("total_price", TotalPrice), ("print_quantity", PrintQuantity));
            _sessionManagerService.BackFromPayment();
        });

        GoToBackQRCommand = new Command(() =>
        {
            _telemetry.Event("payment_qr_back");
            _telemetry.Log("payment_qr_back", ("total_price", TotalPrice), ("print_quantity", PrintQuantity));
            // After the session service is told to leave the QR step, the navigator is sent to the
            // "photopayment" route.
            _sessionManagerService.BackFromPaymentQR(false);
            _appNavManager.NavigateTo("photopayment");
        });

        SuccesQrTappedCommand = new Command(() =>
        {
            _sessionManagerService.SetPaymentFinishClicked();
        });

        // Runs last because the resolver reads the settings service, mapper and media helper
        // assigned above.
        LoadBackgroundMedia();
    }

    // ── QR ────────────────────────────────────────────────────────────────
    public ImageSource? QRImage
    {
        get
        {
            // Null while the payment service has no QR bytes; otherwise each read wraps the same
            // bytes in a new stream factory.
            var qr = _payment.QrData;
            if (qr is null) return null;
            // The service supplies raw image bytes; convert to ImageSource
            return ImageSource.FromStream(() => new MemoryStream(qr));
        }
    }

    public string QrUrl => _payment.QrUrl;

    /// <summary>
    /// 60 seconds when the setting is absent.
    /// </summary>
    public int QrTimeoutSeconds =>
        _settingsService.GetValue<int?>("QrPaymentTimeoutSeconds") ?? 60;

    public int PrintQuantity
    {
        get => _printQuantity;
        // Raises StateChanged only on a real change; no range check happens here, because clamping
        // occurs when MaxPrintQuantityAllowed is read.
        set
        {
            if (_printQuantity != value)
            {
                _printQuantity = value;
                StateChanged?.Invoke();
            }
        }
    }

    public int MaxPrintQuantityAllowed => _maxPrintQuantityAllowed;

    // ── Settings adapters ────────────────────────────────────────────────
    private QrPaymentOption QrPaymentSelection =>
        _settingsService.GetValue<QrPaymentOption>("QrPaymentActive");

    /// <summary>
    /// Any selection other than Disabled counts as enabled.
    /// </summary>
    private bool IsPaymentOptionsEnabled => QrPaymentSelection != QrPaymentOption.Disabled;

    private GalriVio.SessionManagementLibrary.Core.Models.Dto.FeaturePricingOption SelectedFeaturePricingOption =>
        _settingsService.GetValue<GalriVio.SessionManagementLibrary.Core.Models.Dto.FeaturePricingOption>("FeaturePricingOption");

    private GalriVio.SessionManagementLibrary.Core.Models.Dto.PageTimingOption SelectedPricingTimingOption =>
        _settingsService.GetValue<GalriVio.SessionManagementLibrary.Core.Models.Dto.PageTimingOption>("PricingTimingOption");

    private bool IsPaymentAtSharingScreen =>
        SelectedPricingTimingOption == GalriVio.SessionManagementLibrary.Core.Models.Dto.PageTimingOption.AtSharingScreen;

    public bool IsPrintOptionEnabled => SelectedFeaturePricingOption == GalriVio.SessionManagementLibrary.Core.Models.Dto.FeaturePricingOption.PrintOnly
        || SelectedFeaturePricingOption == GalriVio.SessionManagementLibrary.Core.Models.Dto.FeaturePricingOption.PrintDownload;

    /// <summary>
    /// Downloads are hidden once the session price is recorded as paid, even when the pricing
    /// option includes them.
    /// </summary>
    public bool IsDownloadOptionEnabled => (SelectedFeaturePricingOption == GalriVio.SessionManagementLibrary.Core.Models.Dto.FeaturePricingOption.DownloadOnly
        || SelectedFeaturePricingOption == GalriVio.SessionManagementLibrary.Core.Models.Dto.FeaturePricingOption.PrintDownload)
        && _sessionManagerService.CurrentResult?.PaymentResults?.SessionPricePaid != true;

    /// <summary>
    /// True only when payment happens at the start screen and the session price is already paid.
    /// </summary>
    public bool IsPaymentStartCancelButtonVisible => SelectedPricingTimingOption == GalriVio.SessionManagementLibrary.Core.Models.Dto.PageTimingOption.AtStartScreen 
        && _sessionManagerService.CurrentResult?.PaymentResults?.SessionPricePaid == true;

    #region Label Texts (loaded from settings with content-key fallbacks)

    //These just get the respective text from the settings
    public string PaymentTitleText => _settingsService.GetValue<string>("PaymentTitleText") ?? "Pick Your Fun!";
    public string PaymentSubtitleText => _settingsService.GetValue<string>("PaymentSubtitleText")
        ?? "Choose how you want your photos — and how many!";
    public string PaymentGoBackText => _settingsService.GetValue<string>("GeneralCancel") ?? "CANCEL";
    public string PaymentQRGoBackText => _settingsService.GetValue<string>("GeneralGoBack") ?? "GO BACK";
    public string PaymentQRTitleText => _settingsService.GetValue<string>("PaymentQRTitleText")  ?? "Almost There!";
    public string PaymentQRSubtitleText => _settingsService.GetValue<string>("PaymentQRSubtitleText")  ?? "Complete your payment to keep the fun going.";
    public string PaymentQRInstructionText => _settingsService.GetValue<string>("PaymentQRInstructionText")  ?? "Scan the QR to control the session via your phone";
    /// <summary>
    /// These three success texts fall back to IGuestTexts lookups instead of fixed English
    /// literals.
    /// </summary>
    public string PaymentSuccessTitleText => _settingsService.GetValue<string>("PaymentSuccessTitleText")?? _texts.Get("YouAreAllSet");
    public string PaymentSuccessSubtitleText => _settingsService.GetValue<string>("PaymentSuccessSubtitleText") ?? _texts.Get("SuccessSubtitle");
    public string PaymentSuccessInstructionText => _settingsService.GetValue<string>("PaymentSuccessInstructionText") ?? _texts.Get("SuccessInstruction");
    string PaymentPayPrefixText => _settingsService.GetValue<string>("PaymentPayPrefixText") ?? "Let's Go – Pay";
    /// <summary>
    /// Example: prefix "Let's Go – Pay", code USD, total 12.5 gives "Let's Go – Pay $ 12.50". F2
    /// follows the current culture, so the decimal separator can differ.
    /// </summary>
    public string PayButtonText => !IsFreeProceed
        ? $"{PaymentPayPrefixText} {CurrencySymbol} {TotalPrice:F2}"
        : (_settingsService.GetValue<string>("PaymentFreeButtonText") ?? "Let's Go");
    public bool IsFreeProceed => TotalPrice <= 0;
    //Product Name, Subtitle, Prints, Downloads are shown based on the pricing options

    /// <summary>
    /// Returns the admin-set product label when present, otherwise the locale string
    /// for the current language (e.g. "Print" in EN / "Yazdır" in TR).
    /// </summary>
    private string LocalizedProduct(string settingKey, string contentKey, params string[] englishDefaults)
    {
        // Example: a stored value of "Print" matches an English default, so the localized
        // "PaymentPrint" text is shown; "Photo Print" is shown as stored. Blank values also use
        // the localized text.
        var stored = _settingsService.GetValue<string>(settingKey);
        if (string.IsNullOrWhiteSpace(stored) || Array.IndexOf(englishDefaults, stored) >= 0)
            return _texts.Get(contentKey);
        return stored;
    }

    public string PrintProductName => LocalizedProduct("PrintProductName", "PaymentPrint", "Print");
    public string PrintProductSubtitle => LocalizedProduct("PrintProductSubtitle", "PaymentPrintDesc", "Take it home: 1 photo print.");
    public double PrintPrice
    {
        get
        {
            // Priority is the session's print price, then the PrintPrice setting, then 5.
            var price = _sessionManagerService.CurrentResult?.PaymentOptions?.PrintPrice;
            return price ?? _settingsService.GetValue<double?>("PrintPrice") ?? 5;
        }
    }
    public string PrintCurrency => CurrencySymbol;

    public string DownloadProductName => LocalizedProduct("DownloadProductName", "DigitalDownload", "Digital Download", "Download");
    public string DownloadProductSubtitle => LocalizedProduct("DownloadProductSubtitle", "DigitalDownloadDesc", "Go digital: instant download (no print).");
    public double DownloadPrice
    {
        get
        {
            // The download price comes from the session's SessionPrice, then the DownloadPrice
            // setting, then 5.
            var price = _sessionManagerService.CurrentResult?.PaymentOptions?.SessionPrice;
            return price ?? _settingsService.GetValue<double?>("DownloadPrice") ?? 5;
        }
    }
    public string DownloadCurrency => CurrencySymbol;


    /// <summary>
    /// Minimum Print Amounts or Quantities allowed, that's set in the settings
    /// </summary>
    public int MinimumPrintPaymentCount => _settingsService.GetValue<int>("PrintMinimumPaymentCount");

    private int DownloadQuantity => IsDownloadOptionEnabled ? 1 : 0;

    public double TotalPrice
    {
        get
        {
            //Calculates base on the Print and Download Quantity selected,
            //times the base price, times if it's enabled 
            var total = (PrintQuantity * PrintPrice * (IsPrintOptionEnabled ? 1 : 0)) + (DownloadQuantity * DownloadPrice * (IsDownloadOptionEnabled ? 1 : 0));
            return total;
        }
    }

    private string CurrencySymbol
    {
        get
        {
            string code;
            try
            {
                // Payment uses a Picker for "Currency" (value = ISO code string).
                // Fall back to plain "USD" text for older rows/old app versions.
                code = _settingsService.GetValue<PickerEntry>("PaymentCurrency")?.Value
                       ?? _settingsService.GetValue<string>("PaymentCurrency")
                       ?? "USD";
            }
            catch
            {
                code = _settingsService.GetValue<string>("PaymentCurrency") ?? "USD";
            }

            // Unknown codes are shown unchanged, e.g. "ZAR" displays "ZAR". Several codes share a
            // symbol: USD and MXN both give "$", JPY and CNY both give "¥".
            return code switch
            {
                "USD" => "$",
                "EUR" => "€",
                "TRY" => "₺",
                "GBP" => "£",
                "JPY" => "¥",
                "CHF" => "CHF",
                "CAD" => "C$",
                "AUD" => "A$",
                "NZD" => "NZ$",
                "SEK" or "NOK" or "DKK" => "kr",
                "PLN" => "zł",
                "CZK" => "Kč",
                "HUF" => "Ft",
                "RUB" => "₽",
                "BRL" => "R$",
                "MXN" => "$",
                "INR" => "₹",
                "CNY" => "¥",
                "KRW" => "₩",
                "SGD" => "S$",
                "HKD" => "HK$",
                "THB" => "฿",
                "MYR" => "RM",
                "IDR" => "Rp",
                "PHP" => "₱",
                "VND" => "₫",
                _ => code
            };
        }
    }
    #endregion

    #region Commands
    public ICommand PayButtonCommand { get; }
    public ICommand PayByCardCommand { get; }
    public ICommand GoToBackCommand { get; }
    public ICommand GoToBackQRCommand { get; }
    public ICommand SuccesQrTappedCommand { get; }
    #endregion

    #region Card Reader
    /// <summary>
    /// Requires the enable flag to be true and a non-blank reader id; a missing flag counts as
    /// disabled.
    /// </summary>
    public bool IsCardReaderEnabled =>
        _settingsService.GetValue<bool?>("CardReaderEnabled") == true &&
        !string.IsNullOrWhiteSpace(_settingsService.GetValue<string>("StripeTerminalReaderId"));

    public bool IsCardReaderFirst =>
        _settingsService.GetValue<bool?>("CardReaderFirst") == true;

    public string CardReaderLabel
    {
        get
        {
            var label = _settingsService.GetValue<string>("StripeTerminalReaderLabel");
            // Blank or missing labels fall back to "Card Reader".
            return string.IsNullOrWhiteSpace(label) ? "Card Reader" : label;
        }
    }

    private bool _isCardReaderProcessing;
    public bool IsCardReaderProcessing
    {
        get => _isCardReaderProcessing;
        // The setter is private, so only PayByCardCommand changes this flag.
        private set { if (_isCardReaderProcessing != value) { _isCardReaderProcessing = value; StateChanged?.Invoke(); } }
    }
    #endregion

    #region Page lifecycle
    /// <summary>
    /// Only forces a re-render so QR data produced since the last render is picked up.
    /// </summary>
    public void QrPageLoaded() => StateChanged?.Invoke();
    #endregion

    #region State
    public void ResetState()
    {
        // Example: a minimum of 0 or less starts at 1, and a minimum of 3 starts at 3. The field
        // is set directly, so a single StateChanged fires at the end.
        _printQuantity = Math.Max(1, MinimumPrintPaymentCount);
        // Reload so the page re-resolves the current skin's background.
        LoadBackgroundMedia();
        StateChanged?.Invoke();
    }
    #endregion

    #region CSS variables (static — from current skin, refreshed on skin switch)

    private GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry? LoadColorEntry(string key)
    {
        // A read that throws returns null, so every colour property below falls back to its
        // hard-coded default.
        try { return _settingsService.GetValue<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry?>(key); }
        catch { return null; }
    }

    public string BackgroundColor =>
        LoadColorEntry("UIColorsBackground")?.Color1 ?? "#3E1C96";

    public string PrimaryColor =>
        LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";

    public string SecondaryColor =>
        LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";

    public string ButtonTextColor =>
        LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";

    public string ButtonBgCss
    {
        get
        {
            var entry = LoadColorEntry("UIColorsButtonBG");
            if (entry is null) return "#9E77ED";
            // Any fill type other than Solid is drawn as a 135-degree linear gradient, with
            // per-colour defaults for missing stops.
            if (entry.FillType != GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
                return $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})";
            return entry.Color1 ?? "#9E77ED";
        }
    }

    /// <summary>
    /// True when the resolved background media is a video. Drives whether the
    /// Razor page renders a &lt;video&gt; or an &lt;img&gt;.
    /// </summary>
    public bool IsBackgroundVideo { get; private set; }

    /// <summary>True when there is a media file to show (image or video).</summary>
    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>
    /// Opacity of the background media layer (0‑1). Lets the admin fade the photo/video
    /// down so the text on top stays readable. Reads the same UIBackgroundOpacity setting
    /// the CSS background editor writes.
    /// </summary>
    public double BgOpacity =>
        (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    /// <summary>
    /// A missing entry gives a default radial gradient, Solid gives Color1 alone, and other fills
    /// pick radial or linear from GradientType.
    /// </summary>
    private string BuildBackgroundColorStyle()
    {
        var entry = LoadColorEntry("UIColorsBackground");
        if (entry is null)
            return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";

        if (entry.FillType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
            return entry.Color1 ?? "#3E1C96";

        return entry.GradientType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorGradientType.Radial
            ? $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})"
            : $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
    }

    /// <summary>
    /// Reads the current background file and produces both the WebView-resolvable
    /// URL (src) and the video flag. Called at startup and whenever the skin
    /// changes (OnAnySettingChanged detects PaymentScreenBackground).
    /// </summary>
    private void LoadBackgroundMedia()
    {
        // The resolver returns both the source string and the video flag, and the two are stored
        // together so they stay consistent.
        var bg = GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services.BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer, "PaymentScreenBackground");
        BackgroundMediaSrc = bg.Src;
        IsBackgroundVideo = bg.IsVideo;
    }
    #endregion

    #region Event handlers
    private void OnSessionChanged(object? sender, SessionResultEntity? e) => StateChanged?.Invoke();
    /// <summary>
    /// Every setting change triggers a re-render, but the background is resolved again only when
    /// one of these two keys changes.
    /// </summary>
    private void OnAnySettingChanged(object? _, SettingValueChangedEventArgs e)
    {
        // Re-evaluate background media when skin or default background changes
        if (e.Key == "PaymentScreenBackground" ||
            e.Key == "UIDefaultBackground")
        {
            LoadBackgroundMedia();
        }
        StateChanged?.Invoke();
    }
    #endregion

    /// <summary>
    /// Detaches the handlers added in the constructor; after this, setting and session changes no
    /// longer raise StateChanged.
    /// </summary>
    public void Dispose()
    {
        _settingsService.AnyValueChanged -= OnAnySettingChanged;
        _sessionManagerService.SessionChanged -= OnSessionChanged;
    }
}
