// Stands in for Microsoft.UI.Input.PointerPoint of the Windows App SDK: where a pointer was, and its
// properties.
using Windows.Foundation;

namespace Microsoft.UI.Input;

public sealed class PointerPoint
{
    internal PointerPoint(Point position, PointerPointProperties properties)
    {
        Position = position;
        Properties = properties;
    }

    public Point Position { get; }

    public PointerPointProperties Properties { get; }
}
