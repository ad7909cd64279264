/*
 * Runs a RenderPlan by turning it into a single ffmpeg command. Both public methods follow the
 * same order: build the filter graph with FilterGraphBuilder, create the output directory, get
 * arguments from FfmpegArgsBuilder, and run them through IFfmpegRunner. A failure comes back as a
 * MediaData with Success false instead of an exception. Optimize can pick a hardware encoder from
 * the environment; when ffmpeg's error text points at that encoder, it runs once more with
 * software-encoder arguments. It also passes along an output duration estimated from the plan's
 * ops.
 */
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Helpers.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Interfaces.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Helpers.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Interfaces.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Models.Pipeline;
using GalriVio.UserDataLibrary.Core.Models.Dto;

using System.Diagnostics;
using System.Linq;


namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Services.Pipeline;

/// <summary>
/// Materialize (render) and Optimize (save to gallery) run a RenderPlan as one ffmpeg invocation.
/// </summary>
public sealed class FfmpegRenderPlanExecutor : IRenderPlanExecutor
{
    private readonly IFfmpegRunner _runner;
    private readonly IFfprobeService _probe;
    private readonly IEncoderCapabilities _caps;
    private readonly IFfmpegEnvironment _env;

    public FfmpegRenderPlanExecutor(IFfmpegRunner runner, IFfprobeService probe, IEncoderCapabilities caps, IFfmpegEnvironment env)
    {
        _runner = runner; _probe = probe; _caps = caps; _env = env;
    }

    /// <summary>
    /// Both Conditional attributes make the compiler drop every call to this method, including
    /// evaluation of its interpolated argument, unless DEBUG or DEVICELOG is defined where the call
    /// is compiled.
    /// </summary>
    [Conditional("DEBUG"), Conditional("DEVICELOG")]
    private static void MediaDiag(string message) => Trace.WriteLine($"[MEDIADIAG][VID] {message}");

    public MediaData Materialize(RenderPlan plan, string outputPath)
    {
        var builder = new FilterGraphBuilder(_env);
        // The graph has to be built first because the builder itself is passed to
        // FfmpegArgsBuilder. A plan it cannot express ends here, before ffmpeg is started.
        try { builder.Build(plan); }
        catch (Exception ex) { return new MediaData { Success = false, Message = $"FilterGraphBuilder failed: {ex.Message}" }; }

        var outDir = Path.GetDirectoryName(outputPath);
        // This step is skipped for a bare file name with no directory part. CreateDirectory does
        // nothing when the folder already exists.
        if (!string.IsNullOrEmpty(outDir)) Directory.CreateDirectory(outDir);

        var args = FfmpegArgsBuilder.BuildMaterialize(plan, builder, outputPath, _caps, _env);
        var (ok, stderr, code) = _runner.Run(args, 0);
        MediaDiag($"materialize | out={outputPath} | {(ok ? "OK" : $"HATA exit={code}: {stderr}")}");
        if (!ok)
        {
            // The trace gets the first 1500 characters of the filter graph, while the returned
            // message carries the last 1500 characters of stderr.
            var muli = builder.FilterComplex.Length > 1500
                ? builder.FilterComplex[..1500] + "..."
                : builder.FilterComplex;
            MediaDiag($"materialize | muli:{muli}");
            return new MediaData { Success = false, Message = $"ffmpeg materialize failed (exit {code}): {Tail(stderr, 1500)}" };
        }
        // Invalidate then Probe are run on the new file, and any exception is ignored, so a
        // probing problem never turns a finished render into a failure.
        try { _probe.Invalidate(outputPath); _probe.Probe(outputPath); } catch (Exception) { }
        return new MediaData { Success = true, FilePath = outputPath, Type = MediaType.Video };
    }

