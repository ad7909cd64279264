// Stands in for Windows.Graphics.Imaging.BitmapInterpolationMode of the Windows SDK projection.
namespace Windows.Graphics.Imaging;

public enum BitmapInterpolationMode
{
    NearestNeighbor = 0,
    Linear = 1,
    Cubic = 2,
    Fant = 3,
}
