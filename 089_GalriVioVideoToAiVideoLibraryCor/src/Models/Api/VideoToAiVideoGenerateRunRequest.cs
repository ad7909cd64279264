using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

/// <summary>
/// AI Video uretim (run) istegi.
/// </summary>
public class VideoToAiVideoGenerateRunRequest : MediaTransformerGenerateRunRequestBase<VideoToAiVideoGenerateInputParameters, VideoToAiVideoDtoModel>
{
    /// <summary>
    /// Input video kaydinin cloud ID'si.
    /// </summary>
    public string? InputVideoCloudId { get; set; }

    /// <summary>
    /// Cikti icin secilen saniye sayisi. <see cref="VideoToAiVideoDtoModel.Duration"/> pozitif degilse
    /// input parametrelerindeki sure, o da pozitif degilse 5 kullanilir.
    /// </summary>
    public int ResolvedDurationSeconds => Data?.Duration is int d && d > 0
        ? d
        : (InputParameters?.Duration is > 0 ? InputParameters!.Duration : 5);

    /// <inheritdoc />
    public override int EstimatedGenerationTimeSeconds => Data?.Model?.GetEstimatedGenerationTimeSeconds(ResolvedDurationSeconds)
                                                          ?? VideoToAiVideoDtoModel.EstimatedGenerationTimeSeconds;

    /// <inheritdoc />
    public override float RequiredCredits => Data?.Model?.GetRequiredCredits(ResolvedDurationSeconds, IsTestRequest)
                                             ?? (IsTestRequest ? VideoToAiVideoDtoModel.RequiredTestCredits : VideoToAiVideoDtoModel.RequiredCredits);
}
