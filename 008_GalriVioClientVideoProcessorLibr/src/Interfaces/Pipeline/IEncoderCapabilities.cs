namespace GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;

/// <summary>
/// Kullanılabilir kodlayıcıları bildirir.
/// </summary>
public interface IEncoderCapabilities
{
    /// <summary>
    /// The first three report hardware H.264 encoders; HasLibx264 reports the software one.
    /// </summary>
    bool HasNvenc { get; }
    bool HasQsv { get; }
    bool HasAmf { get; }
    bool HasLibx264 { get; }
    /// <summary>Kayıpsız Utvideo kodlayıcısı var mı.</summary>
    bool HasUtvideo { get; }
    /// <summary>Kayıpsız FFV1 kodlayıcısı var mı.</summary>
    bool HasFfv1 { get; }
    /// <summary>
    /// HEVC counterparts: a hardware encoder and the libx265 software encoder.
    /// </summary>
    bool HasHevcNvenc { get; }
    bool HasLibx265 { get; }
    /// <summary>H.264 MediaCodec kodlayıcısı var mı.</summary>
    bool HasH264MediaCodec { get; }
    /// <summary>HEVC/H.265 MediaCodec kodlayıcısı var mı.</summary>
    bool HasHevcMediaCodec { get; }
}
