/*
 * Registers both repositories and the application information service as singletons. The service
 * is built by a factory that captures defaultAppInfo, so one instance is shared for the
 * container's lifetime.
 */
using GalriVio.AppInformationLibrary.Core.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Repositories;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.AppInformationLibrary.Extensions;

/// <summary>Uygulama bilgisi (version/description/changelogs/force-update) servisi kaydı. App .csproj'da
/// ApiClientLibrary + ImageProcessorLibrary reference'ları olmalı (ApplicationInformationService bunları ister).</summary>
public static class AppInfoServiceExtensions
{
  /// <summary>AppInfoLocalRepository + AppVersionLogRepository + ApplicationInformationService kaydı.
  /// IAppInfoHost ve IInternetConnectivityService isteğe bağlıdır (kayıtlı değilse null geçilir).</summary>
  public static IServiceCollection AddAppInfoServices(this IServiceCollection services, ApplicationInformationDTO defaultAppInfo)
  {
    _ = services.AddSingleton<AppInfoLocalRepository>();
    _ = services.AddSingleton<AppVersionLogRepository>();
    // The factory runs on first resolution, not at registration. A missing IApiClientService,
    // ImageProcessorLocalService or IAppIdentity throws only then, while a missing IAppInfoHost or
    // IInternetConnectivityService is passed as null.
    _ = services.AddSingleton(provider =>
      new ApplicationInformationService(
        provider.GetRequiredService<IApiClientService>(),
        provider.GetRequiredService<AppInfoLocalRepository>(),
        provider.GetRequiredService<ImageProcessorLocalService>(),
        defaultAppInfo,
        provider.GetRequiredService<IAppIdentity>(),
        provider.GetService<IAppInfoHost>(),
        provider.GetService<IInternetConnectivityService>()));
    // Returns the same collection so further registrations can be chained.
    return services;
  }
}
