/*
 * Reports which ffmpeg video encoders can be used, based on the ffmpeg.exe in the Ffmpeg folder
 * under the app's base directory. The constructor runs `ffmpeg -encoders` once and sets the
 * software flags from whether each name appears in that listing. For each hardware encoder that is
 * listed, it starts a background task that tries a one-frame encode. The hardware properties read
 * that task's result through HardwareProbe, so the first such read can block while the probes
 * finish. The two MediaCodec properties return false here.
 */
using System.Diagnostics;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;


namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Services.Pipeline;

/// <summary>
/// Encoder availability: <c>-encoders</c> list + runtime probe (ffmpeg.exe beside the app).
/// </summary>
public sealed class EncoderCapabilities : IEncoderCapabilities
{
    /// <summary>
    /// Starts as an already completed all-false result, so HardwareProbe has something to wait on
    /// when ffmpeg.exe is missing or the listing fails. It is replaced by the background probe task
    /// once the listing succeeds. The tuple order is h264_nvenc, hevc_nvenc, h264_qsv, h264_amf.
    /// </summary>
    private readonly Task<(bool Nvenc, bool Hevc, bool Qsv, bool Amf)> _hwProbe;

    public bool HasNvenc => HardwareProbe().Nvenc;
    public bool HasQsv => HardwareProbe().Qsv;
    public bool HasAmf => HardwareProbe().Amf;
    public bool HasLibx264 { get; }
    public bool HasUtvideo { get; }
    public bool HasFfv1 { get; }
    /// <summary>
    /// Reads the second tuple element, which holds the hevc_nvenc probe result.
    /// </summary>
    public bool HasHevcNvenc => HardwareProbe().Hev;
    public bool HasLibx265 { get; }
    public bool HasH264MediaCodec => false;
    public bool HasHevcMediaCodec => false;

    public EncoderCapabilities()
    {
        // Sync phase is only "encoder listed in -encoders": a few ms. The process-starting hardware
        // probe (for gpu active-session) runs in the background.
        _hwProbe = Task.FromResult((false, false, false, false));
        // No ffmpeg.exe here leaves every flag false and keeps the completed all-false probe.
        var ffmpegPath = Path.Combine(AppContext.BaseDirectory, "Ffmpeg", "ffmpeg.exe");
        if (!File.Exists(ffmpegPath))
            return;
        try
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = ffmpegPath,
                ArgumentList = { "-hide_banner", "-encoders" },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            });
            if (process == null) return;
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Each name is matched with a space on both sides, so it only counts as a whole entry
            // of the listing and not as part of a longer encoder name.
            var listedNvenc = output.Contains(" h264_nvenc ", StringComparison.Ordinal);
            var listedQsv = output.Contains(" h264_qsv ", StringComparison.Ordinal);
            var listedAmf = output.Contains(" h264_amf ", StringComparison.Ordinal);
            var listedHevcNvenc = output.Contains(" hevc_nvenc ", StringComparison.Ordinal);
            // Software encoders are judged by the listing alone and are not test-encoded. They
            // stay false if starting or reading the process throws.
            HasLibx264 = output.Contains(" libx264 ", StringComparison.Ordinal);
            HasUtvideo = output.Contains(" utvideo ", StringComparison.Ordinal);
            HasFfv1 = output.Contains(" ffv1 ", StringComparison.Ordinal);
            HasLibx265 = output.Contains(" libx265 ", StringComparison.Ordinal);
            // The probes run one after another on a thread-pool thread. Each can take up to the 10
            // s timeout in TryEncode.
            _hwProbe = Task.Run(() =>
            {
                var nvenc = listedNvenc && TryEncode(ffmpegPath, "h264_nvenc");
                // hevc_nvenc is only tried when h264_nvenc already worked, so a failed NVENC H.264
                // probe also reports HEVC as unavailable.
                var hevc = listedHevcNvenc && nvenc && TryEncode(ffmpegPath, "hevc_nvenc");
                var qsv = listedQsv && TryEncode(ffmpegPath, "h264_qsv");
                var amf = listedAmf && TryEncode(ffmpegPath, "h264_amf");
                return (nvenc, hevc, qsv, amf);
            });
        }
        catch
        {
            // ignored
        }
    }

    // Call for the first time: the listing is usually done; the process-probe rarely still blocks up to 20s.
    private (bool Nvenc, bool Hev, bool Qsv, bool Amf) HardwareProbe()
    {
        try
        {
            // The wait is at most 20 s per call. On a timeout or an exception, this call returns
            // all false, while the task keeps running, so a later call can still see the real
            // result. For example, three hardware probes that each hit their 10 s timeout take
            // longer than this wait.
            return _hwProbe.Wait(TimeSpan.FromSeconds(20)) ? _hwProbe.Result : default;
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Returns true only when ffmpeg exits with code 0 after encoding one frame of a 256x256 black
    /// test source with the given encoder to the null muxer. An encoder that is listed but cannot
    /// open a device or session therefore reports false.
    /// </summary>
    private static bool TryEncode(string ffmpegPath, string encoder)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = ffmpegPath,
                ArgumentList =
                {
                    "-hide_banner", "-loglevel", "error",
                    "-f", "lavfi", "-i", "color=c=black:s=256x256:d=0.1",
                    "-frames:v", "1",
                    "-c:v", encoder,
                    "-f", "null", "-"
                },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            });
            if (process == null) return false;
            // ffmpeg initializes the encoder (driver/session negotiation) and exits. If this is not
            // the case (hang), the increased 'hardware fallback' path would block up to the worker
            // timeout; on timeout, assume that the encoder cannot be used.
            var errTask = process.StandardError.ReadToEndAsync();
            // The redirected stdout is drained in the background so the child process cannot stall
            // on a full pipe.
            process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(10_000))
            {
                // The kill is wrapped because the process may exit between the timeout and this
                // call.
                try { process.Kill(entireProcessTree: true); } catch { /* already exited */ }
                Trace.WriteLine($"[ENCPROBE] {encoder} timeout ({sw.ElapsedMilliseconds} ms) -> yok sayildi");
                return false;
            }
            var ok = process.ExitCode == 0;
            // Stderr is awaited only on failure, for at most one more second, and only its first
            // line goes into the trace.
            var err = ok ? "" : (errTask.Wait(1000) ? errTask.Result : "");
            Trace.WriteLine($"[ENCPROBE] {encoder} works={ok} exit={process.ExitCode} {sw.ElapsedMilliseconds} ms {err.Split('\n').FirstOrDefault()?.Trim()}");
            return ok;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[ENCPROBE] {encoder} hata: {ex.GetType().Name} {ex.Message}");
            return false;
        }
    }
}
