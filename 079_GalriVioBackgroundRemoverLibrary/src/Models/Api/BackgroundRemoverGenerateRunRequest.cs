/*
 * Run request that fixes the base's generation settings. A request whose SessionCloudId is null or
 * empty counts as a test and costs zero credits; any other request costs one. The estimate is
 * always five seconds.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Models;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using System;

namespace GalriVio.BackgroundRemoverLibrary.Core.Models.Api;

public class BackgroundRemoverGenerateRunRequest : MediaTransformerGenerateRunRequestBase<ChromeKeyParameters, BackgroundRemoverModel>
{
    public override int EstimatedGenerationTimeSeconds => 5;

    public override float RequiredCredits => IsTestRequest ? 0 : 1;

    public override bool IsTestRequest => String.IsNullOrEmpty(SessionCloudId);
}
