/*
 * Output size in pixels for a generation, defaulting to 1440 by 1440.
 */
namespace GalriVio.AiEffectLibrary.Core.Models;

public class AiEffectGenerateInputParameters
{
    public uint Width { get; set; } = 1440;

    public uint Height { get; set; } = 1440;
}
