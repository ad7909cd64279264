/*
 * Applies a user's choice to the session's pending AI-effect jobs, which are read from the job
 * board under the "aieffect" key. The choice is either a chosen effect, turned into a per-job
 * request sized from each job's layer, or the original image, which marks the jobs completed.
 * Targets picks which jobs are affected: by default every Initialized job, but only the first one
 * when the template setting SeparateAiEffectPerLayer equals "True" in any casing. After updating,
 * both selection paths notify the board through RequestChanged with the affected jobs.
 */
namespace GalriVio.Client.AiEffectLibrary.Services;

using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.Client.AiEffectLibrary.Models;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.UserDataLibrary.Models;

/// <summary>
/// Oturumdaki bekleyen AI efekt işlerine kullanıcının seçtiği efekti ya da orijinali uygular.
/// </summary>
public sealed class AiEffectSessionSelection
{
    private readonly SessionJobBoardAccessor _board;
    private readonly AiEffectService _effects;

    public AiEffectSessionSelection(SessionJobBoardAccessor board, AiEffectService effects)
    {
        _board = board;
        _effects = effects;
    }

    private IEnumerable<AiEffectGenerateResultLocalEntity> Jobs =>
        _board.Board.Jobs("aieffect").OfType<AiEffectGenerateResultLocalEntity>();

    public AiEffectGenerateResultLocalEntity? JobToSelect =>
        Jobs.FirstOrDefault(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    /// <summary>
    /// Gif sessions never ask for a selection, even when Initialized jobs are present.
    /// </summary>
    public bool IsSelectionNeeded =>
        _board.Board.SessionFormat != "Gif"
        && Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized);

    public bool IsSuccessNeeded =>
        Jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Completed);

    public void SelectByJunction(int junctionLocalId)
    {
        var junction = _effects.AiEffectEventJunctionRepository.GetById(junctionLocalId);
        // A missing junction or effect ends silently, and no job is changed.
        if (junction == null) return;

        var effect = _effects.AiEffectRepository.GetById(junction.EffectLocalId);
        if (effect == null) return;

        Select(effect);
    }

    public void Select(AiEffectLocalEntity effect)
    {
        var targets = Targets();
        if (targets.Count == 0) return;

        System.Diagnostics.Trace.WriteLine(
            $"[AIEFFGEN] SELECT manual: effectCloudId={effect.CloudId} name='{effect.Name}' " +
            $"entity.Provider={effect.Provider} entity.Quality={effect.Quality} " +
            $"→ Model.Type={effect.Model?.Type} Model.Name='{effect.Model?.Name}' | " +
            $"appliedJobCount={targets.Count}");

        foreach (var job in targets)
        {
            var layer = _board.Board.LayerOf(job);
            // A job with no layer still receives a request. Only a trace line records the missing
            // layer.
            if (layer is null)
            {
                System.Diagnostics.Trace.WriteLine($"[AIEFFGEN] SELECT manual: resultLocalId={job.LocalId} icin katman bulunamadi, boyut 0 gidiyor");
            }

            _effects.SetAiEffectRequest(
                job,
                AiEffectSessionTransformer.BuildRequest(
                    effect,
                    AiEffectSessionTransformer.LayerDimension(layer, "Width"),
                    AiEffectSessionTransformer.LayerDimension(layer, "Height")));
        }

        _board.Board.RequestChanged(targets, true);
    }

    public void SelectOriginal()
    {
        var targets = Targets();
        if (targets.Count == 0) return;

        System.Diagnostics.Trace.WriteLine($"[AIEFFGEN] SELECT original: jobCount={targets.Count}");
        foreach (var job in targets)
        {
            // Choosing the original sets UseOriginal and result code OriginalApp and clears any
            // earlier message, all before the repository marks the job completed.
            job.UseOriginal = true;
            job.ResultCode = AiEffectResultCode.OriginalApp;
            job.Message = string.Empty;
            _effects.AiEffectResultRepository.MarkAsCompleted(job);
        }

        _board.Board.RequestChanged(targets, true);
    }

    private List<AiEffectGenerateResultLocalEntity> Targets()
    {
        var first = JobToSelect;
        if (first is null) return new List<AiEffectGenerateResultLocalEntity>();

        // Example: with three Initialized jobs and the setting "true", only the first job is
        // returned, so one selection is needed per job. Any other value, or a missing setting,
        // returns all three jobs.
        return !string.Equals(_board.Board.GetTemplateSetting("SeparateAiEffectPerLayer"),
               bool.TrueString, StringComparison.OrdinalIgnoreCase)
            ? Jobs.Where(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized).ToList()
            : new List<AiEffectGenerateResultLocalEntity>() { first };
    }
}
