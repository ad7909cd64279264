using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services.GoPro;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations for GoPro camera support: the device repository and the one GoPro provider
/// that the host then exposes as a camera provider and a connection service.
/// </summary>
public static class GoProCameraUiExtensions
{
    public static IServiceCollection AddGoProCameraUI(this IServiceCollection services)
    {
        services.AddSingleton<GoProDeviceRepository>();
        services.AddSingleton<GoProCameraProvider>();
        return services;
    }
}
