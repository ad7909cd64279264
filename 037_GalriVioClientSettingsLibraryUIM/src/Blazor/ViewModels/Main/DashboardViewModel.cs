/*
 * Backs a Blazor dashboard page in a MAUI app. It gathers subscription, AI-credit, event-count,
 * update, changelog, product-card and tutorial-video state into observable properties the page
 * binds to, and turns the page's button clicks into navigation, paywall calls and telemetry.
 * InitializeAsync starts the loading. Most loaders do their work on a thread-pool task and then
 * write properties through MainThread.BeginInvokeOnMainThread, so change notifications are raised
 * on the UI thread. The constructor subscribes to events on the update, auth, white-label, event
 * and paywall services so the state stays current after startup, and Dispose detaches every one of
 * those handlers. The page must pass in its JS runtime and NavigationManager through the two
 * setters before scrolling and navigation do anything.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using GalriVio.LicensingLibrary.Core;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main;

/// <summary>
/// Inherits ObservableObject, whose SetProperty raises PropertyChanged only when the value really
/// changes and returns whether it did; several setters below use that return value to also notify
/// computed properties that depend on them.
/// </summary>
public class DashboardViewModel : ObservableObject, IDisposable
{
    private readonly GalriVio.Client.AppInformationLibrary.Services.ApplicationInformationService _appInformationService;
    private readonly GalriVio.Client.CommonLibrary.Interfaces.ISecureNavigationService _navService;
    private readonly GalriVio.Client.CommonLibrary.Interfaces.IAccountInfoManager _accountInfoManager;
    private readonly GalriVio.Client.CommonLibrary.Interfaces.IDeviceLicenseInfoManager _licenseManager;
    private readonly GalriVio.Client.UserDataLibrary.Interfaces.IUserDataService _userDataService;
    private readonly EventManagementService _eventManagementService;
    private readonly GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces.IPaywallService _paywallService;
    private readonly GalriVio.Client.AuthLibrary.Interfaces.IAuthService _authService;
    private readonly GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry _telemetry;
    /// <summary>
    /// Optional because the constructor defaults it to null, so every use below is null-guarded.
    /// </summary>
    private readonly WhiteLabelService? _whiteLabelService;
    private readonly AppUpdateService _appUpdate;

    // Blazor-specific fields
    private Microsoft.JSInterop.IJSRuntime? _jsRuntime;
    /// <summary>
    /// Stays null until SetNavigationManager is called; navigation uses ?. so those actions
    /// silently do nothing before then.
    /// </summary>
    private Microsoft.AspNetCore.Components.NavigationManager? _navigationManager;

    // Metrics
    private int _aiCredits;
    /// <summary>
    /// False until a credits load succeeds, so the page shows a dash instead of a misleading 0.
    /// </summary>
    private bool _creditsLoaded;
    private int _eventCount;
    private int _subscriptionDaysLeft;
    private bool _isSubscriptionPerpetual;
    /// <summary>
    /// This field and the four after it are written only by ApplyLicenseSnapshot, which then raises
    /// the computed properties that read them.
    /// </summary>
    private string? _planDisplayName;
    private string? _planIdentifier;
    private bool _isTrialSubscription;
    private bool _hasPaidSubscription;
    private bool _hasAllFeatures;
    private int _trialDaysLeft;
    private bool _isUpdateModalOpen;
    /// <summary>
    /// Set only after a changelog fetch succeeds, so a failed fetch is retried the next time the
    /// update modal opens.
    /// </summary>
    private bool _changelogLoaded;
    private bool _showPromoSections;
    // ── Subscription metrics ──
    public DashboardPageOptions PageOptions { get; }

    // In-page paywall attribution. The provider only reports outcomes; where the
    // paywall was opened from is tracked here before each Show call.
    private string _lastPaywallKind = "subscribe";

    /// <summary>
    /// Returns null instead of a blank or whitespace name, so the page can tell there is no name to
    /// greet with.
    /// </summary>
    public string? UserFirstName => string.IsNullOrWhiteSpace(_accountInfoManager.Current?.Name) ? null : _accountInfoManager.Current.Name;
    public int AiCredits
    {
        get => _aiCredits;
        // AiCreditsDisplay is computed from this value, so it is notified too whenever the value
        // changes.
        private set { if (SetProperty(ref _aiCredits, value)) OnPropertyChanged(nameof(AiCreditsDisplay)); }
    }
    public bool CreditsLoaded { get => _creditsLoaded; private set { if (SetProperty(ref _creditsLoaded, value)) OnPropertyChanged(nameof(AiCreditsDisplay)); } }
    /// <summary>
    /// "N0" formats with the current culture's group separators and no decimals, e.g. 12500 becomes
    /// "12,500" in en-US.
    /// </summary>
    public string AiCreditsDisplay => _creditsLoaded ? _aiCredits.ToString("N0") : "—";
    public int EventCount
    {
        get => _eventCount;
        private set => SetProperty(ref _eventCount, value);
    }

    public int SubscriptionDaysLeft
    {
        get => _subscriptionDaysLeft;
        // Also notifies SubscriptionDaysLeftText, which is derived from this value.
        private set { if (SetProperty(ref _subscriptionDaysLeft, value)) OnPropertyChanged(nameof(SubscriptionDaysLeftText)); }
    }
    public bool IsSubscriptionPerpetual
    {
        get => _isSubscriptionPerpetual;
        private set { if (SetProperty(ref _isSubscriptionPerpetual, value)) OnPropertyChanged(nameof(SubscriptionDaysLeftText)); }
    }
    /// <summary>
    /// A perpetual license shows "∞" whatever the day count; otherwise the count is shown, e.g. 30
    /// gives "30".
    /// </summary>
    public string SubscriptionDaysLeftText => IsSubscriptionPerpetual ? "∞" : SubscriptionDaysLeft.ToString();
    /// <summary>
    /// When the license has no plan display name, falls back to a localized label chosen by the
    /// trial flag.
    /// </summary>
    public string SubscriptionTierName => _planDisplayName ?? LocalizationService.GetValue(_isTrialSubscription ? "TrialSubscription" : "SubscriptionLabel", "Settings");

    public bool IsTopTierPlan => _hasAllFeatures;
    /// <summary>
    /// Paid, non-trial subscriptions get the purple chip; trials and accounts with no subscription
    /// get the neutral one.
    /// </summary>
    public string SubscriptionTierChipStyle => _hasPaidSubscription
        ? "background:var(--purple-50);color:var(--purple-600);border:1px solid var(--purple-100);"
        : "background:var(--neutral-100);color:var(--neutral-600);border:1px solid var(--neutral-200);";
    // ── Trial banner ──
    public bool ShowTrialBanner => TrialDaysLeft > 0;
    /// <summary>
    /// Written only in LoadSubscriptionInfoCore; any positive value shows the trial banner.
    /// </summary>
    public int TrialDaysLeft
    {
        get => _trialDaysLeft;
        private set { if (SetProperty(ref _trialDaysLeft, value)) OnPropertyChanged(nameof(ShowTrialBanner)); }
    }

    // ── Update banner ──
    public string? LatestVersion { get; private set; } = "";
    /// <summary>
    /// Has no notifying setter of its own; OnAppUpdateChanged raises it when the update service
    /// changes.
    /// </summary>
    public bool IsTestVersion => _appUpdate.IsUpdateAvailable && _appUpdate.IsTestVersion;
    /// <summary>
    /// CheckForUpdate leaves LatestVersion empty when no update is available, which hides the
    /// banner.
    /// </summary>
    public bool ShowUpdateBanner => !string.IsNullOrEmpty(LatestVersion);
    public bool IsUpdateModalOpen
    {
        get => _isUpdateModalOpen;
        // Public setter so the page can close the modal directly.
        set => SetProperty(ref _isUpdateModalOpen, value);
    }

    private List<ChangelogVersionGroup> _changelogGroups = new();
    public List<ChangelogVersionGroup> ChangelogGroups
    {
        get => _changelogGroups;
        // HasChangelog is derived from the list count, so it is notified alongside.
        private set { if (SetProperty(ref _changelogGroups, value)) OnPropertyChanged(nameof(HasChangelog)); }
    }
    public bool HasChangelog => _changelogGroups.Count > 0;

    private string _latestUpdateDescription = "";
    public string LatestUpdateDescription
    {
        get => _latestUpdateDescription;
        private set => SetProperty(ref _latestUpdateDescription, value);
    }
    /// <summary>
    /// The backing field is written only on the UI thread, inside RefreshShowPromoSections.
    /// </summary>
    public bool ShowPromoSections => _showPromoSections;

    private void RefreshShowPromoSections()
    {
        // The white-label and license checks run on a thread-pool task; only the final write is
        // sent back to the UI thread.
        _ = Task.Run(() =>
        {
            try
            {
                // Promos are hidden only when the setting is explicitly true; any null along the
                // chain counts as not hidden.
                var hide = _whiteLabelService?.GetCurrent()?.ResponseObject?.ActiveSettings?.HidePromoSections == true;
                // Promos are allowed when there is no license at all or the license has no active
                // white-label.
                var showPromo = _licenseManager?.Current == null ||
                                !LocalTokenInfoExtensions.IsWhiteLabelActive(_licenseManager.Current.LicenseData);
                // For example, hide false with no white-label gives true, while hide true gives
                // false regardless of the license.
                var value = !hide && showPromo;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Skips the notification when the computed value matches the current one.
                    if (_showPromoSections == value) return;
                    _showPromoSections = value;
                    OnPropertyChanged(nameof(ShowPromoSections));
                });
            }
            catch { }
        });
    }

    private void OnUserInfoRefreshedForPromo()
    {
        RefreshShowPromoSections();
    }

    private void OnUserInfoRefreshedForLicense()
    {
        // LoadSubscriptionInfo only queues background work; its own errors are handled inside the
        // core method.
        try { LoadSubscriptionInfo(); } catch { }
        // The credits reload is not awaited; LoadAiCreditsAsync swallows its own failures.
        _ = LoadAiCreditsAsync();
    }

    /// <summary>
    /// Adapter that matches the white-label event signature; the payload is ignored and the value
    /// is recomputed from the services.
    /// </summary>
    private void OnWhiteLabelChangedForPromo(object? sender, GalriVio.UserDataLibrary.Core.Models.Dto.WhiteLabelingDtoModel e)
    {
        OnUserInfoRefreshedForPromo();
    }

    // ── Products (2 shown, max 3) ──
    public List<ProductItem> Products { get; }

    // Builds the above-events "our products" cards from the website’s product-cards file when present,
    // otherwise uses the in-code defaults.
    private static List<ProductItem> ProductsFromSite(IEnumerable<GalriVio.AppInformationLibrary.Core.Models.ProductCardDto>? cards)
    {
        // Null cards and cards with neither a title nor an image are dropped, and null strings
        // become empty. A card with only a title is kept with an empty ImageUrl, and a null input
        // gives an empty list.
        return (cards ?? Enumerable.Empty<GalriVio.AppInformationLibrary.Core.Models.ProductCardDto>())
            .Where(c => c != null && (!string.IsNullOrWhiteSpace(c.Title) || !string.IsNullOrWhiteSpace(c.ImageUrl)))
            .Select(c => new ProductItem
            {
                Title = c.Title ?? "",
                Description = c.Description ?? "",
                ImageUrl = c.ImageUrl ?? "",
                DiscoverUrl = c.Url ?? ""
            })
            .ToList();
    }

    // Latest tutorial videos from the configured playlist, fetched from YouTube’s public atom feed.
    private List<VideoItem> _videos = new();
    /// <summary>
    /// One static client shared by every instance, with a 10-second timeout per request.
    /// </summary>
    private static readonly HttpClient _tutorialHttp = CreateTutorialHttp();

    private static HttpClient CreateTutorialHttp()
    {
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        // TryAddWithoutValidation sets a browser-style User-Agent without the header parser
        // checking its format.
        http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (GalriVio PhotoBoothPro)");
        return http;
    }

    /// <summary>
    /// The list is replaced as a whole rather than changed in place, and each replacement is
    /// followed by a Videos notification.
    /// </summary>
    public List<VideoItem> Videos => _videos;

    /// <summary>
    /// Base key only; the stored value is a JSON array of two-element string arrays.
    /// </summary>
    private const string TutorialCacheKey = "dashboard_tutorial_videos_v1"; // [[videoId, title], …]

    // Playlist comes from the website’s app-info data so it can change without an app update; the
    // cache key is namespaced by playlist so switching playlists doesn’t reuse stale videos.
    private readonly string _tutorialPlaylistId;
    /// <summary>
    /// Base key plus "_" plus the playlist id, e.g. playlist "abc" gives
    /// "dashboard_tutorial_videos_v1_abc".
    /// </summary>
    private readonly string _tutorialCacheKey;
    /// <summary>
    /// Holds trimmed ids compared ordinally; it filters both the live feed and the cached list.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<string> _hiddenVideoIds;

    /// <summary>
    /// Tries the live feed first and caches a non-empty result. On a network error or an empty
    /// result it falls back to the cache, and if that also yields nothing it leaves the current
    /// list in place.
    /// </summary>
    private async Task LoadTutorialVideosAsync()
    {
        // With no playlist configured nothing is fetched, so Videos stays empty.
        if (string.IsNullOrEmpty(_tutorialPlaylistId)) return;
        try
        {
            // The playlist id is escaped before it goes into the query string.
            var url = $"https://www.youtube.com/feeds/videos.xml?playlist_id={Uri.EscapeDataString(_tutorialPlaylistId)}";
            var xml = await _tutorialHttp.GetStringAsync(url);
            var items = ParseTutorialFeed(xml, _hiddenVideoIds);
            // An empty result, from a parse failure or from every entry being hidden, falls
            // through to the cache instead of clearing the list.
            if (items.Count > 0)
            {
                _videos = items;
                OnPropertyChanged(nameof(Videos));
                try
                {
                    // Only id and title are stored, as plain string arrays, so the cached format
                    // does not depend on VideoItem's shape.
                    var toCache = items.Select(v => new[] { v.VideoId, v.Title }).ToList();
                    Microsoft.Maui.Storage.Preferences.Default.Set(_tutorialCacheKey,
                        System.Text.Json.JsonSerializer.Serialize(toCache), null);
                }
                catch { }
                // Returning here skips the cache read.
                return;
            }
        }
        catch { /* network unavailable or feed changed — try cache below */ }

        try
        {
            // Returns an empty string when nothing has been cached under this key.
            var cached = Microsoft.Maui.Storage.Preferences.Default.Get(_tutorialCacheKey, "", null);
            if (!string.IsNullOrEmpty(cached))
            {
                var pairs = System.Text.Json.JsonSerializer.Deserialize<List<string[]>>(cached);
                if (pairs != null && pairs.Count > 0)
                {
                    // The hidden filter is applied again because the hidden list can change after
                    // the cache was written. Entries with a missing id are dropped, and a missing
                    // title becomes "".
                    var items = pairs
                        .Where(a => a.Length >= 1 && !string.IsNullOrEmpty(a[0]) && !_hiddenVideoIds.Contains(a[0]))
                        .Select(a => new VideoItem { VideoId = a[0], Title = a.Length > 1 ? a[1] : "" })
                        .ToList();
                    // If filtering leaves nothing, the list already shown is kept.
                    if (items.Count > 0)
                    {
                        _videos = items;
                        OnPropertyChanged(nameof(Videos));
                    }
                }
            }
        }
        catch { /* no usable cache — keep whatever is currently shown */ }
    }

    // Reads the playlist’s atom feed: each <entry> holds the video id (<yt:videoId>) and its <title>.
    private static List<VideoItem> ParseTutorialFeed(string xml, HashSet<string> hidden)
    {
        var items = new List<VideoItem>();
        // Any exception during parsing returns an empty list, which also discards entries
        // collected before the error.
        try
        {
            // Entries and titles are in the Atom namespace, while videoId is in the YouTube
            // namespace, so each name needs the right prefix.
            var atom = (XNamespace)"http://www.w3.org/2005/Atom";
            var ytNs = (XNamespace)"http://www.youtube.com/xml/schemas/2015";
            foreach (var entry in XDocument.Parse(xml).Descendants(atom + "entry"))
            {
                var id = entry.Element(ytNs + "videoId")?.Value?.Trim();
                // Entries without an id, or with a hidden id, are skipped.
                if (string.IsNullOrEmpty(id) || hidden.Contains(id)) continue;
                var title = entry.Element(atom + "title")?.Value?.Trim() ?? "";
                items.Add(new VideoItem { VideoId = id, Title = title });
            }
        }
        catch { return new List<VideoItem>(); }
        // The playlist feed is oldest-first — reverse so the most recent tutorial videos show first.
        items.Reverse();
        return items;
    }

    // ── Constructor ──
    public DashboardViewModel(
        GalriVio.Client.AppInformationLibrary.Services.ApplicationInformationService appInformationService,
        GalriVio.Client.CommonLibrary.Interfaces.ISecureNavigationService navService,
        GalriVio.Client.CommonLibrary.Interfaces.IAccountInfoManager accountInfoManager,
        GalriVio.Client.CommonLibrary.Interfaces.IDeviceLicenseInfoManager licenseManager,
        GalriVio.Client.UserDataLibrary.Interfaces.IUserDataService userDataService,
        EventManagementService eventManagementService,
        GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces.IPaywallService paywallService,
        GalriVio.Client.AuthLibrary.Interfaces.IAuthService authService,
        GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry telemetry,
        AppUpdateService appUpdate,
        WhiteLabelService? whiteLabelService = null,
        DashboardPageOptions? pageOptions = null)
    {
        // Uses default options when none are injected.
        PageOptions = pageOptions ?? new DashboardPageOptions();

        // Where the tutorial videos come from — the playlist, and which of its videos are hidden — is set
        // on the website’s app-info data. Namespace the video cache by playlist so switching playlists
        // doesn’t reuse stale videos.
        var ai = appInformationService?.Current;
        // A missing playlist id becomes "", which turns off video loading.
        _tutorialPlaylistId = ai?.TutorialPlaylistId?.Trim() ?? "";
        _tutorialCacheKey = TutorialCacheKey + "_" + _tutorialPlaylistId;
        // Blank entries are dropped and the rest trimmed, so " id " in the configuration matches
        // "id" from the feed.
        _hiddenVideoIds = new HashSet<string>(
            (ai?.TutorialHiddenVideoIds ?? new List<string>()).Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()),
            StringComparer.Ordinal);

        // Product cards are read once here and are not refreshed for the life of this instance.
        Products = ProductsFromSite(appInformationService?.Current?.ProductCards);

        _appInformationService = appInformationService;
        _navService = navService;
        _accountInfoManager = accountInfoManager;
        _licenseManager = licenseManager;
        _userDataService = userDataService;
        _eventManagementService = eventManagementService;
        _paywallService = paywallService;
        _authService = authService;
        _telemetry = telemetry;
        _whiteLabelService = whiteLabelService;
        _appUpdate = appUpdate;

        // Keep the update banner/modal state in sync after the startup check completes.
        _appUpdate.Changed += OnAppUpdateChanged;

        // Re-read the subscription state whenever the user-info refresh lands.
        _authService.UserInfoRefreshed += OnUserInfoRefreshedForPromo;
        // Two handlers on the same event, subscribed in this order: the promo visibility is
        // refreshed, then subscription and credits reload.
        _authService.UserInfoRefreshed += OnUserInfoRefreshedForLicense;

        // Same for the white-label visibility.
        if (_whiteLabelService != null)
        {
            // Subscribed only when the optional service was provided; Dispose checks the same
            // condition.
            _whiteLabelService.WhiteLabelChanged += OnWhiteLabelChangedForPromo;
        }

        // Real-time updates
        _eventManagementService.CurrentEventChanged += OnEventSetChanged;
        // These three events all trigger the same recount of events.
        _eventManagementService.NewEventCreated += OnEventSetChanged;
        _eventManagementService.EventImportCompleted += OnEventSetChanged;
        // Telemetry attribution: an import finishing means a photographer maps this
        // dashboard to a real imported session (the most important activation moment).
        _eventManagementService.EventImportCompleted += OnEventImportTelemetry;

        // Paywall outcomes are attributed to where the paywall was opened from.
        _paywallService.PurchaseProcessingStarted += OnPaywallProcessing;
        // The three paywall handlers log whatever kind was last set by AddAiCredits or
        // OpenSubscribePage, "subscribe" by default.
        _paywallService.PaywallCompleted += OnPaywallPurchased;
        _paywallService.PaywallDismissed += OnPaywallDismissed;
    }

    private void OnPaywallProcessing(object? sender, EventArgs e)
    {
        _telemetry.Event("paywall_purchase_processing");
        _telemetry.Log("paywall_purchase_processing", ("kind", _lastPaywallKind));
    }

    private void OnPaywallPurchased(object? sender, EventArgs e)
    {
        _telemetry.Event("paywall_purchased");
        _telemetry.Log("paywall_purchased", ("kind", _lastPaywallKind));
    }

    private void OnPaywallDismissed(object? sender, EventArgs e)
    {
        _telemetry.Event("paywall_dismissed");
        _telemetry.Log("paywall_dismissed", ("kind", _lastPaywallKind));
    }

    /// <summary>
    /// Called by the page once it has these Blazor services; until then the related actions do
    /// nothing.
    /// </summary>
    public void SetJSRuntime(IJSRuntime jsRuntime) => _jsRuntime = jsRuntime;
    public void SetNavigationManager(NavigationManager navigationManager) => _navigationManager = navigationManager;

    // ── Initialisation ──
    public async Task InitializeAsync()
    {
        // Awaits the event-count query; subscription and credit loads are queued inside and not
        // awaited.
        await LoadMetricsAsync();
        // Sets LatestVersion without a notification, so the page sees it on its next render.
        CheckForUpdate();
        // Tutorial videos are only fetched if they can be shown. Raises the Videos property when done.
        if (PageOptions.ShowLearnVideos) _ = LoadTutorialVideosAsync();
        _telemetry.Event("dashboard_shown");
        _telemetry.Log("dashboard_shown", ("event_count", EventCount));
        // Prefetches the changelog only when an update exists, so the banner's short description
        // can appear.
        if (ShowUpdateBanner) _ = LoadChangelogAsync();

        // Check the server for account/subscription/license changes and reload them when found.
        _ = Task.Run(RefreshLicenseAndReloadAsync);
    }

    // Forces a fresh user-info refresh (which rebuilds the license + subscription caches).
    private async Task RefreshLicenseAndReloadAsync()
    {
        // A logged-out user or a failed refresh keeps the data already loaded.
        if (!_authService.IsLoggedin) return;
        if (!await _authService.RefreshUserInfoAsync()) return;
        LoadSubscriptionInfo();
        _ = LoadAiCreditsAsync();
    }

    private async Task LoadMetricsAsync()
    {
        // Only queues background work and returns at once.
        LoadSubscriptionInfo();
        await LoadEventsCountAsync();
        // Raises ShowPromoSections when the computed value actually changes.
        RefreshShowPromoSections();
        // Credits come from a server call, so they load in the background.
        _ = Task.Run(LoadAiCreditsAsync);
    }

    private void LoadSubscriptionInfo()
    {
        // License parsing and date math run off the UI thread.
        _ = Task.Run(LoadSubscriptionInfoCore);
    }

    /// <summary>
    /// Computes every value first, then applies them together on the UI thread.
    /// </summary>
    private void LoadSubscriptionInfoCore()
    {
        try
        {
            var currentLicense = _licenseManager.Current;
            var licenseData = currentLicense?.LicenseData;
            var isTrial = LocalTokenInfoExtensions.IsTrialSubscription(licenseData);
            int? daysLeftValue = null;
            // Perpetual requires license data; a missing license counts as not perpetual.
            var isPerpetual = currentLicense?.LicenseData != null && LocalTokenInfoExtensions.IsPerpetualForDisplay(currentLicense.LicenseData);
            // Days remaining are computed only for non-perpetual licenses that have data.
            if (!isPerpetual && currentLicense?.LicenseData != null)
            {
                var expirationTime = LocalTokenInfoExtensions.GetExpirationTime(currentLicense.LicenseData);
                if (expirationTime.HasValue)
                {
                    expirationTime = LocalTokenInfoExtensions.GetExpirationTime(currentLicense.LicenseData);
                    var daysLeft = expirationTime != null ? (expirationTime - DateTime.UtcNow)?.TotalDays : null;
                    // Rounds partial days up and clamps expired licenses to 0, e.g. 2.1 days gives
                    // 3 and -0.5 days gives 0.
                    daysLeftValue = daysLeft > 0 ? (int)Math.Ceiling(daysLeft.Value) : 0;
                }
            }

            // Captured here so the UI-thread callback does not read the license manager again.
            var hasLicenseData = currentLicense?.LicenseData != null;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Applied even without license data, so the tier name, chip and top-tier flags
                // fall back to their defaults.
                ApplyLicenseSnapshot(licenseData);
                // Without license data, the day counters keep their previous values.
                if (!hasLicenseData) return;
                IsSubscriptionPerpetual = isPerpetual;
                // Perpetual licenses and licenses with no expiry leave the previous day count
                // unchanged.
                if (daysLeftValue.HasValue)
                    SubscriptionDaysLeft = daysLeftValue.Value;
                // A trial with 3 days left sets TrialDaysLeft to 3 and shows the banner; a
                // non-trial license sets 0 and hides it.
                TrialDaysLeft = isTrial ? SubscriptionDaysLeft : 0;
            });
        }
        catch
        {
        }
    }

    // Pulls every "current subscription" value in one go from this single license snapshot — so the
    // grid, the top bar, and the cancel flow never disagree. Must run on the UI thread (raises
    // notifications).
    private void ApplyLicenseSnapshot(GalriVio.Client.CommonLibrary.Models.LocalTokenInfo? licenseData)
    {
        // A null license gives a null name, which makes SubscriptionTierName use its localized
        // fallback.
        _planDisplayName = licenseData?.GetPlanDisplayName();
        _planIdentifier = licenseData?.Subscription?.PlanIdentifier;
        _isTrialSubscription = licenseData.IsTrialSubscription();
        // Paid means a subscription object exists and it is not a trial.
        _hasPaidSubscription = licenseData?.Subscription != null && !_isTrialSubscription;
        // True only when every key in LicenseFeatureKeys.All is allowed; the loop stops at the
        // first denied key, and an empty key list leaves it true.
        var allFeatures = true;
        foreach (var f in LicenseFeatureKeys.All)
        {
            if (!licenseData.IsFeatureAllowed(f)) { allFeatures = false; break; }
        }
        _hasAllFeatures = allFeatures;
        // These properties are computed from plain fields, so they must be notified explicitly.
        OnPropertyChanged(nameof(SubscriptionTierName));
        OnPropertyChanged(nameof(SubscriptionTierChipStyle));
        OnPropertyChanged(nameof(ShowCancelSubscription));
        OnPropertyChanged(nameof(IsTopTierPlan));
    }

    /// <summary>
    /// Non-awaitable variant used by event handlers; a failed count leaves EventCount unchanged.
    /// </summary>
    private void LoadEventsCount()
    {
        _ = Task.Run(() =>
        {
            long count;
            try { count = _eventManagementService.CountEvents(); } catch { return; }
            // The long count is narrowed to int for display.
            MainThread.BeginInvokeOnMainThread(() => EventCount = (int)count);
        });
    }

    /// <summary>
    /// Awaits the count query itself; the write to EventCount is queued to the UI thread rather
    /// than awaited.
    /// </summary>
    private async Task LoadEventsCountAsync()
    {
        long count;
        try
        {
            count = await Task.Run(() => _eventManagementService.CountEvents());
        }
        catch
        {
            return;
        }
        MainThread.BeginInvokeOnMainThread(() => EventCount = (int)count);
    }

    /// <summary>
    /// The event payload is ignored; the whole set is counted again.
    /// </summary>
    private void OnEventSetChanged(object? sender, EventLocalEntity e) => LoadEventsCount();

    // Imports are the start of a session (the photographer's account now getting used),
    // so this is the most valuable single activation signal.
    private void OnEventImportTelemetry(object? sender, EventLocalEntity e)
        => _telemetry.Log("session_import_completed", ("event_local_id", e?.LocalId ?? 0));

    /// <summary>
    /// Refreshes the credits from the server, then reads the cached value. It is truncated to int,
    /// e.g. 12.9 gives 12, and any exception leaves the shown value and CreditsLoaded unchanged.
    /// </summary>
    private async Task LoadAiCreditsAsync()
    {
        try
        {
            // Refresh from server so the cached value is up-to-date; fall back to cache on error.
            await _userDataService.GetAiCreditsAsync();
            // With no cached data the count is 0, but it is still marked loaded.
            var credits = _userDataService.Current?.CreditsCount ?? 0f;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AiCredits = (int)credits;
                CreditsLoaded = true;
            });
        }
        catch { }
    }

    // ── Update check ──
    private void CheckForUpdate()
    {
        // Adds a "v" prefix, e.g. "2.3.1" gives "v2.3.1"; an empty string hides the banner.
        LatestVersion = _appUpdate.IsUpdateAvailable ? $"v{_appUpdate.LatestVersion}" : "";
    }

    private void OnAppUpdateChanged(object? sender, EventArgs e)
    {
        // LatestVersion has no notifying setter, so all three dependent properties are raised by
        // hand after it is recomputed.
        CheckForUpdate();
        OnPropertyChanged(nameof(LatestVersion));
        OnPropertyChanged(nameof(IsTestVersion));
        OnPropertyChanged(nameof(ShowUpdateBanner));
    }

    // ── Navigation / Actions ──
    public void GoToEventManagement(string source = "top")
    {
        // The source argument tells which dashboard button was used; the event count gives
        // context.
        _telemetry.Event("nav_event_management");
        _telemetry.Log("nav_event_management", ("source", source), ("event_count", EventCount));
        _navigationManager?.NavigateTo("/events");
    }

    public void CreateEvent()
    {
        _telemetry.Event("event_create_started");
        _telemetry.Log("event_create_started", ("event_count", EventCount));
        // The query flag asks the events page to open its create flow.
        _navigationManager?.NavigateTo("/events?create=true");
    }

    public void AddAiCredits()
    {
        // Set before showing the paywall so the outcome handlers tag this attempt as "credits".
        _lastPaywallKind = "credits";
        _telemetry.Event("credits_add_opened"); // → paywall_purchased(kind) / paywall_dismissed(kind)
        _telemetry.Log("credits_add_opened", ("current_credits", AiCredits));
        // Not awaited; the outcome arrives through the paywall service events.
        _ = _paywallService.ShowCreditsPaywallAsync();
    }

    public void OpenSubscribePage(string source = "banner")
    {
        _lastPaywallKind = "subscribe";
        _telemetry.Event("subscribe_opened");
        _telemetry.Log("subscribe_opened", ("source", source));
        // Passes null to the subscription paywall.
        _ = _paywallService.ShowSubscriptionPaywallAsync(null);
    }

    /// <summary>
    /// Shown only for app-store distribution with a paid, non-trial subscription.
    /// </summary>
    public bool ShowCancelSubscription => AppDistribution.IsAppStoreDistribution && _hasPaidSubscription;

    private bool _isCancelSubModalOpen;
    public bool IsCancelSubModalOpen
    {
        get => _isCancelSubModalOpen;
        set => SetProperty(ref _isCancelSubModalOpen, value);
    }

    private bool _showRefundOption;
    public bool ShowRefundOption
    {
        get => _showRefundOption;
        private set => SetProperty(ref _showRefundOption, value);
    }

    private DateTime? _subscriptionEndsAt;
    public DateTime? SubscriptionEndsAt
    {
        get => _subscriptionEndsAt;
        private set => SetProperty(ref _subscriptionEndsAt, value);
    }

    /// <summary>
    /// The modal opens right away with the refund option reset; the option appears later only if
    /// the renewal state allows it.
    /// </summary>
    public async void OpenCancelSubModal()
    {
        _telemetry.Event("subscription_cancel_started");
        _telemetry.Log("subscription_cancel_started", ("plan", _planIdentifier ?? "-"));
        ShowRefundOption = false;
        SubscriptionEndsAt = null;
        IsCancelSubModalOpen = true;

        // Windows and Android offer no in-app refund request.
        if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.Android)
            return;

        // A subscription that is still active but will not renew has already been cancelled, so
        // its end date and the refund option are offered.
        var state = await _paywallService.GetSubscriptionRenewalStateAsync();
        if (state != null && state.IsActive && !state.WillRenew)
        {
            SubscriptionEndsAt = state.ExpirationDate;
            ShowRefundOption = true;
        }
    }

    public void CloseCancelSubModal()
    {
        _telemetry.Event("subscription_cancel_dismissed");
        _telemetry.Log("subscription_cancel_dismissed", ("plan", _planIdentifier ?? "-"));
        IsCancelSubModalOpen = false;
    }

    public void ConfirmCancelSubscription()
    {
        _telemetry.Event("subscription_cancel_confirmed");
        _telemetry.Log("subscription_cancel_confirmed", ("plan", _planIdentifier ?? "-"));
        IsCancelSubModalOpen = false;
        _ = _paywallService.ShowManageSubscriptionAsync();
    }

    /// <summary>
    /// Closes the modal, waits for the refund flow and logs its status. Only Submitted and Failed
    /// show a toast; any other status shows nothing.
    /// </summary>
    public async void RequestRefund()
    {
        _telemetry.Event("refund_requested");
        _telemetry.Log("refund_requested", ("plan", _planIdentifier ?? "-"));
        IsCancelSubModalOpen = false;
        var res = await _paywallService.ShowRefundRequestAsync();
        _telemetry.Log("refund_result", ("status", res.ToString()));
        
        // Resolved from the service container at call time; if it is not registered, no toast is
        // shown.
        var toastSvc = GalriVio.Client.CommonLibrary.Helpers.ServiceHelper.GetService<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.ToastService>();
        if (res == GalriVio.Client.RevenueCatLibrary.Enums.RefundRequestStatus.Submitted)
        {
            toastSvc?.Show(GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("RefundRequested", "Settings"), null, GalriVio.Client.FoundationLibrary.UI.MAUI.Models.ToastType.Success);
        }
        else if (res == GalriVio.Client.RevenueCatLibrary.Enums.RefundRequestStatus.Failed)
        {
            toastSvc?.Show(GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("RefundFailed", "Settings"), null, GalriVio.Client.FoundationLibrary.UI.MAUI.Models.ToastType.Error);
        }
    }

    /// <summary>
    /// The modal opens before the changelog loads; if the changelog is already loaded, the load
    /// returns at once.
    /// </summary>
    public async void OpenUpdateModal()
    {
        _telemetry.Event("update_modal_opened");
        _telemetry.Log("update_modal_opened", ("latest_version", LatestVersion ?? ""));
        IsUpdateModalOpen = true;
        await LoadChangelogAsync();
    }

    public void CloseUpdateModal(string source = "x")
    {
        _telemetry.Event("update_modal_dismissed");
        _telemetry.Log("update_modal_dismissed", ("source", source), ("latest_version", LatestVersion ?? ""));
        IsUpdateModalOpen = false;
    }

    private async Task LoadChangelogAsync()
    {
        // Once loaded, the changelog is not fetched again for this instance.
        if (_changelogLoaded) return;
        try
        {
            // The app-info DTO can’t carry the merged changelog, so it comes from the dedicated endpoint.
            var releases = await _appUpdate.GetChangelogAsync();
            var groups = new List<ChangelogVersionGroup>();
            foreach (var release in releases)
            {
                var group = new ChangelogVersionGroup
                {
                    Version = $"v{release.VersionName}",
                    Description = string.IsNullOrWhiteSpace(release.ShortDescription) ? null : release.ShortDescription,
                };
                foreach (var note in release.Notes)
                {
                    group.Notes.Add(new ChangelogItem
                    {
                        TagClass = MapTagClass(note.Kind),
                        TagLabel = MapTagLabel(note.Kind),
                        Text = note.Note,
                    });
                }
                // Releases with no notes are left out of the list.
                if (group.Notes.Count > 0) groups.Add(group);
            }
            ChangelogGroups = groups;
            // Uses the first kept group in the order the endpoint returned them, or "" when there
            // are none.
            LatestUpdateDescription = groups.FirstOrDefault()?.Description ?? "";
            // A failure skips this line, so the next call tries again.
            _changelogLoaded = true;
        }
        catch { }
    }

    /// <summary>
    /// Feature gives "new", BugFix gives "fix", and every other kind gives "improve".
    /// </summary>
    private static string MapTagClass(GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind kind) => kind switch
    {
        GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind.Feature => "new",
        GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind.BugFix => "fix",
        _ => "improve",
    };

    /// <summary>
    /// Deprecation and BreakingChange get their own labels but share the "improve" class from
    /// MapTagClass; unlisted kinds read "Update".
    /// </summary>
    private static string MapTagLabel(GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind kind) => kind switch
    {
        GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind.Feature => "New",
        GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind.BugFix => "Fix",
        GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind.Deprecation => "Deprecated",
        GalriVio.Client.AppInformationLibrary.Enums.ChangelogNoteKind.BreakingChange => "Breaking",
        _ => "Update",
    };

    public void UpdateNow()
    {
        _telemetry.Event("app_update_download_opened");
        _telemetry.Log("app_update_download_opened",
            ("latest_version", LatestVersion ?? ""),
            ("has_link", !string.IsNullOrEmpty(_appUpdate.DownloadUrl)));
        // Not awaited, so the modal closes without waiting for the update page to open.
        _ = _appUpdate.OpenUpdateAsync();
        IsUpdateModalOpen = false;
    }

    // ── Product actions ──
    public void ViewAllProducts() => _ = Launcher.OpenAsync("https://www.vendor.example/software-services/");
    /// <summary>
    /// Telemetry is logged even when the card has no URL; in that case nothing opens.
    /// </summary>
    public void DiscoverProduct(ProductItem p)
    {
        _telemetry.Event("product_discover_opened");
        _telemetry.Log("product_discover_opened", ("product_title", p?.Title ?? string.Empty));
        if (string.IsNullOrWhiteSpace(p?.DiscoverUrl)) return;
        _ = Launcher.OpenAsync(p.DiscoverUrl!);
    }
    /// <summary>
    /// Opens the product's trial URL with no empty check.
    /// </summary>
    public void DownloadTrial(ProductItem p) => _ = Launcher.OpenAsync(p.TrialUrl);

    // ── Video actions ──
    public void OpenVideo(VideoItem v)
    {
        _telemetry.Event("tutorial_video_opened");
        _telemetry.Log("tutorial_video_opened", ("video_id", v?.VideoId ?? string.Empty), ("video_title", v?.Title ?? string.Empty));
        // Only a non-empty URL is opened; telemetry is sent either way.
        if (!string.IsNullOrEmpty(v.VideoUrl)) _ = Launcher.OpenAsync(v.VideoUrl);
    }
    /// <summary>
    /// The scroll is logged even without a JS runtime. The JS function receives the grid element id
    /// and a direction of -1, and any interop error is ignored.
    /// </summary>
    public async void ScrollVideosPrev()
    {
        _telemetry.Log("tutorial_videos_scrolled", ("direction", "prev"));
        if (_jsRuntime == null) return;
        try { await _jsRuntime.InvokeVoidAsync("dashboardInterop.scrollVideos", "videoGrid", -1); } catch { }
    }
    /// <summary>
    /// Same as the previous method with a direction of 1.
    /// </summary>
    public async void ScrollVideosNext()
    {
        _telemetry.Log("tutorial_videos_scrolled", ("direction", "next"));
        if (_jsRuntime == null) return;
        try { await _jsRuntime.InvokeVoidAsync("dashboardInterop.scrollVideos", "videoGrid", 1); } catch { }
    }

    public void Dispose()
    {
        // Detaches every handler the constructor attached, so the long-lived services do not keep
        // this instance alive or call into it after the page is gone.
        _eventManagementService.CurrentEventChanged -= OnEventSetChanged;
        _eventManagementService.NewEventCreated -= OnEventSetChanged;
        _eventManagementService.EventImportCompleted -= OnEventSetChanged;
        _eventManagementService.EventImportCompleted -= OnEventImportTelemetry;
        _paywallService.PurchaseProcessingStarted -= OnPaywallProcessing;
        _paywallService.PaywallCompleted -= OnPaywallPurchased;
        _paywallService.PaywallDismissed -= OnPaywallDismissed;
        _authService.UserInfoRefreshed -= OnUserInfoRefreshedForPromo;
        _authService.UserInfoRefreshed -= OnUserInfoRefreshedForLicense;
        if (_whiteLabelService != null)
            _whiteLabelService.WhiteLabelChanged -= OnWhiteLabelChangedForPromo;
        _appUpdate.Changed -= OnAppUpdateChanged;
        GC.SuppressFinalize(this);
    }
}
