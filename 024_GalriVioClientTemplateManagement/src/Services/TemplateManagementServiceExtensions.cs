using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

/// <summary>
/// Extension methods for registering the template management services.
/// </summary>
public static class TemplateManagementServiceExtensions
{
    /// <summary>
    /// Registers the template and template-event repositories, the renderer, the template
    /// service and both cloud sync services, each once as a singleton.
    /// </summary>
    public static IServiceCollection AddTemplateManagementLibraryServices(this IServiceCollection services)
    {
        services.TryAddSingletonService<TemplateRepository>();
        services.TryAddSingletonService<TemplateEventJunctionRepository>();

        services.TryAddSingletonService<TemplateRender>();
        services.TryAddSingletonService<TemplateService>();
        services.TryAddSingletonService<TemplateCloudSyncService>();
        services.TryAddSingletonService<TemplateEventJunctionCloudSyncService>();

        return services;
    }
}
