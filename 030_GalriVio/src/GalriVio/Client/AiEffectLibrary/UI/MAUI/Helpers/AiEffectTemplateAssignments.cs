/*
 * Finds which templates use the given AI effects and turns that into a warning appended to a
 * delete message. FindTemplateNames walks every Effect layer of each lookup, reads the effect
 * cloud id from the layer's settings JSON and keeps the template name when that id is requested;
 * AppendWarning calls it and formats a capped list of names into a localized text. Any failure
 * during the scan yields no names, so the warning is simply left out.
 */
using System.Diagnostics;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.AiEffectLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Helpers;

/// <summary>
/// Verilen AI efektlerinin hangi sablonlardaki katmanlara atandigini bulur; her sablon bir kez
/// sayilir ve adlar sirali dondurulur. ITemplateLayerLookup kayitli degilse bos liste doner.
/// </summary>
public static class AiEffectTemplateAssignments
{
    /// <summary>
    /// Names past this count are summarized: with 7 names the first 5 are listed followed by "
    /// (+2)".
    /// </summary>
    private const int MaxNames = 5;

    public static IReadOnlyList<string> FindTemplateNames(
        IEnumerable<ITemplateLayerLookup>? lookups,
        IEnumerable<string> effectCloudIds,
        bool currentEventOnly)
    {
        // Blank ids are dropped and duplicates collapse; matching is ordinal, so ids differing
        // only in case are distinct.
        var ids = effectCloudIds.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x)
            .ToHashSet(StringComparer.Ordinal);
        if (ids.Count == 0) return Array.Empty<string>();

        var all = lookups?.ToList() ?? new List<ITemplateLayerLookup>();
        if (all.Count == 0)
        {
            Trace.WriteLine("[AIEFFDEL] ITemplateLayerLookup kayitli degil - sablon atamasi uyarisi gosterilemez");
            return Array.Empty<string>();
        }

        // Keyed by template id so several matching layers in one template overwrite a single
        // entry; a template without a name shows as e.g. "#12".
        var assigned = new Dictionary<int, string>();
        var scanned = 0;
        try
        {
            foreach (var source in all)
            foreach (var layer in source.FindLayers("Effect", currentEventOnly))
            {
                scanned++;
                var cloudId = AiEffectLayerSettings.ReadEffectCloudId(layer.LayerSettingsJson);
                if (cloudId != null && ids.Contains(cloudId))
                {
                    // Sablon basina tek kayit.
                    assigned[layer.TemplateLocalId] =
                        string.IsNullOrWhiteSpace(layer.TemplateName) ? $"#{layer.TemplateLocalId}" : layer.TemplateName;
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[AIEFFDEL] sablon taramasi basarisiz: {ex.GetType().Name}: {ex.Message}");
            // A throw midway discards partial matches rather than showing an incomplete list.
            return Array.Empty<string>();
        }

        Trace.WriteLine($"[AIEFFDEL] efekt={ids.Count} kapsam={(currentEventOnly ? "etkinlik" : "tum-sablonlar")} taranan-katman={scanned} atanmis-sablon={assigned.Count}");
        // Distinct removes repeats when different templates share a name.
        return assigned.Values.Distinct(StringComparer.Ordinal).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    public static string AppendWarning(string message,
        SettingsL10n l10n,
        IEnumerable<ITemplateLayerLookup>? lookups,
        IEnumerable<string> effectCloudIds,
        bool currentEventOnly)
    {
        var names = FindTemplateNames(lookups, effectCloudIds, currentEventOnly);
        if (names.Count == 0) return message;

        var shown = string.Join(", ", names.Take(MaxNames));
        if (names.Count > MaxNames) shown += $" (+{names.Count - MaxNames})";

        var fmt = l10n.Text("LayerAssignedEffectDeleteWarning", "AiEffect");
        string warning;
        // A text whose braces don't form a valid format string is used unchanged.
        try { warning = string.Format(fmt, shown); }
        catch (FormatException) { warning = fmt; }
        return message + "\n\n" + warning;
    }
}
