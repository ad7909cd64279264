/*
 * Chooses which pending motion-video generation job on the session job board receives a request
 * built from a stored motion video entity. Jobs come from the board's "aimotionvideo" list,
 * filtered to generate-result entities, and the target is the first one still Initialized.
 * Selection can start from a junction id, which resolves to a motion id, or directly from a motion
 * id.
 */
using System.Diagnostics;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public sealed class AiMotionVideoSessionSelection
{
    private readonly SessionJobBoardAccessor _board;
    private readonly AiMotionVideoService _motions;

    public AiMotionVideoSessionSelection(SessionJobBoardAccessor board, AiMotionVideoService motions)
    {
        _board = board;
        _motions = motions;
    }

    private IEnumerable<AiMotionVideoGenerateResultLocalEntity> Jobs =>
        _board.Board.Jobs("aimotionvideo").OfType<AiMotionVideoGenerateResultLocalEntity>();

    /// <summary>
    /// Returns null when no job is Initialized; IsSelectionNeeded tests the same condition.
    /// </summary>
    public AiMotionVideoGenerateResultLocalEntity? JobToSelect =>
        Jobs.FirstOrDefault(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    public bool IsSelectionNeeded =>
        Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    public bool IsSuccessNeeded =>
        Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Completed);

    public void SelectByJunction(int junctionLocalId)
    {
        var junction = _motions.AiMotionVideoEventJunctionRepository.GetById(junctionLocalId);
        // An unknown junction id ends selection silently.
        if (junction == null)
        {
            return;
        }

        SelectById(junction.AiMotionVideoLocalId);
    }

    public void SelectById(int motionLocalId)
    {
        var entity = _motions.AiMotionVideoRepository.GetById(motionLocalId);
        if (entity == null)
        {
            return;
        }

        // A missing entity or the lack of an Initialized job ends the call without changes.
        var job = JobToSelect;
        if (job == null)
        {
            return;
        }

        var layer = _board.Board.LayerOf(job);
        // A missing layer is only logged; the request is still built, passing the null layer to
        // LayerDimension for both width and height.
        if (layer == null)
        {
            Trace.WriteLine($"[AIMOTGEN] SELECT manual: resultLocalId={job.LocalId} icin katman bulunamadi, boyut 0 gidiyor");
        }
        _motions.SetRequest(job,
            AiMotionVideoSessionTransformer.BuildRequest(entity,
                AiEffectSessionTransformer.LayerDimension(layer, "Width"),
                AiEffectSessionTransformer.LayerDimension(layer, "Height")));
        // Notifies the board that only this job's request changed, without announcing a selection.
        _board.Board.RequestChanged(new[] { job }, announceSelection: false);
    }
}
