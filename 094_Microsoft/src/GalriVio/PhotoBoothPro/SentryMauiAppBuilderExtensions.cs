using Microsoft.Maui.Hosting;
using Sentry;

namespace GalriVio.PhotoBoothPro;

/// <summary>
/// Sentry crash reporting for the program: the SDK starts with the given DSN, and every event
/// carries the component that reported it.
/// </summary>
public static class SentryMauiAppBuilderExtensions
{
    public static MauiAppBuilder UseGalriVioSentry(this MauiAppBuilder builder, string dsn, string componentName)
    {
        SentrySdk.Init(options => options.Dsn = dsn);
        SentrySdk.ConfigureScope(scope => scope.SetTag("component", componentName));
        return builder;
    }
}
