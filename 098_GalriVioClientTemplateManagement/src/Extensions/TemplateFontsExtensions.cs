using System.Diagnostics;
using GalriVio.Client.FileManagementLibrary.Helpers.Fonts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Extensions;

/// <summary>
/// Şablon tasarım fontlarını uygulama başlarken gömülü font kaydına yükler.
/// </summary>
public static class TemplateFontsExtensions
{
    // TryAddEnumerable sayesinde birden fazla çağrıda başlatıcı yalnız bir kez kaydedilir.
    public static IServiceCollection AddTemplateFonts(this IServiceCollection services)
    {
        // Only an identical service and implementation pair is deduplicated; other
        // IMauiInitializeService registrations are kept.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IMauiInitializeService, TemplateFontsInitializer>());
        return services;
    }

    private sealed class TemplateFontsInitializer : IMauiInitializeService
    {
        /// <summary>
        /// MAUI runs this once while the app is built, before any page needs the fonts.
        /// </summary>
        public void Initialize(IServiceProvider services)
        {
            // A failure here leaves the template fonts unregistered but lets startup continue.
            try
            {
                // Fontlar uygulama paketinden okunur ve önbellek klasörüne çıkarılır.
                EmbeddedFontRegistry.Initialize(FileSystem.OpenAppPackageFileAsync, FileSystem.CacheDirectory);
            }
            catch (Exception ex)
            {
                // Hata uygulamayı durdurmaz; yalnız izlemeye yazılır.
                Trace.WriteLine("[FONT] EmbeddedFontRegistry baslatilamadi: " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}
