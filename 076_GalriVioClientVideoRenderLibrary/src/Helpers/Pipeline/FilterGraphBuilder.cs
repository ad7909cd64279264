/*
 * Turns a RenderPlan into one ffmpeg filter_complex string in which input 0 is the main source and
 * each path in ExtraInputs becomes input 1, 2 and so on, in list order. Build passes a current
 * video label through a fixed series of stages: frame rate, even crop, trim, resize, rewind and
 * speed retiming, then boomerang. After that it applies the plan's overlay and audio ops in plan
 * order, and each stage reads the previous label and writes a fresh one. The private helpers only
 * append filter text to the shared StringBuilder. Afterwards the caller reads FilterComplex,
 * FinalVideoLabel, FinalAudioLabel and ExtraInputs to assemble the command.
 */
using System.Globalization;
using System.Text;
using GalriVio.Client.ImageProcessorLibrary.Enums;
using GalriVio.Client.ImageProcessorLibrary.Helpers;
using GalriVio.Client.VideoProcessorLibrary.Helpers.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Helpers.Pipeline;

/// <summary>
/// Build overwrites FilterComplex and the video label but only appends to ExtraInputs and never
/// resets MusicInputLabel, so one builder serves one plan.
/// </summary>
public sealed class FilterGraphBuilder
{
    /// <summary>
    /// Used only to resolve font files for text overlays.
    /// </summary>
    private readonly IFfmpegEnvironment _env;

    /// <summary>
    /// Empty until Build runs; afterwards the complete graph text.
    /// </summary>
    public string FilterComplex { get; private set; } = string.Empty;
    public string FinalVideoLabel { get; private set; } = "vout";
    /// <summary>
    /// An input stream specifier such as "2:a" or "0:a", an amix output pad, or null when the
    /// output has no audio.
    /// </summary>
    public string? FinalAudioLabel { get; private set; }
    public bool UsesAudioFromMain { get; private set; }
    public string? MusicInputLabel { get; private set; }
    /// <summary>
    /// True only after a MixAudioOp, when the audio label names a filter output pad rather than an
    /// input stream.
    /// </summary>
    public bool FinalAudioIsFilterPad { get; private set; }
    /// <summary>
    /// The resized size, or the display size when there is no ResizeOp; 0 when SourceInfo is
    /// missing and there is no ResizeOp.
    /// </summary>
    public int OutputWidth { get; private set; }
    public int OutputHeight { get; private set; }

    /// <summary>
    /// Paths for inputs 1, 2, ... in the order their indexes were used in the graph; they must be
    /// added as inputs after the main source in exactly this order.
    /// </summary>
    public List<string> ExtraInputs { get; } = [];

    public FilterGraphBuilder(IFfmpegEnvironment env)
    {
        _env = env;
    }

