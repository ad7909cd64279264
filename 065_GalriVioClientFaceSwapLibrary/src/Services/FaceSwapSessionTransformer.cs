using GalriVio.Client.FaceSwapLibrary.Models;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Diagnostics;

namespace GalriVio.Client.FaceSwapLibrary.Services;

/// <summary>
/// The FaceSwap leg of the free-result session: job creation with the assigned
/// gallery/target from the layer settings, hard-failure classification, the result
/// preview.
/// </summary>
public sealed class FaceSwapSessionTransformer(
    FaceSwapResultService service,
    FaceSwapGalleryService galleries,
    FaceSwapTargetService targets,
    ISettingsService settings,
    ImageProcessorLocalService images)
    : SessionMediaTransformerBase<
        FaceSwapGenerateResultLocalEntity, FaceSwapGenerateResultDto,
        FaceSwapGenerateRunRequest, FaceSwapResultCode,
        FaceSwapGenerateInputParameters, FaceSwapTargetDtoModel>(service, images)
{
    /// <summary>
    /// Layer is a compile-time constant, so this initializer sees its value even though it is
    /// declared below.
    /// </summary>
    private static readonly string[] Layers = [ Layer ];

    private const string Layer = "FaceSwap";

    private readonly FaceSwapResultService _service = service;
    private readonly FaceSwapGalleryService _galleries = galleries;
    private readonly FaceSwapTargetService _targets = targets;
    private readonly ISettingsService _settings = settings;
    private readonly ImageProcessorLocalService _images = images;


    /// <summary>
    /// Must stay "faceswap": FaceSwapSessionSelection reads the board's jobs under the same key.
    /// </summary>
    public override string Key => "faceswap";

    public override IReadOnlyCollection<string> LayerTypes => Layers;

    public override string HardFailureSessionCode => "FaceSwapError";

    public override string ErrorTitleKey => "FaceSwapErrorTitle";

    public override bool PreviewWaitsForSelection => true;

    public override bool StampsSessionCloudId => false;

    public override bool AnnouncesAutoSelection => true;

    protected override string LogTag => "FACESWAP";

    /// <summary>
    /// Creates the job. The gallery/target assignment of the layer settings is
    /// honoured while it is still valid for the current event; a single gallery
    /// becomes the job's gallery, and a picked target becomes the job's initial
    /// request.
    /// </summary>
    public override IMediaTransformerJob CreateJob(SessionJobRequest request)
    {
        // The job exists before any assignment is resolved. With no event galleries it gets no
        // gallery, no targets and no request.
        FaceSwapGenerateResultLocalEntity job = _service.GenerateResult(request.CaptureLocalId);

        List<FaceSwapGalleryLocalEntity> eventGalleries = [.. _galleries.GalleriesOfCurrentEvent.Select(x => x.GalleryEntity)];
        (string? galleryCloudId, string? targetCloudId) = FaceSwapLayerSettings.Read(request.Layer?.GetSetting("LayerSettingsJson"));

        // The event changed since the assignment was made → guest selection as before.
        FaceSwapGalleryLocalEntity? assignedGallery = AssignedGallery(eventGalleries, galleryCloudId);
        // A valid assigned gallery narrows the list to one entry, so it always takes the
        // single-gallery branch below.
        List<FaceSwapGalleryLocalEntity> galleries = assignedGallery == null ? eventGalleries : [assignedGallery];

        // A single gallery becomes the job's gallery and the current gallery.
        if (galleries.Count == 1)
        {
            job.FaceSwapGalleryLocalId = galleries[0].LocalId;
            _galleries.SetCurrentGallery(galleries[0]);
        }

        List<FaceSwapTargetLocalEntity> avalileableTargets = [];

        foreach (FaceSwapGalleryLocalEntity gallery in galleries)
        {
            // Only targets whose cloud object exists are offered. A target linked to several of
            // these galleries is added once per gallery.
            avalileableTargets.AddRange(_targets.GetTargetsOfGallery(gallery).Where(x => x.IsCloudObjectExist));
        }

        FaceSwapTargetLocalEntity? targetToRequestOnResult = null;

        // The assigned target counts only with an assigned gallery and only among
        // that gallery's targets; otherwise a single available target, or a random
        // one when the surprise setting is on.
        FaceSwapTargetLocalEntity? assignedTarget = assignedGallery == null
            ? null : AssignedTarget(avalileableTargets, targetCloudId);

        if (assignedTarget != null)
        {
            targetToRequestOnResult = assignedTarget;
            // assignedGallery is non-null here, because assignedTarget is only looked up when a
            // gallery was assigned.
            Trace.WriteLine($"[{LogTag}] SELECT assigned: targetCloudId={assignedTarget.CloudId} galleryCloudId={assignedGallery!.CloudId}");
        }
        else if (avalileableTargets.Count == 1)
        {
            targetToRequestOnResult = avalileableTargets[0];
        }
        else if (avalileableTargets.Count > 1 && _settings.GetValue<bool>("AiFaceSwapSurpriseActive"))
        {
            // Next(n) returns 0 to n-1; with 3 targets the index is 0, 1 or 2. With surprise off
            // and several targets, no request is set and the guest picks.
            targetToRequestOnResult = avalileableTargets[Random.Shared.Next(avalileableTargets.Count)];
        }

        // The picked target becomes the job's request, with the disabled faces
        // of its gallery link.
        if (targetToRequestOnResult != null)
        {
            List<FaceSwapTargetGalleryJunctionLocalEntity> junctions =
                _targets.TargetGalleryJunctionRepository.GetListByTargetLocalId(targetToRequestOnResult.LocalId);

            // The link to the job's gallery is preferred; otherwise the first link.
            FaceSwapTargetGalleryJunctionLocalEntity? currentJunction = galleries.Count != 1 ? null
                : junctions.FirstOrDefault(j => j.GalleryLocalId == galleries[0].LocalId);

            // With no link at all, DisabledFaceIndexes stays null.
            currentJunction ??= junctions.FirstOrDefault();

            _service.SetRequest(job, new FaceSwapGenerateRunRequest()
            {
                MediaTransformerEntityCloudId = targetToRequestOnResult.CloudId,
                Data = targetToRequestOnResult.GetDtoModel(),
                InputParameters = new()
                {
                    DisabledFaceIndexes = currentJunction?.DisabledFaceIndexes
                }
            });
        }

        return job;
    }

    // ---- the free-result layer settings → creation inputs ----------

    /// <summary>The gallery assigned in the layer settings — honoured only while
    /// it is still part of the event; outside → guest selection as before.</summary>
    private FaceSwapGalleryLocalEntity? AssignedGallery(List<FaceSwapGalleryLocalEntity> eventGalleries, string? galleryCloudId)
    {
        // Having no assignment is not logged; only an assignment outside the event is.
        if (galleryCloudId == null) return null;

        // The match is ordinal, so cloud ids differing only in case do not match.
        FaceSwapGalleryLocalEntity? found = eventGalleries.FirstOrDefault(g => String.Equals(g.CloudId, galleryCloudId, StringComparison.Ordinal));

        if (found == null)
        {
            Trace.WriteLine($"[{LogTag}] assigned gallery {galleryCloudId} is not in the current event → guest selection as before");
        }

        return found;
    }

    /// <summary>The target assigned in the layer settings — honoured only while it
    /// belongs to the assigned gallery; anything else → guest selection.</summary>
    private FaceSwapTargetLocalEntity? AssignedTarget(List<FaceSwapTargetLocalEntity> galleryTargets, string? targetCloudId)
    {
        if (targetCloudId == null) return null;

        FaceSwapTargetLocalEntity? found = galleryTargets.FirstOrDefault(t => String.Equals(t.CloudId, targetCloudId, StringComparison.Ordinal));

        if (found == null)
        {
            Trace.WriteLine($"[{LogTag}] assigned target {targetCloudId} is not in the assigned gallery → guest picks from the gallery");
        }

        return found;
    }

    /// <summary>The request is assigned at creation — nothing to build per leg run.</summary>
    protected override FaceSwapGenerateRunRequest? BuildRequest(ISessionLayer layer) => null;

    /// <summary>
    /// The transformer has the single layer type "FaceSwap", so every job counts as its own.
    /// </summary>
    protected override bool BelongsToLayer(FaceSwapGenerateResultLocalEntity job, string layerType) => true;

    /// <summary>
    /// Every non-success result is a hard failure.
    /// </summary>
    protected override bool IsHardFailure(FaceSwapResultCode code) => code != FaceSwapResultCode.Success;

    /// <summary>
    /// The swapped image's local copy once the job succeeded; null while there
    /// is none.
    /// </summary>
    protected override MediaLocalEntity? ResolveResultMedia(FaceSwapGenerateResultLocalEntity job)
    {
        if (job.ProcessStatus == ProcessLocalResultStatus.Completed
            && !String.IsNullOrEmpty(job.ResultMediaCloudId))
        {
            return _images.Repository.GetByCloudId(job.ResultMediaCloudId).ResponseObject;
        }

        return null;
    }

    /// <summary>The swapped image once the job succeeded; before that, for a preview
    /// render, the image of the requested target; otherwise null. ForceOriginal
    /// always gives null.</summary>
    public override MediaLocalEntity? ResolveRenderMedia(IMediaTransformerJob job, SessionRenderOptions options)
    {
        // ForceOriginal takes precedence over every status, and jobs of other transformers always
        // give null.
        if (options.ForceOriginal || job is not FaceSwapGenerateResultLocalEntity result) return null;

        // A succeeded job never falls back to the target image, even when its result media cannot
        // be resolved.
        if (result.ProcessStatus == ProcessLocalResultStatus.Completed) return ResolveResultMedia(result);

        // A preview render shows the requested target's image until the result arrives.
        if (options.PreviewRender && !String.IsNullOrEmpty(result.Request?.Data?.ImageCloudId))
        {
            return _images.Repository.GetByCloudId(result.Request.Data.ImageCloudId).ResponseObject;
        }

        return null;
    }
}
