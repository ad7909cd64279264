/*
 * Holds the container format name and the video and audio codec names, each of which may be null.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Models;

public class CodecInfo
{
    public string? FormatName { get; set; }
    public string? VideoCodec { get; set; }
    public string? AudioCodec { get; set; }
};
