using GalriVio.Client.VideoProcessorLibrary.Enums;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;

/// <summary>
/// FFmpeg ortamı: font dosyası çözümleme (<see cref="ResolveFontFile"/>),
/// tercih edilen donanım kodlayıcısı (<see cref="GetPreferredHardwareEncoder"/>) ve
/// ara codec (<see cref="IntermediateCodec"/>).
/// </summary>
public interface IFfmpegEnvironment
{
    /// <summary>
    /// Pipeline'ın ara dosyalarını yazdığı geçici klasör.
    /// </summary>
    string TempDirectory { get; }

    /// <summary>
    /// Font ailesi ve kalınlığa göre font dosyasının yolunu döndürür.
    /// </summary>
    string ResolveFontFile(string fontFamily, FontWeightType weight);

    /// <summary>
    /// Pipeline ara adımlarında kullanılan codec.
    /// </summary>
    PipelineIntermediateCodec IntermediateCodec { get; }

    /// <summary>
    /// Tercih edilen donanım kodlayıcısının adını döndürür.
    /// </summary>
    string GetPreferredHardwareEncoder(bool hevc);
}
