// Stands in for Windows.Graphics.PointInt32 of the Windows SDK projection: a point in whole pixels
// (an app window's position).
namespace Windows.Graphics;

public struct PointInt32
{
    public int X;
    public int Y;

    public PointInt32(int _X, int _Y)
    {
        X = _X;
        Y = _Y;
    }
}
