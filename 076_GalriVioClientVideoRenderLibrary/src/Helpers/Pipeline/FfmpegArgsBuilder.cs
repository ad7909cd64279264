using System.Globalization;
using System.Text;
using GalriVio.Client.VideoProcessorLibrary.Enums;
using GalriVio.Client.VideoProcessorLibrary.Helpers.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Helpers.Pipeline;

/// <summary>
/// Turns a (RenderPlan, FilterGraphBuilder) pair into the literal
/// <c>ffmpeg</c> argv list, in two flavours:
///
/// <list type="bullet">
///   <item><b>BuildMaterialize</b> — writes the intermediate that becomes
///         the input of the optimize pass. Codec is picked from the
///         environment → utvideo / ffv1 / libx264-qp0. No CRF.</item>
///   <item><b>BuildOptimize</b> — the user-facing encode pass. CRF + preset
///         picked from OptimizeOptions; the HW path (NVENC / MediaCodec)
///         runs in the same single ffmpeg invocation.</item>
/// </list>
/// </summary>
public static class FfmpegArgsBuilder
{
    /// <summary>
    /// Durations are written with a dot decimal separator on every device locale. A comma would not
    /// parse as an ffmpeg number.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Pass-1 input argv. Image sequences → ffconcat concat demuxer
    /// (per-page decodes go through an ffconcat list file pointing at each
    /// path with a short duration; a trailing entry with no duration lets
    /// the last frame hold). Everything else → plain <c>-i source</c>, with
    /// <c>-stream_loop -1</c> inserted ahead of the input when the plan
    /// has a LoopToDurationOp. Static image stills additionally get
    /// <c>-loop 1 -framerate 30</c> so the filter chain has timebase.
    /// </summary>
    private static void AppendInputs(
        List<string> args,
        RenderPlan plan,
        IFfmpegEnvironment env)
    {
        if (plan.Source.IsImageSequence)
        {
            string listPath = WriteImageSequenceConcatListFile(plan.Source, env);
            args.Add("-f");  args.Add("concat");
            // Without -safe 0 the concat demuxer refuses the absolute paths written into the list.
            args.Add("-safe"); args.Add("0");
            args.Add("-i");  args.Add(listPath);
            return;
        }

        if (!string.IsNullOrEmpty(plan.Source.Path))
        {
            if (plan.SourceInfo?.IsImage == true)
            {
                // These are input options, so they must come before the -i they apply to.
                args.Add("-loop");      args.Add("1");
                args.Add("-framerate"); args.Add("30");
            }
            else if (plan.Ops.Any(o => o is LoopToDurationOp))
            {
                // Stream-loop a video source — without this ffmpeg
                // terminates at the natural EOF before the target
                // duration is reached.
                args.Add("-stream_loop"); args.Add("-1");
            }
            // The source is always input #0. ExtraInputs follow it, so their indexes start at 1.
            args.Add("-i");  args.Add(plan.Source.Path);
            return;
        }

        throw new InvalidOperationException(
            "Plan source has no Path and is not an image sequence.");
    }

