/*
 * Static helpers that reach the running MAUI app's service provider without injection. Options are
 * resolved on every access and fall back to defaults, and a failed lookup yields null instead of
 * throwing.
 */
using System.Diagnostics;
using Microsoft.Maui;
using GalriVio.Client.FirebaseLibrary.UI.MAUI.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace GalriVio.Client.FirebaseLibrary.UI.MAUI.Services;

internal static class FirebaseRuntime
{
    public static FirebaseSetupOptions Options
        => GetService<IOptions<FirebaseSetupOptions>>()?.Value ?? new FirebaseSetupOptions();

    public static T? GetService<T>() where T : class
    {
        try
        {
            return IPlatformApplication.Current?.Services?.GetService<T>();
        }
        catch
        {
            return null;
        }
    }

    public static void Log(string message) => Trace.WriteLine(message);

    public static async Task<bool> WaitAsync(Func<bool> condition, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (condition())
                return true;

            // Polls every 500 ms, so a 1 s timeout checks the condition about two or three times.
            await Task.Delay(500).ConfigureAwait(false);
        }

        // One last check after the deadline still returns true if the condition became true during
        // the final delay.
        return condition();
    }
}
