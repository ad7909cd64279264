/*
 * Reads ffprobe's JSON in one pass over the streams array and then the format section. Values
 * collect in locals that start at zero or null and go into a single InputMediaInfo at the end.
 * Malformed JSON makes JsonDocument.Parse throw, while missing or unparsable fields keep their
 * defaults.
 */
using System.Globalization;
using System.Text.Json;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Helpers.Pipeline;

/// <summary>
/// Parses the JSON output of <c>ffprobe -show_streams -show_format -print_format json</c>
/// into an <see cref="InputMediaInfo"/>. The rotation is taken from the video stream's
/// <c>side_data_list</c> "rotation" value (with the legacy <c>tags.rotate</c> fallback) and
/// normalized into 0–359. <see cref="InputMediaInfo.IsStillImage"/> is true for image
/// codecs and for sub-frame-duration clips with no real frame count.
/// </summary>
public static class FfprobeJsonParser
{
    /// <summary>
    /// Invariant culture makes parsing ignore the device's regional settings, so a duration like
    /// "12.5" is not misread where commas separate decimals.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static InputMediaInfo Parse(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        var width = 0;
        var height = 0;
        var rotation = 0;
        var frameRate = 0.0;
        var duration = 0.0;
        string? videoCodec = null;
        string? audioCodec = null;
        var frameCountKnown = false;
        var hasAudio = false;

        if (root.TryGetProperty("streams", out var streams) && streams.ValueKind == JsonValueKind.Array)
        {
            foreach (var stream in streams.EnumerateArray())
            {
                var codecType = stream.TryGetProperty("codec_type", out var ct) ? ct.GetString() ?? "" : "";
                switch (codecType)
                {
                    // After a video stream supplies codec_name, the guard skips later video
                    // streams. A video stream without codec_name leaves videoCodec null, so the
                    // next video stream is still read and replaces its width and height.
                    case "video" when videoCodec is null:
                        videoCodec = stream.TryGetProperty("codec_name", out var cn) ? cn.GetString() : null;
                        if (stream.TryGetProperty("width", out var w)) width = w.GetInt32();
                        if (stream.TryGetProperty("height", out var h)) height = h.GetInt32();

                        // avg_frame_rate is tried first; r_frame_rate is read when avg_frame_rate is
                        // absent or gives no positive rate, such as "0/0". "30000/1001" gives about 29.97.
                        foreach (var rateName in new[] { "avg_frame_rate", "r_frame_rate" })
                        {
                            if (!stream.TryGetProperty(rateName, out var fr)) continue;
                            var parts = (fr.GetString() ?? "").Split('/');
                            if (parts.Length == 2
                                && int.TryParse(parts[0], NumberStyles.Integer, Inv, out var num)
                                && int.TryParse(parts[1], NumberStyles.Integer, Inv, out var den)
                                && den != 0)
                            {
                                frameRate = (double)num / den;
                                // A zero or negative result, such as from "0/1", does not break,
                                // so the next name is tried. If neither gives a positive rate, the
                                // constructor call substitutes 30.
                                if (frameRate > 0) break;
                            }
                        }

                        // Only a positive count sets the flag, and that flag feeds the still-image
                        // test below.
                        if (stream.TryGetProperty("nb_frames", out var nbFrames)
                            && long.TryParse(nbFrames.GetString(), out var nb) && nb > 0)
                        {
                            frameCountKnown = true;
                        }

                        // Rotation: side_data_list.rotation is authoritative; tags.rotate is legacy.
                        if (stream.TryGetProperty("side_data_list", out var sideData)
                            && sideData.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var item in sideData.EnumerateArray())
                            {
                                if (item.TryGetProperty("rotation", out var rot) && rot.TryGetInt32(out var r0))
                                {
                                    rotation = r0;
                                    break;
                                }
                            }
                        }
                        // The legacy tag is read only when side data gave no rotation or gave 0.
                        if (rotation == 0
                            && stream.TryGetProperty("tags", out var tags)
                            && tags.TryGetProperty("rotate", out var rotateValue)
                            && int.TryParse(rotateValue.GetString(), NumberStyles.Integer, Inv, out var r1))
                        {
                            rotation = r1;
                        }
                        break;

                    case "audio":
                        // Every audio stream sets the flag, but only the first codec_name found is
                        // kept.
                        hasAudio = true;
                        if (audioCodec is null)
                            audioCodec = stream.TryGetProperty("codec_name", out var auCodec) ? auCodec.GetString() : null;
                        break;
                }
            }
        }

        // A missing or unparsable duration leaves 0, which counts toward the still-image test.
        if (root.TryGetProperty("format", out var fmt)
            && fmt.TryGetProperty("duration", out var dur)
            && double.TryParse(dur.GetString(), NumberStyles.Any, Inv, out var parsedDur))
        {
            duration = parsedDur;
        }

        // Normalize rotation into [0, 360).
        rotation = ((rotation % 360) + 360) % 360;

        var isImageCodec = videoCodec is "mjpeg" or "png" or "jpeg2000" or "bmp" or "gif";
        // A clip of at most 0.06 seconds, or with no usable duration, counts as a still only
        // without a positive frame count. For example, duration 0.04 with nb_frames absent gives
        // true.
        var isStillImage = isImageCodec || (duration <= 0.06 && !frameCountKnown);

        return new InputMediaInfo(
            width,
            height,
            duration,
            rotation,
            frameRate > 0 ? frameRate : 30.0,
            audioCodec,
            isStillImage,
            videoCodec,
            hasAudio);
    }
}
