using GalriVio.Client.PrintLibrary;
using GalriVio.Client.PrintLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations the app host calls for the print UI library.
/// </summary>
public static class PrintLibraryUiExtensions
{
    public static IServiceCollection AddPrintLibraryUI(this IServiceCollection services)
    {
        services.AddSingleton<PrintResultRepository>();
        services.AddSingleton<PrinterHardwareRepository>();
        services.AddSingleton<PrinterService>();
        services.AddSingleton<PrinterServiceBase>(sp => sp.GetRequiredService<PrinterService>());
        services.AddSingleton<PrintCloudSyncService>();
        return services.AddPrintSettingsUi();
    }
}
