/*
 * Startup registration for the auth UI layer. One extension adds the font families the UI refers
 * to by alias. The other first sets up static OAuth, WebView and local-database state, then fills
 * the DI container with API, device, licensing, billing, auth, localization, Firebase and UI
 * services. That static setup runs eagerly when AddAuthServices is called, while the services are
 * only described and are built on first resolution. Registrations made with TryAdd keep an
 * implementation the host registered earlier; for plain Add registrations, the last one registered
 * wins when a single service is resolved.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Repositories;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FirebaseLibrary.UI.MAUI.Extensions;
using GalriVio.Client.FirebaseLibrary.UI.MAUI.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics;
using GalriVio.Client.LocalDatabaseLibrary.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.RevenueCatLibrary.Enums;
using GalriVio.Client.RevenueCatLibrary.Extensions;
using GalriVio.Client.RevenueCatLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;

/// <summary>
/// AuthLibrary.UI.MAUI servislerini kaydet
/// </summary>
public static class AuthServiceExtensions
{
    public static IFontCollection AddAuthFonts(this IFontCollection fonts)
    {
        // Each Inter style is registered from "Inter_18pt-{style}.ttf" under the alias
        // "Font{style}". For example, "Bold" loads Inter_18pt-Bold.ttf as FontBold, so the 18
        // styles listed here yield 18 aliases.
        string[] interStyles =
        [
            "Black", "BlackItalic", "Bold", "BoldItalic", "ExtraBold", "ExtraBoldItalic",
            "ExtraLight", "ExtraLightItalic", "Italic", "Light", "LightItalic", "Medium",
            "MediumItalic", "Regular", "SemiBold", "SemiBoldItalic", "Thin", "ThinItalic"
        ];

        foreach (var style in interStyles)
        {
            fonts.AddFont($"Inter_18pt-{style}.ttf", $"Font{style}");
        }

        // Segoe UI and Roboto faces are added by fixed file name; each alias names the family plus
        // its weight and slant.
        fonts.AddFont("segoeui.ttf", "SegoeUIRegular");
        fonts.AddFont("segoeuib.ttf", "SegoeUIBold");
        fonts.AddFont("segoeuii.ttf", "SegoeUIItalic");
        fonts.AddFont("segoeuil.ttf", "SegoeUILight");
        fonts.AddFont("segoeuisl.ttf", "SegoeUISemiLight");
        fonts.AddFont("segoeuiz.ttf", "SegoeUIBoldItalic");
        fonts.AddFont("seguibl.ttf", "SegoeUIBlack");
        fonts.AddFont("seguibli.ttf", "SegoeUIBlackItalic");
        fonts.AddFont("seguili.ttf", "SegoeUILightItalic");
        fonts.AddFont("seguisb.ttf", "SegoeUISemiBold");
        fonts.AddFont("seguisbi.ttf", "SegoeUISemiBoldItalic");
        fonts.AddFont("seguisli.ttf", "SegoeUISemiLightItalic");

        fonts.AddFont("Roboto-Black.ttf", "RobotoBlack");
        fonts.AddFont("Roboto-BlackItalic.ttf", "RobotoBlackItalic");
        fonts.AddFont("Roboto-Bold.ttf", "RobotoBold");
        fonts.AddFont("Roboto-BoldItalic.ttf", "RobotoBoldItalic");
        fonts.AddFont("Roboto-ExtraBold.ttf", "RobotoExtraBold");
        fonts.AddFont("Roboto-ExtraBoldItalic.ttf", "RobotoExtraBoldItalic");
        fonts.AddFont("Roboto-ExtraLight.ttf", "RobotoExtraLight");
        fonts.AddFont("Roboto-ExtraLightItalic.ttf", "RobotoExtraLightItalic");
        fonts.AddFont("Roboto-Italic.ttf", "RobotoItalic");
        fonts.AddFont("Roboto-Light.ttf", "RobotoLight");
        fonts.AddFont("Roboto-LightItalic.ttf", "RobotoLightItalic");
        fonts.AddFont("Roboto-Medium.ttf", "RobotoMedium");
        fonts.AddFont("Roboto-MediumItalic.ttf", "RobotoMediumItalic");
        fonts.AddFont("Roboto-Regular.ttf", "RobotoRegular");
        fonts.AddFont("Roboto-SemiBold.ttf", "RobotoSemiBold");
        fonts.AddFont("Roboto-SemiBoldItalic.ttf", "RobotoSemiBoldItalic");
        fonts.AddFont("Roboto-Thin.ttf", "RobotoThin");
        fonts.AddFont("Roboto-ThinItalic.ttf", "RobotoThinItalic");
        return fonts;
    }

    /// <summary>
    /// AuthLibrary.UI.MAUI servislerini DI container'a kaydet
    ///
    /// <para>
    /// <paramref name="oauthCallbackScheme"/>: urunun OAuth geri donus semasi; OAuthCallback'e iletilir.
    /// </para>
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IServiceCollection AddAuthServices(this IServiceCollection services,
        string storageFolder, string baseUrl, string baseBackupUrl,
        string? oauthCallbackScheme = null)
    {
        // Static setup happens first, at call time and outside the container, so the OAuth
        // callback scheme (null when the host passes none) and the WebView teardown guard are in
        // place before any service is resolved.
        OAuthCallback.Configure(oauthCallbackScheme);

        AndroidWebViewTeardownGuard.Install();

        // Host Debug derlemesi -> BlazorWebView gelistirici araclari
        if (IsHostDebugBuild(Assembly.GetCallingAssembly()))
        {
            // GetCallingAssembly reports the assembly that called this method, which is why the
            // method is marked NoInlining: if it were inlined into the caller, the reported
            // assembly could shift one frame further out.
            services.AddBlazorWebViewDeveloperTools();
            Trace.WriteLine("[WEBVIEWDEVTOOLS] urun Debug derlemesi -> BlazorWebView gelistirici araclari ACIK");
        }

        // HttpClient Factory
        services.AddHttpClient();

        // This initialization runs eagerly with the host's storage folder, unlike the services
        // below, which are created only when first resolved.
        LocalDatabaseContext.Initialize("<local-db-password>", storageFolder);

        services.AddSingleton<GalriVio.Client.CommonLibrary.Interfaces.IDeviceIdentity, GalriVio.Client.AuthLibrary.UI.MAUI.Services.DeviceIdentity>();
        services.AddSingleton<GalriVio.Client.AuthLibrary.Interfaces.IDeviceIdMigration, GalriVio.Client.AuthLibrary.UI.MAUI.Services.DeviceIdMigration>();
        // The current DeviceDisplay instance is captured at registration and handed out as the
        // singleton.
        services.AddSingleton<IDeviceDisplay>(DeviceDisplay.Current);

        // Internet connectivity service
        services.AddSingleton<ApiClientLibrary.Interfaces.IInternetConnectivityService, InternetConnectivityService>();

        // API client service (scoped)
        services.AddScoped<IApiClientService>(provider =>
        {
            // This factory runs once per scope and builds a fresh ApiClientService with options
            // taken from the primary and backup base URLs passed in.
            var options = new ApiClientOptions
            {
                BaseUrl = baseUrl,
                BaseBackupUrl = baseBackupUrl,
                ApiSecretKey = "<api-secret-key>"
            };

            var deviceLicenseInfoManager = provider.GetRequiredService<IDeviceLicenseInfoManager>();
            var deviceIdentity = provider.GetRequiredService<IDeviceIdentity>();
            var appIdentity = provider.GetRequiredService<IAppIdentity>();
            var httpClientFactory = provider.GetRequiredService<IHttpClientFactory>();
            var logger = provider.GetRequiredService<ILogger<ApiClientService>>();
            var connectivity = provider.GetRequiredService<IInternetConnectivityService>();

            // Tenant baglami ilk ihtiyacta cozulur
            IAuthReadOnly? authReadOnly = null;
            // The tenant context provider resolves IAuthReadOnly only on its first call and caches
            // it in the captured local. Constructing the API client therefore never requires
            // IAuthReadOnly to be built, and every later call reads TenantContext anew from the
            // cached instance.
            return new ApiClientService(
                options, appIdentity, deviceIdentity, deviceLicenseInfoManager, httpClientFactory, logger, connectivity,
                tenantContextProvider: () => (authReadOnly ??= provider.GetRequiredService<IAuthReadOnly>()).TenantContext);
        });

        services.AddSingleton<IHandoffTokenStore, HandoffTokenStore>();
        services.AddSingleton<ApplicationVersionLogService>();

        services.AddSingleton<IAcquisitionDeviceInfo, MauiAcquisitionDeviceInfo>();
        services.AddSingleton<IInstallFlagStore, MauiInstallFlagStore>();
        services.AddSingleton<ISelectedOrganizationStore, MauiSelectedOrganizationStore>();

        // First open funnel
        services.AddSingleton<IAcquisitionResolverService, AcquisitionResolverService>();
        services.AddSingleton<IFunnelEventReporter, FunnelEventReporter>();

        // RevenueCat - core library registration (henuz kayitli degilse)
        var alreadyRegisteredRCBilling =
            services.Any(d => d.ServiceType == typeof(IRevenueCatBilling));

        // The container is searched for an existing IRevenueCatBilling registration, so the core
        // billing setup is added at most once; a host's own registration is left as it is.
        if (!alreadyRegisteredRCBilling)
            services.AddRevenueCatBilling(null);

        // RevenueCatPaywall UI Registration
        services.AddRevenueCatPaywall();

        // TryAdd keeps an IRevenueCatService the host already provided, and the other TryAdd
        // registrations below behave the same way.
        services.TryAddSingleton<IRevenueCatService, RevenueCatService>();

        // Registering these options types lets them resolve with default values even when the host
        // configures nothing.
        services.AddOptions<RevenueCatSetupOptions>();

        services.AddOptions<LoginSocialProofOptions>();

        // Auth services
        services.AddSingleton<IAuthService, AuthService>();
        services.AddSingleton<IAuthReadOnly, AuthReadOnlyAdapter>();

        services.AddSingleton<GalriVio.Client.AppInformationLibrary.Interfaces.IAppInfoHost, AuthAppInfoHostAdapter>();

        // Local repositories and managers (local-db)
        services.AddSingleton<AccountInfoLocalRepository>();
        services.AddSingleton<IDeviceLicenseInfoLocalSecureRepository, DeviceLicenseInfoLocalDbRepository>();
        // The account info manager is built by hand from the concrete local repository and the
        // license manager. Both are singletons, so it shares the one license manager instance with
        // every other consumer.
        services.AddSingleton<IAccountInfoManager>(sp =>
        {
            var accountInfoRepo = sp.GetRequiredService<AccountInfoLocalRepository>();
            var deviceInfoManager = sp.GetRequiredService<IDeviceLicenseInfoManager>();
            return new AccountInfoManager(accountInfoRepo, deviceInfoManager);
        });
        // The license manager wraps whichever IDeviceLicenseInfoLocalSecureRepository resolves
        // last, which is the local-db repository registered just above unless the host adds
        // another later.
        services.AddSingleton<IDeviceLicenseInfoManager>(sp =>
            new DeviceLicenseInfoManager((sp.GetRequiredService<IDeviceLicenseInfoLocalSecureRepository>())));

        services.AddSingleton<ISessionAuthStatusService, SessionAuthStatusService>();

        services.AddSingleton<GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService>();
        // ILocalizationService forwards to the concrete LocalizationService singleton, so both
        // resolve to one instance; a host's own ILocalizationService registration takes priority
        // through TryAdd.
        services.TryAddSingleton<GalriVio.Client.CommonLibrary.Interfaces.ILocalizationService>(sp =>
            sp.GetRequiredService<GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService>());

        services.TryAddSingleton<GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry,
            AppTelemetry>();

        // AuthLibrary - hesap silme
        services.TryAddSingleton<GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces.IAccountDeletionService,
            AccountDeletionService>();

        // TryAddEnumerable adds this initialize service only if the same implementation is not
        // already listed, so calling AddAuthServices twice does not register it twice.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IMauiInitializeService, ForceUpdateFallback>());

        // Firebase
        GalriVio.Client.FirebaseLibrary.UI.MAUI.Services.PushTokenRelay.Subscribe(
            GalriVio.Client.AuthLibrary.Services.AuthService.OnFcmTokenReceived);
        services.AddFirebase();

        // UI services
        services.TryAddTransient<ILoginUIPageService, LoginUIPageService>();

        // Blazor ViewModels
        services.AddTransient<LoginViewModel>();
        // ViewModels are transient, so every resolution yields a new instance.
        services.AddTransient<ForceUpdateViewModel>();

        // Blazor UI services
        services.AddSingleton<BlazorUserDialogService>();

        // Paywall service
        services.AddSingleton<IPaywallService, PaywallService>();

        // This is registered last with the same duplicate protection, and the collection is
        // returned for chaining.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IMauiInitializeService, TesterReleaseLog>());
        return services;
    }

    // Giris derlemesi varsa onu, yoksa cagiran derlemeyi Debug olarak kontrol eder.
    internal static bool IsHostDebugBuild(System.Reflection.Assembly caller)
    {
        System.Reflection.Assembly? entry = null;
        try
        {
            // GetEntryAssembly can return null in some hosts, and any exception thrown here is
            // swallowed and treated the same as null.
            entry = System.Reflection.Assembly.GetEntryAssembly();
        }
        catch { }

        // The entry assembly takes precedence when it is known, so a Debug app referencing a
        // Release build of this library still counts as Debug; the calling assembly is only a
        // fallback.
        return entry != null ? DebugAssemblyCheck(entry) : DebugAssemblyCheck(caller);
    }

    internal static bool DebugAssemblyCheck(Assembly? a)
    {
        try
        {
            var da = a?.GetCustomAttributes(typeof(DebuggableAttribute), false)
                .OfType<DebuggableAttribute>().FirstOrDefault();

            // Debug builds normally carry a DebuggableAttribute with the JIT optimizer disabled. A
            // missing attribute, a null assembly or a failing lookup all yield false.
            return da is { IsJITOptimizerDisabled: true };
        }
        catch { return false; }
    }
}
