/*
 * Places an image on a sheet's print-pixel grid and converts paths between image pixels and PLT
 * units. Resolve computes the grid size from the sheet units. It fits the image into the grid
 * minus the margin and centres it. PathToUnits uses that placement to scale, flip Y, clip and
 * rotate points. PathToPixels reverses the scaling and flip only. Build in the path builder uses
 * the same placement's Scale for its millimetre-to-pixel conversions.
 */
namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Görseli bıçak kâğıdına yerleştirir.
/// </summary>
public static class CutPlacement
{
    /// <summary>Kâğıdın ızgara boyutunu, görselin ölçeğini ve konumunu belirler.</summary>
    public static CutPlacementInfo Resolve(int imageWidth, int imageHeight, CutSheet sheet,
        FillMethod fillMethod, double scaleRatio, int margin)
    {
        // At least 2x2 is required because the mappings below divide by width − 1 and height − 1.
        if (imageWidth < 2 || imageHeight < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(imageWidth),
                $"Gorsel en az 2x2 piksel olmali, gelen {imageWidth}x{imageHeight}");
        }

        // Units per print pixel is 1016 / 300 ≈ 3.387, so a 4x6 sheet becomes a 1200x1800 grid and
        // a 4x7 sheet becomes 1200x2100.
        int gridWidth = (int)CutGeometry.JsRound(sheet.WidthUnits / CutUnits.UnitsPerPrintPixel);
        int gridHeight = (int)CutGeometry.JsRound(sheet.HeightUnits / CutUnits.UnitsPerPrintPixel);
        int availableWidth = gridWidth - 2 * margin;
        int availableHeight = gridHeight - 2 * margin;
        if (availableWidth <= 0 || availableHeight <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(margin),
                $"Kenar payi {margin}, {gridWidth}x{gridHeight} izgarada yer birakmiyor");
        }

        // Example: a 1000x1000 image on a 4x6 grid with no margin gives ratios 1.2 and 1.8. Fill
        // takes 1.8 and overflows the width; the other methods take 1.2. Both are then multiplied
        // by scaleRatio.
        double widthRatio = (double)availableWidth / imageWidth;
        double heightRatio = (double)availableHeight / imageHeight;
        // Fill büyük oranı, diğerleri küçük oranı alır.
        double scale = (fillMethod == FillMethod.Fill
                           ? Math.Max(widthRatio, heightRatio)
                           : Math.Min(widthRatio, heightRatio))
                       * scaleRatio;

        int placedWidth = (int)CutGeometry.JsRound(imageWidth * scale);
        int placedHeight = (int)CutGeometry.JsRound(imageHeight * scale);
        // The offsets centre the placed image. They are negative when it overflows (Fill at 1.8
        // gives OffsetX −300) and end in .5 when the difference is odd.
        return new CutPlacementInfo(
            sheet, gridWidth, gridHeight, scale, placedWidth, placedHeight,
            OffsetX: (gridWidth - placedWidth) / 2.0,
            OffsetY: (gridHeight - placedHeight) / 2.0);
    }

    /// <summary>
    /// Görsel koordinatları → PLT birimi. Y ekseni ters çevrilir, istenirse
    /// kâğıt sınırına kırpılır ve açı kadar döndürülür.
    /// </summary>
    public static List<CutPoint> PathToUnits(IReadOnlyList<CutPoint> path,
        int imageWidth, int imageHeight, CutPlacementInfo placement,
        double angle = 0, bool clip = true)
    {
        // Only the width gives units per pixel (4064 / 1200 ≈ 3.387); Y reuses the same value.
        double unitsPerPixel = (double)placement.Sheet.WidthUnits / placement.GridWidth;
        // The clamp limits are the last grid pixel in units: 1199 × 3.387 ≈ 4060.6, rounded to
        // 4061.
        double maxX = CutGeometry.JsRound((placement.GridWidth - 1) * unitsPerPixel);
        double maxY = CutGeometry.JsRound((placement.GridHeight - 1) * unitsPerPixel);

        var result = new List<CutPoint>(path.Count);
        foreach (var point in path)
        {
            // Pixel 0 maps to the offset and pixel width − 1 maps to offset + placedWidth − 1, so
            // the end pixels line up exactly.
            double sx = placement.OffsetX + point.X * (placement.PlacedWidth - 1) / (imageWidth - 1);
            double sy = placement.OffsetY + point.Y * (placement.PlacedHeight - 1) / (imageHeight - 1);
            double x = CutGeometry.JsRound(sx * unitsPerPixel);
            // Y ekseni ters.
            double y = CutGeometry.JsRound((placement.GridHeight - 1 - sy) * unitsPerPixel);
            // Clipping flattens any part that overflows the sheet onto its edge.
            if (clip)
            {
                x = Math.Max(0, Math.Min(maxX, x));
                y = Math.Max(0, Math.Min(maxY, y));
            }
            // Rotation follows clipping, so rotated points can fall outside the clamp range.
            result.Add(RotateAboutOrigin(new CutPoint(x, y), angle));
        }
        return result;
    }

    /// <summary>Noktayı orijin etrafında verilen derece kadar döndürür.</summary>
    public static CutPoint RotateAboutOrigin(CutPoint point, double degrees)
    {
        // Zero degrees returns the point unchanged and unrounded.
        if (degrees == 0)
        {
            return point;
        }
        // Positive degrees turn clockwise in Y-up coordinates: at 90, (1, 0) becomes (0, −1).
        double radians = degrees * Math.PI / 180.0;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        return new CutPoint(
            CutGeometry.JsRound(point.X * cos + point.Y * sin),
            CutGeometry.JsRound(-point.X * sin + point.Y * cos));
    }

    /// <summary>PLT birimli yolu görsel koordinatlarına çevirir.</summary>
    public static List<CutPoint> PathToPixels(IReadOnlyList<CutPoint> path,
        int imageWidth, int imageHeight, CutPlacementInfo placement)
    {
        // This undoes the scaling, offset and Y flip only. Clipped, rotated or rounded points do
        // not come back exactly.
        double unitsPerPixel = (double)placement.Sheet.WidthUnits / placement.GridWidth;
        var result = new List<CutPoint>(path.Count);
        foreach (var point in path)
        {
            double gx = point.X / unitsPerPixel;
            double gy = placement.GridHeight - 1 - point.Y / unitsPerPixel;
            result.Add(new CutPoint(
                (gx - placement.OffsetX) * (imageWidth - 1) / (placement.PlacedWidth - 1),
                (gy - placement.OffsetY) * (imageHeight - 1) / (placement.PlacedHeight - 1)));
        }
        return result;
    }
}