    public MediaData Optimize(RenderPlan plan, string outputPath, OptimizeOptions options)
    {
        var builder = new FilterGraphBuilder(_env);
        try { builder.Build(plan); }
        catch (Exception ex) { return new MediaData { Success = false, Message = $"FilterGraphBuilder failed: {ex.Message}" }; }

        var outDir = Path.GetDirectoryName(outputPath);
        if (!string.IsNullOrEmpty(outDir)) Directory.CreateDirectory(outDir);

        // Only "hevc", in any letter case, selects HEVC. Every other codec string is treated as
        // H.264 when choosing the hardware encoder and the fallback name.
        var useHevc = string.Equals(options.Codec, "hevc", StringComparison.OrdinalIgnoreCase);
        // An empty encoder name, used when hardware is not requested or the environment offers
        // none, makes hasHw false.
        var hwEncoder = options.TryHwEncoder ? _env.GetPreferredHardwareEncoder(useHevc) : string.Empty;
        var hasHw = !string.IsNullOrEmpty(hwEncoder);
        // The estimate comes from the plan alone, without running ffmpeg, and is passed to the
        // argument builder as outputDurSec.
        var totalDur = ComputeOutputDurationSec(plan);
        var args = FfmpegArgsBuilder.BuildOptimize(plan, builder, outputPath, options.Crf, options.Preset,
            options.TryHwEncoder, _caps, _env, hasHw, hwEncoderName: hwEncoder, outputDurSec: totalDur,
            codec: options.Codec, mute: options.Mute);
        MediaDiag($"optimize | hw={(hasHw ? hwEncoder : "none")} outDur={totalDur:0.###}s");
        if (!hasHw) MediaDiag("optimize | no HW encoder (FFmpeg-LGPL: rampa/yamasa/windows dahili dagitim yetersiz) -> filter_complex 2+ io=1");
        var (ok, stderr, code) = _runner.Run(args, 0);
        MediaDiag($"optimize | out={outputPath} | {(ok ? "OK" : $"HATA exit={code}: {Tail(stderr, 800)}")}");

        // A retry is only possible after a hardware attempt. A failure whose stderr matches none
        // of these encoder-related patterns keeps the first run's result.
        if (!ok && hasHw)
        {
            // Retry on the CPU only when the hardware encoder itself failed (session/device errors).
            if (stderr.Contains("OpenEncodeSessionEx", StringComparison.Ordinal)
                || stderr.Contains("No NVENC capable devices", StringComparison.Ordinal)
                || (stderr.Contains("nvenc", StringComparison.OrdinalIgnoreCase) && code != 0)
                || (stderr.Contains("mediacodec", StringComparison.OrdinalIgnoreCase) && code != 0))
            {
                var swCodec = useHevc ? "libx265" : "libx264";
                // Uses the same plan and builder, with the hardware flags off and no encoder name.
                // The results then overwrite ok, stderr and code, so a failure message describes
                // the fallback run.
                var fallbackArgs = FfmpegArgsBuilder.BuildOptimize(plan, builder, outputPath, options.Crf, options.Preset,
                    false, _caps, _env, false, hwEncoderName: string.Empty, outputDurSec: totalDur,
                    codec: options.Codec, mute: options.Mute);
                MediaDiag($"optimize | {(useHevc ? "HEVC" : "H.264")} FALLBACK-> {swCodec} (CPU x86)");
                (ok, stderr, code) = _runner.Run(fallbackArgs, 0);
                MediaDiag($"optimize | YAEDEK out={outputPath} | {(ok ? "OK" : $"HATA exit={code}: {Tail(stderr, 800)}")}");
            }
        }
        if (!ok)
        {
            var muli = builder.FilterComplex.Length > 800
                ? builder.FilterComplex[..800] + "..."
                : builder.FilterComplex;
            MediaDiag($"optimize | muli:{muli}");
            return new MediaData { Success = false, Message = $"ffmpeg optimize failed (exit {code}): {Tail(stderr, 1500)}" };
        }
        MediaDiag($"optimize | durum=tamam out={outputPath}");
        return new MediaData { Success = true, FilePath = outputPath, Type = MediaType.Video };
    }

