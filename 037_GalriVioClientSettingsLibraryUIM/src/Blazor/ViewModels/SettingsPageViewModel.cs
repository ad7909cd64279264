/*
 * Backs the settings shell page. It holds the selected sub page and its content view, along with
 * the account, subscription, version and connectivity texts shown around it, and it provides the
 * commands behind the page's buttons. Sub pages come from a static registry filled through
 * RegisterSubPage. PageChangeRequested and SetActiveSubPage pass a page id to SetSelectedSubPage,
 * which checks license features, takes the view from the sub page cache and raises SubPageChanged.
 * The constructor subscribes to setting, event, white label, culture, login and connectivity
 * changes, and each handler refreshes state and raises change notifications. OnPageLoaded runs the
 * first-load steps (dashboard selection, paywall check), and logging out resets its flags so the
 * next load repeats them.
 */
using GalriVio.AppInformationLibrary.Core.Models;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.Helpers;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Collections.ObjectModel;
using System.Threading;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels
{
    /// <summary>
    /// Holds per-instance UI state, while the list of registered sub pages is static and so shared
    /// by every instance.
    /// </summary>
    public class SettingsPageViewModel : ObservableObject
    {
        /// <summary>
        /// Null means no white-label logo is set. The getter then yields "logomark.png" through
        /// ImageSource's implicit conversion from string, so bindings never read null.
        /// </summary>
        private ImageSource? appLogoSetting;
        public ImageSource AppLogoSetting
        {
            get => appLogoSetting ?? "logomark.png";
            set => SetProperty(ref appLogoSetting, value);
        }
        /// <summary>
        /// Square logo counterpart of AppLogoSetting, with the same null fallback to
        /// "logomark.png".
        /// </summary>
        private ImageSource? appLogoCollapsedSetting;
        public ImageSource AppLogoCollapsedSetting
        {
            get => appLogoCollapsedSetting ?? "logomark.png";
            set => SetProperty(ref appLogoCollapsedSetting, value);
        }

        /// <summary>
        /// Cache of sub page views keyed by page id. SetSelectedSubPage reads from it and evicts
        /// every other page, and logout clears it.
        /// </summary>
        private readonly ISettingsSubPageCache _subPageCache;
        private readonly IServiceProvider _serviceProvider;
        private readonly ApplicationInformationService _appInformationService;
        private readonly IAccountInfoManager _accountInfoManager;
        private readonly ISecureNavigationService _secureNavigationService;
        private readonly EventManagementService _eventManagementService;
        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly IAuthReadOnly _authService;
        private readonly IInternetConnectivityService _internetConnectivityService;
        private readonly IDeviceLicenseInfoManager _licenseRepository;
        private readonly IUserDataService _userDataService;
        private readonly ISettingsService _settingsService;
        private readonly ImageProcessorLocalService _imageService;
        private readonly IPaywallPageContainer _paywallPage;
        private readonly IRevenueCatPaywall _paywallService;
        private readonly WhiteLabelService _whiteLabelService;

        public event EventHandler<SettingsSubPageInfo>? SubPageChanged;
        public event EventHandler<bool>? SubPageVisibilityChanged; // New event for visibility
        /// <summary>
        /// Backing field read directly by the computed title, link and dashboard properties; it is
        /// set only through SelectedSubPageInfo so that their notifications fire.
        /// </summary>
        private SettingsSubPageInfo? selectedSubPageInfo;

        private bool _isWifiConnected;

        /// <summary>
        /// Guard for PageChangeRequested: while it is true, further requests are dropped rather
        /// than queued.
        /// </summary>
        private bool _isNavigating = false;

        public bool IsWifiConnected
        {
            get => _isWifiConnected;
            set
            {
                // The footer connection text depends on this flag, so a change also re-raises all
                // footer properties.
                if (_isWifiConnected != value)
                {
                    _isWifiConnected = value;
                    OnPropertyChanged(nameof(IsWifiConnected));
                    NotifyFooterStatusPropertiesChanged();
                }
            }
        }

        public bool IsNavigating
        {
            get => _isNavigating;
            set
            {
                if (_isNavigating != value)
                {
                    _isNavigating = value;
                    OnPropertyChanged(nameof(IsNavigating));
                }
            }
        }
        private readonly IStartupService _startupService;

        /// <summary>
        /// Stays false until the current event changes, because only the event-change handler
        /// updates it; an event already selected at construction is not reflected until then.
        /// </summary>
        private bool _isSettingsMenuItemsVisible = false;

        public bool IsSettingsMenuItemsVisible
        {
            get => _isSettingsMenuItemsVisible;
            set
            {
                if (_isSettingsMenuItemsVisible != value)
                {
                    _isSettingsMenuItemsVisible = value;
                    OnPropertyChanged(nameof(IsSettingsMenuItemsVisible));
                }
            }
        }

        /// <summary>
        /// Gets sub pages information list.
        /// </summary>
        public static List<SettingsSubPageInfo> SettingsSubPageInfos { get => settingsSubPageInfos; }

        /// <summary>
        /// Gets or sets selected sub page info.
        /// </summary>
        public SettingsSubPageInfo? SelectedSubPageInfo
        {
            get => selectedSubPageInfo;
            private set
            {
                // Notifies only when the value differs. The dependent computed properties below
                // read selectedSubPageInfo and have no notifications of their own, so they are all
                // raised here.
                if (selectedSubPageInfo != value)
                {
                    selectedSubPageInfo = value;
                    OnPropertyChanged(nameof(SelectedSubPageInfo));

                    OnPropertyChanged(nameof(PageTitle));
                    OnPropertyChanged(nameof(PageDescription));
                    OnPropertyChanged(nameof(LinkText));
                    OnPropertyChanged(nameof(IsLinkActive));
                    OnPropertyChanged(nameof(IsDashboardActive));
                    OnPropertyChanged(nameof(IsSubPageActive));
                    OnPropertyChanged(nameof(ActivePageTitle));
                }
            }
        }

        public ObservableCollection<SideBarCustomButtonInfo> SideBarCustomButtonInfos { get; } = new();
        /// <summary>
        /// Localizes the button text now and again on every culture change. A null argument is
        /// ignored, and registering the same button twice adds it, and its culture handler, twice.
        /// </summary>
        public void RegisterCustomButton(SideBarCustomButtonInfo buttonInfo)
        {
            if (buttonInfo != null)
            {
                // TextKey is looked up in the resource named by TranslateResource; the result
                // overwrites Text.
                buttonInfo.Text = LocalizationService.GetValue(buttonInfo.TextKey, buttonInfo.TranslateResource);

                SideBarCustomButtonInfos.Add(buttonInfo);

                LocalizationService.CultureChanged += (s, e) =>
                {
                    buttonInfo.Text = LocalizationService.GetValue(buttonInfo.TextKey, buttonInfo.TranslateResource);
                };
            }
        }

        /// <summary>
        /// The first seven services are null-checked and throw ArgumentNullException; the remaining
        /// ones are stored exactly as passed in.
        /// </summary>
        public SettingsPageViewModel(IServiceProvider serviceProvider, ApplicationInformationService appInformationService, IAccountInfoManager accountInfoManager, ISecureNavigationService secureNavigationService, EventManagementService eventManagementService, ISettingsSubPageCache subPageCache, IAuthReadOnly authService, IInternetConnectivityService internetConnectivityService, IDeviceLicenseInfoManager licenseRepository, IUserDataService userDataService, ImageProcessorLocalService imageService, IPaywallPageContainer paywallPage, ISettingsService settingsService, IStartupService startupService, IRevenueCatPaywall paywallService, WhiteLabelService whiteLabelService)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _appInformationService = appInformationService ?? throw new ArgumentNullException(nameof(appInformationService));
            _accountInfoManager = accountInfoManager ?? throw new ArgumentNullException(nameof(accountInfoManager));
            _secureNavigationService = secureNavigationService ?? throw new ArgumentNullException(nameof(secureNavigationService));
            _eventManagementService = eventManagementService ?? throw new ArgumentNullException(nameof(eventManagementService));
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _internetConnectivityService = internetConnectivityService ?? throw new ArgumentNullException(nameof(internetConnectivityService));
            _licenseRepository = licenseRepository;
            _userDataService = userDataService;
            _imageService = imageService;
            _paywallPage = paywallPage;
            _paywallService = paywallService;
            _whiteLabelService = whiteLabelService;
            _settingsService = settingsService;
            _startupService = startupService;

            // A change to the RunOnStartup setting and a change of the current event (next line)
            // both reapply the startup registration.
            _settingsService.SubscribeToSettingChange("RunOnStartup", RunOnStartupChanged);

            _eventManagementService.CurrentEventChanged += (_, _) => RunOnStartupChanged();

            _whiteLabelService.WhiteLabelChanged += _whiteLabelService_WhiteLabelChanged;
            LocalizationService.CultureChanged += OnCultureChanged;

            // Resolved optionally: GetService returns null when no IUserDialogNotifier is
            // registered, and the commands that show dialogs call it directly.
            _userDialogNotifier = serviceProvider.GetService<IUserDialogNotifier>();
            // A second CurrentEventChanged handler, separate from the one above, updates sidebar
            // visibility and raises SubPageVisibilityChanged.
            eventManagementService.CurrentEventChanged += EventManagementService_EventChanged;

            _subPageCache = subPageCache;

            _authService.LoginStatusChanged += OnLoginStatusChanged;
            _internetConnectivityService.ConnectivityChanged += OnInternetConnectivityChanged;
            // Seeds the flag from the service's current state. Later updates come from
            // ConnectivityChanged or from CheckConnectionCommand.
            IsWifiConnected = _internetConnectivityService.IsConnected;
        }
        /// <summary>
        /// Pushes the RunOnStartup setting to the startup service, but only while an event is
        /// selected; with no current event the registration is left as it is.
        /// </summary>
        private void RunOnStartupChanged()
        {
            if (_eventManagementService.CurrentEvent == null)
                return;

            var runOnStartup = _settingsService.GetValue<bool>("RunOnStartup");
            _startupService.SetRunOnStartup(runOnStartup);
        }

        /// <summary>
        /// Resolves the wide and square white-label logos independently. A non-empty CloudId that
        /// is found in the local image repository becomes the image source. A missing id, a missing
        /// image or a null model resets the logo to null, so the getter falls back to the default
        /// file.
        /// </summary>
        private void CheckLogoWhiteLabel(WhiteLabelingDtoModel e)
        {
            if (!string.IsNullOrEmpty(e?.AppLogo?.CloudId))
            {
                var image = _imageService.Repository.GetByCloudId(e?.AppLogo?.CloudId).ResponseObject;
                if (image is not null)
                {
                    AppLogoSetting = image.GetImageSource();
                }
                else
                {
                    AppLogoSetting = null;
                }
            }
            else
            {
                AppLogoSetting = null;
            }

            if (!string.IsNullOrEmpty(e?.AppSquareLogo?.CloudId))
            {
                var image = _imageService.Repository.GetByCloudId(e?.AppSquareLogo?.CloudId).ResponseObject;
                if (image is not null)
                {
                    AppLogoCollapsedSetting = image.GetImageSource();
                }
                else
                {
                    AppLogoCollapsedSetting = null;
                }
            }
            else
            {
                AppLogoCollapsedSetting = null;
            }
        }

        private void _whiteLabelService_WhiteLabelChanged(object sender, WhiteLabelingDtoModel e)
        {
            CheckLogoWhiteLabel(e);
        }

        /// <summary>
        /// Entry point for navigation requests. Task.Yield returns control to the caller at once,
        /// and the 50 ms delay keeps IsNavigating true briefly before the switch. Exceptions are
        /// swallowed, and finally always clears the flag so later requests are accepted again.
        /// </summary>
        internal async void PageChangeRequested(object sender, string pageId)
        {
            // A request that arrives while another is in flight is ignored, not deferred.
            if (IsNavigating)
                return;

            try
            {
                IsNavigating = true;
                await Task.Yield();
                await Task.Delay(50);

                SetActiveSubPage(pageId);
            }
            catch
            {
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Passes true when the new event is non-null, so listeners can show or hide the pages that
        /// depend on an event.
        /// </summary>
        private void EventManagementService_EventChanged(object sender, EventLocalEntity e)
        {
            UpdateSettingsMenuVisibility();

            SubPageVisibilityChanged?.Invoke(this, e is not null);
        }

        /// <summary>
        /// Name and email are computed from the account manager, so they are re-raised on every
        /// login status change.
        /// </summary>
        private void OnLoginStatusChanged(object sender, bool isLoggedIn)
        {
            OnPropertyChanged(nameof(AccountFullName));
            OnPropertyChanged(nameof(AccountEmail));

            if (isLoggedIn)
            {
                UpdateLicenseInfo();
                // firstLoaded is true only after OnPageLoaded has run in this login session;
                // before that, OnPageLoaded itself selects the dashboard.
                if (firstLoaded)
                {
                    SetActiveSubPage("dashboard");
                }
            }

            // Resetting these flags makes the next OnPageLoaded repeat the dashboard selection and
            // paywall check. Clearing the cache drops the views built for the previous session.
            if (!isLoggedIn)
            {
                isPaywallShowed = false;
                firstLoaded = false;
                _subPageCache.Clear();
            }
        }

        /// <summary>
        /// Hide or show menu item for settings.
        /// </summary>
        private void UpdateSettingsMenuVisibility()
        {
            // Update the settings sub-menu based on whether there is a selected event
            IsSettingsMenuItemsVisible = _eventManagementService.CurrentEvent is not null;
        }


        /// <summary>
        /// Tries the cache's TryGet first and falls back to its GetOrCreate. The null-forgiving
        /// operator assumes that a successful TryGet yields a view.
        /// </summary>
        private ContentView GetContentForPage(string pageId)
        {
            if (_subPageCache.TryGet(pageId, out var cachedView))
                return cachedView!;

            return _subPageCache.GetOrCreate(pageId);
        }





        #region Register Subpage
        /// <summary>
        /// Static, so registrations made before any view model exists are visible to every
        /// instance. Order matters, because lookups take the first match.
        /// </summary>
        private static List<SettingsSubPageInfo> settingsSubPageInfos = new();

        /// <summary>
        /// Register sub page.
        /// </summary>
        /// <param name="settingsSubPage"> Subpage information.</param>
        /// <exception cref="ArgumentNullException"> Setting sub page is null.</exception>
        public static void RegisterSubPage(SettingsSubPageInfo settingsSubPage)
        {
            // Duplicate ids are accepted; SetSelectedSubPage then always finds the earlier
            // registration.
            settingsSubPageInfos.Add(settingsSubPage ?? throw new ArgumentNullException(nameof(settingsSubPage)));
        }
        #endregion

        #region Selected SubPage
        /// <summary>
        /// Switches the shown sub page. Matching is case-insensitive, so "Dashboard" and
        /// "dashboard" find the same entry, and an unknown id leaves everything unchanged. Any
        /// exception, such as one from a null id, is caught, which can leave the selection updated
        /// but the content not.
        /// </summary>
        private void SetSelectedSubPage(string pageId)
        {
            try
            {
                // Sub page search
                SettingsSubPageInfo? settingsSubPageInfo = SettingsSubPageInfos.FirstOrDefault(x => x.Id.ToLower() == pageId.ToLower());
                if (settingsSubPageInfo == null)
                    return;


                // Set before the license check, so the title, description and link update even for
                // a page the license does not unlock.
                SelectedSubPageInfo = settingsSubPageInfo;

                // When features are missing, SubPageChanged is raised with the new info, but the
                // previous content view stays in place; the reaction is left to the event's
                // handlers.
                if (!LicenseValidator.HasRequiredFeatures(_licenseRepository.Current.LicenseData, settingsSubPageInfo.RequiredFeatures))
                {
                    SubPageChanged?.Invoke(this, selectedSubPageInfo);
                    return;
                }

                // The content must be fetched before EvictExcept, which then drops every cached
                // view except the one now shown.
                SelectedSubPageContent = GetContentForPage(pageId);

                _subPageCache.EvictExcept(pageId);

                // The event management page binds to this view model directly, so its binding
                // context is replaced on each selection.
                if (pageId.ToLower() == "eventmanagement")
                    SelectedSubPageContent!.BindingContext = this;

                // Pages whose binding context implements ISettingsSubPageViewModel reload their
                // data on every selection, including when the view came from the cache.
                var vm = SelectedSubPageContent?.BindingContext as ISettingsSubPageViewModel;
                if (vm is not null)
                {
                    vm.RefreshData();
                }


                SubPageChanged?.Invoke(this, selectedSubPageInfo);
            }
            catch
            {
            }
        }
        private ContentView? _selectedSubPageContent;
        /// <summary>
        /// Gets or sets selected sub page content.
        /// </summary>
        public ContentView? SelectedSubPageContent
        {
            get { return _selectedSubPageContent; }
            // Unlike the other setters, this raises a change even when the same view is assigned
            // again.
            set
            {
                _selectedSubPageContent = value;
                OnPropertyChanged(nameof(SelectedSubPageContent));
            }
        }

        #endregion

        public string PageTitle => selectedSubPageInfo?.Title ?? string.Empty;
        public string PageDescription => selectedSubPageInfo?.Description ?? string.Empty;
        public string LinkText => selectedSubPageInfo?.LinkText ?? string.Empty;
        public string AppDisplayName => _appInformationService.Current.DisplayName;
        /// <summary>
        /// With no account, both parts are null and the result is a single space, " "; with Name
        /// "X" and Surname "Y" it is "X Y".
        /// </summary>
        public string AccountFullName => _accountInfoManager.Current?.Name + " " + _accountInfoManager.Current?.Surname;
        /// <summary>
        /// Lower-cased with the invariant culture; an empty string when there is no account or no
        /// email.
        /// </summary>
        public string AccountEmail => _accountInfoManager.Current?.Email?.ToLowerInvariant() ?? "";
        private string _avatarUrl = "";
        /// <summary>
        /// A new value starts a background download only for absolute http or https URLs. Anything
        /// else, including null or blank, just updates the text and keeps the existing AvatarImage.
        /// </summary>
        public string AvatarUrl
        {
            get => _avatarUrl;
            set
            {
                if (_avatarUrl != value)
                {
                    _avatarUrl = value;
                    OnPropertyChanged(nameof(AvatarUrl));
                    if (string.IsNullOrWhiteSpace(value) || !Uri.TryCreate(value, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
                    {
                        return;
                    }
                    // Fire-and-forget: the setter returns before the download ends, and a failed
                    // or throwing download leaves AvatarImage untouched.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            ImportImageResult res = await _imageService.DownloadAndCreateLocalFromUrlAsync(value);
                            if (res.Success)
                            {
                                // AvatarImage has no notifying setter, so the image is assigned
                                // and announced explicitly, on the main thread.
                                await MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    AvatarImage = res.Image.GetImageSource();
                                    OnPropertyChanged(nameof(AvatarImage));
                                });
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
        }
        public ImageSource? AvatarImage { get; private set; }
        private double _progress = 0;
        /// <summary>
        /// Fraction of a 30-day period remaining, set by UpdateLicenseInfo. For example, 15 days
        /// gives 0.5 and 45 days gives 1.5, since only the lower end is clamped.
        /// </summary>
        public double TrialProgress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged(nameof(TrialProgress));
            }
        }
        private string _subscriptionDaysLeft = "0";
        /// <summary>
        /// A zero-padded day count such as "05", or "∞" for perpetual licenses;
        /// FooterSubscriptionValue tests for exactly "∞".
        /// </summary>
        public string SubscriptionDaysLeft
        {
            get => _subscriptionDaysLeft;
            set
            {
                _subscriptionDaysLeft = value;
                OnPropertyChanged(nameof(SubscriptionDaysLeft));
            }
        }

        private string _subscriptionStatus = "Trial User"; // Varsayılan değer
        public string SubscriptionStatus
        {
            get => _subscriptionStatus;
            set
            {
                _subscriptionStatus = value; OnPropertyChanged(nameof(SubscriptionStatus));
            }
        }
        private bool _isTrialUser = true;
        public bool IsTrialUser
        {
            get => _isTrialUser;
            set
            {
                _isTrialUser = value;
                OnPropertyChanged(nameof(IsTrialUser));
            }
        }
        private string _subscriptionButtonText = "Subscribe Now";

        /// <summary>
        /// Falls back to "1.0.0" when no latest version is known, then prefixes "v" to the
        /// AppVersionFormat.ToThreeOctets result.
        /// </summary>
        public string AvailableVersion
        {
            get
            {
                var version = _appInformationService?.Current?.LatestVersion ?? "1.0.0";
                return "v" + AppVersionFormat.ToThreeOctets(version);
            }
        }

        public string CurrentVersionDisplay
        {
            get
            {
                var version = AppInfo.Version;
                return $"v{version.Major}.{version.Minor}.{version.Build}";
            }
        }

        /// <summary>
        /// Picks the "OnlineMode" or "Offline" key of the Settings resource according to
        /// IsWifiConnected.
        /// </summary>
        public string FooterConnectionText =>
            LocalizationService.GetValue(IsWifiConnected ? "OnlineMode" : "Offline", "Settings");

        public string FooterLastSyncLabel =>
            LocalizationService.GetValue("LastSync", "Settings");

        /// <summary>
        /// Always the localized "JustNow" text; no sync time is read.
        /// </summary>
        public string FooterLastSyncValue =>
            LocalizationService.GetValue("JustNow", "Settings");

        /// <summary>
        /// Shows 0 when the user data service has no current data.
        /// </summary>
        public string FooterAiCreditsValue =>
            $"{_userDataService.Current?.CreditsCount ?? 0}";

        /// <summary>
        /// Trial users see the localized "Trial" label; everyone else sees the plan name held in
        /// SubscriptionStatus.
        /// </summary>
        public string FooterSubscriptionLabel =>
            IsTrialUser
                ? LocalizationService.GetValue("Trial", "Settings")
                : SubscriptionStatus;

        /// <summary>
        /// With SubscriptionDaysLeft "∞", the plan name is shown instead. Otherwise "05" becomes
        /// "05 " followed by the localized days-left text.
        /// </summary>
        public string FooterSubscriptionValue =>
            SubscriptionDaysLeft == "∞"
                ? SubscriptionStatus
                : SubscriptionDaysLeft + " " + LocalizationService.GetValue("DaysLeft", "Settings");

        private bool updateAvailable = false;
        /// <summary>
        /// The getter recomputes whether the installed version is lower than the latest one, stores
        /// the result, and raises AvailableVersion only when that result flips. UpdateLicenseInfo
        /// raises this property's change so bindings re-read it and run the check.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                var licenseChanged = updateAvailable;
                updateAvailable = AppVersionFormat.IsLowerThan(AppInfo.VersionString, _appInformationService?.Current?.LatestVersion);
                if (updateAvailable != licenseChanged)
                {
                    OnPropertyChanged(nameof(AvailableVersion));
                }
                return updateAvailable;
            }
        }

        /// <summary>
        /// Reads UpdateAvailable, so it triggers the same comparison and side effect on every read.
        /// </summary>
        public bool UpdateNotAvailable => !UpdateAvailable;

        private bool _isProfileMenuVisible;
        public bool IsProfileMenuVisible
        {
            get => _isProfileMenuVisible;
            set
            {
                if (_isProfileMenuVisible != value)
                {
                    _isProfileMenuVisible = value;
                    OnPropertyChanged(nameof(IsProfileMenuVisible));
                }
            }
        }

        private bool _isNotificationMenuVisible;
        public bool IsNotificationMenuVisible
        {
            get => _isNotificationMenuVisible;
            set
            {
                if (_isNotificationMenuVisible != value)
                {
                    _isNotificationMenuVisible = value;
                    OnPropertyChanged(nameof(IsNotificationMenuVisible));
                }
            }
        }

        /// <summary>
        /// Each of these command properties builds a new Command on every read, so a binding keeps
        /// whichever instance it read; no command holds state between reads.
        /// </summary>
        public Command ToggleProfileMenuCommand => new(async () =>
        {
            IsProfileMenuVisible = !IsProfileMenuVisible;
        });

        public Command ToggleNotificationMenuCommand => new(() =>
        {
            IsNotificationMenuVisible = !IsNotificationMenuVisible;
        });

        /// <summary>
        /// Closes the profile menu and opens the account page in the browser. When the license
        /// holds an access token, the login address is opened instead, with that token as its Token
        /// query parameter. Failures to open are ignored.
        /// </summary>
        public Command OpenProfileCommand => new(async () =>
        {
            try
            {
                IsProfileMenuVisible = false;

                var deviceLicense = _licenseRepository.Current;
                string url = "https://portal.example/my-account";

                if (deviceLicense?.LicenseData is not null && !string.IsNullOrEmpty(deviceLicense.LicenseData.AccessToken))
                {
                    string token = deviceLicense.LicenseData.AccessToken;
                    url = $"https://v3.login.example//Account/Login?Token={token}";
                }

                await Launcher.OpenAsync(url);
            }
            catch
            {
            }
        });

        /// <summary>
        /// Opens the selected sub page's LinkUrl, while IsLinkActive is keyed on LinkText rather
        /// than LinkUrl. If opening fails, a localized error dialog is shown.
        /// </summary>
        public Command LinkCommand => new(async () =>
        {
            try
            {
                if (!string.IsNullOrEmpty(selectedSubPageInfo?.LinkUrl))
                {
                    await Launcher.OpenAsync(selectedSubPageInfo.LinkUrl!);
                }
            }
            catch
            {
                await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    LocalizationService.GetValue(("LinkOpenFailed"), ("Settings")),
                    LocalizationService.GetValue(("Error"), ("Settings")),
                    LocalizationService.GetValue(("OK"), ("Settings")));
            }
        });

        /// <summary>
        /// Requires a stored access token; without one it shows a login-required error. Otherwise
        /// it asks for confirmation and, on Yes, opens the URL from
        /// AccountDeletionService.BuildUrl. Any exception's message is shown in an error dialog.
        /// </summary>
        [Obsolete("Hesap silme AuthLibrary.UI.MAUI IAccountDeletionService'te (Trello #929). Bu komut hicbir yerde kullanilmiyor.")]
        public Command DeleteAccountCommand => new(async () =>
        {
            try
            {
                var deviceLicense = _licenseRepository.Current;
                if (deviceLicense?.LicenseData is null || string.IsNullOrEmpty(deviceLicense.LicenseData.AccessToken))
                {
                    await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                        LocalizationService.GetValue("LoginRequiredForDeletion", "Settings"),
                        LocalizationService.GetValue("Error", "Settings"),
                        LocalizationService.GetValue("OK", "Settings"));
                    return;
                }

                await _userDialogNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Warning,
                    LocalizationService.GetValue("DeleteAccountConfirmationMessage", "Settings"),
                    LocalizationService.GetValue("DeleteAccount", "Settings"),
                    LocalizationService.GetValue("Yes", "Settings"),
                    async () =>
                    {
                        var url = AccountDeletionService.BuildUrl(deviceLicense.LicenseData.AccessToken);
                        await Launcher.OpenAsync(url);
                    },
                    LocalizationService.GetValue("No", "Settings"));
            }
            catch (Exception ex)
            {
                await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                    ex.Message,
                    LocalizationService.GetValue("Error", "Settings"),
                    LocalizationService.GetValue("OK", "Settings"));
            }
        });

        /// <summary>
        /// Asks for confirmation first; only the Yes callback runs LogoutAsync.
        /// </summary>
        public Command LogoutButtonClicked => new(async () =>
        {
            await _userDialogNotifier.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            LocalizationService.GetValue("LogoutConfirmationMessage", "Settings"),
            LocalizationService.GetValue("Logout", "Settings"),
            LocalizationService.GetValue("Yes", "Settings"),
            async () =>
            {
                await _secureNavigationService.LogoutAsync();
            },
            LocalizationService.GetValue("No", "Settings"));
        });

        public Command ExportActiveEventCommand => new(async () =>
        {
            // Checked before the try block, so the no-event dialog is shown outside the exception
            // handling.
            var current = _eventManagementService.CurrentEvent;

            if (current is null)
            {
                await _userDialogNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Error,
                    LocalizationService.GetValue("NoActiveEventToExport", "Settings"),
                    LocalizationService.GetValue("Error", "Settings"),
                    LocalizationService.GetValue("OK", "Settings"));
                return;
            }

            try
            {
                // Failure arrives either as false, which shows a short message, or as an
                // exception. For an exception, the localized "AnErrorOccurred" text is used as a
                // format string with the exception message as its first argument.
                var ok = await _eventManagementService.ExportEventAsZipAsync(current.LocalId);

                if (!ok)
                {
                    await _userDialogNotifier.ShowDialogMessageAsync(
                        UserDialogNotifierType.Error,
                        LocalizationService.GetValue("EventExportFailedShort", "Settings"),
                        LocalizationService.GetValue("Error", "Settings"),
                        LocalizationService.GetValue("OK", "Settings"));
                }
            }
            catch (Exception ex)
            {
                await _userDialogNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Error,
                    string.Format(
                        LocalizationService.GetValue("AnErrorOccurred", "Settings"),
                        ex.Message),
                    LocalizationService.GetValue("Error", "Settings"),
                    LocalizationService.GetValue("OK", "Settings"));
            }
        });

        public bool IsLinkActive
        {
            // Visible only when the selected page has link text.
            get => !string.IsNullOrEmpty(selectedSubPageInfo?.LinkText);
        }

        /// <summary>
        /// Skips the switch when the id equals the current one. This comparison is case-sensitive,
        /// unlike the lookup, so passing "Dashboard" while "dashboard" is selected still runs
        /// SetSelectedSubPage, which reloads the same page's content and calls RefreshData.
        /// </summary>
        public void SetActiveSubPage(string pageId)
        {
            if (selectedSubPageInfo?.Id != pageId)
            {
                SetSelectedSubPage(pageId);
            }
        }

        /// <summary>
        /// firstLoaded marks that a load in this login session already selected the dashboard;
        /// isPaywallShowed marks that the paywall check already ran. Both are cleared on logout.
        /// </summary>
        private bool firstLoaded = false;
        private bool isPaywallShowed = false;


        /// <summary>
        /// Runs on every load of the page. The first-load steps are gated by the two flags above,
        /// while license info, logos and the credit poll run each time.
        /// </summary>
        internal async void OnPageLoaded(object sender, EventArgs e)
        {
            // With no current event, the first event in the list becomes current, and only in that
            // case can the run-on-startup launch happen.
            if (_eventManagementService.CurrentEvent == null)
            {
                if (_eventManagementService.CountEvents() > 0)
                {
                    _eventManagementService.SetCurrentEvent(_eventManagementService.GetEventsList()[0].LocalId);
                    if (_settingsService.GetValue<bool>("RunOnStartup"))
                    {
                        // Auto-start applies only to Windows and Mac Catalyst. The background loop
                        // checks readiness up to 10 times, one second apart, so it gives up after
                        // about ten seconds. On success it starts the "photobooth" run mode on the
                        // main thread without awaiting it.
                        if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                        {
                            _ = Task.Run(async () =>
                            {
                                for (int i = 0; i < 10; i++)
                                {
                                    if (_secureNavigationService.CheckReadyForApplicationRunBackground())
                                    {
                                        await MainThread.InvokeOnMainThreadAsync(() =>
                                        {
                                            // Started as the sidebar's "Run as photo booth" starts it (the KioskPage,
                                            // behind the plan check); with no parameters only AppShell's loading page opens.
                                            _serviceProvider.GetRequiredService<SettingsLayoutViewModel>().StartRunModeByIdAsync("photobooth");
                                        });
                                        break;
                                    }
                                    else
                                    {
                                        await Task.Delay(1000);
                                    }
                                }
                            });
                        }
                    }
                }
            }

            if (!firstLoaded)
            {
                // Calls SetSelectedSubPage directly, bypassing SetActiveSubPage's same-id check,
                // so the dashboard content is loaded even if "dashboard" is already selected.
                SetSelectedSubPage("dashboard");
            }
            firstLoaded = true;

            // The paywall is presented at most once per login session and never on Windows. The
            // flag is set even when the paywall is not shown, so a non-trial first load also skips
            // it for the rest of the session.
            if (!isPaywallShowed && _licenseRepository.Current.LicenseData.IsTrialSubscription() && DeviceInfo.Platform != DevicePlatform.WinUI)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _paywallService.PresentPaywall();
                });
            }
            isPaywallShowed = true;

            UpdateLicenseInfo();
            // Applies the current white-label logos, since WhiteLabelChanged only reports later
            // changes.
            CheckLogoWhiteLabel(_whiteLabelService.GetCurrent().ResponseObject.GetDtoModel());

            // Polls AI credits in the background: up to 10 attempts, with a 3-second wait after
            // each failure, including the last. A run where every call fails therefore ends after
            // ten calls and 30 seconds of waiting. The UI is refreshed on the main thread whether
            // or not a call succeeded.
            _ = Task.Run(async () =>
            {
                int counter = 0;
                GetAiCreditsResponse res;
                do
                {
                    res = await _userDataService.GetAiCreditsAsync();
                    if (!res.Success)
                    {
                        await Task.Delay(3000);
                    }
                    counter++;
                } while (!res.Success && counter < 10);

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    UpdateLicenseInfo();
                    NotifyFooterStatusPropertiesChanged();
                });
            });
        }

        public string SubscriptionButtonText
        {
            get => _subscriptionButtonText;
            set
            {
                _subscriptionButtonText = value;
                OnPropertyChanged(nameof(SubscriptionButtonText));
            }
        }
        /// <summary>
        /// Derives the subscription texts from the current device license, then re-raises every
        /// subscription and footer property. Any exception, such as a non-perpetual license without
        /// an expiration time, falls back to the same trial defaults used when there is no license
        /// data.
        /// </summary>
        internal void UpdateLicenseInfo()
        {
            try
            {
                var deviceLicense = _licenseRepository.Current;
                if (deviceLicense?.LicenseData is not null)
                {
                    if (!deviceLicense.LicenseData.IsPerpetualForDisplay())
                    {
                        // TimeSpan.Days truncates, so 2 days and 23 hours gives 2, and an expired
                        // license goes negative and is clamped to 0. The "00" format pads 5 to
                        // "05" and leaves 123 as "123".
                        int totalDays = (deviceLicense.LicenseData.GetExpirationTime()!.Value - DateTime.UtcNow).Days;
                        SubscriptionDaysLeft = Math.Max(0, totalDays).ToString("00");
                        TrialProgress = Math.Max(0, totalDays) / 30d; // Progress hesaplaması
                    }
                    else
                    {
                        SubscriptionDaysLeft = "∞";
                        TrialProgress = 0d;
                    }

                    // Must be set before the next statement, which reads IsTrialUser to choose the
                    // fallback label.
                    IsTrialUser = deviceLicense.LicenseData.IsTrialSubscription();
                    SubscriptionStatus = deviceLicense.LicenseData.GetPlanDisplayName()
                        ?? LocalizationService.GetValue(IsTrialUser ? "TrialSubscription" : "SubscriptionLabel", "Settings");
                    // Trial users and licenses without a subscription get the subscribe label;
                    // paid subscribers get the discover label.
                    if (IsTrialUser || deviceLicense.LicenseData?.Subscription is null)
                    {
                        SubscriptionButtonText = LocalizationService.GetValue("Subscribe Now", "Settings");
                    }
                    else
                    {
                        SubscriptionButtonText = LocalizationService.GetValue("DiscoverNow", "Settings");
                    }

                    // Raising this makes bindings re-read UpdateAvailable, whose getter runs the
                    // version comparison.
                    OnPropertyChanged(nameof(UpdateAvailable));
                    NotifyFooterStatusPropertiesChanged();
                }
                else
                {
                    // This no-license branch leaves TrialProgress and UpdateAvailable as they
                    // were.
                    SubscriptionDaysLeft = "0";
                    IsTrialUser = true;
                    SubscriptionStatus = LocalizationService.GetValue("TrialSubscription", "Settings");
                    SubscriptionButtonText = LocalizationService.GetValue("Subscribe Now", "Settings");
                }

                // May be null when there is no account; the AvatarUrl setter then stores it and
                // skips the download.
                AvatarUrl = _accountInfoManager.Current?.AvatarUrl;
            }
            catch
            {
                SubscriptionDaysLeft = "0";
                IsTrialUser = true;
                SubscriptionStatus = LocalizationService.GetValue("TrialSubscription", "Settings");
                SubscriptionButtonText = LocalizationService.GetValue("Subscribe Now", "Settings");
            }

            // Raised unconditionally, so bindings refresh even when the catch path skipped part of
            // the work above.
            OnPropertyChanged(nameof(SubscriptionDaysLeft));
            OnPropertyChanged(nameof(SubscriptionStatus));
            OnPropertyChanged(nameof(IsTrialUser));
            OnPropertyChanged(nameof(SubscriptionButtonText));
            NotifyFooterStatusPropertiesChanged();
        }

        /// <summary>
        /// Compared case-insensitively. With nothing selected, IsDashboardActive is false and
        /// IsSubPageActive is true.
        /// </summary>
        public bool IsDashboardActive => selectedSubPageInfo?.Id?.ToLower() == "dashboard";
        public bool IsSubPageActive => !IsDashboardActive;
        public string ActivePageTitle => selectedSubPageInfo?.Name ?? string.Empty;
        /// <summary>
        /// The SelectedSubPageInfo setter only notifies on a different value, so this re-raises the
        /// text properties when the selected entry's own contents change.
        /// </summary>
        public void RefreshCurrentPageInfo()
        {
            OnPropertyChanged(nameof(PageTitle));
            OnPropertyChanged(nameof(PageDescription));
            OnPropertyChanged(nameof(LinkText));
            OnPropertyChanged(nameof(IsLinkActive));
            OnPropertyChanged(nameof(SelectedSubPageInfo));
        }
        /// <summary>
        /// Runs an active connectivity check; any exception counts as offline.
        /// </summary>
        public Command CheckConnectionCommand => new Command(async () =>
        {
            try
            {
                IsWifiConnected = await _internetConnectivityService.CheckInternetConnectivityAsync(CancellationToken.None);
            }
            catch
            {
                IsWifiConnected = false;
            }
        });

        /// <summary>
        /// The IsWifiConnected setter notifies only on a change, so these explicit calls also
        /// refresh bindings when the reported state is unchanged.
        /// </summary>
        private void OnInternetConnectivityChanged(object sender, bool isConnected)
        {
            IsWifiConnected = isConnected;
            OnPropertyChanged(nameof(IsWifiConnected));
            NotifyFooterStatusPropertiesChanged();
        }

        private void OnCultureChanged(object sender, EventArgs e)
        {
            // Re-stamp localized subscription labels under the new culture.
            UpdateLicenseInfo();
            NotifyFooterStatusPropertiesChanged();
        }

        /// <summary>
        /// The footer properties are computed on every read and have no backing fields. Every path
        /// that changes their inputs (connectivity, license, culture, credits) calls this.
        /// </summary>
        private void NotifyFooterStatusPropertiesChanged()
        {
            OnPropertyChanged(nameof(CurrentVersionDisplay));
            OnPropertyChanged(nameof(FooterConnectionText));
            OnPropertyChanged(nameof(FooterLastSyncLabel));
            OnPropertyChanged(nameof(FooterLastSyncValue));
            OnPropertyChanged(nameof(FooterAiCreditsValue));
            OnPropertyChanged(nameof(FooterSubscriptionLabel));
            OnPropertyChanged(nameof(FooterSubscriptionValue));
        }
    }
}
