using System.Collections.Concurrent;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Interfaces.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Models.Pipeline;
using System.IO;


namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Services.Pipeline;

/// <summary>
/// Keeps render plans behind virtual paths: each edit appends an op to the plan of its input path
/// instead of writing a file; Materialize and Optimize run the plan through the executor.
/// </summary>
public sealed class RenderPlanRegistry : IRenderPlanRegistry
{
    private const string VfsPrefix = "vfs://";

    private readonly IFfprobeService _probe;
    private readonly IRenderPlanExecutor _executor;
    /// <summary>
    /// Keys ignore letter case. An entry stays until a successful Materialize or Optimize, or a
    /// call to Drop.
    /// </summary>
    private readonly ConcurrentDictionary<string, RenderPlan> _plans = new(StringComparer.OrdinalIgnoreCase);

    public RenderPlanRegistry(IFfprobeService probe, IRenderPlanExecutor executor)
    {
        _probe = probe; _executor = executor;
    }

    public bool IsVirtual(string? path) => !string.IsNullOrEmpty(path)
        && path.StartsWith(VfsPrefix, StringComparison.Ordinal)
        && _plans.ContainsKey(path);

    public bool TryGet(string virtualPath, out RenderPlan plan)
    {
        if (string.IsNullOrEmpty(virtualPath)) { plan = null!; return false; }
        // On a miss, TryGetValue leaves plan null; the null-forgiving operator only silences the
        // nullable warning.
        return _plans.TryGetValue(virtualPath, out plan!);
    }

    public bool VirtualOrFsExists(string? path)
    {
        if (string.IsNullOrEmpty(path)) return false;
        if (IsVirtual(path)) return true;
        // Any exception from the file check counts as not existing.
        try { return FileHelper.Exists(path); } catch { return false; }
    }