    /// <summary>
    /// Estimated output duration without running ffmpeg: boomerang and loop-to-duration are fixed;
    /// otherwise the source duration (or the overlay's when the source has none), adjusted for rewind and speed segments.
    /// </summary>
    private double ComputeOutputDurationSec(RenderPlan plan)
    {
        // Fixed lengths win first: any BoomerangOp gives 4.5 s, ahead of a LoopToDurationOp, whose
        // first TargetSec is used as given.
        if (plan.Ops.Any(o => o is BoomerangOp)) return 4.5;
        var loopToDuration = plan.Ops.OfType<LoopToDurationOp>().FirstOrDefault();
        if (loopToDuration != null) return loopToDuration.TargetSec;

        // An image source or a missing SourceInfo starts from 0, which sends the code to the
        // overlay check below.
        var srcDur = plan.SourceInfo is { IsImage: false } ? plan.SourceInfo.DurationSec : 0d;
        var trim = plan.Ops.OfType<TrimToDurationOp>().FirstOrDefault();
        // Only the first TrimToDurationOp counts. For example, a 12 s source with MaxDurationSec
        // 10 becomes 10, while 10.0005 s stays, because of the 0.001 tolerance.
        if (trim != null && srcDur > trim.MaxDurationSec + 0.001) srcDur = trim.MaxDurationSec;

        if (srcDur <= 0)
        {
            var ov = plan.Ops.OfType<OverlayVideoOp>().FirstOrDefault();
            if (ov is { OverlayPath.Length: > 0 })
            {
                // No source duration: the overlay's probed duration is used; 0 if the probe fails.
                try { srcDur = _probe.Probe(ov.OverlayPath).DurationSec; } catch { srcDur = 0d; }
            }
        }

        var rewinds = plan.Ops.OfType<RewindSegmentOp>().ToList();
        var speeds = plan.Ops.OfType<SegmentSpeedOp>().ToList();

        // The length is adjusted only when there is exactly one rewind. For example, with srcDur
        // 10, RewindToSec 3 and ForwardUntilSec 5, a is 3 and b is clamp(5, 3.04, 10) = 5, so the
        // result is 10 + 2·2 = 14 s.
        if (rewinds.Count == 1 && srcDur > 0)
        {
            var r = rewinds[0];
            var a = Math.Clamp(r.RewindToSec, 0, srcDur);
            // b is kept at least 0.04 s after a, but never beyond srcDur.
            var b = Math.Clamp(r.ForwardUntilSec, Math.Min(a + 0.04, srcDur), srcDur);
            srcDur = srcDur + 2 * (b - a);
        }

        if (speeds.Count > 0 && srcDur > 0)
        {
            var slices = speeds.Select(s => new SegmentNormalizer.Slice(s.StartSec, s.EndSec, SegmentNormalizer.Effect.Speed, s.Factor)).ToList();
            // Overlapping or partial speed ranges are resolved by SegmentNormalizer against the
            // full length before any time is summed.
            var norm = SegmentNormalizer.Normalize(srcDur, slices);
            var sum = 0d;
            foreach (var s in norm)
            {
                var len = s.End - s.Start;
                if (len <= 0) continue;
                // A Speed slice adds its length divided by its factor, so a 4 s slice at factor 2
                // adds 2 s. Other slices, and factors near zero, add their plain length.
                sum += (s.Effect == SegmentNormalizer.Effect.Speed && Math.Abs(s.Factor) > 1e-6) ? len / s.Factor : len;
            }
            // If every slice has zero length, the earlier duration is kept.
            if (sum > 0) srcDur = sum;
        }

        return srcDur;
    }

    /// <summary>
    /// Keeps the last max characters. For example, a 2000-character stderr with max 1500 loses its
    /// first 500 characters.
    /// </summary>
    private static string Tail(string s, int max)
        => string.IsNullOrEmpty(s) ? "" : (s.Length <= max ? s : s[^max..]);
}
