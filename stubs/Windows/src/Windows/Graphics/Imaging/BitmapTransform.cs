// Stands in for Windows.Graphics.Imaging.BitmapTransform of the Windows SDK projection: the scaling
// an encoder applies (the members the code sets; 0 means the bitmap's own size).
namespace Windows.Graphics.Imaging;

public sealed class BitmapTransform
{
    public uint ScaledWidth { get; set; }

    public uint ScaledHeight { get; set; }

    public BitmapInterpolationMode InterpolationMode { get; set; } = BitmapInterpolationMode.NearestNeighbor;
}
