// Stands in for Microsoft.UI.Colors of the Windows App SDK: named colours (the ones the code uses).
using Windows.UI;

namespace Microsoft.UI;

public static class Colors
{
    public static Color Transparent => new() { A = 0x00, R = 0xFF, G = 0xFF, B = 0xFF };
}
