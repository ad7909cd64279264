namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Interfaces.Pipeline;

/// <summary>
/// Runs the ffmpeg executable.
/// </summary>
public interface IFfmpegRunner
{
    /// <summary>
    /// Runs ffmpeg with the given arguments (one string per argument — never a
    /// single pre-quoted blob).
    /// </summary>
    /// <param name="timeoutMs">
    /// Max wait for the process to exit.
    /// </param>
    (bool Success, string Output, int ExitCode) Run(IReadOnlyList<string> args, int timeoutMs = 0);
}
