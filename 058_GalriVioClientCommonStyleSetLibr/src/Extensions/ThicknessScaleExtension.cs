/*
 * Scales all four sides of a `Thickness` by one factor, without rounding, and returns a new value.
 */
namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Extensions;

public static class ThicknessScaleExtension
{
    public static Microsoft.Maui.Thickness Scale(this Microsoft.Maui.Thickness thickness, double factor)
    {
        return new Microsoft.Maui.Thickness(
            thickness.Left * factor,
            thickness.Top * factor,
            thickness.Right * factor,
            thickness.Bottom * factor);
    }
}
