// Stands in for Windows.Graphics.Imaging.BitmapPixelFormat of the Windows SDK projection (the SDK's
// numbers). The stand-in's SoftwareBitmap holds Bgra8, Rgba8 and Gray8 pixels.
namespace Windows.Graphics.Imaging;

public enum BitmapPixelFormat
{
    Unknown = 0,
    Rgba16 = 12,
    Rgba8 = 30,
    Gray16 = 57,
    Gray8 = 62,
    Bgra8 = 87,
    Nv12 = 103,
    P010 = 104,
    Yuy2 = 107,
}
