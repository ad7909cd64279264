using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api;

/// <summary>
/// Credits fall back to 30, or 15 for a test request, only when Data is null. The estimate falls
/// back to 50 s the same way.
/// </summary>
public class AiMotionVideoGenerateRunRequest : MediaTransformerGenerateRunRequestBase<AiMotionVideoGenerateInputParameters, AiMotionVideoDtoModel>
{
    /// <summary>
    /// The MiddleFrames (Gemini Omni) keyframe image cloud ids for this queue item - send-time only.
    /// </summary>
    public List<string>? FrameMiddleImageCloudIds { get; set; }

    /// <summary>
    /// The EndImageCloudId (Kling 4) or EndFrame (Gemini Omni) image cloud id for this queue item - send-time only.
    /// </summary>
    public string? FrameEndImageCloudId { get; set; }

    /// <summary>
    /// Output seconds for this queue item - the per-output Data.Duration (the model's resolved
    /// seconds) wins when set, then the shared input parameters. 5 when neither is set.
    /// </summary>
    public int ResolvedDurationSeconds
    {
        // Returns the stored length unchanged; snapping to allowed lengths happens later in the
        // model. Data.Duration 7 returns 7, which Kling then resolves to 5. The result is never 0
        // or negative.
        get
        {
            int duration = Data?.Duration ?? 0;
            if (duration > 0)
            {
                return duration;
            }
            int fallback = InputParameters?.Duration ?? 0;
            return fallback > 0 ? fallback : 5;
        }
    }

    /// <summary>
    /// Estimated generation time in seconds - how long we expect the generation to take - 50s fallback
    /// For different AI models different formulas are used
    /// like if the generation time depends on the video length
    /// </summary>
    public override int EstimatedGenerationTimeSeconds
    {
        get
        {
            // GetAiMotionModel never returns null, so the 50 s fallback applies only when Data is
            // null.
            int estimatedGenerationTimeSeconds = Data?.Model?.GetEstimatedGenerationTimeSeconds(ResolvedDurationSeconds) ?? AiMotionVideoDtoModel.EstimatedGenerationTimeSeconds;

            return estimatedGenerationTimeSeconds;
        }
    }

    /// <summary>
    /// Required credits to generate this AI Motion Video
    /// </summary>
    #region Credits
    public override float RequiredCredits => Data?.Model?.GetRequiredCredits(ResolvedDurationSeconds, IsTestRequest, Data?.GenerateAudio == true) ?? (IsTestRequest ? AiMotionVideoDtoModel.RequiredTestCredits : AiMotionVideoDtoModel.RequiredCredits);
    #endregion
}