    public string AppendOp(string inputPath, Op op, string? overrideExt = null, string? debugLabel = null)
    {
        if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));

        if (_plans.TryGetValue(inputPath, out var existing))
        {
            existing.Ops.Add(op);
            return inputPath;
        }

        var resolved = FileHelper.ResolvePath(inputPath);
        // The source is resolved and checked before probing, so a missing file throws here and no
        // plan is registered.
        if (!FileHelper.Exists(resolved)) throw new FileNotFoundException($"Plan source not found: {inputPath}");
        var info = _probe.Probe(resolved);

        var plan = new RenderPlan
        {
            Source = SourceSpec.FromFile(resolved),
            SourceInfo = info,
            DebugLabel = debugLabel ?? Path.GetFileName(resolved)
        };
        plan.Ops.Add(op);
        // The extension defaults to .mkv, and the "N" format writes the GUID as 32 hex digits
        // without hyphens.
        var ext = overrideExt ?? ".mkv";
        var virtualPath = $"{VfsPrefix}{Guid.NewGuid():N}{ext}";
        _plans[virtualPath] = plan;
        return virtualPath;
    }

    /// <summary>
    /// Unlike AppendOp, this always registers a new plan, and the plan starts with no ops. Only the
    /// first image is probed for SourceInfo.
    /// </summary>
    public string AppendImageSequenceSource(IReadOnlyList<string> images, int totalSeconds, int loopCount, string? overrideExt = null)
    {
        if (images == null || images.Count == 0) throw new ArgumentException("Image sequence source requires at least one image");
        var plan = new RenderPlan
        {
            Source = SourceSpec.FromImageSequence(images, totalSeconds, loopCount),
            SourceInfo = ProbeFirstImage(images),
            DebugLabel = $"gif[{images.Count}]"
        };
        var ext = overrideExt ?? ".mkv";
        var virtualPath = $"{VfsPrefix}{Guid.NewGuid():N}{ext}";
        _plans[virtualPath] = plan;
        return virtualPath;
    }

    public string AppendImageSequenceSourceAtFrameRate(IReadOnlyList<string> frames, double frameRate, string? overrideExt = null)
    {
        if (frames == null || frames.Count == 0) throw new ArgumentException("Frame sequence requires at least one frame");
        // Zero, negative, NaN and infinite rates are rejected before anything is registered.
        if (frameRate <= 0 || double.IsNaN(frameRate) || double.IsInfinity(frameRate)) throw new ArgumentOutOfRangeException(nameof(frameRate));
        var plan = new RenderPlan
        {
            Source = SourceSpec.FromImageSequenceAtFrameRate(frames, frameRate),
            SourceInfo = ProbeFirstImage(frames),
            DebugLabel = $"frames[{frames.Count}@{frameRate:0.##}]"
        };
        var ext = overrideExt ?? ".mkv";
        var virtualPath = $"{VfsPrefix}{Guid.NewGuid():N}{ext}";
        _plans[virtualPath] = plan;
        return virtualPath;
    }

    public MediaData Materialize(string virtualPath, string realOutputPath)
    {
        if (!_plans.TryGetValue(virtualPath, out var plan))
        {
            // Not a plan: a real file is copied to the output and reported by its own path.
            if (FileHelper.Exists(virtualPath))
            {
                // Copying is skipped when input and output are the same path, ignoring case. A
                // failed copy is swallowed and success is still returned.
                if (!string.Equals(virtualPath, realOutputPath, StringComparison.OrdinalIgnoreCase))
                {
                    try { FileHelper.Copy(virtualPath, realOutputPath, overwrite: true); }
                    catch { }
                }
                return new MediaData { Success = true, FilePath = virtualPath, Type = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video };
            }
            return new MediaData { Success = false, Message = $"Unknown path: {virtualPath}" };
        }

        var result = _executor.Materialize(plan, realOutputPath);
        // A failed plan stays registered, so the caller can retry it or call Drop.
        if (result is { Success: true }) _plans.TryRemove(virtualPath, out _);
        return result;
    }

    public MediaData Optimize(string virtualPath, string realOutputPath, int crf, string preset, bool tryHwEncoder, string codec = "h264", bool mute = false)
    {
        RenderPlan plan;
        if (!_plans.TryGetValue(virtualPath, out plan!))
        {
            // Not a plan: a real file is optimized through a passthrough plan; anything else fails.
            if (!FileHelper.Exists(virtualPath))
                return new MediaData { Success = false, Message = $"Unknown path: {virtualPath}" };
            // This passthrough plan is never stored, so the TryRemove after a successful run finds
            // nothing to remove.
            var realInput = FileHelper.ResolvePath(virtualPath);
            var info = _probe.Probe(realInput);
            plan = new RenderPlan { Source = SourceSpec.FromFile(realInput), SourceInfo = info, DebugLabel = $"passthrough:{Path.GetFileName(realInput)}" };
        }

        var options = new OptimizeOptions(crf, preset, tryHwEncoder, codec, mute);
        var result = _executor.Optimize(plan, realOutputPath, options);
        if (result is { Success: true }) _plans.TryRemove(virtualPath, out _);
        return result;
    }

    public bool TryRemoveAudioOps(string? virtualPath)
    {
        if (string.IsNullOrEmpty(virtualPath)) return false;
        if (!_plans.TryGetValue(virtualPath, out var plan)) return false;
        // Drop the ops that add or mix music into the output.
        var removed = plan.Ops.RemoveAll(o => o is AddMusicOp or MixAudioOp);
        return removed > 0;
    }

    /// <summary>
    /// Does nothing for an unknown path.
    /// </summary>
    public void Drop(string virtualPath) { _plans.TryRemove(virtualPath, out _); }

    public double ProbeDurationSec(string? path)
    {
        if (string.IsNullOrEmpty(path)) return 0;
        // An empty path or any probe exception gives 0.
        try { return _probe.Probe(path).DurationSec; } catch { return 0; }
    }

    private InputMediaInfo ProbeFirstImage(IReadOnlyList<string> images)
    {
        // Only the first entry is probed. The fallback marks the source as an image, with zero
        // size and duration and 30 fps.
        try { return _probe.Probe(images[0]); }
        catch
        {
            // Unreadable image -> fall back to empty info.
            return new InputMediaInfo(Width: 0, Height: 0, DurationSec: 0, RotationDegrees: 0, Fps: 30, AudioCodec: string.Empty, IsImage: true, VideoCodec: string.Empty, HasAudio: true);
        }
    }
}
