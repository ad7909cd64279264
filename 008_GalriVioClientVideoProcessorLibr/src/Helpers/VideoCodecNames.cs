using System;

namespace GalriVio.Client.VideoProcessorLibrary.Helpers;

/// <summary>
/// Codec kimliklerini ortak (ffprobe) adlara çevirir; böylece bir codec
/// farklı isimlerde geçse bile (ör. "avc1" / "video/avc" -&gt;
/// "h264") karşılaştırılabilir.
/// </summary>
public static class VideoCodecNames
{
    /// <summary>
    /// Ham 4-byte codec kimliğinden (ör. "avc1", "hvc1", "mp4v", "ap4h", "jpeg") ortak ad.
    /// Kimlik boşsa <see cref="string.Empty"/>; tanınmıyorsa kimliğin küçük harfli hali.
    /// </summary>
    public static string FromFourCC(uint fourCC)
    {
        // The most significant byte becomes the first character, so 0x61766331 reads "avc1".
        Span<char> four = stackalloc char[4];
        four[0] = (char)((fourCC >> 24) & 0xFF);
        four[1] = (char)((fourCC >> 16) & 0xFF);
        four[2] = (char)((fourCC >> 8) & 0xFF);
        four[3] = (char)(fourCC & 0xFF);

        // Codes padded with NUL or spaces are trimmed; an all-padding code gives an empty string.
        var tag = new string(four).Trim('\0', ' ');
        if (tag.Length == 0)
            return string.Empty;

        // Unrecognised codes fall back to the lower-cased tag, so the result is always comparable
        // in lower case.
        return tag switch
        {
            "avc1" or "avc3" => "h264",
            "hvc1" or "hev1" or "dvh1" or "dvhe" => "hevc",
            "mp4v" => "mpeg4",
            "ap4h" or "apch" or "ap4x" or "apcn" or "apcs" or "apco" => "prores",
            "jpeg" => "mjpeg",
            "vp09" => "vp9",
            "av01" => "av1",
            _ => tag.ToLowerInvariant(),
        };
    }

    /// <summary>
    /// MIME türünden ("video/avc", "video/hevc", ...) ortak ad.
    /// Boşsa ya da "video/" ön eki yoksa <see cref="string.Empty"/>; tanınmıyorsa ön ekten sonraki kısım.
    /// </summary>
    public static string FromMimeType(string? mime)
    {
        if (string.IsNullOrWhiteSpace(mime))
            return string.Empty;

        // Lower-casing first lets "Video/AVC" match the same entry as "video/avc".
        var trimmed = mime.Trim().ToLowerInvariant();
        if (!trimmed.StartsWith("video/", StringComparison.Ordinal))
            return string.Empty;

        // Unrecognised types return the part after the prefix, e.g. "video/x-foo" gives "x-foo".
        return trimmed switch
        {
            "video/avc" => "h264",
            "video/hevc" or "video/dolby-vision" => "hevc",
            "video/mp4v-es" => "mpeg4",
            "video/3gpp" => "h263",
            "video/mpeg2" => "mpeg2video",
            "video/x-vnd.on2.vp8" => "vp8",
            "video/x-vnd.on2.vp9" => "vp9",
            "video/av01" => "av1",
            _ => trimmed["video/".Length..],
        };
    }
}
