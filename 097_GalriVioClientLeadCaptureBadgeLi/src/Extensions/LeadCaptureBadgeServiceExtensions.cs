/*
 * Registers the badge service as one shared singleton. TryAdd keeps any earlier registration in
 * place, and the collection is returned for chaining.
 */
using GalriVio.Client.LeadCaptureBadgeLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.Extensions;

public static class LeadCaptureBadgeServiceExtensions
{
    public static IServiceCollection AddLeadCaptureBadgeServices(this IServiceCollection services)
    {
        services.TryAddSingleton<LeadBadgeService>();

        return services;
    }
}