    public void Build(RenderPlan plan)
    {
        // Image sequences may lack probe info, and every SourceInfo read below then falls back to
        // 0 for durations and dimensions.
        if (plan.SourceInfo is null && !plan.Source.IsImageSequence)
            throw new InvalidOperationException("RenderPlan.SourceInfo is required (probe input first).");

        var sb = new StringBuilder();
        var padCounter = 0;
        // Produces unique pad names v1, v2, ...; each stage reads from v and then moves v to its
        // fresh output pad.
        string NextPad() => $"v{++padCounter}";

        var v = "0:v";
        // Main audio starts enabled only when the probe found an audio codec; later stages that
        // retime the video or bring in music turn it off.
        UsesAudioFromMain = plan.SourceInfo?.AudioCodec is not null && !plan.Source.IsImageSequence;

        if (plan.Source.HasFixedFrameRate)
        {
            var p = NextPad();
            sb.Append('[').Append(v).Append("]fps=").Append(F(plan.Source.FrameRate)).Append('[').Append(p).Append("];");
            v = p;
        }

        if (plan.Source.IsImageSequence)
        {
            var p = NextPad();
            // trunc(iw/2)*2 drops one pixel from an odd dimension, e.g. 1081 becomes 1080, so the
            // yuv420p conversion at the end gets even sizes.
            sb.Append('[').Append(v).Append("]crop=trunc(iw/2)*2:trunc(ih/2)*2[").Append(p).Append("];");
            v = p;
        }

        var trim = plan.Ops.OfType<TrimToDurationOp>().FirstOrDefault();
        var durSec = plan.SourceInfo?.DurationSec ?? 0;
        // The 1 ms tolerance skips a trim when the source is already at the limit; with no
        // SourceInfo durSec is 0 and no trim is added. Example: a 12.5 s source with a 10 s
        // maximum gives trim=0:10 and durSec 10.
        if (trim is not null && durSec > trim.MaxDurationSec + 0.001)
        {
            var p = NextPad();
            sb.Append('[').Append(v).Append("]trim=0:").Append(F(trim.MaxDurationSec)).Append(",setpts=PTS-STARTPTS[").Append(p).Append("];");
            v = p;
            durSec = trim.MaxDurationSec;
        }

        var loop = plan.Ops.OfType<LoopToDurationOp>().FirstOrDefault();
        // No loop filter is emitted here; only the duration used for later timing is replaced by
        // the target.
        if (loop is not null) durSec = loop.TargetSec;

        var curW = plan.SourceInfo?.Width ?? 0;
        var curH = plan.SourceInfo?.Height ?? 0;
        // Display dimensions reported by the probe take precedence, falling back to the coded
        // width and height.
        var (dispW, dispH) = plan.SourceInfo?.DisplayDims ?? (curW, curH);

        var resize = plan.Ops.OfType<ResizeOp>().FirstOrDefault();
        var outW = dispW;
        var outH = dispH;
        if (resize is not null)
        {
            var (w, h) = ComputeResizeDims(dispW, dispH, resize.MaxW, resize.MaxH);
            outW = w;
            outH = h;
        }

        if (resize is not null)
        {
            var p = NextPad();
            // setsar=1 forces square pixels so the scaled frame shows at exactly outW by outH.
            sb.Append('[').Append(v).Append(']')
              .Append("scale=").Append(outW).Append(':').Append(outH).Append(":flags=bilinear")
              .Append(',')
              .Append("setsar=1")
              .Append('[').Append(p).Append("];");
            v = p;
        }

        // The overlay and cross-fade steps below use the same outW and outH exposed here.
        OutputWidth = outW;
        OutputHeight = outH;

        var rewinds = plan.Ops.OfType<RewindSegmentOp>().ToList();
        var speedSegments = plan.Ops.OfType<SegmentSpeedOp>().ToList();

        var totalDur = durSec;
        var effectiveDur = totalDur;

        // A single rewind is built inline; two or more go through SegmentNormalizer further down,
        // and only when there are no speed segments.
        if (rewinds.Count == 1)
        {
            var r = rewinds[0];
            // Clamping keeps both points inside the clip and puts at least 0.04 s between the
            // rewind point and the forward end, so the reversed part has length unless totalDur
            // leaves no room.
            var rewindTo = Math.Clamp(r.RewindToSec, 0, totalDur);
            var forwardEnd = Math.Clamp(r.ForwardUntilSec, Math.Min(rewindTo + 0.04, totalDur), totalDur);
            var tailTo = totalDur;

            var seg1End = forwardEnd;
            var seg2Start = rewindTo;
            var seg2End = forwardEnd;
            var seg3Start = rewindTo;

            var splitLabelA = "frfA";
            var splitLabelB = "frfB";
            var splitLabelC = "frfC";
            var seg1Label = "frfP1";
            var seg2Label = "frfP2";
            var seg3Label = "frfP3";

            var p = NextPad();

            // Three copies of the stream: play forward to forwardEnd, play backwards from
            // forwardEnd to rewindTo, then play forward again from rewindTo to the end.
            sb.Append('[').Append(v).Append("]split=3[").Append(splitLabelA).Append("][").Append(splitLabelB).Append("][").Append(splitLabelC).Append("];");

            sb.Append('[').Append(splitLabelA).Append("]trim=0:").Append(F(seg1End)).Append(",setpts=PTS-STARTPTS[").Append(seg1Label).Append("];");

            // Timestamps are reset before and after reverse so the reversed part starts at zero
            // and concatenates cleanly.
            sb.Append('[').Append(splitLabelB).Append("]trim=").Append(F(seg2Start)).Append(':').Append(F(seg2End))
              .Append(",setpts=PTS-STARTPTS,reverse,setpts=PTS-STARTPTS[").Append(seg2Label).Append("];");

            sb.Append('[').Append(splitLabelC).Append("]trim=").Append(F(seg3Start)).Append(':').Append(F(tailTo))
              .Append(",setpts=PTS-STARTPTS[").Append(seg3Label).Append("];");

            sb.Append('[').Append(seg1Label).Append("][").Append(seg2Label).Append("][").Append(seg3Label).Append("]concat=n=3:v=1:a=0[").Append(p).Append("];");
            v = p;
            // Example: a 10 s clip with rewind to 3 and forward until 6 gives 6 s + 3 s reversed +
            // 7 s = 16 s, which equals 10 + 2 × 3.
            effectiveDur = totalDur + 2 * (seg2End - seg2Start);
        }

        if (speedSegments.Count > 0)
        {
            // Speed segments are placed on the timeline after any single rewind, because
            // effectiveDur rather than the source duration is passed to Normalize.
            var sourceSegments = speedSegments
                .Select(s => new SegmentNormalizer.Slice(s.StartSec, s.EndSec, SegmentNormalizer.Effect.Speed, s.Factor))
                .ToList();

            var outputSegments = SegmentNormalizer.Normalize(effectiveDur, sourceSegments);

            var splitLabels = new List<string>();
            // One split branch per normalized slice; the labels slc0, slc1, ... are reused by the
            // multi-rewind block, which never runs together with this one.
            sb.Append('[').Append(v).Append("]split=").Append(outputSegments.Count);
            for (var i = 0; i < outputSegments.Count; i++)
            {
                var label = $"slc{i}";
                splitLabels.Add(label);
                sb.Append('[').Append(label).Append(']');
            }
            sb.Append(';');

            var concatInputs = new List<string>();
            for (var i = 0; i < outputSegments.Count; i++)
            {
                var slice = outputSegments[i];
                var outLabel = $"slcOut{i}";
                concatInputs.Add(outLabel);
                sb.Append('[').Append(splitLabels[i]).Append(']');
                sb.Append("trim=").Append(F(slice.Start)).Append(':').Append(F(slice.End));
                // Factors within 1e-6 of 1 count as normal speed; otherwise timestamps are divided
                // by the factor, so a factor of 2 plays twice as fast.
                if (slice.Effect == SegmentNormalizer.Effect.Speed && Math.Abs(slice.Factor - 1.0) > 1e-6)
                {
                    sb.Append(",setpts=(PTS-STARTPTS)/").Append(F(slice.Factor));
                }
                else
                {
                    sb.Append(",setpts=PTS-STARTPTS");
                }
                sb.Append('[').Append(outLabel).Append("];");
            }
            var finalLabel = NextPad();
            foreach (var l in concatInputs)
                sb.Append('[').Append(l).Append(']');
            sb.Append("concat=n=").Append(concatInputs.Count).Append(":v=1:a=0[").Append(finalLabel).Append("];");
            v = finalLabel;
            // The same 1e-6 rule gives the new duration, e.g. slices 0–2 at 1, 2–6 at 2 and 6–10
            // at 1 sum to 2 + 2 + 4 = 8 s.
            effectiveDur = outputSegments.Sum(s => (s.End - s.Start)
                / (s.Effect == SegmentNormalizer.Effect.Speed && Math.Abs(s.Factor - 1.0) > 1e-6 ? s.Factor : 1.0));
        }

        if (rewinds.Count > 1 && speedSegments.Count == 0)
        {
            // Each rewind's RewindToSec..ForwardUntilSec range becomes a slice measured against
            // totalDur; slices marked Reverse play backwards and all others play forward.
            var sourceSegments = rewinds
                .Select(r => new SegmentNormalizer.Slice(r.RewindToSec, r.ForwardUntilSec, SegmentNormalizer.Effect.Reverse, 1.0))
                .ToList();

            var outputSegments = SegmentNormalizer.Normalize(totalDur, sourceSegments);
            var splitLabels = new List<string>();
            sb.Append('[').Append(v).Append("]split=").Append(outputSegments.Count);
            for (var i = 0; i < outputSegments.Count; i++)
            {
                var label = $"slc{i}";
                splitLabels.Add(label);
                sb.Append('[').Append(label).Append(']');
            }
            sb.Append(';');

            var concatInputs = new List<string>();
            for (var i = 0; i < outputSegments.Count; i++)
            {
                var slice = outputSegments[i];
                var outLabel = $"slcOut{i}";
                concatInputs.Add(outLabel);
                sb.Append('[').Append(splitLabels[i]).Append(']');
                sb.Append("trim=").Append(F(slice.Start)).Append(':').Append(F(slice.End));
                sb.Append(slice.Effect == SegmentNormalizer.Effect.Reverse
                    ? ",setpts=PTS-STARTPTS,reverse,setpts=PTS-STARTPTS"
                    : ",setpts=PTS-STARTPTS");
                sb.Append('[').Append(outLabel).Append("];");
            }
            var finalLabel = NextPad();
            foreach (var l in concatInputs)
                sb.Append('[').Append(l).Append(']');
            sb.Append("concat=n=").Append(concatInputs.Count).Append(":v=1:a=0[").Append(finalLabel).Append("];");
            v = finalLabel;
        }

        // The retiming above uses video-only concats (a=0), so the original audio would no longer
        // match the picture; it is dropped unless music replaces it.
        if ((rewinds.Count > 0 || speedSegments.Count > 0)
            && !plan.Ops.Any(o => o is AddMusicOp))
            UsesAudioFromMain = false;

        if (plan.Ops.Any(o => o is BoomerangOp))
        {
            // Boomerang reads the probed duration, not the trimmed or retimed one, and assumes 1.8
            // s when there is no probe info.
            var totalDur2 = plan.SourceInfo?.DurationSec ?? 1.8;
            // Example: a 10 s source gives clipDur 1.5 and clipStart 0.3, and a 0.5 s source gives
            // clipDur 0.4 and clipStart 0.1, which keeps the clip inside the source.
            var clipDur = Math.Min(1.5, Math.Max(0.40, totalDur2 - 0.3));
            var clipStart = Math.Max(0, Math.Min(0.3, totalDur2 - clipDur));
            const int timesReps = 3;

            var trimLabel = NextPad();
            // Dividing timestamps by 2 plays the clip at double speed, so forward plus reverse
            // together last clipDur.
            sb.Append('[').Append(v).Append(']')
              .Append("trim=start=").Append(F(clipStart)).Append(":duration=").Append(F(clipDur))
              .Append(",setpts=(PTS-STARTPTS)/").Append(F(2.0)).Append('[').Append(trimLabel).Append("];");

            var splitA = NextPad();
            var splitB = NextPad();
            var revB = NextPad();
            var oneCycleLabel = NextPad();
            sb.Append('[').Append(trimLabel).Append("]split[").Append(splitA).Append("][").Append(splitB).Append("];");
            sb.Append('[').Append(splitB).Append("]reverse[").Append(revB).Append("];");
            sb.Append('[').Append(splitA).Append("][").Append(revB).Append("]concat=n=2:v=1:a=0[").Append(oneCycleLabel).Append("];");

            var repLabels = new List<string>(timesReps);
            for (var i = 0; i < timesReps; i++)
                repLabels.Add(NextPad());

            sb.Append('[').Append(oneCycleLabel).Append("]split=").Append(timesReps);
            foreach (var l in repLabels)
                sb.Append('[').Append(l).Append(']');
            sb.Append(';');

            var finalLabel = NextPad();
            foreach (var l in repLabels)
                sb.Append('[').Append(l).Append(']');
            sb.Append("concat=n=").Append(timesReps).Append(":v=1:a=0[").Append(finalLabel).Append("];");
            v = finalLabel;
            // Example: clipDur 1.5 gives a 1.5 s cycle repeated three times, 4.5 s in total.
            effectiveDur = timesReps * clipDur;

            UsesAudioFromMain = false;
        }

        // Input 0 is the main source, so extra inputs start at 1; each op that adds to ExtraInputs
        // takes the next index, which keeps the two in step.
        var overlayIndex = 1;
        // Ops are applied in plan order, so a later overlay draws over earlier ones.
        foreach (var op in plan.Ops)
        {
            switch (op)
            {
                case OverlayTextOp t:
                {
                    var next = NextPad();
                    sb.Append('[').Append(v).Append(']');
                    AppendDrawText(sb, t, outW, outH);
                    sb.Append('[').Append(next).Append("];");
                    v = next;
                    break;
                }
                case OverlayColorOp c:
                {
                    var next = NextPad();
                    sb.Append('[').Append(v).Append(']');
                    AppendDrawBox(sb, c);
                    sb.Append('[').Append(next).Append("];");
                    v = next;
                    break;
                }
                case OverlayImageOp ovi:
                {
                    ExtraInputs.Add(ovi.ImagePath);
                    var inIdx = overlayIndex++;
                    var scaled = NextPad();
                    var next = NextPad();
                    // The image is scaled on its own input before being composited at X,Y on the
                    // current video.
                    sb.Append('[').Append(inIdx).Append(":v]");
                    AppendOverlayImageScale(sb, ovi);
                    sb.Append('[').Append(scaled).Append("];");
                    sb.Append('[').Append(v).Append("][").Append(scaled).Append(']');
                    sb.Append("overlay=").Append(ovi.X).Append(':').Append(ovi.Y);
                    sb.Append('[').Append(next).Append("];");
                    v = next;
                    break;
                }
                case OverlayVideoOp ovv:
                {
                    ExtraInputs.Add(ovv.OverlayPath);
                    var inIdx = overlayIndex++;
                    var processed = NextPad();
                    var next = NextPad();
                    sb.Append('[').Append(inIdx).Append(":v]");
                    // Threshold is on a 0–255 scale and becomes a 0–1 similarity, e.g. 51 gives
                    // 0.2; the fixed 0.1 is the blend amount.
                    if (ovv.ChromaKey is not null)
                    {
                        var hex = ovv.ChromaKey.Color.TrimStart('#');
                        sb.Append("colorkey=0x").Append(hex).Append(':').Append(F(ovv.ChromaKey.Threshold / 255.0)).Append(":0.1,");
                    }
                    // The chroma key and colour filter pieces end in commas and the scale step
                    // closes the chain, so this order must be kept.
                    AppendColorFilter(sb, ovv.ColorFilter);
                    AppendOverlayVideoScale(sb, ovv);
                    sb.Append('[').Append(processed).Append("];");
                    sb.Append('[').Append(v).Append("][").Append(processed).Append(']');
                    sb.Append("overlay=").Append(ovv.X).Append(':').Append(ovv.Y);
                    sb.Append('[').Append(next).Append("];");
                    v = next;
                    break;
                }
                case CrossFadeOp f:
                {
                    ExtraInputs.Add(f.RecordedInputPath);
                    var inIdx = overlayIndex++;
                    var recPrep = NextPad();
                    var videoFmt = NextPad();
                    var next = NextPad();

                    // The recorded clip becomes a background cropped to cover exactly outW by
                    // outH, so the overlay result keeps the output size.
                    sb.Append('[').Append(inIdx).Append(":v]")
                      .Append("scale=").Append(outW).Append(':').Append(outH)
                      .Append(":force_original_aspect_ratio=increase,crop=")
                      .Append(outW).Append(':').Append(outH)
                      .Append(",setsar=1")
                      .Append('[').Append(recPrep).Append("];");

                    // Converting to rgba lets the fades act on alpha, so the main video fades in
                    // over the recorded clip and out to it, rather than to black.
                    sb.Append('[').Append(v).Append(']')
                      .Append("format=rgba");
                    if (f.FadeInDurSec > 0.001)
                        sb.Append(",fade=t=in:st=").Append(F(Math.Max(0, f.FadeInStartSec))).Append(":d=").Append(F(f.FadeInDurSec)).Append(":alpha=1");
                    // The fade-out is placed relative to effectiveDur, e.g. 16 s with
                    // FadeOutFromEndSec 2 starts at 14 s; fades of 1 ms or less are skipped.
                    if (f.FadeOutDurSec > 0.001)
                        sb.Append(",fade=t=out:st=").Append(F(Math.Max(0, effectiveDur - f.FadeOutFromEndSec))).Append(":d=").Append(F(f.FadeOutDurSec)).Append(":alpha=1");
                    sb.Append('[').Append(videoFmt).Append("];");

                    sb.Append('[').Append(recPrep).Append("][").Append(videoFmt).Append(']')
                      .Append("overlay=0:0").Append('[').Append(next).Append("];");
                    v = next;
                    break;
                }
                case AddMusicOp m:
                {
                    ExtraInputs.Add(m.MusicPath);
                    var inIdx = overlayIndex++;
                    // No filter is needed, because the music stream is used directly by its input
                    // specifier.
                    MusicInputLabel = $"{inIdx}:a";
                    UsesAudioFromMain = false;
                    break;
                }
                case MixAudioOp m:
                {
                    var musicInputLabels = new List<string>();
                    foreach (var p in m.AudioPaths)
                    {
                        ExtraInputs.Add(p);
                        musicInputLabels.Add(overlayIndex++ + ":a");
                    }
                    var amixOut = NextPad();
                    foreach (var l in musicInputLabels)
                        sb.Append('[').Append(l).Append(']');
                    // normalize=0 keeps each track at its own level instead of scaling it by the
                    // input count, and duration=longest runs until the longest track ends.
                    sb.Append("amix=inputs=").Append(musicInputLabels.Count)
                      .Append(":duration=longest:dropout_transition=0:normalize=0")
                      .Append('[').Append(amixOut).Append("];");
                    // A later AddMusicOp or MixAudioOp overwrites this label, so only the last
                    // audio op in the plan takes effect.
                    MusicInputLabel = amixOut;
                    FinalAudioIsFilterPad = true;
                    UsesAudioFromMain = false;
                    break;
                }
            }
        }

        var final = NextPad();
        // Every earlier chain ends in ';' and this last one does not, so the string ends valid;
        // the result is converted to yuv420p.
        sb.Append('[').Append(v).Append("]format=yuv420p[").Append(final).Append(']');
        FinalVideoLabel = final;

        FilterComplex = sb.ToString();

        // Music takes precedence over main audio; null means the output carries no audio.
        FinalAudioLabel = MusicInputLabel ?? (UsesAudioFromMain ? "0:a" : null);
    }

