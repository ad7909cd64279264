/*
 * Starts the ffmpeg executable shipped under the app's Ffmpeg folder with a caller-supplied
 * argument list and waits for it, with an optional timeout. Every outcome is folded into the
 * result tuple instead of being thrown.
 */
using System.Diagnostics;
using System.Text;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Interfaces.Pipeline;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services.Pipeline;

/// <summary>
/// Runs the bundled ffmpeg out-of-process and returns a (success, stderr, exit code) result.
/// Stdout is discarded; stderr is captured fully so the caller can surface the ffmpeg error.
/// No retries.
/// </summary>
public sealed class FfmpegRunner : IFfmpegRunner
{
    private readonly string _ffmpegPath;

    public FfmpegRunner()
    {
        _ffmpegPath = Path.Combine(AppContext.BaseDirectory, "Ffmpeg", "ffmpeg.exe");
    }

    public string FfmpegPath => _ffmpegPath;

    public (bool Success, string Output, int ExitCode) Run(IReadOnlyList<string> args, int timeoutMs = 0)
    {
        // A missing executable is reported as a failure with exit code -1 before any process is
        // started.
        if (!File.Exists(_ffmpegPath))
            return (false, $"ffmpeg.exe not found at {_ffmpegPath}", -1);

        var psi = new ProcessStartInfo
        {
            FileName = _ffmpegPath,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        foreach (var a in args)
            psi.ArgumentList.Add(a);

        var stderr = new StringBuilder();
        try
        {
            using var p = Process.Start(psi);
            if (p is null) return (false, "Process.Start returned null", -1);

            p.ErrorDataReceived += (_, e) => { if (e.Data is not null) stderr.AppendLine(e.Data); };
            p.BeginErrorReadLine();
            // Stdout is read asynchronously with no handler only to keep its pipe drained, so
            // ffmpeg cannot stall on a full buffer.
            p.BeginOutputReadLine();

            // A timeout of zero or less waits without limit.
            var ok = timeoutMs > 0 ? p.WaitForExit(timeoutMs) : p.WaitForExitInternal();
            if (!ok)
            {
                // On timeout the whole process tree is killed. A failed kill is ignored, and the
                // result still reports the timeout with -1.
                try { p.Kill(entireProcessTree: true); } catch { }
                return (false, "ffmpeg timeout", -1);
            }

            var code = p.ExitCode;
            // Output holds the captured stderr even when the run succeeds.
            return (code == 0, stderr.ToString(), code);
        }
        catch (Exception ex)
        {
            return (false, $"Exception: {ex.Message}", -1);
        }
    }
}

internal static class ProcessExt
{
    /// <summary>
    /// Gives the untimed wait a bool result, so both branches of the conditional in Run have the
    /// same type.
    /// </summary>
    public static bool WaitForExitInternal(this Process p) { p.WaitForExit(); return true; }
}
