using System.Numerics;
using GalriVio.Client.SketchVideoLibrary.Helpers;
using GalriVio.Client.SketchVideoLibrary.Models;
using SkiaSharp;

namespace GalriVio.Client.SketchVideoLibrary.Services;

/// <summary>
/// Renders a sketch video as a frame sequence: the line art is drawn stroke by stroke,
/// an optional photo is then brushed in as colour, and the finished image is held.
/// </summary>
public static class SketchVideoFrameRenderer
{
    private const int VectorizeMaxDimension = 700;

    /// <summary>
    /// Writes every frame as <c>frame_00001.png</c>, <c>frame_00002.png</c>, … into
    /// <paramref name="directory"/>. Encoding runs on pool threads, with at most
    /// <c>max(1, ProcessorCount − 1)</c> (capped at 8) frames in flight at once.
    /// </summary>
    /// <returns>Frame count produced.</returns>
    public static int WriteFrames(
        byte[] lineArtImage,
        byte[]? photoImage,
        string directory,
        SketchVideoLayout? layout = null,
        SketchVideoRenderOptions? options = null)
    {
        Directory.CreateDirectory(directory);
        int degreeOfParallelism = Math.Clamp(Environment.ProcessorCount - 1, 1, 8);
        using var gate = new SemaphoreSlim(degreeOfParallelism);
        var inFlight = new List<Task>();
        int total = 0;
        foreach (SKBitmap frame in RenderBitmaps(lineArtImage, photoImage, layout, options))
        {
            // A fresh local per iteration, so each task captures its own frame number, starting at
            // 1.
            int index = ++total;
            // Waiting before Task.Run bounds how many rendered but unencoded bitmaps exist at
            // once. Without it the generator would run ahead of the encoders and keep every frame
            // in memory.
            gate.Wait();
            inFlight.Add(Task.Run(() =>
            {
                try
                {
                    // Each task owns and disposes its frame; the generator never touches it again.
                    using (frame)
                    {
                        File.WriteAllBytes(Path.Combine(directory, $"frame_{index:D5}.png"), EncodePng(frame));
                    }
                }
                finally
                {
                    gate.Release();
                }
            }));
        }

        // Any failed write surfaces here as an AggregateException, raised only after the other
        // tasks finish.
        Task.WaitAll(inFlight.ToArray());
        return total;
    }

    /// <summary>
    /// One PNG per frame, in timeline order — the same frame stream <see cref="WriteFrames"/>
    /// writes to disk.
    /// </summary>
    public static IEnumerable<byte[]> RenderFrames(
        byte[] lineArtImage,
        byte[]? photoImage,
        SketchVideoLayout? layout = null,
        SketchVideoRenderOptions? options = null)
    {
        // Each frame is disposed right after encoding. The decoded images and work bitmaps live
        // until enumeration ends or the enumerator is disposed.
        foreach (SKBitmap frame in RenderBitmaps(lineArtImage, photoImage, layout, options))
            using (frame)
                yield return EncodePng(frame);
    }

