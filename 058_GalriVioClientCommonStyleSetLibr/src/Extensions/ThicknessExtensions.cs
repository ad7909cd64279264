/*
 * Multiplies each side of a `Thickness` by a factor without rounding, so (2,4,2,4) × 1.5 gives
 * (3,6,3,6).
 */
using Microsoft.Maui;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Extensions
{
    public static class ThicknessExtensions
    {
        public static Thickness Scale(this Thickness thickness, double scaleFactor)
        {
            return new Thickness(
                thickness.Left * scaleFactor,
                thickness.Top * scaleFactor,
                thickness.Right * scaleFactor,
                thickness.Bottom * scaleFactor
            );
        }
    }
}
