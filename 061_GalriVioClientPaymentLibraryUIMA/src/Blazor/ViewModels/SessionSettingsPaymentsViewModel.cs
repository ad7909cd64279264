/*
 * Backs the session Payments settings page: it loads stored payment settings into fields, exposes
 * them as bindable properties whose setters persist each change and log telemetry, and runs the
 * connect, disconnect and card-reader flows. LoadSettings fills the fields from the settings
 * service and rebuilds the connected-account list from the stored connection flag and credentials.
 * Stripe accounts are connected in one of three ways: a manual key checked directly against the
 * Stripe API, an OAuth flow through the OAuth service, or a server-side test-connection call. When
 * the selected provider is the platform provider, its payment config and reader list come from the
 * optional platform API client instead. Readers can then be listed, selected, registered or
 * tested, and the chosen reader id and label are saved.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Maui.Devices;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Enums;
using GalriVio.Client.PaymentLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.PaymentLibrary.Core.Enums;
using GalriVio.PaymentLibrary.Core.Interfaces;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for Session > Settings > Payments page.
/// Provides payment configuration: provider, pricing, QR options.
/// </summary>
public class SessionSettingsPaymentsViewModel : SettingsViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly IPaymentService _paymentService;
    private readonly IStripeConnectOAuthService _stripeOAuth;
    private readonly IStripeTerminalService _terminalService;
    private readonly IApiClientService _apiClient;
    private readonly BlazorUserDialogService _userDialogs;
    private readonly SettingsL10n _l10n;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Optional dependency; when it is null, platform config loading, platform reader listing and
    /// reader registration all return early or take the Stripe path.
    /// </summary>
    private readonly GalriVio.PaymentLibrary.Core.Interfaces.IPlatformPaymentApiClient? _platformApi;

    /// <summary>
    /// Strings stored under the FeaturePricingOption key; other code reading that key compares
    /// against these exact values.
    /// </summary>
    public const string PricingPrintDownload = "PrintDownload";
    public const string PricingPrintOnly = "PrintOnly";
    public const string PricingDownloadOnly = "DownloadOnly";

    /// <summary>Ödeme zamanlama seçenekleri — settings'te saklanan değerler</summary>
    public const string TimingAtStartScreen = "AtStartScreen";
    /// <summary>
    /// The names do not match the stored strings (TimingAfterCapture stores "AtSharingScreen"), so
    /// compare stored PricingTimingOption values against the strings and not the names.
    /// </summary>
    public const string TimingAfterCapture = "AtSharingScreen";
    public const string TimingAfterSharing = "AfterSharingScreen";
    /// <summary>
    /// Stored under StripeConnectionMode; LoadSettings, the disconnect path and the
    /// connected-account label all branch on these two values.
    /// </summary>
    public const string ConnectionModeManual = "Manual";
    public const string ConnectionModeOAuth = "OAuth";

    /// <summary>Primary HttpClient for Stripe API — reused across calls to prevent socket exhaustion.</summary>
    private readonly HttpClient _stripeApiClient = new();

    /// <summary>
    /// These initial values stay in effect until LoadSettings finds a non-empty stored value for
    /// the matching key; an empty or missing stored value never replaces them.
    /// </summary>
    private bool _qrPaymentsEnabled;
    private string _selectedProvider = "Stripe";
    private string _accountId = string.Empty;
    private bool _isConnecting;
    private bool _isConnected;
    private string _connectionError = string.Empty;
    private bool _showStatus;
    private string _currency = "USD";
    private string _paymentOption = PricingPrintDownload;
    private string _whenToRequestPayment = TimingAtStartScreen;
    private string _printProductName = "Print";
    private string _downloadProductName = "Download";
    private string _printPrice = "5";
    private string _downloadPrice = "5";
    private int _printMinimumPaymentCount;
    private string _connectionMode = ConnectionModeManual;
    private bool _isOAuthConnecting;
    private bool _showManualConnectModal;
    private string _modalAccountId = string.Empty;
    private string _modalSecretKey = string.Empty;
    private bool _isConnectingManual;
    private string _manualConnectErrorKey = string.Empty;
    private bool _watermarkEnabled;

    // ── Kart okuyucu (Stripe Terminal) ──────────────────────────
    private bool _cardReaderEnabled;
    private bool _cardReaderFirst;
    private string _terminalReaderId = string.Empty;
    private string _terminalReaderLabel = string.Empty;
    private string _terminalReaderStatus = string.Empty;
    private bool _isLoadingReaders;
    private string _loadReadersErrorKey = string.Empty;

    // ── GalriVio platformu ────────────────────────────────
    private bool _platformConfigLoaded;
    private bool _platformConfigLoading;
    private bool _platformEnabled;
    private bool _platformConfigFailed;
    private decimal _platformCommissionPercent;
    /// <summary>
    /// Currency codes from the last platform config; an empty list makes
    /// PlatformCurrencyUnsupported false, because it then has nothing to compare against.
    /// </summary>
    private List<string> _platformCurrencies = new();
    /// <summary>
    /// Bound to the registration input; RegisterPlatformReaderAsync trims it before sending and
    /// clears it only after a successful registration.
    /// </summary>
    private string _readerRegistrationCode = string.Empty;
    private bool _isRegisteringReader;

    /// <summary>Bağlı ödeme hesapları</summary>
    public ObservableCollection<ConnectedPaymentAccount> ConnectedAccounts { get; set; } = new();

    /// <summary>Hesapta kayıtlı okuyucular (Stripe API'den gelir)</summary>
    public ObservableCollection<TerminalReaderResult> AvailableReaders { get; } = new();

    private bool _isTestingReader;
    private string _readerTestMessageKey = string.Empty;
    private bool _readerTestSucceeded;

    /// <summary>
    /// Subscribes to the OAuth service's AuthorizationChanged event so the OAuth properties
    /// refresh; Dispose removes the same handler.
    /// </summary>
    public SessionSettingsPaymentsViewModel(
        ISettingsService settingsService,
        IPaymentService paymentService,
        IStripeConnectOAuthService stripeOAuth,
        IStripeTerminalService terminalService,
        IApiClientService apiClient,
        BlazorUserDialogService userDialogs,
        SettingsL10n l10n,
        IAppTelemetry telemetry,
        IPlatformPaymentApiClient? platformApi = null) : base(settingsService)
    {
        _platformApi = platformApi;
        _settingsService = settingsService;
        _paymentService = paymentService;
        _stripeOAuth = stripeOAuth;
        _terminalService = terminalService;
        _apiClient = apiClient;
        _userDialogs = userDialogs;
        _l10n = l10n;
        _telemetry = telemetry;
        _stripeOAuth.AuthorizationChanged += OnStripeOAuthChanged;
    }

    /// <summary>
    /// Routes the base reload hook to LoadSettings so there is a single loader.
    /// </summary>
    protected override void ReloadSettings()
    {
        LoadSettings();
    }

    /// <summary>Load all settings from storage.</summary>
    public void LoadSettings()
    {
        // Any exception is swallowed, so a failure partway leaves the earlier fields loaded and
        // the later ones at their previous values, with no change notification raised.
        try
        {
            var qrOption = _settingsService.GetValue<QrPaymentOption>("QrPaymentActive");
            // Any stored option other than Disabled counts as enabled.
            _qrPaymentsEnabled = qrOption != QrPaymentOption.Disabled;

            var provider = _settingsService.GetValue<string>("PaymentProvider");
            // The provider is read first because IsPlatformProvider, checked next, depends on it;
            // when the platform provider is selected and its config is not yet loaded, the fetch
            // runs in the background without being awaited.
            if (!string.IsNullOrEmpty(provider)) _selectedProvider = provider;

            // Platformu secili ve config bayat/yuklenmemis ise tazeden cek
            if (IsPlatformProvider && !_platformConfigLoaded)
                _ = LoadPlatformConfigAsync();

            var accountId = _settingsService.GetValue<string>("PaymentProviderId");
            if (!string.IsNullOrEmpty(accountId)) _accountId = accountId;

            var currency = _settingsService.GetValue<string>("PaymentCurrency");
            if (!string.IsNullOrEmpty(currency)) _currency = currency;

            var option = _settingsService.GetValue<string>("FeaturePricingOption");
            if (!string.IsNullOrEmpty(option)) _paymentOption = option;

            var timing = _settingsService.GetValue<string>("PricingTimingOption");
            if (!string.IsNullOrEmpty(timing)) _whenToRequestPayment = timing;

            var printName = _settingsService.GetValue<string>("PrintProductName");
            if (!string.IsNullOrEmpty(printName)) _printProductName = printName;

            var dlName = _settingsService.GetValue<string>("DownloadProductName");
            if (!string.IsNullOrEmpty(dlName)) _downloadProductName = dlName;

            var printPrice = _settingsService.GetValue<string>("PrintPrice");
            if (!string.IsNullOrEmpty(printPrice)) _printPrice = printPrice;

            var dlPrice = _settingsService.GetValue<string>("DownloadPrice");
            if (!string.IsNullOrEmpty(dlPrice)) _downloadPrice = dlPrice;

            // A missing value reads as null and becomes 0, which means no minimum.
            _printMinimumPaymentCount = _settingsService.GetValue<int?>("PrintMinimumPaymentCount") ?? 0;

            var connMode = _settingsService.GetValue<string>("StripeConnectionMode");
            if (!string.IsNullOrEmpty(connMode)) _connectionMode = connMode;

            _watermarkEnabled = _settingsService.GetValue<bool>("WatermarkEnabled");
            _cardReaderEnabled = _settingsService.GetValue<bool>("CardReaderEnabled");
            // Read as nullable so that a missing key gives false.
            _cardReaderFirst = _settingsService.GetValue<bool?>("CardReaderFirst") ?? false;

            var terminalReaderId = _settingsService.GetValue<string>("StripeTerminalReaderId");
            if (!string.IsNullOrEmpty(terminalReaderId)) _terminalReaderId = terminalReaderId;

            var terminalReaderLabel = _settingsService.GetValue<string>("StripeTerminalReaderLabel");
            if (!string.IsNullOrEmpty(terminalReaderLabel)) _terminalReaderLabel = terminalReaderLabel;

            // Started without being awaited, so OAuth-derived properties may update later through
            // the AuthorizationChanged handler.
            _ = _stripeOAuth.TryLoadStoredTokenAsync();

            var isConnected = _settingsService.GetValue<bool>("PaymentConnected");
            var manualSecretKey = _settingsService.GetValue<string>("StripeManual_SecretKey");
            var oauthToken = _settingsService.GetValue<string>("StripeConnect_AccessToken");
            // Either a manual secret key or an OAuth access token counts as stored credentials.
            var hasCredentials = !string.IsNullOrEmpty(manualSecretKey) || !string.IsNullOrEmpty(oauthToken);

            // An account is shown as connected only when all three hold: the stored
            // PaymentConnected flag, a non-empty account id, and some stored credential. Otherwise
            // the list is emptied and IsConnected is false.
            if (isConnected && !string.IsNullOrEmpty(_accountId) && hasCredentials)
            {
                // Stored manual key'i HTTP posting servicine geri yükle (PaymentConnected:true ile bu modda secret key olmadan aradaki adımları geçmek için)
                if (_connectionMode == ConnectionModeManual && !string.IsNullOrEmpty(manualSecretKey))
                    _stripeOAuth.SetManualCredentials(manualSecretKey, _accountId);

                _isConnected = true;
                ConnectedAccounts.Clear();
                // The label follows the stored mode; any value other than the two known modes gets
                // the plain "Stripe Payment" label.
                var providerName = _connectionMode == ConnectionModeOAuth ? "Stripe Payment (OAuth)"
                    : _connectionMode == ConnectionModeManual ? "Stripe Payment (Manual)"
                    : "Stripe Payment";
                // Ids longer than 8 characters keep their first and last 4 characters, e.g.
                // "acct_1abcXYZ9" (13 chars) becomes "acct...XYZ9"; ids of 8 characters or fewer
                // are shown whole.
                var masked = _accountId.Length > 8
                    ? _accountId[..4] + "..." + _accountId[^4..]
                    : _accountId;
                ConnectedAccounts.Add(new ConnectedPaymentAccount
                {
                    ProviderName = providerName,
                    AccountId = _accountId,
                    MaskedId = masked,
                });
            }
            else
            {
                _isConnected = false;
                if (ConnectedAccounts.Count > 0) ConnectedAccounts.Clear();
            }

            // An empty property name signals that every property changed, so the page rebinds all
            // fields at once.
            OnPropertyChanged(string.Empty);
        }
        catch { }
    }

    #region Properties

    public bool QrPaymentsEnabled
    {
        get => _qrPaymentsEnabled;
        set
        {
            // The bool is saved as the QrPaymentOption enum, matching how LoadSettings reads it
            // back.
            SetProperty(ref _qrPaymentsEnabled, value);
            Save("QrPaymentActive", value ? QrPaymentOption.Enabled : QrPaymentOption.Disabled);
        }
    }

    public string SelectedProvider
    {
        get => _selectedProvider;
        set
        {
            // The comparison must run before SetProperty overwrites the field. It ignores case, so
            // "stripe" to "Stripe" is saved but does not reset readers or refetch the platform
            // config.
            var changed = !string.Equals(_selectedProvider, value, StringComparison.OrdinalIgnoreCase);
            SetProperty(ref _selectedProvider, value);
            Save("PaymentProvider", value);
            if (changed)
            {
                // Saglayici degisince eski okuyucu secimi gecersiz
                if (HasSelectedReader) ClearReaderSelection();
                // A reader list fetched for one provider does not apply to another, so it is
                // emptied along with any saved reader selection.
                AvailableReaders.Clear();
                OnPropertyChanged(nameof(IsPlatformProvider));
                OnPropertyChanged(nameof(IsCardReaderAvailable));
                // GalriVio'e geçilince yetenek/komisyon tazeden çekilir
                if (IsPlatformProvider)
                    _ = LoadPlatformConfigAsync();
            }

            // Logged on every assignment, including assignments that do not change the provider.
            _telemetry.Log("session_payment_provider_changed", new (string, object)[]
            {
                ("provider", value ?? string.Empty),
                ("is_connected", _isConnected),
                ("connection_mode", _connectionMode ?? string.Empty),
            });
        }
    }

    public string AccountId
    {
        get => _accountId;
        set
        {
            // Saved as PaymentProviderId; the manual and OAuth connect flows set this property, so
            // they persist the id through it.
            SetProperty(ref _accountId, value);
            Save("PaymentProviderId", value);
        }
    }

    public bool IsConnecting
    {
        get => _isConnecting;
        set => SetProperty(ref _isConnecting, value);
    }

    public bool IsConnected
    {
        get => _isConnected;
        set => SetProperty(ref _isConnected, value);
    }

    public string ConnectionError
    {
        get => _connectionError;
        set => SetProperty(ref _connectionError, value);
    }

    public bool ShowStatus
    {
        get => _showStatus;
        set => SetProperty(ref _showStatus, value);
    }

    public string Currency
    {
        get => _currency;
        set
        {
            // Saved and logged on every assignment; CurrencySymbol is read after SetProperty, so
            // the telemetry shows the symbol of the new currency.
            SetProperty(ref _currency, value);
            Save("PaymentCurrency", value);
            _telemetry.Log("session_payment_currency_changed", new (string, object)[]
            {
                ("currency", value ?? string.Empty),
                ("currency_symbol", CurrencySymbol ?? string.Empty),
            });
        }
    }

    public string CurrencySymbol
    {
        get
        {
            // Enum.TryParse with no ignoreCase argument matches case-sensitively; any code that
            // does not parse falls back to "$".
            if (Enum.TryParse<SupportedCurrency>(_currency, out var code))
                return CurrencyInfo.GetCurrencyInfo(code).Symbol;
            return "$";
        }
    }

    public string PaymentOption
    {
        get => _paymentOption;
        set
        {
            SetProperty(ref _paymentOption, value);
            Save("FeaturePricingOption", value);
            _telemetry.Log("session_payment_option_changed", new (string, object)[]
            {
                ("payment_option", value ?? string.Empty),
                ("currency", _currency ?? string.Empty),
            });
        }
    }
    public string WhenToRequestPayment
    {
        get => _whenToRequestPayment;
        set
        {
            SetProperty(ref _whenToRequestPayment, value);
            Save("PricingTimingOption", value);
            // The event also records the current pricing option and watermark flag, which gives
            // each timing choice its context.
            _telemetry.Log("session_payment_timing_changed", new (string, object)[]
            {
                ("when_to_request_payment", value ?? string.Empty),
                ("payment_option", _paymentOption ?? string.Empty),
                ("watermark_enabled", WatermarkEnabled),
            });
        }
    }

    public string PrintProductName
    {
        get => _printProductName;
        set
        {
            SetProperty(ref _printProductName, value);
            Save("PrintProductName", value);
            // Only presence and length are logged, never the product name text itself.
            _telemetry.Log("session_payment_product_name_changed", new (string, object)[]
            {
                ("product", "print"),
                ("has_value", !string.IsNullOrEmpty(value)),
                ("length", value?.Length ?? 0),
            });
        }
    }

    public string DownloadProductName
    {
        get => _downloadProductName;
        set
        {
            SetProperty(ref _downloadProductName, value);
            Save("DownloadProductName", value);
            _telemetry.Log("session_payment_product_name_changed", new (string, object)[]
            {
                ("product", "download"),
                ("has_value", !string.IsNullOrEmpty(value)),
                ("length", value?.Length ?? 0),
            });
        }
    }

    public string PrintPrice
    {
        get => _printPrice;
        set
        {
            // Prices are kept and saved as raw strings; this setter does no numeric parsing or
            // validation.
            SetProperty(ref _printPrice, value);
            Save("PrintPrice", value);
            _telemetry.Log("session_payment_price_changed", new (string, object)[]
            {
                ("product", "print"),
                ("currency", _currency ?? string.Empty),
                ("price", value ?? string.Empty),
            });
        }
    }

    public string DownloadPrice
    {
        get => _downloadPrice;
        set
        {
            SetProperty(ref _downloadPrice, value);
            Save("DownloadPrice", value);
            _telemetry.Log("session_payment_price_changed", new (string, object)[]
            {
                ("product", "download"),
                ("currency", _currency ?? string.Empty),
                ("price", value ?? string.Empty),
            });
        }
    }

    /// <summary>Baskı almak için gereken minimum ödeme sayısı (0 = sınırsız). 0-5 arası.</summary>
    public int PrintMinimumPaymentCount
    {
        get => _printMinimumPaymentCount;
        set
        {
            // 0-5 arası clamp — UI'dan garip değer gelirse sessize geç
            var clamped = Math.Clamp(value, 0, 5);
            // The value is clamped first, so 9 becomes 5 and -1 becomes 0. Unlike the other
            // setters, this one saves only when SetProperty reports that the value changed.
            if (SetProperty(ref _printMinimumPaymentCount, clamped))
                Save<int>("PrintMinimumPaymentCount", clamped);
        }
    }

    /// <summary>Manual or OAuth connection mode.</summary>
    public string ConnectionMode
    {
        get => _connectionMode;
        set
        {
            // IsOAuthMode and IsManualMode are computed from this field and have no storage of
            // their own.
            SetProperty(ref _connectionMode, value);
            Save("StripeConnectionMode", value);
        }
    }

    /// <summary>True when using OAuth mode.</summary>
    public bool IsOAuthMode => _connectionMode == ConnectionModeOAuth;

    /// <summary>True when using Manual mode.</summary>
    public bool IsManualMode => _connectionMode == ConnectionModeManual;

    /// <summary>True while OAuth flow is in progress.</summary>
    public bool IsOAuthConnecting
    {
        get => _isOAuthConnecting;
        set => SetProperty(ref _isOAuthConnecting, value);
    }

    /// <summary>True when OAuth connection succeeded.</summary>
    public bool IsOAuthConnected => _stripeOAuth.IsAuthorized;

    /// <summary>Connected Stripe account ID from OAuth.</summary>
    public string OAuthAccountId => _stripeOAuth.ConnectedAccountId;

    /// <summary>Manual bağlama modalini açar.</summary>
    public bool ShowManualConnectModal
    {
        get => _showManualConnectModal;
        set => SetProperty(ref _showManualConnectModal, value);
    }

    /// <summary>Modal'da girilmiş Stripe Account ID.</summary>
    public string ModalAccountId
    {
        get => _modalAccountId;
        set => SetProperty(ref _modalAccountId, value);
    }

    /// <summary>Modal'da girilmiş Stripe Secret Key.</summary>
    public string ModalSecretKey
    {
        get => _modalSecretKey;
        set => SetProperty(ref _modalSecretKey, value);
    }

    /// <summary>Manual bağlantı esnasındaki bekleme göstergesi.</summary>
    public bool IsConnectingManual
    {
        get => _isConnectingManual;
        set => SetProperty(ref _isConnectingManual, value);
    }

    /// <summary>Localized key: last manual connect error ("InvalidSecretKey", "AccountNotFound", "StripeAccountIdMismatch", "StripeConnectionFailed", "CredentialsRequired", or empty).</summary>
    public string ManualConnectErrorKey
    {
        get => _manualConnectErrorKey;
        set => SetProperty(ref _manualConnectErrorKey, value);
    }

    /// <summary>
    /// Clears the previous input and error so that an earlier attempt does not show when the modal
    /// opens again.
    /// </summary>
    public void OpenManualConnectModal()
    {
        ModalAccountId = string.Empty;
        ModalSecretKey = string.Empty;
        ManualConnectErrorKey = string.Empty;
        IsConnectingManual = false;
        ShowManualConnectModal = true;
        _telemetry.Log("session_payment_manual_modal_opened", new (string, object)[]
        {
            ("provider", _selectedProvider ?? string.Empty),
            ("connection_mode", _connectionMode ?? string.Empty),
        });
    }

    /// <summary>
    /// Closing does not clear the entered values; OpenManualConnectModal clears them on the next
    /// open.
    /// </summary>
    public void CloseManualConnectModal()
    {
        ShowManualConnectModal = false;
        _telemetry.Log("session_payment_manual_modal_closed", new (string, object)[]
        {
            ("is_connected", _isConnected),
        });
    }

    /// <summary>Manual modalda "Bağla" butonuna tıklandiğında. Stripe API'ye test request gönderir.</summary>
    public async Task<bool> ConnectStripeManualAsync()
    {
        // A second click while a check is in flight returns false without starting another
        // request.
        if (IsConnectingManual)
            return false;

        // Both values are trimmed, so pasted whitespace does not cause a false rejection; the
        // trimmed values are the ones sent and saved.
        var accId = ModalAccountId.Trim();
        var secKey = ModalSecretKey.Trim();

        // This early return happens before IsConnectingManual is set, so the finally block below
        // is not involved.
        if (string.IsNullOrEmpty(accId) || string.IsNullOrEmpty(secKey))
        {
            ManualConnectErrorKey = "CredentialsRequired";
            _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
            {
                ("succeeded", false),
                ("manual_connect_error_key", ManualConnectErrorKey),
            });
            return false;
        }

        // Set before the try, so every return path inside it, including each error branch, goes
        // through the finally that resets it.
        IsConnectingManual = true;
        ManualConnectErrorKey = string.Empty;

        try
        {
            // A GET on the account endpoint checks the key against the account without changing
            // anything at Stripe.
            using var req = new HttpRequestMessage(HttpMethod.Get, "https://api.stripe.com/v1/account");
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", secKey);
            // The Stripe-Account header scopes the call to the entered account, so a key without
            // access to that account is rejected.
            req.Headers.Add("Stripe-Account", accId);

            // The field client is reused for each attempt and disposed only in Dispose.
            using var resp = await _stripeApiClient.SendAsync(req);

            // Status mapping: 401 or 403 gives InvalidSecretKey, 404 gives AccountNotFound, and
            // any other non-2xx status gives StripeConnectionFailed.
            if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
            {
                ManualConnectErrorKey = "InvalidSecretKey";
                _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
                {
                    ("succeeded", false),
                    ("manual_connect_error_key", ManualConnectErrorKey),
                });
                return false;
            }
            else if (resp.StatusCode == HttpStatusCode.NotFound)
            {
                ManualConnectErrorKey = "AccountNotFound";
                _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
                {
                    ("succeeded", false),
                    ("manual_connect_error_key", ManualConnectErrorKey),
                });
                return false;
            }
            else if (!resp.IsSuccessStatusCode)
            {
                ManualConnectErrorKey = "StripeConnectionFailed";
                _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
                {
                    ("succeeded", false),
                    ("manual_connect_error_key", ManualConnectErrorKey),
                });
                return false;
            }

            // id matches account id?
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
            // A 2xx answer alone is not enough; the returned account id must equal the entered
            // one, and a body without an id counts as a failed connection.
            if (doc.RootElement.TryGetProperty("id", out var idElement))
            {
                // Ordinal comparison, so ids that differ only in letter case count as a mismatch.
                if (!string.Equals(idElement.GetString(), accId, StringComparison.Ordinal))
                {
                    ManualConnectErrorKey = "StripeAccountIdMismatch";
                    _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
                    {
                        ("succeeded", false),
                        ("manual_connect_error_key", ManualConnectErrorKey),
                    });
                    return false;
                }
            }
            else
            {
                ManualConnectErrorKey = "StripeConnectionFailed";
                _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
                {
                    ("succeeded", false),
                    ("manual_connect_error_key", ManualConnectErrorKey),
                });
                return false;
            }

            // Success. Persist.
            AccountId = accId;
            // The AccountId assignment above has already saved PaymentProviderId; the key is
            // stored next so LoadSettings can restore manual credentials on a later start.
            Save("StripeManual_SecretKey", secKey);

            // The setter saves StripeConnectionMode; together with PaymentConnected, this meets
            // the three conditions LoadSettings checks on the next load.
            ConnectionMode = ConnectionModeManual;
            Save("PaymentConnected", true);

            // Hands the credentials to the OAuth service, whose AccessToken the reader listing and
            // reader test read later.
            _stripeOAuth.SetManualCredentials(secKey, accId);

            IsConnected = true;
            ShowStatus = true;
            ConnectionError = string.Empty;

            // Cleared first, so reconnecting replaces the single entry instead of adding a second
            // one.
            ConnectedAccounts.Clear();
            var maskedAcct = accId.Length > 8
                ? accId[..4] + "..." + accId[^4..]
                : accId;
            ConnectedAccounts.Add(new ConnectedPaymentAccount
            {
                ProviderName = "Stripe Payment (Manual)",
                AccountId = accId,
                MaskedId = maskedAcct,
            });

            OnPropertyChanged(nameof(ConnectedAccounts));
            // The full refresh also updates computed properties such as MaskedAccountId and
            // IsCardReaderAvailable, which depend on the new account id and connected state.
            OnPropertyChanged(string.Empty);

            // Modal kapatılabilinir
            ShowManualConnectModal = false;
            // The modal is closed only on success; on every failure it stays open so the user can
            // see the error key.
            _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
            {
                ("succeeded", true),
                ("manual_connect_error_key", string.Empty),
            });
            return true;
        }
        catch (HttpRequestException)
        {
            // Network failures map to the same generic key as an unexpected HTTP status.
            ManualConnectErrorKey = "StripeConnectionFailed";
            _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
            {
                ("succeeded", false),
                ("manual_connect_error_key", ManualConnectErrorKey),
            });
            return false;
        }
        catch (TaskCanceledException)
        {
            // Timeout
            ManualConnectErrorKey = "StripeConnectionFailed";
            // A TaskCanceledException from SendAsync is treated as a timeout.
            _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
            {
                ("succeeded", false),
                ("manual_connect_error_key", ManualConnectErrorKey),
            });
            return false;
        }
        catch (Exception)
        {
            // Any other exception, including a JSON parse error, also becomes
            // StripeConnectionFailed, and the method returns false instead of throwing.
            ManualConnectErrorKey = "StripeConnectionFailed";
            _telemetry.Log("session_payment_manual_connect_submitted", new (string, object)[]
            {
                ("succeeded", false),
                ("manual_connect_error_key", ManualConnectErrorKey),
            });
            return false;
        }
        finally
        {
            // Runs on every path out of the try, success or failure.
            IsConnectingManual = false;
        }
    }

    public bool WatermarkEnabled
    {
        get => _watermarkEnabled;
        set
        {
            // Saved on every assignment, whether or not the value changed.
            SetProperty(ref _watermarkEnabled, value);
            Save("WatermarkEnabled", value);
        }
    }

    /// <summary>Kart okuyucu ücretlendirmesini açık/kapalı tutar.</summary>
    public bool CardReaderEnabled
    {
        get => _cardReaderEnabled;
        set
        {
            // Only stores the flag; reader availability is decided separately by
            // IsCardReaderAvailable.
            SetProperty(ref _cardReaderEnabled, value);
            Save("CardReaderEnabled", value);
        }
    }

    /// <summary>Ödeme yöntemi sırası: kart okuyucu önce mi?</summary>
    public bool CardReaderFirst
    {
        get => _cardReaderFirst;
        set
        {
            SetProperty(ref _cardReaderFirst, value);
            Save("CardReaderFirst", value);
            // Records the order together with both method toggles, which shows whether the order
            // choice has any effect.
            _telemetry.Log("session_payment_method_order_changed", new (string, object)[]
            {
                ("card_reader_first", value),
                ("card_reader_enabled", CardReaderEnabled),
                ("qr_payments_enabled", QrPaymentsEnabled),
            });
        }
    }

    /// <summary>Stripe Terminal okuyucu kimliği.</summary>
    public string TerminalReaderId
    {
        get => _terminalReaderId;
        // Private setters: these change only through SelectReader, ClearReaderSelection, reader
        // tests and LoadSettings.
        private set => SetProperty(ref _terminalReaderId, value);
    }

    /// <summary>Okuyucu etiketi (kullanıcının gördüğü isim).</summary>
    public string TerminalReaderLabel
    {
        get => _terminalReaderLabel;
        private set => SetProperty(ref _terminalReaderLabel, value);
    }

    /// <summary>Okuyucu durumu ("online"/"offline").</summary>
    public string TerminalReaderStatus
    {
        get => _terminalReaderStatus;
        private set => SetProperty(ref _terminalReaderStatus, value);
    }

    /// <summary>Okuyucu seçili mi?</summary>
    public bool HasSelectedReader => !string.IsNullOrEmpty(_terminalReaderId);

    /// <summary>Okuyucu listesi sorgulanıyor mu?</summary>
    public bool IsLoadingReaders
    {
        get => _isLoadingReaders;
        private set => SetProperty(ref _isLoadingReaders, value);
    }

    /// <summary>Okuyucu listeleme hatası anahtarı ("NoReadersFound", "ReaderNoAccess").</summary>
    public string LoadReadersErrorKey
    {
        get => _loadReadersErrorKey;
        private set => SetProperty(ref _loadReadersErrorKey, value);
    }

    /// <summary>GalriVio platformu mu secili?</summary>
    public bool IsPlatformProvider =>
        GalriVio.Client.PaymentLibrary.Constants.PaymentProviders.IsGalriVio(_selectedProvider);

    /// <summary>Karttan okuyucuyla ödeme alinabilir mi?</summary>
    public bool IsCardReaderAvailable =>
        IsPlatformProvider ? PlatformEnabled : IsConnected;

    /// <summary>Platform config'i cekildi mi?</summary>
    public bool PlatformConfigLoaded
    {
        // Set only when a fetch returns without throwing, even if the config reports no success.
        // After an exception it stays false, so the next LoadSettings tries the fetch again.
        get => _platformConfigLoaded;
        private set => SetProperty(ref _platformConfigLoaded, value);
    }

    public bool PlatformConfigLoading
    {
        get => _platformConfigLoading;
        private set => SetProperty(ref _platformConfigLoading, value);
    }

    /// <summary>Platform tarafindan aktiflestirildi mi?</summary>
    public bool PlatformEnabled
    {
        // True only when the fetch succeeded and the platform reported the feature as enabled;
        // when the platform provider is selected, it decides IsCardReaderAvailable.
        get => _platformEnabled;
        private set => SetProperty(ref _platformEnabled, value);
    }

    public bool PlatformConfigFailed
    {
        get => _platformConfigFailed;
        private set => SetProperty(ref _platformConfigFailed, value);
    }

    public decimal PlatformCommissionPercent
    {
        get => _platformCommissionPercent;
        private set => SetProperty(ref _platformCommissionPercent, value);
    }

    /// <summary>Secili oturum para birimi platformda desteklenmiyorsa true.</summary>
    public bool PlatformCurrencyUnsupported =>
        IsPlatformProvider && PlatformEnabled && _platformCurrencies.Count > 0
        && !_platformCurrencies.Contains(_currency ?? string.Empty, StringComparer.OrdinalIgnoreCase);

    /// <summary>Platform ödeme yapılandırmasını çeker: etkinlik, komisyon, para birimleri.</summary>
    public async Task LoadPlatformConfigAsync()
    {
        // Without an API client there is nothing to fetch, and the loading flag stops overlapping
        // fetches from LoadSettings and the provider setter.
        if (_platformApi == null || PlatformConfigLoading) return;
        PlatformConfigLoading = true;
        try
        {
            var config = await _platformApi.GetPaymentConfigAsync();
            // A response without success marks the config as failed but does not throw, so the
            // code below still records it as loaded.
            PlatformConfigFailed = !config.Success;
            PlatformEnabled = config.Success && config.Enabled;
            PlatformCommissionPercent = config.CommissionPercent;
            // Empty codes are dropped and a null list becomes empty. With codes "usd" and "eur", a
            // session currency of "USD" is supported, since the match ignores case, while "GBP"
            // makes PlatformCurrencyUnsupported true.
            _platformCurrencies = config.Currencies?
                .Select(c => c.Code)
                .Where(c => !string.IsNullOrEmpty(c))
                .ToList() ?? new List<string>();
            // Marked as loaded only after every field above is set, so readers of this flag see a
            // complete config.
            PlatformConfigLoaded = true;
            System.Diagnostics.Trace.WriteLine(
                $"[PLATFORMPAY] config: success={config.Success} enabled={config.Enabled} " +
                $"commission={config.CommissionPercent} currencies={_platformCurrencies.Count}");
        }
        catch (Exception ex)
        {
            // The previous commission, currency and enabled values are kept, because only the
            // failure flag changes here.
            PlatformConfigFailed = true;
            System.Diagnostics.Trace.WriteLine(
                $"[PLATFORMPAY] config okunamadi ({ex.GetType().Name})");
        }
        finally
        {
            // These two properties are computed with no setter of their own, so the change has to
            // be announced whether the fetch succeeded or failed.
            PlatformConfigLoading = false;
            OnPropertyChanged(nameof(PlatformCurrencyUnsupported));
            OnPropertyChanged(nameof(IsCardReaderAvailable));
        }
    }

    /// <summary>Okuyucu kaydi icin kayit kodu.</summary>
    public string ReaderRegistrationCode
    {
        get => _readerRegistrationCode;
        set => SetProperty(ref _readerRegistrationCode, value);
    }

    public bool IsRegisteringReader
    {
        get => _isRegisteringReader;
        private set => SetProperty(ref _isRegisteringReader, value);
    }

    /// <summary>Platform arayuzunden kayit kodu ile okuyucu eklenir.</summary>
    public async Task RegisterPlatformReaderAsync()
    {
        // Returns without any change when the platform client is missing or the code is blank or
        // only whitespace.
        if (_platformApi == null || string.IsNullOrWhiteSpace(_readerRegistrationCode)) return;
        IsRegisteringReader = true;
        LoadReadersErrorKey = string.Empty;
        try
        {
            // The reader is labelled with the device's name, falling back to an empty label.
            var request = new GalriVio.PaymentLibrary.Core.Models.Platform.PaymentReaderRegisterRequest
            {
                RegistrationCode = _readerRegistrationCode.Trim(),
                Label = Microsoft.Maui.Devices.DeviceInfo.Current.Name ?? string.Empty,
            };
            var response = await _platformApi.RegisterReaderAsync(request);
            // A success response without a reader object falls to the error branch.
            if (response.Success && response.Reader != null)
            {
                // The input is cleared and the new reader selected at once; SelectReader saves its
                // id and label.
                ReaderRegistrationCode = string.Empty;
                // Yeni okuyucu hazir → dogrudan sec
                SelectReader(ToReaderResult(response.Reader));
            }
            else
            {
                // BadRequest = fatura adresi yok → platformda zorunlu adres adimi
                LoadReadersErrorKey = response.ResultCode == PaymentResultCode.InvalidRequest
                    && (response.Message ?? string.Empty).Contains("billing address", StringComparison.OrdinalIgnoreCase)
                        ? "ReaderRegisterAddressRequired"
                        : "ReaderRegisterFailed";
                // The key set above is ReaderRegisterAddressRequired only for an InvalidRequest
                // result whose message mentions a billing address; any other rejection gives
                // ReaderRegisterFailed. Both keys use the same error property as reader listing.
                System.Diagnostics.Trace.WriteLine(
                    $"[PLATFORMPAY] okuyucu kaydi reddedildi: {response.ResultCode} {response.Message}");
            }
        }
        catch (Exception)
        {
            // Exceptions give the generic registration key; none are rethrown.
            LoadReadersErrorKey = "ReaderRegisterFailed";
        }
        finally { IsRegisteringReader = false; }
    }

    /// <summary>
    /// Maps a platform reader onto the Stripe reader result type so the list and SelectReader treat
    /// both sources alike; any status other than Online becomes "offline".
    /// </summary>
    private static TerminalReaderResult ToReaderResult(
        GalriVio.PaymentLibrary.Core.Models.Platform.PaymentReaderInfo r) =>
        new()
        {
            Success = true,
            ReaderId = r.ReaderId,
            Label = r.Label,
            Status = r.Status == PaymentReaderStatus.Online ? "online" : "offline",
            DeviceType = r.DeviceType ?? string.Empty,
        };

    /// <summary>
    /// Called only from LoadReadersAsync after it has checked that the platform client exists,
    /// which is why the client is dereferenced with ! below.
    /// </summary>
    private async Task LoadPlatformReadersAsync()
    {
        IsLoadingReaders = true;
        LoadReadersErrorKey = string.Empty;
        // The old list is emptied and announced before the await, so stale readers vanish while
        // the new list is loading.
        AvailableReaders.Clear();
        OnPropertyChanged(nameof(AvailableReaders));
        try
        {
            var result = await _platformApi!.ListReadersAsync();
            if (result.Success)
            {
                foreach (var r in result.Readers)
                    AvailableReaders.Add(ToReaderResult(r));
                if (AvailableReaders.Count == 0)
                    LoadReadersErrorKey = "NoReadersFound";
            }
            else
            {
                // Platform failures do not tell no access apart from other errors; all of them map
                // to ReaderTestFailed.
                LoadReadersErrorKey = "ReaderTestFailed";
            }
        }
        catch (Exception)
        {
            LoadReadersErrorKey = "ReaderTestFailed";
        }
        // Runs after the try and its catch, so the loading flag is reset on both success and
        // failure.
        OnPropertyChanged(nameof(AvailableReaders));
        IsLoadingReaders = false;
        _telemetry.Log("session_card_reader_discovery_completed", new (string, object)[]
        {
            ("connection_mode", "GalriVio"),
            ("available_reader_count", AvailableReaders.Count),
            ("load_readers_error_key", LoadReadersErrorKey ?? string.Empty),
        });
    }

    /// <summary>Hesaptaki okuyucuları Stripe API'den sorgular.</summary>
    public async Task LoadReadersAsync()
    {
        // The platform path is taken only when the platform provider is selected and its client is
        // present; otherwise the Stripe path below runs.
        if (IsPlatformProvider && _platformApi != null)
        {
            await LoadPlatformReadersAsync();
            return;
        }

        // The discovery-started event is logged only on this Stripe path; the platform path logs
        // only completion.
        _telemetry.Log("session_card_reader_discovery_started", new (string, object)[]
        {
            ("connection_mode", _connectionMode ?? string.Empty),
        });

        // The token comes from the OAuth service, which the manual flow also fills through
        // SetManualCredentials, so this works in both connection modes.
        var token = _stripeOAuth.AccessToken;
        if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(_accountId))
        {
            LoadReadersErrorKey = "StripeConnectionFailed";
            _telemetry.Log("session_card_reader_discovery_completed", new (string, object)[]
            {
                ("connection_mode", _connectionMode ?? string.Empty),
                ("available_reader_count", 0),
                ("load_readers_error_key", LoadReadersErrorKey),
            });
            return;
        }

        // The flags and list are reset only after the credential check passes, so a missing token
        // leaves the previous list in place.
        IsLoadingReaders = true;
        LoadReadersErrorKey = string.Empty;
        AvailableReaders.Clear();
        OnPropertyChanged(nameof(AvailableReaders));

        // Unlike the platform path, this call is not wrapped in a try block.
        var result = await _terminalService.ListReadersAsync(token, _accountId);
        if (result.Success)
        {
            foreach (var r in result.Readers)
                AvailableReaders.Add(r);
            if (AvailableReaders.Count == 0)
                LoadReadersErrorKey = "NoReadersFound";
        }
        else
        {
            // Only Forbidden gets its own key; every other error code becomes ReaderTestFailed.
            LoadReadersErrorKey = result.ErrorCode switch
            {
                TerminalReaderErrorCode.Forbidden => "ReaderNoAccess",
                _ => "ReaderTestFailed",
            };
        }

        OnPropertyChanged(nameof(AvailableReaders));
        IsLoadingReaders = false;
        _telemetry.Log("session_card_reader_discovery_completed", new (string, object)[]
        {
            ("connection_mode", _connectionMode ?? string.Empty),
            ("available_reader_count", AvailableReaders.Count),
            ("load_readers_error_key", LoadReadersErrorKey ?? string.Empty),
        });
    }

    /// <summary>Listeden bir okuyucu secer.</summary>
    public void SelectReader(TerminalReaderResult reader)
    {
        // Only the id and label are saved; the status lives in memory and is refreshed by
        // TestSelectedReaderAsync.
        TerminalReaderId = reader.ReaderId;
        TerminalReaderLabel = reader.Label;
        TerminalReaderStatus = reader.Status;
        Save("StripeTerminalReaderId", _terminalReaderId);
        Save("StripeTerminalReaderLabel", _terminalReaderLabel);
        // The count is taken before the list is cleared, so telemetry records how many readers
        // were offered.
        var availableReaderCount = AvailableReaders.Count;
        AvailableReaders.Clear();
        LoadReadersErrorKey = string.Empty;
        OnPropertyChanged(nameof(AvailableReaders));
        OnPropertyChanged(nameof(HasSelectedReader));
        _telemetry.Log("session_card_reader_selected", new (string, object)[]
        {
            ("reader_status", _terminalReaderStatus ?? string.Empty),
            ("available_reader_count", availableReaderCount),
        });
    }

    /// <summary>Secili okuyucuyu temizler.</summary>
    public void ClearReaderSelection()
    {
        // Also called from the provider setter when the provider changes. The saved id and label
        // are overwritten with empty strings.
        TerminalReaderId = string.Empty;
        TerminalReaderLabel = string.Empty;
        TerminalReaderStatus = string.Empty;
        Save("StripeTerminalReaderId", string.Empty);
        Save("StripeTerminalReaderLabel", string.Empty);
        // The test result of the old reader would be misleading next to no reader, so it is reset
        // too.
        ReaderTestMessageKey = string.Empty;
        ReaderTestSucceeded = false;
        OnPropertyChanged(nameof(HasSelectedReader));
        _telemetry.Log("session_card_reader_selection_cleared", new (string, object)[]
        {
            ("card_reader_enabled", CardReaderEnabled),
        });
    }

    /// <summary>Test islemi devam ediyor.</summary>
    public bool IsTestingReader
    {
        get => _isTestingReader;
        private set => SetProperty(ref _isTestingReader, value);
    }

    /// <summary>Localized key: son test mesaji ("ReaderTestSuccess", "ReaderOffline", "ReaderTestFailed", vb.).</summary>
    public string ReaderTestMessageKey
    {
        get => _readerTestMessageKey;
        private set => SetProperty(ref _readerTestMessageKey, value);
    }

    /// <summary>Test basarili mi? (son test durumu)</summary>
    public bool ReaderTestSucceeded
    {
        get => _readerTestSucceeded;
        private set => SetProperty(ref _readerTestSucceeded, value);
    }

    /// <summary>Secili okuyucuyu test eder.</summary>
    public async Task TestSelectedReaderAsync()
    {
        // Returns without any change when no reader is selected.
        if (string.IsNullOrWhiteSpace(_terminalReaderId)) return;

        // Same credential check as the reader listing; the failure key is shown as a test result.
        var token = _stripeOAuth.AccessToken;
        if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(_accountId))
        {
            ReaderTestSucceeded = false;
            ReaderTestMessageKey = "StripeConnectionFailed";
            return;
        }

        IsTestingReader = true;
        ReaderTestMessageKey = string.Empty;

        // Looks up the one selected reader by its saved id, not the whole list.
        var result = await _terminalService.GetReaderAsync(_terminalReaderId, token, _accountId);
        if (result.Success)
        {
            // Etiket/duruma guncelle (kullanici arayuzdeki okuyucuyu degistirdiyse)
            if (!string.IsNullOrEmpty(result.Label) && result.Label != _terminalReaderLabel)
            {
                // Saved only when the API returns a non-empty label that differs from the stored
                // one, which keeps a label changed elsewhere in sync.
                TerminalReaderLabel = result.Label;
                Save("StripeTerminalReaderLabel", _terminalReaderLabel);
            }
            // Any status the API reports is shown as-is; only "online" counts as the success
            // message.
            TerminalReaderStatus = result.Status;
            ReaderTestSucceeded = true;
            // An offline reader still sets ReaderTestSucceeded to true, because the lookup worked;
            // only the message key differs, e.g. "offline" gives ReaderOffline.
            ReaderTestMessageKey = result.Status == "online" ? "ReaderTestSuccess" : "ReaderOffline";
        }
        else
        {
            ReaderTestSucceeded = false;
            // Invalid ids, unknown readers and no access each have their own key; any other code
            // falls back to ReaderTestFailed.
            ReaderTestMessageKey = result.ErrorCode switch
            {
                TerminalReaderErrorCode.InvalidReaderId => "ReaderIdInvalid",
                TerminalReaderErrorCode.NotFound => "ReaderNotFound",
                TerminalReaderErrorCode.Forbidden => "ReaderNoAccess",
                _ => "ReaderTestFailed",
            };
        }

        // There is no try/finally, so this reset runs only when the lookup returns normally.
        IsTestingReader = false;
    }

    /// <summary>Hesap ID'si gizlenmiş halde (ör: acct_1T...abcd)</summary>
    public string MaskedAccountId
    {
        get
        {
            // Uses the same 4+4 masking rule as the connected-account entries, and returns an
            // empty string when no id is set.
            var id = _accountId;
            if (string.IsNullOrEmpty(id)) return "";
            return id.Length > 8
                ? id[..4] + "..." + id[^4..]
                : id;
        }
    }

    #endregion

    #region Commands

    /// <summary>Test Stripe API connection and toggle the connected state.</summary>
    public async Task ConnectProviderAsync()
    {
        // Works as a toggle: when already connected it only clears the local state and sets
        // PaymentConnected to false, without revoking or removing stored credentials.
        if (IsConnected)
        {
            ConnectedAccounts.Clear();
            OnPropertyChanged(nameof(ConnectedAccounts));
            IsConnected = false;
            ConnectionError = string.Empty;
            Save("PaymentConnected", false);
            return;
        }

        // AccountId must be set first; blank input shows CredentialsRequired and no request is
        // sent.
        if (string.IsNullOrWhiteSpace(AccountId))
        {
            ConnectionError = "CredentialsRequired";
            ShowStatus = true;
            // Runs without being awaited and hides the status and error after 3 seconds.
            _ = AutoClearStatusAsync();
            return;
        }

        IsConnecting = true;
        ConnectionError = string.Empty;

        // Call test-connection — it validates credentials and returns checkout URL
        GalriVio.PaymentLibrary.Core.Models.Stripe.StripeTestConnectionResponse? response = null;
        try
        {
            // The check runs on the app's own backend at the stripe/test-connection route and
            // sends only the connected account id.
            response = await _apiClient.SendPostRequest<
                GalriVio.PaymentLibrary.Core.Models.Stripe.StripeTestConnectionRequest,
                GalriVio.PaymentLibrary.Core.Models.Stripe.StripeTestConnectionResponse>(
                "stripe/test-connection",
                new GalriVio.PaymentLibrary.Core.Models.Stripe.StripeTestConnectionRequest
                {
                    ConnectedAccountId = AccountId
                });
        }
        catch (Exception ex)
        {
            // The exception text is reduced to a localization key, so raw technical messages never
            // reach the UI.
            ConnectionError = GetFriendlyError(ex.Message);
            IsConnecting = false;
            ShowStatus = true;
            _ = AutoClearStatusAsync();
            return;
        }

        if (response == null || !response.Success)
        {
            // A server message is translated when present; a null response or an empty message
            // gives StripeConnectionFailed.
            ConnectionError = !string.IsNullOrEmpty(response?.Message)
                ? GetFriendlyError(response.Message)
                : "StripeConnectionFailed";
            IsConnecting = false;
            ShowStatus = true;
            _ = AutoClearStatusAsync();
            return;
        }

        // A response that reports success still counts as failed when it has no URL.
        if (string.IsNullOrEmpty(response.Url))
        {
            ConnectionError = "StripeConnectionFailed";
            IsConnecting = false;
            ShowStatus = true;
            _ = AutoClearStatusAsync();
            return;
        }

        IsConnecting = false;
        IsConnected = true;
        ShowStatus = true;
        // Unlike the manual and OAuth flows, this saves only the connected flag; the account id
        // was saved earlier when AccountId was set.
        Save("PaymentConnected", true);
        var maskedId = AccountId.Length > 8
                        ? AccountId[..4] + "..." + AccountId[^4..]
                        : AccountId;
        // Added without clearing first; this branch is reached only when IsConnected was false.
        ConnectedAccounts.Add(new ConnectedPaymentAccount
        {
            ProviderName = "Stripe Payment",
            AccountId = AccountId,
            MaskedId = maskedId,
        });
        OnPropertyChanged(nameof(ConnectedAccounts));
    }


    /// <summary>Onay alındıktan sonra Stripe bağlantısını keser.</summary>
    public async Task DisconnectWithConfirmationAsync()
    {
        // Logged before the dialog opens, so it records the request whether or not the user
        // confirms.
        _telemetry.Log("session_payment_disconnect_requested", new (string, object)[]
        {
            ("connection_mode", _connectionMode ?? string.Empty),
            ("is_oauth_connected", IsOAuthMode),
            ("had_selected_reader", HasSelectedReader),
        });
        var title = _l10n["DisconnectConfirmTitle"] + " Stripe?";
        // DisconnectStripeAsync is passed to the dialog as the action for the Disconnect button;
        // this method itself changes no connection state.
        await _userDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning, _l10n["DisconnectConfirmDesc"], title,
            _l10n["Disconnect"], DisconnectStripeAsync,
            _l10n["Cancel"]);
    }

    /// <summary>Connect button handler (OAuth).</summary>
    public async Task ConnectWithOAuthAsync()
    {
        _telemetry.Log("session_payment_oauth_connect_clicked", new (string, object)[]
        {
            ("provider", _selectedProvider ?? string.Empty),
            ("connection_mode", _connectionMode ?? string.Empty),
            ("is_oauth_connecting", IsOAuthConnecting),
        });
        // The click is logged even when it is ignored because a flow is already running.
        if (IsOAuthConnecting)
            return;

        IsOAuthConnecting = true;
        ConnectionError = string.Empty;
        try
        {
            // A false result and a thrown exception lead to the same error key and error dialog.
            if (await _stripeOAuth.AuthorizeAsync())
            {
                // A null account id from the service becomes an empty string, which the masking
                // below then leaves as is.
                AccountId = _stripeOAuth.ConnectedAccountId ?? "";
                ConnectionMode = ConnectionModeOAuth;
                IsConnected = true;
                ShowStatus = true;
                Save("PaymentConnected", true);

                ConnectedAccounts.Clear();
                var oauthMasked = AccountId.Length > 8
                    ? AccountId[..4] + "..." + AccountId[^4..]
                    : AccountId;
                ConnectedAccounts.Add(new ConnectedPaymentAccount
                {
                    ProviderName = "Stripe Payment (OAuth)",
                    AccountId = AccountId,
                    MaskedId = oauthMasked,
                });
                OnPropertyChanged(nameof(ConnectedAccounts));
                _telemetry.Log("session_payment_oauth_connected", new (string, object)[]
                {
                    ("provider", _selectedProvider ?? string.Empty),
                    ("connection_mode", _connectionMode ?? string.Empty),
                    ("has_account_id", !string.IsNullOrEmpty(AccountId)),
                });
            }
            else
            {
                // OAuth flow failed — show localized error with actual details
                ConnectionError = "StripeOAuthFailed";
                ShowStatus = true;
                _ = AutoClearStatusAsync();
                // The dialog is awaited after the status timer starts, so the inline status may
                // clear while the dialog is still open.
                await ShowStripeErrorDialogAsync();
            }
        }
        catch (Exception ex)
        {
            // The exception is ignored; the dialog reads its details from the service's last error
            // code and message.
            _ = ex; // suppress IDE0059 warning
            ConnectionError = "StripeOAuthFailed";
            ShowStatus = true;
            _ = AutoClearStatusAsync();
            await ShowStripeErrorDialogAsync();
        }
        finally
        {
            // Resets the in-progress flag on every path so the button can be used again.
            IsOAuthConnecting = false;
        }
    }

    /// <summary>Localized dialog göster — OAuth hatasını kullanıcıya iletir.</summary>
    private async Task ShowStripeErrorDialogAsync()
    {
        // With no recorded error code, no dialog is shown.
        var code = _stripeOAuth.LastErrorCode;
        if (code == GalriVio.Client.PaymentLibrary.Enums.StripeConnectErrorCode.None) return;

        var localizedKey = $"StripeConnectError_{code}";
        var message = _l10n[localizedKey];

        // Ham Stripe hata mesajını da göster (debug/bilgi)
        var rawMessage = _stripeOAuth.LastErrorMessage;
        // The raw Stripe message is appended after a blank line under the localized text; for
        // ConnectNotEnabled the raw message replaces it, and when there is no raw message only the
        // localized text is shown.
        var displayMessage = string.IsNullOrWhiteSpace(rawMessage)
            ? message
            : code == GalriVio.Client.PaymentLibrary.Enums.StripeConnectErrorCode.ConnectNotEnabled
                ? rawMessage
                : $"{message}\n\n{rawMessage}";

        // The second argument is the fallback text used as the dialog title.
        var title = _l10n.Text("StripeConnectErrorTitle", "Payment");

        await _userDialogs.ShowDialogMessageAsync(UserDialogNotifierType.Error, displayMessage, title, "OK");
    }

    /// <summary>Disconnect OAuth and clear stored credentials.</summary>
    public async Task DisconnectOAuthAsync()
    {
        // Unlike DisconnectStripeAsync, this leaves the stored manual key, the connection error
        // and the status display unchanged.
        await _stripeOAuth.RevokeAsync();
        ConnectedAccounts.Clear();
        OnPropertyChanged(nameof(ConnectedAccounts));
        IsConnected = false;
        AccountId = string.Empty;
        Save("PaymentConnected", false);
    }

    /// <summary>Disconnect Stripe and clear credentials.</summary>
    public async Task DisconnectStripeAsync()
    {
        // OAuth connections are revoked through the service; any other mode only clears the
        // credentials held in the service.
        if (_connectionMode == ConnectionModeOAuth)
            await _stripeOAuth.RevokeAsync();
        else
            _stripeOAuth.ClearCredentials();
        AccountId = string.Empty;
        // The stored manual key is blanked in both modes, so LoadSettings no longer finds
        // credentials from it.
        Save("StripeManual_SecretKey", string.Empty);
        Save("PaymentConnected", false);
        ConnectedAccounts.Clear();
        OnPropertyChanged(nameof(ConnectedAccounts));
        IsConnected = false;
        ConnectionError = string.Empty;
        ShowStatus = false;
        // Refreshes every binding, including computed properties such as IsCardReaderAvailable and
        // MaskedAccountId.
        OnPropertyChanged(string.Empty);
    }
    #endregion

    /// <summary>
    /// The two OAuth properties read the service directly and have no backing field, so their
    /// change is announced when the service raises its event.
    /// </summary>
    private void OnStripeOAuthChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(IsOAuthConnected));
        OnPropertyChanged(nameof(OAuthAccountId));
    }

    /// <summary>Stripe API hata mesajlarını kullanıcı dostu yerelleştirme key'ine çevirir.</summary>
    private static string GetFriendlyError(string message)
    {
        // Checked in order, so the first match wins: "No such currency" gives AccountNotFound, not
        // UnsupportedCurrency.
        if (message.Contains("Invalid API Key", StringComparison.OrdinalIgnoreCase))
            return "InvalidApiKey";
        if (message.Contains("does not have access to account", StringComparison.OrdinalIgnoreCase))
            return "AccountAccessRevoked";
        if (message.Contains("No such", StringComparison.OrdinalIgnoreCase))
            return "AccountNotFound";
        // Any message mentioning currency that matched none of the checks above ends here.
        if (message.Contains("currency", StringComparison.OrdinalIgnoreCase))
            return "UnsupportedCurrency";
        // Default — teknik detay göstermeyelim
        return "CheckCredentials";
    }

    private async Task AutoClearStatusAsync()
    {
        // The 3-second delay is fixed; after it, the status and error are cleared whatever is
        // being shown at that moment.
        await Task.Delay(3000);
        ShowStatus = false;
        ConnectionError = string.Empty;
    }

    /// <summary>Persists a setting, ignoring failures.</summary>
    private void Save<T>(string key, T value)
    {
        // The returned task is not awaited, so the setter returns before the write completes, and
        // only exceptions thrown synchronously by the call are caught here.
        try { _settingsService.SaveSettingAsync(key, value); } catch { }
    }
    #region Disposable
    public override void Dispose()
    {
        // After base disposal, the OAuth event handler is removed and the Stripe HTTP client is
        // disposed, the two resources this class owns.
        base.Dispose();
        _stripeOAuth.AuthorizationChanged -= OnStripeOAuthChanged;
        _stripeApiClient.Dispose();
    }
    #endregion
}