    /// <summary>
    /// The frames in timeline order. The caller disposes each frame after encoding it.
    /// </summary>
    private static IEnumerable<SKBitmap> RenderBitmaps(
        byte[] lineArtImage,
        byte[]? photoImage,
        SketchVideoLayout? layout,
        SketchVideoRenderOptions? options)
    {
        options ??= new SketchVideoRenderOptions();
        using SKBitmap line = SKBitmap.Decode(lineArtImage)
                              ?? throw new InvalidOperationException("Line-art gorseli cozulemedi.");
        using SKBitmap? photo = photoImage is { Length: > 0 } ? SKBitmap.Decode(photoImage) : null;

        layout ??= DefaultLayout(line.Width, line.Height);
        // Only the frame size is made even; the content rect is used as given.
        int frameW = Even(layout.FrameWidth), frameH = Even(layout.FrameHeight);
        var (cx, cy, cw, ch) = layout.Content;
        SKRect content = new(cx, cy, cx + cw, cy + ch);
        // Brush, pen and feather widths all scale with this value.
        float refSize = Math.Min(content.Width, content.Height);

        // Each axis is scaled separately, so content whose aspect differs from the line art
        // stretches it.
        SKMatrix toFrame = SKMatrix.CreateScale(content.Width / line.Width, content.Height / line.Height)
                              .PostConcat(SKMatrix.CreateTranslation(content.Left, content.Top));
        // Vectorize decodes the bytes again at its own reduced size.
        List<SKPoint[]> paths = Vectorize(lineArtImage, line.Width, toFrame);

        // Face at ~38% from top of the content: strokes closest to it are drawn first.
        SKPoint face = new(content.MidX, content.Top + content.Height * 0.38f);
        // OrderBy is a stable sort, so strokes at equal distance keep trace order.
        List<SKPoint[]> orderByDistance = paths.OrderBy(p => Dist(Mid(p), face)).ToList();

        // Traced strokes are drawn with the line-art brush, the layout's overlay strokes with the pen.
        List<SKPoint[]> overlayRasterStrokes = layout.OverlayStrokes
            .Where(s => s.Length >= 2)
            .Select(s => s.Select(v => new SKPoint(v.X, v.Y)).ToArray())
            .ToList();
        // Traced strokes come first and overlay strokes after. The walker below is built from this
        // same list in this order, so the stroke index it reports picks the matching isDetail flag
        // here.
        List<(SKPoint[] path, bool isDetail)> drawPaths = [.. orderByDistance.Select(p => (path: p, isDetail: true)),
                               .. overlayRasterStrokes.Select(p => (path: p, isDetail: false))];

        using SKBitmap paper = BuildPaper(frameW, frameH, SKColor.Parse(options.PaperColor));

        // Intact line art in frame space, baked once.
        using var fullSketch = new SKBitmap(frameW, frameH);
        using (var full = new SKCanvas(fullSketch))
        {
            // Cleared to transparent, so the Multiply composite leaves the paper untouched away
            // from lines.
            full.Clear(SKColors.Transparent);
            full.SetMatrix(toFrame);
            using var spritePaint = new SKPaint { IsAntialias = true };
            full.DrawBitmap(line, 0, 0, spritePaint);
        }

        using var reveal = new SKBitmap(frameW, frameH);
        using var revealCanvas = new SKCanvas(reveal);
        revealCanvas.Clear(SKColors.Transparent);

        // Brush shader sampled in the same frame-pixel space as the traced paths.
        using var lineShader = SKShader.CreateBitmap(line, SKShaderTileMode.Decal, SKShaderTileMode.Decal, toFrame);
        using var brush = new SKPaint
        {
            Shader = lineShader, IsAntialias = true, Style = SKPaintStyle.Stroke,
            StrokeWidth = (float)(options.BrushRatio * refSize),
            StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round
        };

        using var pen = new SKPaint
        {
            Color = new SKColor(38, 36, 34), IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Math.Max(1.5f, refSize * 0.0045f),
            StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round,
        };
        // Pen sizes in DrawPen are multiples of this unit, one hundredth of the content's shorter
        // side. For example, refSize 1000 gives 10 px per unit and a 420 px body.
        float penScale = refSize / 100f;
        SKColor penColor = SKColor.Parse(options.PenColor);

        // At least one draw frame is kept, so the draw segment always yields a frame.
        int drawFrames = Math.Max(1, Frames(options.DrawSeconds, options.Fps));
        // Zero without a photo, so the colour segment yields nothing.
        int colorFrames = photo != null ? Frames(options.ColorSeconds, options.Fps) : 0;
        int holdFrames = Frames(options.HoldSeconds, options.Fps);

        var walker = new PathWalker(drawPaths.Select(p => p.path).ToList());

        // The last quarter (at most 0.8 s) of the draw phase fades the intact line art in.
        int settleFrames = Math.Min(drawFrames / 4, Frames(0.8d, options.Fps));
        int netDrawFrames = drawFrames - settleFrames;

        // The pen tip is known before a single frame is drawn.
        SKPoint tip = walker.Start ?? face;

        // === Segment 1: draw.
        for (int i = 1; i <= drawFrames; i++)
        {
            // The walker reaches the end at frame netDrawFrames. Later fractions exceed 1 and are
            // clamped, so the settle frames add no strokes.
            walker.AdvanceTo(i / (double)Math.Max(1, netDrawFrames), (si, from, to) =>
            {
                // The pen follows the end of the last run walked.
                revealCanvas.DrawLine(from, to, drawPaths[si].isDetail ? brush : pen);
                tip = to;
            });
            double settleT = i > netDrawFrames
                ? SmoothStep((i - netDrawFrames) / (double)Math.Max(1, settleFrames))
                : 0.0;
            // The pen is hidden during settle, when no more strokes are drawn.
            bool penVisible = options.ShowPen && i <= netDrawFrames;
            yield return Render(frameW, frameH, c =>
            {
                c.DrawBitmap(paper, 0, 0, null);
                using var multiply = new SKPaint { BlendMode = SKBlendMode.Multiply };
                c.DrawBitmap(reveal, 0, 0, multiply);
                if (settleT > 0)
                {
                    using var fade = new SKPaint
                    {
                        BlendMode = SKBlendMode.Multiply,
                        Color = SKColors.White.WithAlpha((byte)(255 * settleT)),
                    };
                    c.DrawBitmap(fullSketch, 0, 0, fade);
                }
                if (penVisible)
                    DrawPen(c, tip, penScale, penColor);
            });
        }

        using var photoLayer = new SKBitmap(frameW, frameH);
        using var featherMask = new SKBitmap(frameW, frameH);
        using var colorLayer = new SKBitmap(frameW, frameH);
        using var colorCanvas = new SKCanvas(colorLayer);
        // colorLayer accumulates brush strokes across colour frames and is never cleared between
        // them.
        colorCanvas.Clear(SKColors.Transparent);

        // === Segment 2: color — only over a real photo.
        if (photo != null)
        {
            BuildPhotoLayer(photoLayer, photo, content);
            BuildFeatherMask(featherMask, content, (float)(options.FeatherRatio * refSize));

            // No local matrix is needed because photoLayer is already in frame space.
            using var photoShader = SKShader.CreateBitmap(photoLayer, SKShaderTileMode.Decal, SKShaderTileMode.Decal);
            float colorWidth = (float)(options.ColorBrushRatio * refSize);
            using var colorBrush = new SKPaint
            {
                Shader = photoShader, IsAntialias = true, Style = SKPaintStyle.Stroke,
                StrokeWidth = colorWidth,
                StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, colorWidth * 0.18f),
            };

            // Colour follows only the traced strokes. Overlay strokes are used only when tracing
            // found none.
            var colorWalker = new PathWalker(orderByDistance.Count > 0
                ? orderByDistance
                : drawPaths.Select(p => p.path).ToList());

            // The last third (at most 1 s) of the color phase fades the whole photo in.
            int colorSettleFrames = Math.Min(colorFrames / 3, Frames(1d, options.Fps));
            int netColorFrames = colorFrames - colorSettleFrames;

            for (int i = 1; i <= colorFrames; i++)
            {
                // Everything walked this frame goes into one path and one DrawPath call, so
                // overlaps within a frame are covered once instead of stacking blurred strokes.
                using var framePath = new SKPath();
                colorWalker.AdvanceTo(i / (double)Math.Max(1, netColorFrames), (_, from, to) =>
                {
                    framePath.MoveTo(from);
                    framePath.LineTo(to);
                });
                if (!framePath.IsEmpty)
                    colorCanvas.DrawPath(framePath, colorBrush);
                double settleT = i > netColorFrames
                    ? SmoothStep((i - netColorFrames) / (double)Math.Max(1, colorSettleFrames))
                    : 0.0;
                yield return Render(frameW, frameH, c =>
                    ComposeColored(c, paper, colorLayer, photoLayer, featherMask, settleT, fullSketch, reveal));
            }
        }

