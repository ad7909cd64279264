using GalriVio.Client.EmailServiceLibrary.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.EmailServiceLibrary.Services;

/// <summary>
/// Extension methods for registering the email services.
/// </summary>
public static class EmailServiceLibraryExtensions
{
    /// <summary>
    /// Registers the email result repository, the email service, its cloud sync service and the
    /// Gmail and Outlook sign-in services, each once as a singleton. The host maps the sign-in
    /// interfaces onto them.
    /// </summary>
    public static IServiceCollection AddEmailServiceLibrary(this IServiceCollection services)
    {
        services.TryAddSingleton<EmailResultRepository>();
        services.TryAddSingleton<EmailService>();
        services.TryAddSingleton<EmailResultCloudSyncService>();
        services.TryAddSingleton<GmailOAuthService>();
        services.TryAddSingleton<OutlookOAuthService>();

        return services;
    }
}
