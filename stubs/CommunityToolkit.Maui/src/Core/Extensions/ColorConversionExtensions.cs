// Stands in for CommunityToolkit.Maui.Core.Extensions.ColorConversionExtensions of the .NET MAUI Community
// Toolkit: the colour channel setters that the generated TextColorTo animations call (values 0..1).
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core.Extensions;

public static class ColorConversionExtensions
{
    public static Color WithRed(this Color baseColor, double newR)
        => Color.FromRgba(newR, baseColor.Green, baseColor.Blue, baseColor.Alpha);

    public static Color WithGreen(this Color baseColor, double newG)
        => Color.FromRgba(baseColor.Red, newG, baseColor.Blue, baseColor.Alpha);

    public static Color WithBlue(this Color baseColor, double newB)
        => Color.FromRgba(baseColor.Red, baseColor.Green, newB, baseColor.Alpha);
}