        // === Segment 3: hold — the finished image, rendered once and copied per frame.
        if (holdFrames > 0)
        {
            using SKBitmap still = Render(frameW, frameH, c =>
            {
                if (photo != null)
                {
                    // Full photo opacity, the state the last colour frame reaches.
                    ComposeColored(c, paper, colorLayer, photoLayer, featherMask, 1, fullSketch, reveal);
                    return;
                }
                c.DrawBitmap(paper, 0, 0, null);
                using var multiply = new SKPaint { BlendMode = SKBlendMode.Multiply };
                c.DrawBitmap(reveal, 0, 0, multiply);
                // This gives the same image as the last draw frame, where the fade reaches full
                // alpha.
                c.DrawBitmap(fullSketch, 0, 0, multiply);
            });
            for (int i = 0; i < holdFrames; i++)
                yield return still.Copy();
        }
    }

    /// <summary>The line art's own aspect with its longer side at 1080 px (even sizes for yuv420p),
    /// with padding.</summary>
    public static SketchVideoLayout DefaultLayout(int lineArtWidth, int lineArtHeight)
    {
        bool tall = lineArtHeight >= lineArtWidth;
        // For example, 600×801 is tall, so the width is round(808.99) = 809, made even as 810.
        int frameW = tall ? (int)Math.Round(1080.0 * lineArtWidth / lineArtHeight) : 1080;
        int frameH = tall ? 1080 : (int)Math.Round(1080.0 * lineArtHeight / lineArtWidth);
        return SketchVideoLayout.Fit(lineArtWidth, lineArtHeight, Even(frameW), Even(frameH), 0.04);
    }

    /// <summary>
    /// Traces the line art into polylines (binarize, thin, trace, merge, simplify, drop short)
    /// and maps them into frame space.
    /// </summary>
    private static List<SKPoint[]> Vectorize(byte[] lineArtImage, int rasterWidth, SKMatrix toFrame)
    {
        using var source = new MemoryStream(lineArtImage, false);
        var bits = LineArtVectorizer.LoadBinary(source, VectorizeMaxDimension, 200, out int vw, out int vh);
        var paths = LineArtVectorizer.DropShort(
            LineArtVectorizer.Merge(LineArtVectorizer.Trace(LineArtVectorizer.Thin(bits)), 3.5)
                .Select(p => LineArtVectorizer.Simplify(p, 1.0))
                .ToList(),
            4.0);
        // One factor rescales both axes from trace coordinates to line-art pixels. For example, a
        // raster 1400 wide traced at 700 gives k = 2.
        float k = (float)rasterWidth / vw;
        // A polyline with fewer than two points cannot form a segment for PathWalker.
        return paths.Where(p => p.Count >= 2)
            .Select(p => p.Select(q => toFrame.MapPoint((float)q.Item1 * k, (float)q.Item2 * k)).ToArray())
            .ToList();
    }

    /// <summary>The photo covering the content rect whole (center-cropped, no distortion), a layer apart.</summary>
    private static void BuildPhotoLayer(SKBitmap target, SKBitmap photo, SKRect content)
    {
        using var canvas = new SKCanvas(target);
        canvas.Clear(SKColors.Transparent);
        using var paint = new SKPaint();
        DrawCover(canvas, photo, content, paint);
    }

    /// <summary>White, blurred rounded rect over the content area — a soft edge for the colour layer.</summary>
    private static void BuildFeatherMask(SKBitmap target, SKRect content, float feather)
    {
        SKRect inner = content;
        // Clipped to the frame first, so the soft edge stays visible when the content runs past
        // the frame.
        inner.Intersect(new SKRect(0, 0, target.Width, target.Height));
        using var canvas = new SKCanvas(target);
        canvas.Clear(SKColors.Transparent);
        using var paint = new SKPaint
        {
            Color = SKColors.White,
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, Math.Max(0.5f, feather / 2)),
        };
        // For example, feather 20 insets the rect 20 px per side with corner radius 20 and blur
        // sigma 10. The 0.5 floor keeps sigma positive when feather is 0.
        inner.Inflate(-feather, -feather);
        canvas.DrawRoundRect(inner, feather, feather, paint);
    }

    /// <summary>Paper, then the colour layer (plus the photo at <paramref name="fullPhoto"/> opacity)
    /// cut by the feather mask, then the line art multiplied on top.</summary>
    private static void ComposeColored(SKCanvas c, SKBitmap paper, SKBitmap colorLayer,
        SKBitmap photoLayer, SKBitmap featherMask, double fullPhoto,
        SKBitmap fullSketch, SKBitmap reveal)
    {
        c.DrawBitmap(paper, 0, 0, null);

        c.SaveLayer(); // isolate so the feather only cuts the colour, not the paper below it
        c.DrawBitmap(colorLayer, 0, 0, null);
        if (fullPhoto > 0)
        {
            using var photoPaint = new SKPaint { Color = SKColors.White.WithAlpha((byte)(255 * fullPhoto)) };
            c.DrawBitmap(photoLayer, 0, 0, photoPaint);
        }
        // DstIn keeps colour and photo only where the mask has alpha, fading them toward the
        // content edges.
        using (var cut = new SKPaint { BlendMode = SKBlendMode.DstIn })
            c.DrawBitmap(featherMask, 0, 0, cut);
        c.Restore();

        using var multiply = new SKPaint { BlendMode = SKBlendMode.Multiply };
        // The line art is multiplied after the colour, so lines stay dark on top of it.
        c.DrawBitmap(fullSketch, 0, 0, multiply);
        c.DrawBitmap(reveal, 0, 0, multiply);
    }

    /// <summary>Flat paper colour with a faint warm vignette toward the edges.</summary>
    private static SKBitmap BuildPaper(int w, int h, SKColor color)
    {
        var bitmap = new SKBitmap(w, h, false);
        using var c = new SKCanvas(bitmap);
        c.Clear(color);
        // The radius is 0.75 of the longer side and the tint starts at 55% of it, so on a square
        // frame the corners sit at about 94% of the gradient.
        using var vignette = new SKPaint
        {
            Shader = SKShader.CreateRadialGradient(
                new SKPoint(w / 2f, h / 2f), Math.Max(w, h) * 0.75f,
                [SKColors.Transparent, new SKColor(120, 100, 70, 38)],
                [0.55f, 1f], SKShaderTileMode.Clamp),
        };
        c.DrawRect(0, 0, w, h, vignette);
        return bitmap;
    }

    /// <summary>Center-crop cover of the img into dst — no distortion for any ratio.</summary>
    private static void DrawCover(SKCanvas c, SKBitmap img, SKRect dst, SKPaint paint)
    {
        // The larger ratio makes the photo cover dst on both axes, and the overflow is cropped
        // evenly. For example, 2000×1000 into 500×500 gives scale 0.5 and src = (500, 0, 1500,
        // 1000).
        float scale = Math.Max(dst.Width / img.Width, dst.Height / img.Height);
        float sw = dst.Width / scale, sh = dst.Height / scale;
        var src = new SKRect((img.Width - sw) / 2, (img.Height - sh) / 2,
                             (img.Width + sw) / 2, (img.Height + sh) / 2);
        using var image = SKImage.FromBitmap(img);
        c.DrawImage(image, src, dst, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
    }

    /// <summary>
    /// The pen: a body tilted 35° with a soft shadow, a cream wedge, a dark tip, a highlight
    /// stripe and a coral ferrule. The tip sits at <paramref name="tip"/>.
    /// </summary>
    private static void DrawPen(SKCanvas c, SKPoint tip, float mm, SKColor bodyColor)
    {
        c.Save();
        // The tip sits at the origin, and the pen extends along negative y, rotated 35° around the
        // tip.
        c.Translate(tip.X, tip.Y);
        c.RotateDegrees(35);
        const float halfWidth = 6, length = 42, ferrule = 8, removal = 2;

        // Offset 3 units right and down in the rotated space, and drawn first so the body covers
        // it.
        using (var shadow = new SKPaint
        {
            Color = new SKColor(0, 0, 0, 40),
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 2.5f * mm),
        })
        c.DrawRect(new SKRect(-halfWidth / 2 * mm + 3 * mm, -(ferrule + length) * mm + 3 * mm,
            halfWidth / 2 * mm + 3 * mm, -ferrule * mm + 3 * mm), shadow);

        using var wedgePath = new SKPath();
        wedgePath.MoveTo(0, 0);
        wedgePath.LineTo(-halfWidth / 2 * mm, -ferrule * mm);
        wedgePath.LineTo(halfWidth / 2 * mm, -ferrule * mm);
        wedgePath.Close();
        using (var wedge = new SKPaint { Color = new SKColor(242, 216, 176), IsAntialias = true })
            c.DrawPath(wedgePath, wedge);
        using (var tipPath = new SKPath())
        {
            tipPath.MoveTo(0, 0);
            // The tip's width at depth removal equals the wedge's own width there (3 × 2/8 = 0.75
            // units), so the dark tip fills the wedge's point exactly.
            tipPath.LineTo(-halfWidth / 2 * removal / ferrule * mm, -removal * mm);
            tipPath.LineTo(halfWidth / 2 * removal / ferrule * mm, -removal * mm);
            tipPath.Close();
            using var dark = new SKPaint { Color = new SKColor(34, 34, 34), IsAntialias = true };
            c.DrawPath(tipPath, dark);
        }

        var bodyRect = new SKRect(-halfWidth / 2 * mm, -(ferrule + length) * mm,
            halfWidth / 2 * mm, -ferrule * mm);
        using (var body = new SKPaint { Color = bodyColor, IsAntialias = true })
            c.DrawRect(bodyRect, body);
        using (var highlight = new SKPaint { Color = new SKColor(255, 255, 255, 70), IsAntialias = true })
            c.DrawRect(new SKRect(-halfWidth / 2 * mm + 0.8f * mm, bodyRect.Top,
                -halfWidth / 2 * mm + 1.8f * mm, bodyRect.Bottom), highlight);
        using (var paint = new SKPaint { Color = new SKColor(240, 144, 112), IsAntialias = true })
            c.DrawRect(new SKRect(-halfWidth / 2 * mm, bodyRect.Top - 5 * mm,
                -halfWidth / 2 * mm + halfWidth * mm, bodyRect.Top), paint);
        c.Restore();
    }

    /// <summary>
    /// The caller owns and disposes the returned bitmap.
    /// </summary>
    private static SKBitmap Render(int w, int h, Action<SKCanvas> draw)
    {
        var bitmap = new SKBitmap(w, h, false);
        using (var c = new SKCanvas(bitmap))
        {
            draw(c);
        }
        return bitmap;
    }

    private static byte[] EncodePng(SKBitmap frame)
    {
        using var pixels = frame.PeekPixels();
        // The PNG Sub filter with zlib level 1 trades larger files for fast encoding.
        using var data = pixels.Encode(new SKPngEncoderOptions(SKPngEncoderFilterFlags.Sub, 1));
        return data.ToArray();
    }

    private static SKPoint Mid(SKPoint[] p) => new((float)p.Average(q => q.X), (float)p.Average(q => q.Y));
    /// <summary>
    /// Rounded, with negatives clamped to 0; for example, 2.5 s at 30 fps gives 75.
    /// </summary>
    private static int Frames(double seconds, int fps) => Math.Max(0, (int)Math.Round(seconds * fps));
    /// <summary>
    /// An ease curve with zero slope at 0 and 1; 0.5 maps to 0.5.
    /// </summary>
    private static double SmoothStep(double t) => t * t * (3 - 2 * t);
    private static double PolylineLength(SKPoint[] pts)
    {
        double t = 0;
        for (int i = 1; i < pts.Length; i++) t += Dist(pts[i - 1], pts[i]);
        return t;
    }
    private static double Dist(SKPoint a, SKPoint b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    private static SKPoint Lerp(SKPoint a, SKPoint b, double t) =>
        new((float)(a.X + (b.X - a.X) * t), (float)(a.Y + (b.Y - a.Y) * t));

    /// <summary>Even dimensions only — yuv420p needs them.</summary>
    private static int Even(int v) => v % 2 == 0 ? v : v + 1;

    /// <summary>Walks a list of polylines segment by segment at a constant speed,
    /// however many detached strokes it holds.</summary>
    private sealed class PathWalker
    {
        private List<SKPoint[]> _paths;
        private readonly double _total;
        private int _si, _pi;
        private double _segDone, _drawn;

        public PathWalker(List<SKPoint[]> paths)
        {
            _paths = paths;
            // The total length spans all strokes, so speed stays constant whatever the gaps
            // between them. A total of 0 means nothing is ever walked.
            _total = _paths.Sum(PolylineLength);
        }
        /// <summary>
        /// Every polyline needs at least two points, since the indexing below assumes it.
        /// </summary>
        public SKPoint? Start => _paths.Count > 0 ? _paths[0][0] : null;
        /// <param name="onSegment">Called once per straight run actually walked this call,
        /// with the stroke index and the run's own start and end point.</param>
        public void AdvanceTo(double fraction, Action<int, SKPoint, SKPoint> onSegment)
        {
            double target = _total * Math.Min(1, fraction);
            // Calls only move forward: a fraction at or below what was already drawn walks
            // nothing.
            while (_si < _paths.Count && _drawn < target)
            {
                SKPoint[] path = _paths[_si];
                SKPoint from = path[_pi], to = path[_pi + 1];
                double len = Dist(from, to);
                // A segment can be left partway, and _segDone resumes it on the next call.
                double step = Math.Min(len - _segDone, target - _drawn);
                SKPoint start = Lerp(from, to, len <= 0 ? 1 : _segDone / len);
                _segDone += step;
                _drawn += step;
                SKPoint end = Lerp(from, to, len <= 0 ? 1 : _segDone / len);
                onSegment(_si, start, end);
                // The 1e-6 tolerance finishes a segment despite rounding. Zero-length segments
                // pass straight through and are reported once with start equal to end.
                if (_segDone >= len - 1e-6) { _segDone = 0; _pi++; if (_pi >= path.Length - 1) { _pi = 0; _si++; } }
            }
        }
    }
}
