namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Models.Pipeline;

/// <summary>
/// Optimize-pass encoder settings.
///
/// <b>Codec</b> selector:
///   AVC  = libx264 (software) / h264_nvenc (NVIDIA) / h264_mediacodec (Android)
///   HEVC = libx265 (software) / hevc_nvenc (NVIDIA) / hevc_mediacodec (Android)
///
/// <b>CRF / quality</b> (lower = higher quality / higher bitrate):
///   CPU            : native CRF value
///   HW NVENC       : rc:vbr + cq with the same value
///   HW MediaCodec  : mapped to a target bitrate bucket
///
/// <b>Preset</b>: libx264 / libx265 preset name (default veryfast),
///   mapped to an NVENC p-tag on the NVENC path.
///
/// Audio:  -c:a copy when the source is AAC and no audio filter ran,
///         else AAC 192 kbps. -movflags +faststart on every output.
/// </summary>
public sealed record OptimizeOptions(int Crf, string Preset, bool TryHwEncoder, string Codec, bool Mute = false);
