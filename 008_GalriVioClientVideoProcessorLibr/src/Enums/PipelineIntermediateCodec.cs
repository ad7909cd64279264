namespace GalriVio.Client.VideoProcessorLibrary.Enums;

/// <summary>
/// Pipeline ara adımlarında kullanılan codec.
/// </summary>
public enum PipelineIntermediateCodec
{
    /// <summary>
    /// Utvideo and FFV1 are lossless, so chained intermediate steps add no quality loss.
    /// </summary>
    Utvideo,
    Ffv1,
    H264Lossless,
}