    /// <summary>
    /// Fits the frame inside maxW by maxH, keeps the aspect ratio and never enlarges. Example:
    /// 1920×1080 into 1280×1280 gives scale 0.6667 and 1280×720. Odd results are made even by &amp;
    /// ~1, each side is at least 16, and an unknown source size returns the limits unchanged.
    /// </summary>
    private static (int Width, int Height) ComputeResizeDims(int srcW, int srcH, int maxW, int maxH)
    {
        if (srcW <= 0 || srcH <= 0) return (maxW, maxH);
        var scale = Math.Min((double)maxW / srcW, (double)maxH / srcH);
        if (scale >= 1.0) return (srcW, srcH);
        var w = (int)Math.Round(srcW * scale) & ~1;
        var h = (int)Math.Round(srcH * scale) & ~1;
        if (w < 16) w = 16;
        if (h < 16) h = 16;
        return (w, h);
    }

    private void AppendDrawText(StringBuilder sb, OverlayTextOp t, int outW, int outH)
    {
        // Backslashes become forward slashes so Windows font paths don't collide with the filter
        // escaping.
        var fontPath = _env.ResolveFontFile(t.FontFamily, t.Weight);
        var fontPathEsc = fontPath.Replace('\\', '/');
        sb.Append("drawtext=fontfile='").Append(EscapeFilterArg(fontPathEsc)).Append('\'');
        sb.Append(":text='").Append(EscapeFilterArg(t.Text)).Append('\'');
        sb.Append(":fontsize=").Append(F(t.FontSize));
        sb.Append(":fontcolor=").Append(t.Color);
        // Center and Right place the text inside the box X..X+W using the rendered text_w, and the
        // y expression centres the text vertically within H.
        var xExpr = t.Align switch
        {
            TextAlignType.Center => $"{t.X}+({t.W}-text_w)/2",
            TextAlignType.Right => $"{t.X}+{t.W}-text_w",
            _ => t.X.ToString(Inv)
        };
        sb.Append(":x=").Append(xExpr);
        sb.Append(":y=").Append(t.Y).Append("+(").Append(t.H).Append("-text_h)/2");
    }

