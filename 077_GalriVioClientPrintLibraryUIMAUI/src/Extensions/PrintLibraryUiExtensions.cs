using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations the app host calls for the print UI library.
/// </summary>
public static class PrintLibraryUiExtensions
{
    public static IServiceCollection AddPrintLibraryUI(this IServiceCollection services)
    {
        return services.AddPrintSettingsUi();
    }
}
