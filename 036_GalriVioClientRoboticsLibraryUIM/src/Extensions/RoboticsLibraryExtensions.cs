using GalriVio.Client.RoboticsLibrary.Extensions;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Extensions;

/// <summary>
/// Extension methods for registering the robotics services and their Glambot screens.
/// </summary>
public static class RoboticsLibraryExtensions
{
    /// <summary>
    /// Registers <typeparamref name="TService"/> once as a singleton and maps
    /// <see cref="IRoboticsService"/> onto the same instance, so the host can cast the interface
    /// back to the implementation. The movement guest texts, the shared preview state, the icon
    /// resolver and the Glambot view model are registered with it.
    /// </summary>
    public static IServiceCollection AddRoboticsLibrary<TService>(this IServiceCollection services)
        where TService : class, IRoboticsService
    {
        services.TryAddSingleton<TService>();
        services.TryAddSingleton<IRoboticsService>(sp => sp.GetRequiredService<TService>());
        services.AddRoboticsGuestTexts();

        // The movement editor and the 3D preview show the same table through this one instance.
        services.TryAddSingleton<GlambotPreviewState>();
        services.TryAddSingleton<GlambotIconImageResolver>();
        services.TryAddTransient<GlambotViewModel>();

        return services;
    }
}
