/*
 * Registers the Word Portrait result repository and its two result services as singletons, adds
 * WordPortraitSessionTransformer as a session media transformer, and adds a layer editor entry for
 * the "WordPortrait" layer type. The layer entry limits the type to photo templates, requires
 * capture, the server and the "aifeatures" feature, and keeps it out of the create modes. Its
 * gradient colors match the default color setting in WordPortraitLayerSettingsJson.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.WordPortraitLibrary.Repositories;
using GalriVio.Client.WordPortraitLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.WordPortraitLibrary.Extensions;

public static class WordPortraitServiceExtensions
{
    /// <summary>
    /// Word Portrait servislerini, session dönüştürücüsünü ve katman türünü kaydeder.
    /// "WordPortrait" türündeki katmanlar WordPortraitSessionTransformer tarafından işlenir.
    /// </summary>
    public static IServiceCollection AddWordPortraitServices(this IServiceCollection services)
    {
        services.TryAddSingletonService<WordPortraitResultRepository>();
        services.TryAddSingletonService<WordPortraitResultService>();
        services.TryAddSingletonService<WordPortraitResultCloudSyncService>();

        // The transformer's constructor takes WordPortraitResultService and
        // WordPortraitResultCloudSyncService, so the registrations above must exist for it to be
        // resolved.
        services.AddSessionMediaTransformer<WordPortraitSessionTransformer>();

        // Key, WordPortraitSessionTransformer'ın katman türüyle aynı string olmalı.
        // Kullanıcıya oluşturma modu olarak sunulmaz.
        services.AddLayerType(new LayerTypeInfo {
            Key = "WordPortrait",
            DisplayName = "Word Portrait",
            Order = 70,
            GradientStart = "#30cfd0",
            GradientEnd = "#330867",
            IconSvg = "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><path d='M4 7V5h16v2'/><path d='M9 5v14'/><path d='M15 5v14'/><path d='M7 19h10'/></svg>",
            TemplateTypes = ["Photo"],
            UsesCapture = true,
            RequiresServer = true,
            RequiredFeature = "aifeatures",
            OfferAsCreateMode = false,
            OutputLabelKey = "WordPortraitOutputLabel",
            OutputLabelResource = "WordPortrait"
        });

        // Returns the same collection so registrations can be chained.
        return services;
    }
}
