/*
 * Output resolution, size and length for a run; defaults are 1440 by 1440 pixels and 5 seconds.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models;

public class AiMotionVideoGenerateInputParameters
{
    public AiMotionResultResolution ResultResolution { get; set; }

    public uint Width { get; set; } = 1440;
    public uint Height { get; set; } = 1440;
    public int Duration { get; set; } = 5;
}
