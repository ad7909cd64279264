/*
 * Holds the resolution, size (1440 by 1440 by default) and duration (5 s by default) inputs for a
 * generate run.
 */
using GalriVio.VideoToAiVideoLibrary.Core.Enums;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models;
public class VideoToAiVideoGenerateInputParameters
{
    public VideoToAiVideoResultResolution ResultResolution { get; set; }
    public uint Width { get; set; } = 1440;
    public uint Height { get; set; } = 1440;
    
    ///saniye cinsinden sure
    public int Duration { get; set; } = 5;
}
