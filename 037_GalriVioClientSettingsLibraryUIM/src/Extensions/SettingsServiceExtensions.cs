/*
 * Registers the settings feature's services in the DI container and, once the provider is built,
 * sets up its settings sub pages. AddSettingServices first registers overridable defaults through
 * TryAdd, where a registration that already exists is kept, then adds the settings services, view
 * models and design tabs. The Configure and AddAi helpers append option instances that win over
 * those defaults whichever side is called first. InitSettingServices and RegisterDynamicSubPage
 * run against the built provider. They build sub page info whose texts follow the current
 * language: a static dictionary keeps their translation objects alive, and UpdateUiIfNeeded
 * refreshes the page that is on screen.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.Repositories;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.FirebaseLibrary.UI.MAUI.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Extensions;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Extensions;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.NotificationLibrary.Interfaces;
using GalriVio.Client.NotificationLibrary.Repositories;
using GalriVio.Client.NotificationLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Design.Screen;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.AiAssets;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Localization;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Repositories;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Repositories;
using GalriVio.Client.WhiteLabelingLibrary.Repositories;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions
{
    public static class SettingsServiceExtensions
    {
		public static IServiceCollection AddSettingServices(this IServiceCollection services, string storagePath)
		{
            // The "Settings" resource key registered here is the one that RunModeInfo and other
            // lookups below pass as Resource.
            LocalizationService.Register("Settings", SettingsResource.ResourceManager);
			// Defaults go in before anything else. Their TryAdd calls skip any type the host
			// already registered, and a later plain Add still wins because resolution takes the
			// last registration.
			AddShellChainDefaults(services, storagePath);
			services.AddWhiteLabelingUi();
			
			// The factory runs when RunModeInfo is first resolved, after the container is built,
			// so the AppPauseManager registered below is already visible. If it resolves, Action
			// navigates to the pause screen; otherwise Action stays null.
			services.AddSingleton<RunModeInfo>(sp => new RunModeInfo
			{
				Id = "pause", 
				TitleKey = "ShowPauseScreen", 
				DescriptionKey = "ShowPauseScreenDesc", 
				Resource = "Settings",
				AccentClass = "pause",
				IconSvg = "<svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\"><line x1=\"8\" y1=\"5\" x2=\"8\" y2=\"19\" /><line x1=\"16\" y1=\"5\" x2=\"16\" y2=\"19\" /></svg>",
				Order = 900, 
				Action = sp.GetService<AppPauseManager>() is var svc && svc is not null
					? () => sp.GetRequiredService<ISecureNavigationService>().NavigateToPauseAsync()
					: null 
			});
			
			// One shared pause state: the pause run mode above, the remote pause and the navigation
			// service all read this instance.
			services.TryAddSingleton<AppPauseManager>();

			// Event storage, sync policy and cloud sync are plain singletons; InitSettingServices
			// resumes the cloud sync in the background.
			services.AddSingleton<EventLocalRepository>();
						
			services.TryAddSingleton<GalriVio.Client.UserDataLibrary.Services.ReferenceBinder>();
						
			services.AddSingleton<EventSyncPolicy>();
			services.AddSingleton<EventCloudSyncService>();
			
			// The file saver is the FileSaver.Default instance registered further down, and the
			// storage path passed to AddSettingServices is captured here.
			services.AddSingleton<IFileSaveService>(provider => new FileSaveService(provider.GetRequiredService<CommunityToolkit.Maui.Storage.IFileSaver>(), storagePath));
						
			services.AddSingleton<EventManagementService>();
			
			// TryAdd lets a host supply its own watermark service or device settings store before
			// calling this.
			services.TryAddSingleton<TrialWatermarkService>();
			services.AddSingleton<IUserPreferenceRepository, UserPreferenceRepository>();
			services.TryAddSingleton<IDeviceSettingsStore, DeviceSettingsRepository>();
			
			// Built by hand so that "SettingsScreenAnimations" is added as a device setting key
			// before any consumer receives the service.
			services.AddSingleton<ISettingsService>(provider =>
			{
				var eventManagementService = provider.GetRequiredService<EventManagementService>();
				var userPreferenceRepository = provider.GetRequiredService<IUserPreferenceRepository>();
				var settingsService = new SettingsService(eventManagementService, userPreferenceRepository, provider.GetRequiredService<IDeviceSettingsStore>());
				settingsService.AddDeviceSettingKeys("SettingsScreenAnimations");
				return settingsService;
			});

			services.TryAddSingleton<SettingsAnimationGuard>();

			// MAUI runs every registered IMauiInitializeService once while the app starts, which
			// is how this page initializer gets invoked.
			services.AddTransient<Microsoft.Maui.Hosting.IMauiInitializeService, Generated.DeviceSettingsPageInitializer>();
						
			services.AddSingleton<IUserDialogNotifier, PopupService>();
			
			services.AddSingleton<IDeletedAssetAnnouncer, DeletedAssetAnnouncer>();
			
			services.AddSingleton(CommunityToolkit.Maui.Storage.FileSaver.Default);
			// Must stay a singleton, because UpdateUiIfNeeded resolves it and expects the instance
			// that is showing the settings page.
			services.AddSingleton<SettingsPageViewModel>();
			services.AddSingleton<IPagePreloader, PagePreloader>();
			
			services.AddSingleton<ISettingsSubPageCache, SettingsSubPageCache>();
			services.AddSingleton<ISettingsSubPagePreloader, SettingsSubPagePreloader>();
			services.AddSingleton<SettingsLayoutViewModel>();
			services.AddTransient<DashboardViewModel>();
			services.AddTransient<EventsViewModel>();
			services.AddTransient<EventSettingsViewModel>();
			services.AddTransient<EventSettingsMainViewModel>();
			services.AddTransient<EventSettingsKioskViewModel>();
			services.AddTransient<ScreenSettingsViewModel>();
			services.AddTransient<ScreenSettingsMainViewModel>();
			services.AddTransient<ScreenSettingsCaptureViewModel>();
			services.AddTransient<ScreenSettingsPauseViewModel>();
			// Screen design tabs, each its own singleton like the session tabs; the capture flow and
			// sharing libraries add the welcome (20), sharing (40), voices (60) and animations (70) tabs.
			services.AddSingleton(new ScreenSettingsTabInfo { Id = "main", LabelKey = "MainTab", Order = 10, ComponentType = typeof(ScreenSettingsMainTab) });
			services.AddSingleton(new ScreenSettingsTabInfo { Id = "capture", LabelKey = "CaptureTab", Order = 30, ComponentType = typeof(ScreenSettingsCaptureTab) });
			services.AddSingleton(new ScreenSettingsTabInfo { Id = "pause", LabelKey = "PauseTab", Order = 50, ComponentType = typeof(ScreenSettingsPauseTab) });
			// Session and white-labeling view models are transient, so each page gets fresh state.
			services.AddTransient<SessionSettingsViewModel>();
			services.AddTransient<SessionSettingsMainViewModel>();
			services.AddTransient<SessionSettingsSurveyViewModel>();
			services.AddTransient<SessionSettingsDisclaimerViewModel>();
			services.AddTransient<WhiteLabelingViewModel>();
			services.AddTransient<WhiteLabelingDomainViewModel>();
			services.AddTransient<WhiteLabelingAppViewModel>();
			services.AddTransient<WhiteLabelingMicrositeViewModel>();
			services.AddTransient<AiAssetsViewModel>();
			services.AddSingleton<SettingsL10n>();
			services.AddSingleton<ContentL10n>();
			services.AddSingleton<GuestTextHub>();
			services.AddSingleton<ScreenPreviewTextResolver>();
			services.AddFoundationUi();
			services.AddSingleton<ToastService>();
			services.AddSingleton<AiAssetTestQueue>();
			services.AddSingleton<OnboardingService>();
			services.AddSingleton<AiConsentService>();
			
			// Replace removes the first registration of the foundation library's type and adds a
			// forwarding factory. Both types then resolve to this single local instance, which the
			// factory result shows is assignable to the foundation type.
			services.AddSingleton<BlazorMediaHelperService>();
			
			services.Replace(ServiceDescriptor.Singleton<GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService>(sp => sp.GetRequiredService<BlazorMediaHelperService>()));

            return services;
        }
		
		/// <summary>
		/// Each default here can be overridden by the host, either by registering its own before
		/// AddSettingServices or by adding one afterwards.
		/// </summary>
		private static void AddShellChainDefaults(IServiceCollection services, string storagePath)
		{
			services.TryAddSingleton(new EventWizardOptions());
			services.TryAddSingleton(new EventSetupOptions());
			services.TryAddSingleton(new EventsPageOptions());
			services.TryAddSingleton(new DashboardPageOptions());
			services.TryAddSingleton(new AiConsentOptions());
			services.TryAddSingleton(new EventKioskTabOptions());
			services.TryAddSingleton(new WhiteLabelingPageOptions());
			services.TryAddSingleton(new OnboardingOptions());
			services.TryAddSingleton(new BlazorRoutingConfiguration());
			// Image, video and audio storage all use the same storagePath and are scoped per user
			// through IAuthReadOnly.
			services.AddImageProcessorServices(storagePath);

			services.TryAddSingleton(p => new VideoFileRepository(
				p.GetRequiredService<ILogger<VideoFileRepository>>(),
				storagePath,
				p.GetRequiredService<IAuthReadOnly>()
			));

			services.TryAddSingleton(p => new AudioFileRepository(
				p.GetRequiredService<ILogger<AudioFileRepository>>(),
				storagePath,
				p.GetRequiredService<IAuthReadOnly>()
			));

			services.TryAddSingleton<AudioProcessorLocalService>();
			services.TryAddSingleton<AudioCloudSyncService>();
			services.TryAddSingleton<UserDataLocalRepository>();
			services.TryAddSingleton<AccountSettingsService>();
			// A factory lets the local repository be resolved by its concrete type.
			services.TryAddSingleton<IUserDataService>(p => new UserDataService(
				p.GetRequiredService<IApiClientService>(),
				p.GetRequiredService<IAccountInfoManager>(),
				p.GetRequiredService<UserDataLocalRepository>(),
				p.GetRequiredService<IAuthReadOnly>()
			));
			services.TryAddSingleton<WhiteLabelLocalRepository>();
			services.TryAddSingleton<WhiteLabelService>();
			services.TryAddSingleton<WhiteLabelCloudSyncService>();
			services.TryAddSingleton<NotificationLocalRepository>();
            services.TryAddSingleton<INotificationService, NotificationService>();
            // These static subscriptions are made on every call, whether or not the TryAdd above
            // registered NotificationService.
            PushMessageRelay.Subscribe(NotificationService.OnPushReceived);
		    PushMessageRelay.SubscribeTapped(NotificationService.OnPushTapped);

			// A dummy startup service, a no-op statistics sink and a paywall container holding a
			// ContentPage type are fallbacks for hosts that provide none.
			services.TryAddSingleton<IStartupService, DummyStartupService>();
			services.AddOptions<StartupTaskOptions>();

			services.TryAddSingleton<IPaywallPageContainer>(_ => new PaywallPageContainer(typeof(Microsoft.Maui.Controls.ContentPage)));
			services.TryAddSingleton<IEventStatistics, NoOpEventStatistics>();
		}
		
		/// <summary>
		/// Appends an instance instead of using TryAdd, so it is the one resolved even if the
		/// default was registered first.
		/// </summary>
		public static IServiceCollection ConfigureEventKioskTab(this IServiceCollection services, bool showEventCreditLimit = true)
		{
			return services.AddSingleton(new EventKioskTabOptions { ShowEventCreditLimit = showEventCreditLimit });
		}
		
		/// <summary>
		/// Call this on the built provider. The first three calls only force construction of those
		/// singletons. Cloud sync resumes on a thread-pool task, and any exception there is
		/// swallowed so startup never waits on it or fails because of it.
		/// </summary>
		public static void InitSettingServices(this IServiceProvider services)
		{
			services.GetService<LocalizationService>();
			services.GetService<GuestTextHub>();
			services.GetService<OnboardingService>();
			_ = Task.Run(() => { try { services.GetService<EventCloudSyncService>()?.ResumeSync(); } catch { } });

			var appInfo = services.GetService<ApplicationInformationService>();
			// Compared once at startup. A later language change rebuilds the texts but never
			// repeats this check.
			bool updateAvailable = AppVersionFormat.IsLowerThan(Microsoft.Maui.ApplicationModel.AppInfo.VersionString, appInfo?.Current?.LatestVersion);

			var dashboardInfo = new SettingsSubPageInfo
			{
				Id = "dashboard",
				Title = appInfo?.Current?.DisplayName,
				IconSource = "sidebar_home.png",
                SelectedIconSource = "sidebar_home_white.png",
				LinkUrl = "https://www.product-updates.example/updates"
			};

			// The "App" resource supplies three texts; each falls back to its English key when no
			// translation exists.
			var versionTranslate = new TranslateExtension
			{
				Name = "Version",
				Resource = "App"
			};
			var dashboardTranslate = new TranslateExtension
			{
				Name = "Dashboard",
				Resource = "App"
			};
			var updateTranslate = new TranslateExtension
			{
				Name = "UpdateAvailable",
				Resource = "App"
			};

			// With "Version" translated as "Version" and VersionString "2.4.0", Description
			// becomes "Version 2.4.0".
			dashboardInfo.Description = (versionTranslate.TranslatedName ?? "Version") + " " + Microsoft.Maui.ApplicationModel.AppInfo.VersionString;
			dashboardInfo.Name = dashboardTranslate.TranslatedName ?? "Dashboard";
			// An empty LinkText is used when no update is available.
			dashboardInfo.LinkText = updateAvailable ? (updateTranslate.TranslatedName ?? "") : "";

			// Each handler rewrites its own field when the language changes and refreshes the
			// dashboard only if it is the page shown.
			versionTranslate.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(TranslateExtension.TranslatedName))
				{
					dashboardInfo.Description = (versionTranslate.TranslatedName ?? "Version") + " " + Microsoft.Maui.ApplicationModel.AppInfo.VersionString;
					UpdateUiIfNeeded(services, "dashboard");
				}
			};
			dashboardTranslate.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(TranslateExtension.TranslatedName))
				{
					dashboardInfo.Name = dashboardTranslate.TranslatedName ?? "Dashboard";
					UpdateUiIfNeeded(services, "dashboard");
				}
			};
			updateTranslate.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(TranslateExtension.TranslatedName))
				{
					dashboardInfo.LinkText = updateAvailable ? (updateTranslate.TranslatedName ?? "") : "";
					UpdateUiIfNeeded(services, "dashboard");
				}
			};
			// The static dictionary holds strong references to the extensions so their handlers
			// keep firing; each call appends three more to the list.
			if (!TranslationStorage.ContainsKey("dashboard"))
			{
				TranslationStorage["dashboard"] = new List<TranslateExtension>();
			}
			TranslationStorage["dashboard"].AddRange([versionTranslate, dashboardTranslate, updateTranslate]);

			// Registered through a static method, so no view model instance is needed yet.
			SettingsPageViewModel.RegisterSubPage(dashboardInfo);
		}
		
		/// <summary>
		/// Same pattern as the dashboard, but the keys themselves are the fallbacks. With titleKey
		/// "Billing" and no translation found, Title is "Billing".
		/// </summary>
		public static void RegisterDynamicSubPage(this IServiceProvider services, SettingsSubPageInfo subPageInfo, string titleKey, string descKey, string nameKey, string resource)
		{
			var titleTranslate = new TranslateExtension { Name = titleKey, Resource = resource };
			var descTranslate = new TranslateExtension { Name = descKey, Resource = resource };
			var nameTranslate = new TranslateExtension { Name = nameKey, Resource = resource };

			subPageInfo.Title = titleTranslate.TranslatedName ?? titleKey;
			subPageInfo.Description = descTranslate.TranslatedName ?? descKey;
			subPageInfo.Name = nameTranslate.TranslatedName ?? nameKey;

			titleTranslate.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(TranslateExtension.TranslatedName))
				{
					subPageInfo.Title = titleTranslate.TranslatedName ?? titleKey;
					// The Id is read when the language changes, not when the handler is created.
					UpdateUiIfNeeded(services, subPageInfo.Id);
				}
			};
			descTranslate.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(TranslateExtension.TranslatedName))
				{
					subPageInfo.Description = descTranslate.TranslatedName ?? descKey;
					UpdateUiIfNeeded(services, subPageInfo.Id);
				}
			};
			nameTranslate.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(TranslateExtension.TranslatedName))
				{
					subPageInfo.Name = nameTranslate.TranslatedName ?? nameKey;
					UpdateUiIfNeeded(services, subPageInfo.Id);
				}
			};

			// Several registrations that share an Id accumulate in one list.
			if (!TranslationStorage.ContainsKey(subPageInfo.Id))
			{
				TranslationStorage[subPageInfo.Id] = new List<TranslateExtension>();
			}
			TranslationStorage[subPageInfo.Id].AddRange([titleTranslate, descTranslate, nameTranslate]);

			SettingsPageViewModel.RegisterSubPage(subPageInfo);
		}
		
		/// <summary>
		/// Runs on the UI dispatcher; with no current Application nothing is dispatched. Only the
		/// selected sub page is refreshed, and any exception inside is swallowed.
		/// </summary>
		public static void UpdateUiIfNeeded(IServiceProvider services, string subPageId)
		{
			Microsoft.Maui.Controls.Application.Current?.Dispatcher.Dispatch(() =>
			{
				try
				{
					var vm = services.GetService<SettingsPageViewModel>();
					if (vm != null)
					{
						if (vm.SelectedSubPageInfo?.Id == subPageId)
						{
							vm.RefreshCurrentPageInfo();
						}
					}
				}
				catch
				{
				}
			});
		}
		
		/// <summary>
		/// Static, so entries live for the process and are shared by every provider.
		/// </summary>
		private static readonly Dictionary<string, List<TranslateExtension>> TranslationStorage = new();

		/// <summary>
		/// Rejects a null or blank name. The name is trimmed, so "  Studio " is stored as "Studio",
		/// and because the instance is appended it overrides the disabled default from
		/// AddShellChainDefaults.
		/// </summary>
		public static IServiceCollection AddAiConsent(this IServiceCollection services, string productName)
		{
			if (string.IsNullOrWhiteSpace(productName))
				throw new ArgumentException("AI onay modali icin urun adi zorunlu.", nameof(productName));

			services.AddSingleton(new AiConsentOptions { Enabled = true, ProductName = productName.Trim() });
			return services;
		}
    }
}
