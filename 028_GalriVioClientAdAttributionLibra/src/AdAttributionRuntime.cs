/*
 * Resolves services from the running MAUI app's service provider and reads two flags from the
 * registered AdAttributionOptions, with false as the default when the app, the provider or the
 * options are missing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Maui;
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Models;

namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Services;

/// <summary>
/// MAUI DI çözümlemesi (<see cref="IPlatformApplication.Current"/>.Services.GetService).
/// </summary>
internal static class AdAttributionRuntime
{
    /// <summary>
    /// Uygulamanın kurduğu bayraklar — AdAttributionOptions seçeneklerinden okunur.
    /// </summary>
    public static bool DebugDiagnostics =>
        CurrentOptions?.DebugDiagnostics ?? false;

    public static bool TikTokTestEvents =>
        CurrentOptions?.TikTokTestEvents ?? false;

    private static AdAttributionOptions? CurrentOptions =>
        GetService<IOptions<AdAttributionOptions>>()?.Value;

    public static T? GetService<T>() where T : class
    {
        try
        {
            return IPlatformApplication.Current?.Services?.GetService<T>();
        }
        catch
        {
            // Any exception during resolution becomes null, so callers only need a null check.
            return null;
        }
    }
}
