// Stands in for Windows.Media.MediaProperties.MediaRatio of the Windows SDK projection: a ratio such
// as a frame rate (frames per second = Numerator / Denominator).
namespace Windows.Media.MediaProperties;

public sealed class MediaRatio
{
    internal MediaRatio(uint numerator, uint denominator)
    {
        Numerator = numerator;
        Denominator = denominator;
    }

    public uint Numerator { get; set; }

    public uint Denominator { get; set; }
}
