/*
 * Points the session's pending video-to-AI-video job at a chosen effect. It finds the first
 * Initialized job on the board and builds a new request from the effect and that job's layer. The
 * request is stored through the service, and the board is told the job's request changed without
 * announcing a selection.
 */
using System.Diagnostics;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

/// <summary>
/// Oturumdaki bekleyen isi yeniden secer: secilen ogeden sentetik bir istek
/// kurulur ve board'a isin istegi degisti diye bildirilir.
/// </summary>
public sealed class VideoToAiVideoSessionSelection
{
    private readonly MediaTransformersBaseLibrary.Services.SessionJobBoardAccessor _board;
    private readonly VideoToAiVideoService _effects;

    public VideoToAiVideoSessionSelection(
        MediaTransformersBaseLibrary.Services.SessionJobBoardAccessor board,
        VideoToAiVideoService effects)
    {
        _board = board;
        _effects = effects;
    }

    /// <summary>
    /// Read from the board again on every access, so each property below reflects the board's
    /// current jobs.
    /// </summary>
    private IEnumerable<VideoToAiVideoGenerateResultLocalEntity> Jobs =>
        _board.Board.Jobs("videotoaivideo").OfType<VideoToAiVideoGenerateResultLocalEntity>();

    /// <summary>Secilecek is: ilk bekleyen is.</summary>
    public VideoToAiVideoGenerateResultLocalEntity? JobToSelect =>
        Jobs.FirstOrDefault(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    public bool IsSelectionNeeded =>
        Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    public bool IsSuccessNeeded =>
        Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Completed);

    public void SelectByJunction(int junctionLocalId)
    {
        // The junction is resolved to its effect id; an unknown junction id does nothing.
        var junction = _effects.VideoToAiVideoEventJunctionRepository.GetById(junctionLocalId);
        if (junction is null) return;
        SelectById(junction.VideoToAiVideoLocalId);
    }

    public void SelectById(int effectLocalId)
    {
        var entity = _effects.VideoToAiVideoRepository.GetById(effectLocalId);
        if (entity is null) return;
        // Only the first Initialized job is updated; with no pending job the call does nothing.
        var job = JobToSelect;
        if (job is null) return;

        // A missing layer is only traced; the request is still built with a null layer.
        var layer = _board.Board.LayerOf(job);
        if (layer is null)
        {
            Trace.WriteLine($"[V2AIVID] SELECT manual: resultLocalId={job.LocalId} icin katman bulunamadi, boyut 0 gidiyor");
        }

        _effects.SetRequest(job, VideoToAiVideoSessionTransformer.BuildRequest(entity, layer));
        _board.Board.RequestChanged([job], announceSelection: false);
    }
}
