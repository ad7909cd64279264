// Stands in for Windows.UI.Color of the Windows SDK projection: a colour as alpha, red, green and
// blue bytes (what Microsoft.UI.Colors hands out in the Windows App SDK stand-in).
namespace Windows.UI;

public struct Color
{
    public byte A;
    public byte R;
    public byte G;
    public byte B;
}
