namespace GalriVio.Client.VideoProcessorLibrary.Enums;

/// <summary>
/// Chooses between a final H.264 encode and a lossless Utvideo file for intermediate output.
/// </summary>
public enum IntermediateCodec
{
    /// <summary>H.264 ara çıktı.</summary>
    H264Final,
    /// <summary>Kayıpsız Utvideo ara çıktı.</summary>
    LosslessUtvideo,
}
