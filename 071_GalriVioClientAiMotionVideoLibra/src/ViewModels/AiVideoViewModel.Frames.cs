using System.Threading.Tasks;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;

public partial class AiVideoViewModel
{
    /// <summary>
    /// Starts the pre-transform a keyframe needs for the test run, on the test input image: a
    /// Prompt frame runs <see cref="GenerativePreTransformRunner"/> with its frame prompt, an
    /// AiEffect frame runs <see cref="AiEffectSourceRunner"/> with its effect. Null when the frame
    /// is an image of its own (it keeps its CloudId) or the runner is not registered. The task's
    /// result carries the runner's code next to the image, as the source pre-transform does.
    /// </summary>
    private Task<(ImageLocalEntity? image, string? resultCode)>? ProcessFrameTestAsync(MotionInputMediaItem frame)
    {
        var input = _testInputImage;
        if (input == null) return null;
        var parameters = InteractivePromptTestValues.BuildIfNeeded(TestPromptNeeds, TestValues);
        if (frame.FrameSourceType == AiMotionFrameSourceType.Prompt && GenerativePreTransformRunner != null)
            return RunFrameAsync(GenerativePreTransformRunner(frame.FramePrompt.Trim(), input, parameters));
        if (frame.FrameSourceType == AiMotionFrameSourceType.AiEffect && AiEffectSourceRunner != null)
            return RunFrameAsync(AiEffectSourceRunner(frame.FrameAiEffectCloudId, input, parameters));
        return null;
    }

    private static async Task<(ImageLocalEntity? image, string? resultCode)> RunFrameAsync(
        Task<(ImageLocalEntity? PostImage, string PostPrompt, string Parameters)> run)
    {
        var (image, code, _) = await run;
        return (image, code);
    }
}
