using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Api;

namespace GalriVio.Client.FaceSwapLibrary.Services;

/// <summary>
/// The FaceSwap leg of the free-result flow, for the selection screens:
/// the job waiting for its gallery and target, and the pickers that set them.
///
/// The job is not asked for: it is the first one at Initialized.
/// </summary>
public sealed class FaceSwapSessionSelection
{
    private readonly SessionJobBoardAccessor _board;
    private readonly FaceSwapResultService _results;
    private readonly FaceSwapGalleryService _galleries;
    private readonly FaceSwapTargetService _targets;

    public FaceSwapSessionSelection(SessionJobBoardAccessor board,
        FaceSwapResultService results, FaceSwapGalleryService galleries,
        FaceSwapTargetService targets)
    {
        _board = board;
        _results = results;
        _galleries = galleries;
        _targets = targets;
    }

    /// <summary>
    /// Only jobs under the key "faceswap" are seen here, the same key the transformer reports, and
    /// only those of the FaceSwap entity type.
    /// </summary>
    private IEnumerable<FaceSwapGenerateResultLocalEntity> Jobs =>
        _board.Board.Jobs("faceswap")
              .OfType<FaceSwapGenerateResultLocalEntity>();

    /// <summary>The job the screen works on (not asked for).</summary>
    public FaceSwapGenerateResultLocalEntity? JobToSelect => Jobs
        .FirstOrDefault(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    /// <summary>
    /// The gallery screen shows only while the job at Initialized has no gallery yet;
    /// once SelectGallery stores one, it is skipped.
    /// </summary>
    public bool IsGallerySelectionNeeded =>
        (Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized)
            && JobToSelect?.FaceSwapGalleryLocalId == null);

    public bool IsGallerySuccessNeeded =>
        (Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.GalleryLocalSucess)
            && JobToSelect?.FaceSwapGalleryLocalId == null);

    /// <summary>
    /// Unlike the gallery check, this stays true while a job waits, even after its gallery is set.
    /// </summary>
    public bool IsTargetSelectionNeeded =>
        Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    public bool IsTargetSuccessNeeded =>
        Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.GalleryLocalSucess);

    /// <summary>Guest picked a gallery on the gallery screen → the job's gallery
    /// and the context follow (the two cannot disagree). Without a job
    /// nothing is set.</summary>
    public void SelectGallery(int galleryLocalId)
    {
        FaceSwapGenerateResultLocalEntity? job = JobToSelect;

        // With no waiting job, neither the job nor the current gallery is touched, so the two
        // never disagree.
        if (job == null) return;

        // The job's gallery is stored before the context is switched and the session is notified.
        job.FaceSwapGalleryLocalId = galleryLocalId;
        _galleries.SetCurrentGallery(galleryLocalId);
        _board.Board.SessionStateChanged();
    }

    /// <summary>Target screen: the current gallery follows the gallery of the
    /// screen's job, when the job has one.</summary>
    public void SyncCurrentGalleryToJobToSelect()
    {
        FaceSwapGenerateResultLocalEntity? job = JobToSelect;
        int? cid = job?.FaceSwapGalleryLocalId;

        // Nothing happens when the job has no gallery or that gallery is already current, so no
        // redundant switch or trace.
        if (cid == null || _galleries.CurrentGallery?.LocalId == cid) return;

        System.Diagnostics.Trace.WriteLine(
            $"[FaceSwapSelection] target screen: current gallery {_galleries.CurrentGallery?.LocalId.ToString() ?? "-"} "
            + $"-> job gallery {cid} (resultLocalId={job?.LocalId})");

        _galleries.SetCurrentGallery(cid.Value);
    }

    /// <summary>Guest picked a gallery target by its gallery↔target link → the job's
    /// target (and the link's per-gallery disabled-faces correction) is set — the
    /// request is built again for the changed target. A missing link, target or
    /// job sets nothing.</summary>
    public void SelectTargetByJunction(int junctionLocalId)
    {
        FaceSwapTargetGalleryJunctionLocalEntity? junction =
            _targets.TargetGalleryJunctionRepository.GetById(junctionLocalId);

        // Each lookup returns before any change, so a partial selection never reaches the job.
        if (junction == null) return;

        FaceSwapTargetLocalEntity? target = _targets.TargetRepository.GetById(junction.TargetLocalId);

        if (target == null) return;

        FaceSwapGenerateResultLocalEntity? job = JobToSelect;

        if (job == null) return;

        // The whole request is replaced. Disabled faces come from this gallery link, so the same
        // target reached through another gallery can carry different indexes.
        _results.SetRequest(job, new FaceSwapGenerateRunRequest()
        {
            MediaTransformerEntityCloudId = target.CloudId,
            Data = target.GetDtoModel(),
            InputImageCloudId = string.Empty,
            InputParameters = new()
            {
                DisabledFaceIndexes = junction.DisabledFaceIndexes
            }
        });

        // Only this job is reported as changed.
        _board.Board.RequestChanged(new[] { (IMediaTransformerJob)job }, false);
    }
}
