/*
 * Holds the channel count, sample rate and codec name describing one audio stream.
 */
namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Models;

public class AudioStreamInfo
{
    public int Channels { get; set; }
    public int SampleRate { get; set; }
    public string CodecName { get; set; } = string.Empty;
}
