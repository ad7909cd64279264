// Stands in for Windows.Graphics.Imaging.BitmapAlphaMode of the Windows SDK projection.
namespace Windows.Graphics.Imaging;

public enum BitmapAlphaMode
{
    Premultiplied = 0,
    Straight = 1,
    Ignore = 2,
}
