// Stands in for Windows.Foundation.Point of the Windows SDK projection: a point in
// device-independent units (where a pointer is).
namespace Windows.Foundation;

public struct Point
{
    public Point(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; set; }
    public double Y { get; set; }
}
