/*
 * Turns the content-rejection service's flagged effects into one local admin notification.
 * Initialize subscribes to the service's Changed event; each change runs NotifyAsync, which builds
 * an ordinal-sorted key of flagged ids, skips the write if an existing notification of this kind
 * already carries that key, and otherwise adds a localized warning linking to the AI assets page.
 */
using System.Diagnostics;
using System.Text.Json;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.NotificationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Services;

/// <summary>
/// Surfaces AI effects flagged for repeated content-filter rejections as a local admin
/// notification. The stable kind plus the sorted set of flagged ids in the metadata let an
/// unchanged notification be skipped.
/// </summary>
internal sealed class AiEffectContentRejectionNotifier : IMauiInitializeService
{
    public const string Kind = "ai-effect-content-rejected";

    public void Initialize(IServiceProvider services)
    {
        var rejections = services.GetService<AiEffectContentRejectionService>();
        if (rejections == null) return;
        // The task is discarded, so the handler returns at once; NotifyAsync catches its own
        // exceptions.
        rejections.Changed += (_, _) => _ = NotifyAsync(services, rejections);
    }

    private static async Task NotifyAsync(IServiceProvider services, AiEffectContentRejectionService rejections)
    {
        try
        {
            var flagged = rejections.FlaggedEffects;
            if (flagged.Count == 0) return;

            var bell = services.GetService<INotificationService>();
            if (bell == null) return;

            // Sorting makes the key independent of list order, e.g. ids "b" and "a" both give
            // "a,b"; the same key is stored in the metadata JSON for the later match.
            var key = string.Join(",", flagged.Select(x => x.EffectCloudId).OrderBy(x => x, StringComparer.Ordinal));
            if (bell.Notifications.Any(n => n.Kind == Kind && n.MetadataJson.Contains(key, StringComparison.Ordinal)))
                return;

            var l10n = services.GetService<SettingsL10n>();
            string T(string k, string fallback)
            {
                var value = l10n?.Text(k, "AiEffect");
                // A missing service, empty text or text equal to the key falls back to the English
                // string.
                return !string.IsNullOrEmpty(value) && value != k ? value : fallback;
            }

            var title = T("AiEffectContentRejectedNotifTitle", "AI effects blocked by the content filter");
            // The flagged count fills {0}; {1} and {2} always receive 3 and 7.
            var description = string.Format(
                T("AiEffectContentRejectedNotifBody",
                  "{0} AI effect(s) were blocked by the AI provider's content filter at least {1} times in the last {2} days. Review their prompts in AI Assets."),
                flagged.Count, 3, 7);

            await bell.AddLocalAsync(
                Kind,
                title,
                description,
                "warning",
                "",
                "/aiassets",
                JsonSerializer.Serialize(new
                {
                    key,
                    effects = flagged.Select(x => new { cloudId = x.EffectCloudId, count = x.ContentRejectedCount, lastUtc = x.LastContentRejectedAtUtc })
                }));
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[CONTENTREJECT] bildirim yazilamadi: {ex.GetType().Name}: {ex.Message}");
        }
    }
}
