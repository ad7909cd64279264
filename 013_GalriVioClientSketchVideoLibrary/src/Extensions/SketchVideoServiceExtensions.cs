/*
 * Registers both sketch video services as singletons and returns the collection for chaining.
 */
using GalriVio.Client.SketchVideoLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.SketchVideoLibrary.Extensions
{
    public static class SketchVideoServiceExtensions
    {
        public static IServiceCollection AddSketchVideoServices(this IServiceCollection services)
        {
            // TryAdd skips types already registered, so a repeat call or earlier custom
            // registration wins.
            services.TryAddSingleton<LineArtAiService>();
            services.TryAddSingleton<SketchVideoService>();
            return services;
        }
    }
}
