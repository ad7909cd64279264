using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.WhiteLabelingLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.WhiteLabelingLibrary.UI.MAUI.Extensions;

/// <summary>
/// Registers white-label / per-product UI overrides.
/// </summary>
public static class WhiteLabelingUiServiceExtensions
{
    /// <summary>
    /// Registers <c>BrandingHelper</c> as a singleton and exposes it as
    /// <c>IBrandingHelper</c>.
    /// </summary>
    public static IServiceCollection AddWhiteLabelingUi(this IServiceCollection services)
    {
        // TryAdd keeps the first registration if one already exists.
        services.TryAddSingleton<BrandingHelper>();
        // Resolves to the same singleton, so both service types share one cache and one
        // BrandingChanged event.
        services.TryAddSingleton<IBrandingHelper>(sp => sp.GetRequiredService<BrandingHelper>());
        return services;
    }

    /// <summary>
    /// Ürüne özel varsayılan logo yolu (ör. "Resources/Raw/DefaultLogo.png").
    /// </summary>
    public static IServiceCollection AddProductLogo(this IServiceCollection services, string squareLogoSrc)
    {
        if (string.IsNullOrWhiteSpace(squareLogoSrc))
            throw new ArgumentException("Urun logosu yolu bos olamaz.", nameof(squareLogoSrc));

        // If this is never called, BrandingHelper receives its null default and skips this step in
        // the logo fallback. Calling it twice registers two instances, and a single resolve gets
        // the last one.
        services.AddSingleton(new ProductLogo(squareLogoSrc.Trim()));
        return services;
    }
}
