// Stands in for Windows.Graphics.SizeInt32 of the Windows SDK projection: a size in whole pixels
// (an app window's size).
namespace Windows.Graphics;

public struct SizeInt32
{
    public int Width;
    public int Height;

    public SizeInt32(int _Width, int _Height)
    {
        Width = _Width;
        Height = _Height;
    }
}