    private static void AppendDrawBox(StringBuilder sb, OverlayColorOp c)
    {
        // drawbox takes color@alpha, so the hex value is split into an RGB part and an opacity.
        var (rgb, alpha) = ParseHexColor(c.Hex);
        sb.Append("drawbox=x=").Append(c.X).Append(":y=").Append(c.Y);
        sb.Append(":w=").Append(c.W).Append(":h=").Append(c.H);
        sb.Append(":color=").Append(rgb).Append('@').Append(F(alpha));
        sb.Append(":t=fill");
    }

    /// <summary>
    /// Fill covers W×H and crops the centred overflow; Contain fits inside and pads with fully
    /// transparent, centred pixels; any other mode stretches to W×H.
    /// </summary>
    private static void AppendOverlayImageScale(StringBuilder sb, OverlayImageOp ovi)
    {
        switch (ovi.Mode)
        {
            case MediaDisplayMode.Fill:
                sb.Append("scale=").Append(ovi.W).Append(':').Append(ovi.H).Append(":force_original_aspect_ratio=increase,crop=")
                  .Append(ovi.W).Append(':').Append(ovi.H);
                break;

            case MediaDisplayMode.Contain:
                sb.Append("scale=").Append(ovi.W).Append(':').Append(ovi.H).Append(":force_original_aspect_ratio=decrease,format=rgba,pad=")
                  .Append(ovi.W).Append(':').Append(ovi.H).Append(":(ow-iw)/2:(oh-ih)/2:color=0x00000000");
                break;

            default:
                sb.Append("scale=").Append(ovi.W).Append(':').Append(ovi.H);
                break;
        }
    }

