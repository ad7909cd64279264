using System;
using System.Collections.Generic;
using System.Numerics;

namespace GalriVio.Client.SketchVideoLibrary.Models;

/// <summary>
/// Eskiz videosunun kare boyutu ve line-art'ın kare içindeki yerleşimi.
/// </summary>
public sealed class SketchVideoLayout
{
    /// <summary>Kare genişliği (piksel).</summary>
    public int FrameWidth { get; init; }
    public int FrameHeight { get; init; }

    /// <summary>Çerçevedeki sığdırma dörtlüsü (sol,üst,genişlik,yükseklik). <see cref="Fit"/> ile doldurulur.</summary>
    public (float X, float Y, float Width, float Height) Content { get; init; }

    /// <summary>line-art pikseli → kare pikseli: kenar payı bırakılarak, sığ olan eksene göre tek üniform ölçek; ortalanır.</summary>
    public static SketchVideoLayout Fit(int lineArtWidth, int lineArtHeight, int frameWidth, int frameHeight, double marginRatio = 0.04)
    {
        // The margin is taken from the shorter frame side. For a 1080x1920 frame at 0.04 it is
        // 43.2 px on every side.
        float margin = (float)(Math.Min(frameWidth, frameHeight) * marginRatio);
        float availableW = frameWidth - 2 * margin, availableH = frameHeight - 2 * margin;
        // The smaller axis scale keeps the aspect ratio. For example, 1000x1500 line art into
        // 993.6x1833.6 gives a scale of 0.9936, a size of 993.6x1490.4, and X=43.2, Y=214.8.
        float scale = Math.Min(availableW / lineArtWidth, availableH / lineArtHeight);
        float width = lineArtWidth * scale, height = lineArtHeight * scale;
        return new SketchVideoLayout
        {
            FrameWidth = frameWidth,
            FrameHeight = frameHeight,
            Content = ((frameWidth - width) / 2, (frameHeight - height) / 2, width, height)
        };
    }

    /// <summary>İsteğe bağlı ek çizgiler; varsayılan boş.</summary>
    public IReadOnlyList<Vector2[]> OverlayStrokes { get; init; } = Array.Empty<Vector2[]>();
}
