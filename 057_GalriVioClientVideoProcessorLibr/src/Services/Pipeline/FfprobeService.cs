/*
 * Runs ffprobe on a media file, parses its JSON stream and format report into an InputMediaInfo,
 * and caches the result per path, compared case-insensitively. Invalidate drops a cached entry so
 * that the next Probe for that path runs ffprobe again.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Helpers.Pipeline;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services.Pipeline;

public sealed class FfprobeService : IFfprobeService
{
    private readonly string _ffprobePath;
    private readonly ConcurrentDictionary<string, InputMediaInfo> _cache
        = new(StringComparer.OrdinalIgnoreCase);

    public FfprobeService()
    {
        _ffprobePath = Path.Combine(AppContext.BaseDirectory, "Ffmpeg", "ffprobe.exe");
    }

    public string ExecutablePath => _ffprobePath;

    public InputMediaInfo Probe(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));
        // The cache is checked before the file's existence, so a cached path is answered even if
        // the file has since changed or vanished, until Invalidate is called.
        if (_cache.TryGetValue(path, out var cached))
            return cached;
        if (!File.Exists(path))
            throw new FileNotFoundException("ffprobe input not found: " + path);

        var psi = new ProcessStartInfo
        {
            FileName = _ffprobePath,
            ArgumentList = { "-v", "error", "-print_format", "json",
                             "-show_streams", "-show_format", path },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = Process.Start(psi)
            ?? throw new InvalidOperationException(
                "ffprobe.exe could not start (path=" + _ffprobePath + ")");

        // Stderr is read in the background while stdout is read to the end, so neither pipe can
        // fill up and block ffprobe.
        var stderrTask = process.StandardError.ReadToEndAsync();
        var stdout = process.StandardOutput.ReadToEnd();
        var stderr = stderrTask.GetAwaiter().GetResult();
        process.WaitForExit();

        // A nonzero exit throws with ffprobe's stderr text, and failed probes are not cached.
        if (process.ExitCode != 0)
            throw new InvalidOperationException(
                $"ffprobe failed ({process.ExitCode}): {stderr}");

        var info = FfprobeJsonParser.Parse(stdout);
        // Concurrent probes of one uncached path each run ffprobe, and the last result written
        // wins.
        _cache[path] = info;
        return info;
    }

    public void Invalidate(string path) => _cache.TryRemove(path, out _);
}
