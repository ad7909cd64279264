// Stands in for Microsoft.UI.Text.FontWeights of the Windows App SDK: the named font weights, 100 to 900.
using Windows.UI.Text;

namespace Microsoft.UI.Text;

public static class FontWeights
{
    public static FontWeight Thin => new(100);
    public static FontWeight ExtraLight => new(200);
    public static FontWeight Light => new(300);
    public static FontWeight Normal => new(400);
    public static FontWeight Medium => new(500);
    public static FontWeight SemiBold => new(600);
    public static FontWeight Bold => new(700);
    public static FontWeight ExtraBold => new(800);
    public static FontWeight Black => new(900);
}
