/*
 * Listens to every registered template source and, when a template is added to the current event,
 * adds the AI effects named in that template's Effect layers. Only effects that are stored on this
 * device and not already in the event are added. Start wires the handlers once, given a provider
 * that yields AiEffectService and at least one ITemplateLayerLookup. Each handler reads effect
 * cloud ids from the layers' settings JSON, removes duplicates, skips those already present or
 * missing locally, and logs instead of throwing on any error.
 */
using GalriVio.Client.AiEffectLibrary.Models;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;

namespace GalriVio.Client.AiEffectLibrary.Services;

/// <summary>
/// Bir sablon aktif etkinlige eklendiginde, sablonun efekt katmanlarinda
/// kayitli efektler etkinlikte yoksa otomatik eklenir. Idempotent: ayni
/// efekt zaten etkinlikteyse hicbir sey yapmaz.
/// </summary>
public static class AiEffectTemplateAutoAdd
{
    /// <summary>
    /// This flag is set only after handlers are attached, so a Start call that found no service or
    /// no lookups can be retried later.
    /// </summary>
    private static bool _started;

    /// <summary>
    /// Her ITemplateLayerLookup kaynaginin TemplateAddedToCurrentEvent
    /// olayina bir kez baglanir.
    /// </summary>
    public static void Start(IServiceProvider services)
    {
        if (_started)
        {
            return;
        }

        var effects = services.GetService<AiEffectService>();
        // Birden fazla sablon kaynagi olabilir; hepsine baglanilir.
        var lookups = services.GetServices<ITemplateLayerLookup>().ToList();
        if (effects == null || lookups.Count == 0)
        {
            Trace.WriteLine($"[AIEFFAUTO] baglanmadi: AiEffectService={effects != null} ITemplateLayerLookup={lookups.Count}");
            return;
        }

        _started = true;
        foreach (var lookup in lookups)
        {
            // Each lambda captures its own lookup, so layers are searched in the source that
            // raised the event.
            lookup.TemplateAddedToCurrentEvent += (_, templateLocalId) => OnTemplateAdded(effects, lookup, templateLocalId);
        }

        Trace.WriteLine($"[AIEFFAUTO] bagli ({lookups.Count} sablon kaynagi)");
    }

    private static void OnTemplateAdded(AiEffectService effects, ITemplateLayerLookup lookup, int templateLocalId)
    {
        // Only Effect layers of the added template are kept, and layers whose settings yield no
        // cloud id are dropped. Ordinal Distinct turns two layers naming the same id into one
        // entry.
        try
        {
            // Dedup: ayni sablonda ayni efekt birden fazla katmanda olabilir.
            var effectCloudIds = lookup.FindLayers("Effect", true)
                .Where(l => l.TemplateLocalId == templateLocalId)
                .Select(l => AiEffectLayerSettings.ReadEffectCloudId(l.LayerSettingsJson))
                .Where(id => id != null)
                .Select(id => id!)
                .Distinct(StringComparer.Ordinal)
                .ToList();
            if (effectCloudIds.Count == 0)
            {
                return;
            }

            // The event's effect cloud ids are taken once as an ordinal set, with null ids
            // removed. Since effectCloudIds is already distinct, each id is added at most once per
            // call even though the set is not updated.
            var inEvent = effects.AiEffectsOfCurrentEvent.ToList()
                .Select(x => x.AiEffect?.CloudId)
                .Where(x => x != null)
                .ToHashSet(StringComparer.Ordinal);

            foreach (var cloudId in effectCloudIds)
            {
                if (inEvent.Contains(cloudId))
                {
                    Trace.WriteLine($"[AIEFFAUTO] sablon {templateLocalId}: efekt {cloudId} zaten etkinlikte");
                    continue;
                }

                // Efekt bu cihazda kayitli degilse sessizce atlanir.
                var cached = effects.AiEffectRepository.GetByCloudId(cloudId);
                // Both a failed lookup and a successful one with no entity count as "not on this
                // device".
                if (!cached.Success || cached.ResponseObject == null)
                {
                    Trace.WriteLine($"[AIEFFAUTO] sablon {templateLocalId}: efekt {cloudId} bu cihazda yok — etkinlige eklenemedi");
                    continue;
                }

                // The effect is added by its local id from the device repository, not by cloud id.
                effects.AddEffectToCurrentEventByEffectId(cached.ResponseObject.LocalId);
                Trace.WriteLine($"[AIEFFAUTO] sablon {templateLocalId}: efekt {cloudId} (yerel {cached.ResponseObject.LocalId}) etkinlige eklendi");
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and not rethrown, so it does not reach the event raiser.
            // Effects added before the failure stay in the event.
            Trace.WriteLine($"[AIEFFAUTO] sablon {templateLocalId}: hata {ex.GetType().Name}: {ex.Message}");
        }
    }
}
