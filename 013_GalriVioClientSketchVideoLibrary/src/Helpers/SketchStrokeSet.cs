using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace GalriVio.Client.SketchVideoLibrary.Helpers
{
    /// <summary>
    /// Ordered ink strokes extracted from line-art PNG. Width/Height equal the input PNG pixel
    /// dimensions (canvas bounds). Strokes are ordered and simplified so order IS draw order.
    /// </summary>
    public sealed record SketchStrokeSet(int Width, int Height, IReadOnlyList<IReadOnlyList<(double X, double Y)>> Strokes);
}