    /// <summary>
    /// Each step appends a filter followed by a comma, so another filter must follow; an unknown or
    /// empty filter name appends nothing.
    /// </summary>
    private static void AppendColorFilter(StringBuilder sb, string filter)
    {
        var steps = ColorFilterCatalog.GetSteps(filter);
        if (steps is null || steps.Count == 0)
            return;

        foreach (var step in steps)
        {
            switch (step.Kind)
            {
                case ColorFilterStepKind.Contrast:
                {
                    // Stretches values about mid-grey, e.g. amount 1.2 maps 200 to 214.5 and 50 to
                    // 34.5.
                    var expr = "'(val-127.5)*" + F(step.Amount) + "+127.5'";
                    sb.Append("lutrgb=r=").Append(expr).Append(":g=").Append(expr).Append(":b=").Append(expr).Append(',');
                    break;
                }
                case ColorFilterStepKind.Invert:
                    sb.Append("negate,");
                    break;
                default:
                {
                    var m = step.Matrix;
                    // The matrix is read as 4 rows of 5 values with the fifth column of each row
                    // skipped; shorter arrays add no filter.
                    if (m is null || m.Length < 20) break;
                    sb.Append("colorchannelmixer=");
                    for (var row = 0; row < 4; row++)
                    {
                        for (var col = 0; col < 4; col++)
                        {
                            if (row != 0 || col != 0) sb.Append(':');
                            // row*5+col picks the 16 channel weights, e.g. row 1, col 2 reads
                            // m[7].
                            sb.Append(F(m[row * 5 + col]));
                        }
                    }
                    sb.Append(',');
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same three modes and the same filters as image overlays.
    /// </summary>
    private static void AppendOverlayVideoScale(StringBuilder sb, OverlayVideoOp ovv)
    {
        switch (ovv.Mode)
        {
            case MediaDisplayMode.Fill:
                sb.Append("scale=").Append(ovv.W).Append(':').Append(ovv.H).Append(":force_original_aspect_ratio=increase,crop=")
                  .Append(ovv.W).Append(':').Append(ovv.H);
                break;

            case MediaDisplayMode.Contain:
                sb.Append("scale=").Append(ovv.W).Append(':').Append(ovv.H).Append(":force_original_aspect_ratio=decrease,format=rgba,pad=")
                  .Append(ovv.W).Append(':').Append(ovv.H).Append(":(ow-iw)/2:(oh-ih)/2:color=0x00000000");
                break;

            default:
                sb.Append("scale=").Append(ovv.W).Append(':').Append(ovv.H);
                break;
        }
    }

    /// <summary>
    /// Eight hex digits are read as AARRGGBB, e.g. #80FF0000 gives 0xFF0000 at alpha 128/255 ≈
    /// 0.501961. Six digits are taken as opaque RGB; null, empty or any other length gives opaque
    /// black.
    /// </summary>
    private static (string Rgb, double Alpha) ParseHexColor(string? hex)
    {
        if (string.IsNullOrEmpty(hex)) return ("0x000000", 1.0);
        var s = hex.TrimStart('#');
        if (s.Length == 8 && uint.TryParse(s, NumberStyles.HexNumber, Inv, out var rgba))
        {
            var a = (byte)((rgba >> 24) & 0xFF);
            var r = (byte)((rgba >> 16) & 0xFF);
            var g = (byte)((rgba >> 8) & 0xFF);
            var b = (byte)(rgba & 0xFF);
            return ($"0x{r:X2}{g:X2}{b:X2}", a / 255.0);
        }
        if (s.Length == 6)
        {
            return ("0x" + s.ToUpperInvariant(), 1.0);
        }
        return ("0x000000", 1.0);
    }

    /// <summary>
    /// Backslashes are doubled first so the backslashes added for colons are not doubled again; a
    /// quote ends the quoted argument, emits an escaped quote and reopens it.
    /// </summary>
    private static string EscapeFilterArg(string s)
    {
        return s
            .Replace("\\", "\\\\")
            .Replace(":", "\\:")
            .Replace("'", "'\\\\\\''");
    }

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator, since a comma would split filters; up
    /// to six decimals are written without trailing zeros, e.g. 2.0 becomes "2".
    /// </summary>
    private static string F(double v) => v.ToString("0.######", Inv);
}