    /// <summary>
    /// Writes an ffconcat v1.0 manifest for an image-sequence source.
    /// Layout per page: <c>file '/path'</c> + <c>duration D</c>. Duration is
    /// either <c>1/FrameRate</c> when the source has a fixed rate, or
    /// <c>SequenceTotalSeconds / page_count</c> (at least 0.04 s) otherwise.
    /// After all entries we repeat the last file with no duration so its
    /// frame holds before the encoder's own <c>-t</c> / <c>-shortest</c>
    /// caps. Loop count > 1 repeats the whole body N times.
    /// </summary>
    private static string WriteImageSequenceConcatListFile(
        SourceSpec         src,
        IFfmpegEnvironment env)
    {
        IReadOnlyList<string> paths = src.SequenceImagePaths;
        // Fixed 25 fps gives 0.04 s per page. A variable-rate 10 s sequence over 4 pages gives 2.5
        // s. Max(1, …) keeps an empty list from dividing by zero.
        double durPerItem = src.HasFixedFrameRate
            ? 1.0 / src.FrameRate
            : (double)src.SequenceTotalSeconds / Math.Max(1, paths.Count);
        // The floor applies only to variable-rate sequences. For example, 1 s over 100 pages
        // becomes 0.04 s instead of 0.01 s.
        if (!src.HasFixedFrameRate && durPerItem < 0.04) durPerItem = 0.04;

        // A GUID name keeps concurrent renders from sharing one list file. This method never
        // deletes the file.
        string tmp = Path.Combine(env.TempDirectory, $"ak_concat_{Guid.NewGuid():N}.txt");
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("ffconcat version 1.0");
        // A loop count of 0 or less still writes the body once.
        for (int loop = 0; loop < Math.Max(1, src.SequenceLoopCount); loop++)
        {
            foreach (string p in paths)
            {
                // Directory separators become forward slashes. Each ' closes the quote, is escaped, and
                // reopens it, so it's becomes it'\''s.
                string escaped = p.Replace(Path.DirectorySeparatorChar, '/').Replace("'", "'\\''");
                sb.Append("file '").Append(escaped).AppendLine("'");
                sb.Append("duration ").AppendLine(
                    durPerItem.ToString("0.######", Inv));
            }
        }
        // Last entry needs no duration — ffmpeg honours the previous
        // file's duration as the end of stream and the last entry
        // holds, which the encoder's caps then truncate.
        if (paths.Count > 0)
        {
            // Uses the same escaping as the body. An empty path list leaves only the header line.
            string last = paths[paths.Count - 1].Replace(Path.DirectorySeparatorChar, '/').Replace("'", "'\\''");
            sb.Append("file '").Append(last).AppendLine("'");
        }
        File.WriteAllText(tmp, sb.ToString());
        return tmp;
    }

    /// <summary>Pass 1: Materialize. Always intermediate codec, never CRF.
    /// <para>
    /// Files are wrapped in a Matroska container (<c>-f matroska</c>) so a
    /// codec / stream mismatch produces a *hard error* instead of ffmpeg's
    /// silent MP4 fallback. The on-disk file always contains video; audio
    /// is optional and only mapped when the graph left an audio label.
    /// </para></summary>
    public static List<string> BuildMaterialize(
        RenderPlan           plan,
        FilterGraphBuilder   graph,
        string               outputPath,
        IEncoderCapabilities caps,
        IFfmpegEnvironment   env)
    {
        // -nostdin stops ffmpeg reading console input, which could otherwise stall a child
        // process.
        List<string> args = new List<string>
        {
            "-y", "-hide_banner", "-loglevel", "error", "-nostdin"
        };
        // Input order fixes the stream indexes that the filter graph refers to, so inputs must
        // precede the filter_complex.
        AppendInputs(args, plan, env);
        // Music / audio-override input indices land between the source
        // (input #0) and the filter_complex.
        foreach (string extra in graph.ExtraInputs)
        {
            args.Add("-i"); args.Add(extra);
        }
        args.Add("-filter_complex"); args.Add(graph.FilterComplex);
        args.Add("-map"); args.Add($"[{graph.FinalVideoLabel}]");
        if (graph.FinalAudioLabel != null)
        {
            args.Add("-map");
            // The optional `?` on a non-filter audio stream pad lets the
            // mux silently drop a missing source audio stream. Filter pad
            // labels (which only appear when an audio filter actually
            // fired) skip the `?` since they're guaranteed to exist.
            args.Add(graph.FinalAudioIsFilterPad
                ? $"[{graph.FinalAudioLabel}]"
                : graph.FinalAudioLabel + "?");
        }

        // Codec options must come after the maps and before outputPath, because ffmpeg binds them
        // to the next output file.
        AppendIntermediateCodec(args, caps, env);

        if (graph.FinalAudioLabel != null)
        {
            args.Add("-c:a");
            // Filter output cannot be stream-copied, so it is stored as lossless PCM. An untouched
            // source audio stream is copied as is.
            args.Add(graph.FinalAudioIsFilterPad ? "pcm_s16le" : "copy");
        }
        // Image-source renders flow through a `-loop 1` image input that
        // would otherwise stream forever; cap the intermediate at the
        // shortest stream.
        if (plan.SourceInfo?.IsImage == true)
            args.Add("-shortest");
        // The LoopToDurationOp carries the target output duration — cap
        // the pass with -t so the intermediate doesn't run past it.
        LoopToDurationOp? loopOp = plan.Ops.OfType<LoopToDurationOp>().FirstOrDefault();
        if (loopOp != null)
        {
            args.Add("-t");
            // "0.######" keeps up to six decimals and drops trailing zeros, so 12.5 becomes "12.5"
            // and 1/3 becomes "0.333333".
            args.Add(loopOp.TargetSec.ToString("0.######", Inv));
        }
        // Force the matroska muxer instead of letting ffmpeg pick one
        // by extension.
        args.Add("-f"); args.Add("matroska");
        args.Add(outputPath);
        return args;
    }

