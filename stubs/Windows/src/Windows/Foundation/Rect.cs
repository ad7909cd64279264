// Stands in for Windows.Foundation.Rect of the Windows SDK projection: a rectangle in
// device-independent units (a WinUI window's Bounds).
namespace Windows.Foundation;

public struct Rect
{
    public Rect(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}
