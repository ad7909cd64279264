/*
 * Turns a captured photo into an AI-effect generation job and runs it, by filling in the
 * effect-specific hooks of the session transformer base. CreateJob creates the result entity from
 * the capture. It then picks an effect: the one assigned to the layer, else the event's only
 * effect, else a random one when surprise mode is on. It attaches a request whose input image id
 * is left empty. BindInput or Run later fills that id from the capture's media cloud id, and Run
 * passes the job to AiEffectService with the completion callback. ResolveResultMedia maps a
 * completed job that does not use the original to its stored image.
 */
using GalriVio.Client.AiEffectLibrary.Models;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using System.Diagnostics;

namespace GalriVio.Client.AiEffectLibrary.Services;

/// <summary>
/// Efekt oturum üretim alt sistemi — SessionMediaTransformerBase üzerine
/// kurulu; çekilen fotoğraftan seçili efektle üretim işi oluşturur ve
/// çalıştırır.
/// </summary>
public sealed class AiEffectSessionTransformer
    : SessionMediaTransformerBase<
        AiEffectGenerateResultLocalEntity,
        AiEffectGenerateResultDto,
        AiEffectGenerateRunRequest,
        AiEffectResultCode,
        AiEffectGenerateInputParameters,
        AiEffectDtoModel>
{
    private const string Layer = "Effect";
    private readonly AiEffectService _effects;
    private readonly ISettingsService _settings;
    private readonly ImageProcessorLocalService _images;

    /// <summary>
    /// LayerTypes exposes this single-entry array, so the transformer declares only the "Effect"
    /// layer type.
    /// </summary>
    private static readonly string[] Layers = ["Effect"];

    public AiEffectSessionTransformer(
        AiEffectResultService results,
        AiEffectService effects,
        ISettingsService settings,
        ImageProcessorLocalService images)
        : base(results, images)
    {
        _effects = effects;
        _settings = settings;
        _images = images;
    }

    public override string Key => "aieffect";

    public override IReadOnlyCollection<string> LayerTypes => Layers;

    public override string HardFailureSessionCode => "AiEffectError";

    public override string ErrorTitleKey => "AiEffectErrorTitle";

    public override bool StampsSessionCloudId => false;

    public override bool AnnouncesAutoSelection => true;

    protected override string LogTag => "AIEFFECT";

    public override IMediaTransformerJob? CreateJob(SessionJobRequest request)
    {
        // Bir adım tarafından istenmeyen GIF biçimli işlerde efekt üretilmez.
        if (request.RequestedByStep == null && request.SessionFormat == "Gif")
        {
            // A null return means no job is created for this capture.
            return null;
        }

        // Girdi boyutları katmanın Width/Height ayarlarından; 0 = ayarsız.
        var width = LayerDimension(request.Layer, "Width");
        var height = LayerDimension(request.Layer, "Height");

        // The job entity is created before any effect is chosen and is returned either way. With
        // no assigned effect and either zero event effects, or several with surprise off, no
        // request is attached.
        var job = _effects.GenerateAiEffectResult(request.CaptureLocalId);
        var eventEffectCount = _effects.AiEffectsOfCurrentEvent.Count;
        AiEffectLocalEntity? chosenEffect = null;

        // Katmana atanmış efekt varsa her çekimde o efekt kullanılır.
        var assigned = AssignedEffect(request.Layer);
        if (assigned != null)
        {
            chosenEffect = assigned;
            Trace.WriteLine($"[AIEFFGEN] SELECT assigned: effectCloudId={assigned.CloudId} name='{assigned.Name}'");
        }
        else if (eventEffectCount == 1)
        {
            // With exactly one event effect it is used whatever the surprise setting is.
            chosenEffect = _effects.AiEffectsOfCurrentEvent[0].AiEffect;
        }
        else if (eventEffectCount > 1 && _settings.GetValue<bool>("AiEffectSurpriseActive"))
        {
            // Surprise açıkken etkinliğin efekt listesinden rastgele seçim.
            var idx = Random.Shared.Next(eventEffectCount);
            // Random.Shared.Next(n) returns 0 through n−1, so with three event effects idx is 0, 1
            // or 2 and always indexes the list.
            chosenEffect = _effects.AiEffectsOfCurrentEvent[idx].AiEffect;
        }

        if (chosenEffect != null)
        {
            // The request built here has an empty InputImageCloudId, which BindEffectInput fills
            // in later.
            _effects.SetAiEffectRequest(job, BuildRequest(chosenEffect, width, height));
        }

        return job;
    }

    /// <summary>
    /// Katmanın LayerSettingsJson ayarındaki efekt seçimi aktif etkinlikte
    /// varsa onun AiEffectLocalEntity'si; aksi halde null.
    /// </summary>
    private AiEffectLocalEntity? AssignedEffect(ISessionLayer layer)
    {
        // A null layer passes null through the ?. chain into ReadEffectCloudId.
        string? cloudId = AiEffectLayerSettings.ReadEffectCloudId(layer?.GetSetting("LayerSettingsJson"));
        if (cloudId == null)
        {
            return null;
        }

        // The event's effects are copied with ToList before searching. Cloud ids are compared
        // ordinally, so the match is case-sensitive, and entries with a null AiEffect never match.
        var effect = _effects.AiEffectsOfCurrentEvent.ToList()
            .FirstOrDefault(x => string.Equals(x.AiEffect?.CloudId, cloudId, StringComparison.Ordinal))?.AiEffect;
        if (effect == null)
        {
            // Returning null here makes CreateJob fall back to the single-effect or random
            // selection.
            Trace.WriteLine($"[AIEFFGEN] assigned effect {cloudId} is not in the current event → guest selection as before");
        }

        return effect;
    }

    /// <summary>
    /// Seçili efektin Data DTO'su + giriş boyutları ile üretim isteği.
    /// InputImageCloudId burada boş bırakılır.
    /// </summary>
    public static AiEffectGenerateRunRequest BuildRequest(AiEffectLocalEntity effect, uint width, uint height)
    {
        return new AiEffectGenerateRunRequest
        {
            MediaTransformerEntityCloudId = effect.CloudId,
            Data = effect.GetDtoModel(),
            InputImageCloudId = string.Empty,
            InputParameters = new AiEffectGenerateInputParameters
            {
                Width = width,
                Height = height
            }
        };
    }

    /// <summary>Katman boyutu ayarı; okunamazsa ya da pozitif değilse 0.</summary>
    public static uint LayerDimension(ISessionLayer? layer, string name)
    {
        // Parsing uses the invariant culture and then casts: "1024.7" gives 1024, while "-5", "0",
        // "abc" or a missing setting give 0.
        return double.TryParse(
                   layer?.GetSetting(name),
                   System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture,
                   out var value) && value > 0
            ? (uint)value
            : 0;
    }

    // CreateJob isteği kendisi kurar.
    protected override AiEffectGenerateRunRequest? BuildRequest(ISessionLayer layer) => null;

    /// <summary>
    /// Every job is treated as belonging to any layer type it is asked about.
    /// </summary>
    protected override bool BelongsToLayer(AiEffectGenerateResultLocalEntity job, string layerType) => true;

    /// <summary>
    /// DataEmpty is the only result code not counted as a hard failure.
    /// </summary>
    protected override bool IsHardFailure(AiEffectResultCode code) =>
        code != AiEffectResultCode.DataEmpty;

    public override void Run(
        IMediaTransformerJob job,
        SessionJobInput input,
        string sessionCloudId,
        Action<IMediaTransformerJob> onCompleted)
    {
        // A job of another type returns here without onCompleted ever being called.
        if (job is not AiEffectGenerateResultLocalEntity result)
        {
            return;
        }

        // The capture id is bound first so that the request carries an input image when the
        // service runs it.
        BindEffectInput(result, input);

        _effects.RunAiEffectResult(
            result,
            completed => onCompleted(completed));
    }

    public override void BindInput(IMediaTransformerJob job, SessionJobInput input)
    {
        if (job is AiEffectGenerateResultLocalEntity result)
        {
            BindEffectInput(result, input);
        }
    }

    // Efekt girişi: çekilen fotoğraf (InputImageCloudId BuildRequest'te boş).
    private void BindEffectInput(AiEffectGenerateResultLocalEntity result, SessionJobInput input)
    {
        // An empty capture id leaves whatever input id is already set, which starts out as the
        // empty string from BuildRequest.
        if (!string.IsNullOrEmpty(input.CaptureMediaCloudId))
        {
            _effects.SetAiEffectInputCloudId(result, input.CaptureMediaCloudId);
        }
    }

    /// <summary>
    /// Evaluates to null when the job is of another type or its request or data is missing.
    /// </summary>
    public override GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptNeeds? GetPromptNeeds(
        IMediaTransformerJob job) =>
        (job as AiEffectGenerateResultLocalEntity)?.Request?.Data?.InteractivePromptNeeds;

    protected override MediaLocalEntity? ResolveResultMedia(AiEffectGenerateResultLocalEntity job)
    {
        // The result is null if the job uses the original, is not Completed, or has no result
        // media id. Only otherwise is the image repository queried by that id.
        return job.UseOriginal
               || job.ProcessStatus != ProcessLocalResultStatus.Completed
               || string.IsNullOrEmpty(job.ResultMediaCloudId)
            ? null
            : _images.Repository.GetByCloudId(job.ResultMediaCloudId).ResponseObject;
    }
}