    /// <summary>Pass 2: Optimize. Single ffmpeg invocation.
    /// <para>
    /// AVC + NVENC: h264_nvenc + CRF → CQ.
    /// AVC + MediaCodec: h264_mediacodec, target bitrate sized to mimic
    /// the requested CRF (MediaCodec doesn't accept CRF).
    /// AVC software: libx264 + CRF.
    /// HEVC mirrors AVC with hevc_nvenc / hevc_mediacodec / libx265,
    /// tagged hvc1.
    /// </para></summary>
    public static List<string> BuildOptimize(
        RenderPlan             plan,
        FilterGraphBuilder     graph,
        string                 outputPath,
        int                    crf,
        string                 preset,
        bool                   tryHwEncoder,
        IEncoderCapabilities   caps,
        IFfmpegEnvironment     env,
        bool                   useHw,
        string                 hwEncoderName,
        double                 outputDurSec = 0,
        string                 codec        = "h264",
        bool                   mute         = false)
    {
        List<string> args = new List<string>
        {
            "-y", "-hide_banner", "-loglevel", "error", "-nostdin"
        };
        AppendInputs(args, plan, env);
        foreach (string extra in graph.ExtraInputs) { args.Add("-i"); args.Add(extra); }
        args.Add("-filter_complex"); args.Add(graph.FilterComplex);
        args.Add("-map"); args.Add($"[{graph.FinalVideoLabel}]");
        // When mute is set, no audio is mapped at all. The -an below covers the codec side.
        if (!mute && graph.FinalAudioLabel != null)
        {
            args.Add("-map");
            // Stream-source audio pad → optional `?` so a track-less input
            // doesn't fail the mux. Filter pad → no `?` (always exists).
            args.Add(graph.FinalAudioIsFilterPad
                ? $"[{graph.FinalAudioLabel}]"
                : graph.FinalAudioLabel + "?");
        }

        bool nvencOk    = caps.HasNvenc;
        bool mediaCodec = caps.HasH264MediaCodec;

        // ── Codec-aware video encoder selection ──────────────────────
        bool isHevc = string.Equals(codec, "hevc", StringComparison.OrdinalIgnoreCase);

        if (isHevc)
        {
            // The hardware path is taken only when useHw is set, the name matches exactly
            // (case-insensitive), and caps report the encoder. Any mismatch falls through to
            // libx265.
            bool hevcNvenc    = useHw
                && string.Equals(hwEncoderName, "hevc_nvenc", StringComparison.OrdinalIgnoreCase)
                && caps.HasHevcNvenc;
            bool hevcMediaCodec = useHw
                && string.Equals(hwEncoderName, "hevc_mediacodec", StringComparison.OrdinalIgnoreCase)
                && caps.HasHevcMediaCodec;

            if (hevcNvenc)
            {
                args.Add("-c:v"); args.Add("hevc_nvenc");
                args.Add("-preset"); args.Add(MapPresetToNvenc(preset));
                args.Add("-rc"); args.Add("vbr");
                // The CRF number is reused as the NVENC VBR quality target, so CRF 23 becomes -cq
                // 23.
                args.Add("-cq"); args.Add(crf.ToString(Inv));
                args.Add("-pix_fmt"); args.Add("yuv420p");
                // The hvc1 tag lets Apple players accept HEVC in MP4.
                args.Add("-tag:v"); args.Add("hvc1");
            }
            else if (hevcMediaCodec)
            {
                // MediaCodec HEVC doesn't accept CRF — translate to target bitrate
                args.Add("-c:v"); args.Add("hevc_mediacodec");
                args.Add("-pix_fmt"); args.Add("yuv420p");
                // For example, CRF 20 maps to 5M and CRF 30 maps to 1500k.
                args.Add("-b:v"); args.Add(MapCrfToBitrate(crf, isHevc: true));
                args.Add("-tag:v"); args.Add("hvc1");
            }
            else
            {
                // Software HEVC: CPU fallback
                args.Add("-c:v"); args.Add("libx265");
                // A null preset falls back to veryfast. Any other value is passed through
                // unchecked.
                args.Add("-preset"); args.Add(preset ?? "veryfast");
                args.Add("-crf"); args.Add(crf.ToString(Inv));
                args.Add("-pix_fmt"); args.Add("yuv420p");
                args.Add("-tag:v"); args.Add("hvc1");
            }
        }
        else
        {
            // AVC (H.264) path
            bool avcNvenc = useHw
                && string.Equals(hwEncoderName, "h264_nvenc", StringComparison.OrdinalIgnoreCase)
                && nvencOk;
            // Same gate as HEVC, except NVENC uses caps.HasNvenc rather than an H.264-specific
            // flag.
            bool avcMediaCodec = useHw
                && string.Equals(hwEncoderName, "h264_mediacodec", StringComparison.OrdinalIgnoreCase)
                && mediaCodec;

            if (avcNvenc)
            {
                args.Add("-c:v"); args.Add("h264_nvenc");
                args.Add("-preset"); args.Add(MapPresetToNvenc(preset));
                args.Add("-rc"); args.Add("vbr");
                args.Add("-cq"); args.Add(crf.ToString(Inv));
                args.Add("-pix_fmt"); args.Add("yuv420p");
                args.Add("-profile:v"); args.Add("high");
            }
            else if (avcMediaCodec)
            {
                args.Add("-c:v"); args.Add("h264_mediacodec");
                args.Add("-pix_fmt"); args.Add("yuv420p");
                // For example, CRF 18 maps to 8M and CRF 24 maps to 2500k.
                args.Add("-b:v"); args.Add(MapCrfToBitrate(crf, isHevc: false));
                args.Add("-profile:v"); args.Add("high");
            }
            else
            {
                args.Add("-c:v"); args.Add("libx264");
                args.Add("-preset"); args.Add(preset ?? "veryfast");
                args.Add("-crf"); args.Add(crf.ToString(Inv));
                args.Add("-pix_fmt"); args.Add("yuv420p");
                args.Add("-profile:v"); args.Add("high");
            }
        }

        // ── Audio codec ───────────────────────────────────────────────
        if (mute)
        {
            args.Add("-an");
        }
        else if (graph.FinalAudioLabel != null)
        {
            // Codec policy:
            //   * Source AAC + no audio filter (no music overlay, no
            //     boomerang / speed / rewind op) → `-c:a copy`. The
            //     source bytes survive verbatim, so the timing is
            //     preserved exactly.
            //   * Source AAC but an audio filter landed → AAC encode,
            //     since the filtered samples can't be copied.
            //   * Anything else → AAC.
            bool hasAudioFilter = graph.MusicInputLabel != null
                || plan.Ops.Any(o => o is BoomerangOp
                                  || o is SegmentSpeedOp
                                  || o is RewindSegmentOp);
            // The comparison is exact and case-sensitive. A null SourceInfo counts as non-AAC and
            // forces an encode.
            bool sourceIsAac = plan.SourceInfo?.AudioCodec == "aac";
            // A filter-pad label forces an encode even when none of the listed ops is present.
            bool canCopy     = sourceIsAac && !hasAudioFilter && !graph.FinalAudioIsFilterPad;

            if (canCopy)
            {
                args.Add("-c:a"); args.Add("copy");
            }
            else
            {
                args.Add("-c:a"); args.Add("aac");
                args.Add("-b:a"); args.Add("192k");
                // Fixed at 48 kHz so copied and re-encoded outputs do not differ in sample rate
                // per source.
                args.Add("-ar"); args.Add("48000");
            }
        }
        // A requested output duration caps the pass, so it produces a
        // clean N-second output regardless of how short the source was.
        if (outputDurSec > 0)
        {
            args.Add("-t");
            args.Add(outputDurSec.ToString("0.######", Inv));
        }
        else if (plan.SourceInfo?.IsImage == true)
        {
            args.Add("-shortest");
        }
        // Moves the MP4 index to the front so playback can begin before the whole file has
        // arrived.
        args.Add("-movflags"); args.Add("+faststart");
        args.Add(outputPath);
        return args;
    }

