// Stands in for Windows.Graphics.RectInt32 of the Windows SDK projection: a rectangle in whole pixels.
namespace Windows.Graphics;

public struct RectInt32
{
    public int X;
    public int Y;
    public int Width;
    public int Height;

    public RectInt32(int _X, int _Y, int _Width, int _Height)
    {
        X = _X;
        Y = _Y;
        Width = _Width;
        Height = _Height;
    }
}
