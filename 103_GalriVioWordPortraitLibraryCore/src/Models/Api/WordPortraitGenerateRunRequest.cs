using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

public class WordPortraitGenerateRunRequest : MediaTransformerGenerateRunRequestBase<WordPortraitParameters, WordPortraitModel>
{
    public override int EstimatedGenerationTimeSeconds => 15;

    /// <summary>
    /// A request without a session cloud id is a free test request.
    /// </summary>
    public override float RequiredCredits => IsTestRequest ? 0 : 1;

    public override bool IsTestRequest => string.IsNullOrEmpty(SessionCloudId);
}