    private static void AppendIntermediateCodec(
        List<string>         args,
        IEncoderCapabilities caps,
        IFfmpegEnvironment   env)
    {
        switch (env.IntermediateCodec)
        {
            // If utvideo is requested but unavailable, ffv1 is used. If neither is available, the
            // libx264 branch runs. An unavailable Ffv1 also lands there.
            case PipelineIntermediateCodec.Utvideo when caps.HasUtvideo:
                args.Add("-c:v"); args.Add("utvideo");
                args.Add("-pred"); args.Add("median");
                break;
            case PipelineIntermediateCodec.Utvideo when caps.HasFfv1:
            case PipelineIntermediateCodec.Ffv1 when caps.HasFfv1:
                args.Add("-c:v"); args.Add("ffv1");
                args.Add("-level"); args.Add("1");
                break;
            case PipelineIntermediateCodec.H264Lossless:
            default:
                args.Add("-c:v"); args.Add("libx264");
                args.Add("-preset"); args.Add("veryfast");
                // -qp 0 makes libx264 lossless, so this fallback still adds no generation loss.
                args.Add("-qp"); args.Add("0");
                break;
        }
    }

    /// <summary>CRF → target bitrate for encoders that don't accept CRF.
    /// H.264: ≤18 → 8 Mbps, ≤22 → 5 Mbps, ≤28 → 2.5 Mbps, else 1.5 Mbps.
    /// HEVC uses the same buckets without the 8 Mbps step.</summary>
    private static string MapCrfToBitrate(int crf, bool isHevc)
    {
        // For HEVC, CRF 18 and below also get 5M. There is no 8M step.
        if (isHevc) return crf <= 22 ? "5M" : crf <= 28 ? "2500k" : "1500k";
        return crf           <= 18   ? "8M"
             : crf           <= 22   ? "5M"
             : crf           <= 28   ? "2500k"
             : "1500k";
    }

    /// <summary>libx264 preset name <see cref="string"/> → NVENC p-tag.
    /// Nine libx264 presets fan into seven NVENC p-tags; unknown names
    /// map to p4.</summary>
    public static string MapPresetToNvenc(string libx264Preset) =>
        (libx264Preset ?? "veryfast").ToLowerInvariant() switch
        {
            "ultrafast" => "p1",
            "superfast" => "p1",
            "veryfast"  => "p2",
            "faster"    => "p3",
            "fast"      => "p4",
            "medium"    => "p4",
            "slow"      => "p5",
            "slower"    => "p6",
            "veryslow"  => "p7",
            _           => "p4",
        };
}
