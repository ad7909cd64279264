// Stands in for Microsoft.UI.Xaml.Thickness of WinUI 3: the widths of the four sides of a frame.
namespace Microsoft.UI.Xaml;

public struct Thickness
{
    public double Left;
    public double Top;
    public double Right;
    public double Bottom;

    public Thickness(double uniformLength)
    {
        Left = Top = Right = Bottom = uniformLength;
    }
}
