using System;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.CommonLibrary.Helpers;

public static class ServiceHelper
{
    /// <summary>
    /// Null until Initialize runs; every resolve method goes through Current and throws
    /// InvalidOperationException before then.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }

    /// <summary>
    /// Uygulama açılırken DI container'ın oluşturulduğu noktada çağrılır (örn. App.OnLaunched).
    /// </summary>
    public static void Initialize(IServiceProvider serviceProvider)
    {
        ArgumentNullException.ThrowIfNull(serviceProvider);
        // A second call replaces the provider for all later lookups.
        Services = serviceProvider;
    }

    public static IServiceProvider Current
        => Services ?? throw new InvalidOperationException("Service provider is not initialized. Call ServiceHelper.Initialize() first.");

    /// <summary>
    /// Tip ile servis/view model'i çözer. Çözülemezse null döner.
    /// </summary>
    public static TService? GetService<TService>()
    {
        return Current.GetService<TService>();
    }

    /// <summary>
    /// Servis kaydının olup olmadığını kontrol eder (exception fırlatmadan).
    /// </summary>
    public static bool IsServiceRegistered<TService>()
    {
        try
        {
            // Also returns false before Initialize, because the exception from Current is caught
            // here too.
            return Current.GetService<TService>() is not null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Tip ile servis/view model'i çözer. Servis yoksa null döner (tip bazlı overload).
    /// </summary>
    public static object? GetService(Type serviceType)
    {
        return Current.GetService(serviceType);
    }
}
