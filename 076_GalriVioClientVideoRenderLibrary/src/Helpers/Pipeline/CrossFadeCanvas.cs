using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Helpers.Pipeline;

/// <summary>
/// Shared WxH resolver both encoders use when an AI upscaled track and a
/// low-res user reconstruction land on the same <c>[a]/[b]</c> fade chain
/// (<see cref="CrossFadeEraseSegmentOp"/>, <c>crossfade_from_ui</c>, matting
/// ROI fades). Keeps CPU <c>filter_complex</c> and GPU Vulkan in lockstep.
/// </summary>
internal static class CrossFadeCanvas
{
    // >15 % AR delta = different camera framing (9:16 vs 16:9). Under that we
    // keep the AI canvas.
    private const double AspectTolerance = 1.15;
    private const int MaxLongEdge = 1920; // cap one encode — never 1080×10800 strips

    /// <summary>
    /// Output canvas for a two-stream crossfade. Unknown side → the other.
    /// Both unknown → (0,0) and the caller falls back to its static canvas.
    /// </summary>
    public static (int W, int H) Resolve(int aiW, int aiH, int recW, int recH)
    {
        bool hasAi = aiW > 0 && aiH > 0;
        bool hasRec = recW > 0 && recH > 0;
        if (!hasAi && !hasRec) return (0, 0);
        if (!hasAi) return Clamped(recW, recH);
        if (!hasRec) return Even(aiW, aiH);

        double aiR = (double)aiW / (double)aiH;
        double recR = (double)recW / (double)recH;
        // True when exactly one stream is taller than wide. An orientation mismatch always takes
        // the reconstruction canvas, whatever the ratio delta.
        bool portrait = (aiR < 1.0) != (recR < 1.0);
        // Always at least 1 whichever side is wider. For example, 1.5 against 1.6 gives 1.067,
        // which is under 1.15, so the AI canvas is kept.
        double delta = aiR > recR ? aiR / recR : recR / aiR;
        if (!portrait && delta < AspectTolerance) return Even(aiW, aiH);
        return Clamped(recW, recH);
    }

    private static (int W, int H) Even(int w, int h)
    {
        // Clearing the low bit makes both sides even (1081 → 1080), which yuv420p chroma
        // subsampling requires.
        w &= ~1;
        h &= ~1;
        if (w < 16) w = 16;
        if (h < 16) h = 16;
        return (w, h);
    }

    private static (int W, int H) Clamped(int w, int h)
    {
        int longEdge = w > h ? w : h;
        if (longEdge > MaxLongEdge)
        {
            // For example, 1080×3840 gives k = 0.5 and a 540×1920 canvas.
            double k = MaxLongEdge / (double)longEdge;
            w = (int)Math.Round(w * k);
            h = (int)Math.Round(h * k);
        }
        return Even(w, h);
    }
}
