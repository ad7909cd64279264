/*
 * Builds video edits on top of ffmpeg and ffprobe in two ways. Most editing methods run no
 * encoder: they validate and clamp their arguments, append an op for the input path to the render
 * plan registry, and return the path the registry hands back, so that edits chain by passing one
 * call's FilePath into the next. MaterializeIntermediate or Optimize later turns such a path into
 * a real file. Overlay and cross-fade sources that are themselves virtual are materialized into
 * local storage first. Rotation, flip, crop, orientation baking and chroma keying instead run
 * ffmpeg right away on real files, and the ffprobe helpers and a live MPEG-TS frame reader support
 * them.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services.Pipeline;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using SkiaSharp;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Services
{
    using UserDataLibrary = GalriVio.UserDataLibrary;
    /// <summary>
    /// Serves both the render service and orientation normalizer interfaces from one object, so
    /// both share the same registry and the same ffmpeg and ffprobe wrappers.
    /// </summary>
    public sealed class VideoRenderService : IVideoRenderService, IOrientationNormalizer
    {
        /// <summary>
        /// Holds the plan that the op-appending methods add to; the same registry answers
        /// virtual-path checks and does materializing and optimizing.
        /// </summary>
        private readonly IRenderPlanRegistry _registry;
        /// <summary>
        /// Used only for LocalStoragePath, the folder where temporary materialized overlays and
        /// step names are placed.
        /// </summary>
        private readonly VideoFileRepository _videoFileRepository;
        private readonly ImageProcessorLocalService _imageProcessorService;
        private readonly IFileResourceService _fileResourceService;
        /// <summary>
        /// Built by the constructor rather than injected; runs ffmpeg with an argument list and
        /// returns a success flag and error text.
        /// </summary>
        private readonly FfmpegRunner _ffmpeg;
        /// <summary>
        /// Built by the constructor; gives the executable path for the hand-built probe processes
        /// and a parsed Probe result for duration, size and audio checks.
        /// </summary>
        private readonly FfprobeService _ffprobe;

        /// <summary>
        /// Because of the Conditional attributes, calls to this logger are dropped from any build
        /// that defines neither DEBUG nor DEVICELOG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("DEVICELOG")]
        private static void VplLog(string msg) => System.Diagnostics.Trace.WriteLine(msg);

        /// <summary>
        /// Returns true when ffprobe could not be run or failed, so callers go on to rewrite the
        /// file rather than skip it; returns false only on a clean probe with no rotation value, or
        /// with rotations that are multiples of 360.
        /// </summary>
        private bool HasRotationMetadata(string path)
        {
            // An empty string here means the stream has no rotation side data, while null means
            // the probe itself failed.
            var sideData = ProbeRotationSideData(path);
            if (sideData == null) return true;

            foreach (var line in sideData.Split('\n'))
            {
                // Example: a line of -90 gives -90 % 360 = -90, which is non-zero, so true; a line
                // of 360 or 0 is skipped.
                if (int.TryParse(line.Trim(), out var v) && v % 360 != 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Formats the first rotation value for display: 90 becomes "+90", -90 stays "-90", a
        /// failed probe gives "?", and a probe with no value gives the literal yok.
        /// </summary>
        private string DescribeRotationMetadata(string path)
        {
            var sideData = ProbeRotationSideData(path);
            if (sideData == null) return "?";

            foreach (var line in sideData.Split('\n'))
            {
                if (int.TryParse(line.Trim(), out var v))
                    return v > 0 ? $"+{v}" : v.ToString();
            }

            return "yok";
        }

        /// <summary>
        /// Runs ffprobe on the first video stream and returns only the rotation side-data values,
        /// one per line with no keys or wrappers, or null on any start failure, timeout, non-zero
        /// exit or exception.
        /// </summary>
        private string? ProbeRotationSideData(string path)
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = _ffprobe.ExecutablePath,
                };
                psi.ArgumentList.Add("-v");
                psi.ArgumentList.Add("error");
                psi.ArgumentList.Add("-select_streams");
                psi.ArgumentList.Add("v:0");
                psi.ArgumentList.Add("-show_entries");
                psi.ArgumentList.Add("stream_side_data=rotation");
                psi.ArgumentList.Add("-of");
                psi.ArgumentList.Add("default=noprint_wrappers=1:nokey=1");
                psi.ArgumentList.Add(path);
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;

                var sbOut = new System.Text.StringBuilder();
                // Process.Start can return null instead of a process, and that case is treated
                // like a failed probe.
                using var proc = System.Diagnostics.Process.Start(psi);
                if (proc == null) return null;
                // Output is collected through events on pool threads; the StringBuilder is read
                // only after the process has exited and the output has been drained.
                proc.OutputDataReceived += (_, e) => { if (e.Data != null) sbOut.AppendLine(e.Data); };
                // Stderr is redirected and drained with an empty handler so a full error pipe
                // cannot block ffprobe.
                proc.ErrorDataReceived += (_, __) => { };
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                // Gives ffprobe five seconds; on timeout the whole process tree is killed and null
                // is returned.
                if (!proc.WaitForExit(5000))
                {
                    try { proc.Kill(entireProcessTree: true); } catch { }
                    return null;
                }
                // The parameterless WaitForExit also waits for the redirected async output to
                // finish, so the last lines have reached sbOut before it is read.
                proc.WaitForExit();
                if (proc.ExitCode != 0) return null;
                return sbOut.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Every injected dependency is required and throws ArgumentNullException when missing.
        /// </summary>
        public VideoRenderService(
            IRenderPlanRegistry registry,
            VideoFileRepository videoFileRepository,
            ImageProcessorLocalService imageProcessorLocalService,
            IFileResourceService fileResourceService)
        {
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
            _videoFileRepository = videoFileRepository ?? throw new ArgumentNullException(nameof(videoFileRepository));
            _imageProcessorService = imageProcessorLocalService ?? throw new ArgumentNullException(nameof(imageProcessorLocalService));
            _fileResourceService = fileResourceService ?? throw new ArgumentNullException(nameof(fileResourceService));
            _ffmpeg = new FfmpegRunner();
            _ffprobe = new FfprobeService();
        }

        /// <summary>
        /// A virtual path names a registry plan rather than a file on disk, and ffprobe cannot open
        /// it.
        /// </summary>
        public bool IsVirtualPath(string path) => _registry.IsVirtual(path);

        /// <summary>
        /// Answers for both kinds of path, registry plans and real files.
        /// </summary>
        public bool PathExists(string path) => _registry.VirtualOrFsExists(path);

        /// <summary>
        /// Asks the registry to strip audio ops from the plan behind the path; the bool reports
        /// whether it did.
        /// </summary>
        public bool TryDropAudioOps(string path) => _registry.TryRemoveAudioOps(path);

        /// <summary>
        /// Empty input means no audio. Virtual paths and probe exceptions both count as having
        /// audio, so callers keep audio handling rather than drop it.
        /// </summary>
        public bool HasAudioTrack(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            if (_registry.IsVirtual(path)) return true;
            try { return _ffprobe.Probe(path).HasAudio; }
            catch (Exception) { return true; }
        }

        /// <summary>
        /// Returns the input unchanged when a real file already fits inside maxWidth by maxHeight;
        /// otherwise it appends a ResizeOp and returns the new path.
        /// </summary>
        public MediaData ResizeIfNeeded(string inputPath, string outputPath, int maxWidth, int maxHeight)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            // The parameter name is passed as the message text here, so the exception message
            // reads as a sentence.
            if (maxWidth <= 0 || maxHeight <= 0) throw new ArgumentOutOfRangeException("maxWidth/maxHeight must be > 0");

            // Virtual inputs cannot be probed, so they always get the resize op.
            if (!IsVirtualPath(inputPath))
            {
                try
                {
                    var probe = _ffprobe.Probe(inputPath);
                    // Display dimensions are used, which for a rotated clip may differ from the
                    // coded frame size; a 1080x1920 display fits a 1080x1920 limit and is returned
                    // as is.
                    var (w, h) = probe.DisplayDims;
                    
                    // If video is smaller than or equal to template, skip resize completely!
                    if (w > 0 && h > 0 && w <= maxWidth && h <= maxHeight)
                    {
                        return new MediaData
                        {
                            Success = true,
                            FilePath = inputPath,
                            Message = "no resize needed",
                            Type = UserDataLibrary.Core.Models.Dto.MediaType.Video,
                        };
                    }
                }
                catch { }
            }

            // The registry's returned path becomes FilePath; the outputPath argument plays no part
            // in it.
            var vp = _registry.AppendOp(inputPath, new ResizeOp(maxWidth, maxHeight), ".mkv", "Resize");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Skips trimming for a real file whose probed duration already fits, and otherwise appends
        /// a TrimToDurationOp.
        /// </summary>
        public MediaData TrimToMaxDuration(string inputPath, string outputPath, double maxDurationSec)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (maxDurationSec <= 0) throw new ArgumentOutOfRangeException(nameof(maxDurationSec));

            if (!IsVirtualPath(inputPath))
            {
                try
                {
                    var probe = _ffprobe.Probe(inputPath);
                    // The 0.05 s slack avoids trimming rounding noise: with a 15 s limit a 15.04 s
                    // clip is kept, while a 15.06 s clip gets the op. A duration of zero or less
                    // means unknown and also gets the op.
                    if (probe.DurationSec > 0 && probe.DurationSec <= maxDurationSec + 0.05)
                    {
                        return new MediaData
                        {
                            Success = true,
                            FilePath = inputPath,
                            Message = "no trim needed",
                            Type = UserDataLibrary.Core.Models.Dto.MediaType.Video,
                        };
                    }
                }
                catch { }
            }

            var vp = _registry.AppendOp(inputPath, new TrimToDurationOp(maxDurationSec), ".mkv", "TrimToDuration");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Only real files are accepted; a virtual input returns Success false with a message and
        /// no FilePath.
        /// </summary>
        public MediaData LoopToDuration(string inputPath, string outputPath, double targetDurationSec)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (targetDurationSec <= 0) throw new ArgumentOutOfRangeException(nameof(targetDurationSec));

            // FFmpeg stream_loop is a source-level directive
            if (IsVirtualPath(inputPath))
            {
                return new MediaData
                {
                    Success = false,
                    Message = "LoopToDuration gerçek dosya ister (vfs:// verildi)",
                };
            }

            var vp = _registry.AppendOp(inputPath, new LoopToDurationOp(targetDurationSec), ".mkv", "LoopToDuration");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Appends a BoomerangOp with no parameters; only a non-empty path is checked.
        /// </summary>
        public MediaData BoomerangFromVideo(string mainPath, string outputPath)
        {
            if (string.IsNullOrEmpty(mainPath)) throw new ArgumentNullException(nameof(mainPath));
            var vp = _registry.AppendOp(mainPath, new BoomerangOp(), ".mkv", "Boomerang");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Starts a new plan from still frames at the given rate instead of extending an existing
        /// one; an empty or null list throws.
        /// </summary>
        public MediaData ImageSequenceToVideoAtFrameRate(IReadOnlyList<string> framePaths, string outputPath, double framesPerSecond = 30.0)
        {
            if (framePaths == null || framePaths.Count == 0) throw new ArgumentException("framePaths must not be empty");
            var vp = _registry.AppendImageSequenceSourceAtFrameRate(framePaths, framesPerSecond, ".mkv");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Like the frame-rate variant but sized by totalSeconds and loopRepeatCount, which are
        /// passed through to the registry unvalidated.
        /// </summary>
        public MediaData ImageSequenceToVideo(List<string> imagePaths, string outputPath, int totalSeconds = 5, int loopRepeatCount = 3)
        {
            if (imagePaths == null || imagePaths.Count == 0) throw new ArgumentException("imagePaths must not be empty");
            var vp = _registry.AppendImageSequenceSource(imagePaths, totalSeconds, loopRepeatCount, ".mkv");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Sanitizes the range rather than throwing, so every call appends a SegmentSpeedOp with a
        /// non-empty segment lying inside the stated length.
        /// </summary>
        public MediaData ChangeSegmentSpeed(
            string inputPath,
            string outputPath,
            double startSeconds,
            double endSeconds,
            double videoLengthSeconds,
            double speedFactor)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));

            // Zero, negative, NaN and infinite factors all become 1.0, a normal-speed segment.
            if (speedFactor <= 0 || double.IsNaN(speedFactor) || double.IsInfinity(speedFactor)) speedFactor = 1.0;
            if (startSeconds < 0) startSeconds = 0;
            // Example: start 5 and end 3 give end 5.04; with a stated length of 4 the length then
            // becomes 5.08. The 0.04 s minimum matches one frame at 25 fps.
            if (endSeconds <= startSeconds) endSeconds = startSeconds + 0.04;
            if (videoLengthSeconds <= endSeconds) videoLengthSeconds = endSeconds + 0.04;

            var vp = _registry.AppendOp(inputPath, new SegmentSpeedOp(startSeconds, endSeconds, videoLengthSeconds, speedFactor), ".mkv", "SegmentSpeed");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Applies the segments one after another, each on the result of the previous one, and
        /// tracks the running length because every speed change alters the timeline the next
        /// segment is measured on.
        /// </summary>
        public MediaData ChangeSegmentSpeeds(
            string inputPath,
            string outputPath,
            IReadOnlyList<SpeedSegment> speedSegments,
            double videoLengthSeconds)
        {
            // No segments means the input comes back as a success without any op.
            if (speedSegments == null || speedSegments.Count == 0)
                return new MediaData { Success = true, FilePath = inputPath, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };

            var current = inputPath;
            double originalSec = videoLengthSeconds;

            foreach (var seg in speedSegments)
            {
                // A fresh GUID name in local storage is made for each step and used only when the
                // step returns no path.
                string stepOut = Path.Combine(
                    _videoFileRepository.LocalStoragePath,
                    Guid.NewGuid().ToString() + ".mp4");
                // Segment times are used as given and are not shifted by earlier speed changes;
                // only the length passed on is updated.
                var result = ChangeSegmentSpeed(current, stepOut, seg.StartSec, seg.EndSec, originalSec, seg.SpeedFactor);
                // ChangeSegmentSpeed currently always succeeds, but a failed step would stop the
                // chain and its result would be returned.
                if (!result.Success)
                    return result;

                current = !string.IsNullOrEmpty(result.FilePath) ? result.FilePath : stepOut;
                var originalSegmentLen = Math.Max(0.0, seg.EndSec - seg.StartSec);
                // Example: length 10, segment 2 to 4 at 2x: the segment length is 2, so 10 - 2 +
                // 2/2 = 9 s is passed to the next step.
                originalSec = originalSec - originalSegmentLen + (originalSegmentLen / seg.SpeedFactor);
                // Keeps the length passed on at no less than 0.25 s, so the next step's clamps
                // always have a positive length.
                originalSec = Math.Max(originalSec, 0.25);
            }

            return new MediaData { Success = true, FilePath = current, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Clamps like ChangeSegmentSpeed: rewindTo at least 0, forwardUntil after it, and the
        /// length beyond forwardUntil, then appends one RewindSegmentOp.
        /// </summary>
        public MediaData RewindSegmentVideo(
            string inputPath,
            string outputPath,
            double forwardUntilSeconds,
            double rewindToSeconds,
            double videoLengthSeconds)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (rewindToSeconds < 0) rewindToSeconds = 0;
            // Example: forwardUntil 3 and rewindTo 4 become forwardUntil 4.04.
            if (forwardUntilSeconds <= rewindToSeconds) forwardUntilSeconds = rewindToSeconds + 0.04;
            if (videoLengthSeconds <= forwardUntilSeconds) videoLengthSeconds = forwardUntilSeconds + 0.04;

            var vp = _registry.AppendOp(inputPath, new RewindSegmentOp(forwardUntilSeconds, rewindToSeconds, videoLengthSeconds), ".mkv", "RewindSegment");

            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Appends an OverlayTextOp to draw text into the given box; the box must have positive
        /// size, while its position is passed through unchecked.
        /// </summary>
        public MediaData OverlayText(
            string inputPath,
            string outputPath,
            string text,
            int destX,
            int destY,
            int destWidth,
            int destHeight,
            string fontFamily,
            double fontSize,
            FontWeightType selectedFontWeightType,
            string textForegroundColor,
            TextAlignType selectedTextAlignType)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (destWidth <= 0 || destHeight <= 0) throw new ArgumentOutOfRangeException("destWidth/destHeight must be > 0");
            // Null text becomes an empty string, and the op is still appended.
            text ??= string.Empty;

            // A null font falls back to Arial and a null colour to #FFFFFF.
            var vp = _registry.AppendOp(
                inputPath,
                new OverlayTextOp(text, destX, destY, destWidth, destHeight, fontFamily ?? "Arial", fontSize, selectedFontWeightType, textForegroundColor ?? "#FFFFFF", selectedTextAlignType),
                ".mkv", "OverlayText");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Appends an OverlayColorOp to fill the given box with a hex colour, black (#000000) when
        /// none is given.
        /// </summary>
        public MediaData OverlayColor(
            string inputPath,
            string outputPath,
            string overlayHex,
            int destX,
            int destY,
            int destWidth,
            int destHeight)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (destWidth <= 0 || destHeight <= 0) throw new ArgumentOutOfRangeException("destWidth/destHeight must be > 0");

            var vp = _registry.AppendOp(
                inputPath,
                new OverlayColorOp(overlayHex ?? "#000000", destX, destY, destWidth, destHeight),
                ".mkv", "OverlayColor");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Appends an OverlayImageOp; the template size defaults to 0 and, like the display mode,
        /// is only passed to the op.
        /// </summary>
        public MediaData OverlayImageOnVideo(
            string inputPath,
            string watermarkImagePath,
            string outputPath,
            int destX,
            int destY,
            int destWidth,
            int destHeight,
            MediaDisplayMode mode,
            int templateWidth = 0,
            int templateHeight = 0)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (string.IsNullOrEmpty(watermarkImagePath)) throw new ArgumentNullException(nameof(watermarkImagePath));
            if (destWidth <= 0 || destHeight <= 0) throw new ArgumentOutOfRangeException("destWidth/destHeight must be > 0");

            var vp = _registry.AppendOp(
                inputPath,
                new OverlayImageOp(watermarkImagePath, destX, destY, destWidth, destHeight, mode, templateWidth, templateHeight),
                ".mkv", "OverlayImage");

            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        // destX/Y/Width/Height: overlay videonun ana video üzerindeki render alanı (soldan, üstten, piksel).
        // chromaKey: true olursa overlay videonun colorkey ile seçilen rengi şeffaf yapılır.
        public MediaData OverlayVideoOnVideo(
            string mainPath,
            string overlayPath,
            string outputPath,
            int destX,
            int destY,
            int destWidth,
            int destHeight,
            MediaDisplayMode mode,
            bool chromaKeyEnabled = false,
            string chromaKeyColor = "#00FF00",
            int chromaKeyThreshold = 70,
            string? colorFilter = null)
        {
            if (string.IsNullOrEmpty(mainPath)) throw new ArgumentNullException(nameof(mainPath));
            if (string.IsNullOrEmpty(overlayPath)) throw new ArgumentNullException(nameof(overlayPath));
            if (destWidth <= 0 || destHeight <= 0) throw new ArgumentOutOfRangeException("destWidth/destHeight must be > 0");

            // A real overlay path is used as given; only virtual overlays are rendered out.
            var overlayActual = overlayPath;
            if (IsVirtualPath(overlayPath))
            {
                // The GUID "N" format gives 32 hex digits without dashes; the .mkv extension sets
                // the container ffmpeg writes.
                var tmpLocal = Path.Combine(_videoFileRepository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mkv");
                var materialized = _registry.Materialize(overlayPath, tmpLocal);
                // A failed render stops the method before any op is added, and the registry's
                // message is passed on.
                if (!materialized.Success)
                    return new MediaData { Success = false, Message = "Could not materialize overlay video: " + materialized.Message };
                // Prefers the path the registry reports and falls back to the requested temp path.
                overlayActual = materialized.FilePath ?? tmpLocal;
            }

            // No ChromaKeySpec is created when keying is off, so the op gets null and keying stays
            // off.
            var chroma = chromaKeyEnabled
                ? new ChromaKeySpec(chromaKeyColor ?? "#00FF00", chromaKeyThreshold)
                : null;

            var vp = _registry.AppendOp(
                mainPath,
                new OverlayVideoOp(overlayActual, destX, destY, destWidth, destHeight, mode, chroma, colorFilter),
                ".mkv", "OverlayVideo");

            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Same flow as OverlayVideoOnVideo, except the overlay comes from an entity's LocalPath;
        /// templateWidth and templateHeight are accepted but not passed to the op.
        /// </summary>
        public MediaData OverlayVideoOnImage(
            string mainPath,
            VideoLocalEntity overlayVideo,
            string outputPath,
            int destX,
            int destY,
            int destWidth,
            int destHeight,
            MediaDisplayMode mode,
            int templateWidth = 0,
            int templateHeight = 0,
            bool chromaKeyEnabled = false,
            string chromaKeyColor = "#00FF00",
            int chromaKeyThreshold = 70,
            string? colorFilter = null)
        {
            if (string.IsNullOrEmpty(mainPath)) throw new ArgumentNullException(nameof(mainPath));
            // Both a null entity and a null LocalPath throw, with the entity's name as the
            // parameter.
            if (overlayVideo?.LocalPath == null) throw new ArgumentNullException(nameof(overlayVideo));
            if (destWidth <= 0 || destHeight <= 0) throw new ArgumentOutOfRangeException("destWidth/destHeight must be > 0");

            var localPath = overlayVideo.LocalPath;
            if (IsVirtualPath(localPath))
            {
                var tmpLocal = Path.Combine(_videoFileRepository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mkv");
                var materialized = _registry.Materialize(localPath, tmpLocal);
                if (!materialized.Success)
                {
                    return new MediaData { Success = false, Message = "Could not materialize overlay video: " + materialized.Message };
                }

                localPath = materialized.FilePath ?? tmpLocal;
            }

            var chroma = chromaKeyEnabled
                ? new ChromaKeySpec(chromaKeyColor ?? "#00FF00", chromaKeyThreshold)
                : null;

            var vp = _registry.AppendOp(
                mainPath,
                new OverlayVideoOp(localPath, destX, destY, destWidth, destHeight, mode, chroma, colorFilter),
                ".mkv", "OverlayVideoOnImage");

            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        /// <summary>
        /// Mixes one or more audio sources into the video; an empty or null list throws.
        /// </summary>
        public MediaData MixAudio(string inputPath, IReadOnlyList<string> audioPaths, string outputPath)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (audioPaths == null || audioPaths.Count == 0) throw new ArgumentException("En az bir ses kaynagi gerekli.", nameof(audioPaths));

            // Tek kaynak varsa AddMusic'e duser (ayri filter grafigi gereksiz)
            if (audioPaths.Count == 1)
                return AddMusic(inputPath, audioPaths[0], outputPath);

            // Two or more sources are kept together in one MixAudioOp.
            var vp = _registry.AppendOp(inputPath, new MixAudioOp(audioPaths), ".mkv", "MixAudio");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }
        /// <summary>
        /// Appends an AddMusicOp for a single music file; the music path is passed through without
        /// checking that it exists.
        /// </summary>
        public MediaData AddMusic(string inputPath, string musicFilePath, string outputPath)
        {
            if (string.IsNullOrEmpty(inputPath)) throw new ArgumentNullException(nameof(inputPath));
            if (string.IsNullOrEmpty(musicFilePath)) throw new ArgumentNullException(nameof(musicFilePath));

            var vp = _registry.AppendOp(inputPath, new AddMusicOp(musicFilePath), ".mkv", "AddMusic");
            return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

    /// <summary>
    /// Materializes the recorded clip when it is virtual, then adds a CrossFadeOp to the plan
    /// behind aiOutputPath, so the fade is rendered with the rest of that chain.
    /// </summary>
    public MediaData CrossFadeInOut(
        string aiOutputPath,
        string recordedInputPath,
        string outputPath,
        double fadeInStartSec,
        double fadeInDurSec,
        double fadeOutFromEndSec,
        double fadeOutDurSec
        )
    {
        if (string.IsNullOrEmpty(aiOutputPath)) throw new ArgumentNullException(nameof(aiOutputPath));
        if (string.IsNullOrEmpty(recordedInputPath)) throw new ArgumentNullException(nameof(recordedInputPath));

        var recordedActual = recordedInputPath;
        if (IsVirtualPath(recordedInputPath))
        {
            var tmpLocal = Path.Combine(_videoFileRepository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mkv");
            var materialized = _registry.Materialize(recordedInputPath, tmpLocal);

            // Materialize: virtual string'i gercek dosyaya re-encode eder.
            if (!materialized.Success)
            {
                // Fails before the op is added, so the plan behind aiOutputPath is left unchanged.
                return new MediaData { Success = false, Message = "Could not materialize recorded input: " + materialized.Message };
            }

            recordedActual = materialized.FilePath ?? tmpLocal;
        }

        // CrossFadeOp, registry zincirine (aiOutputPath) fragmentini ekler
        var vp = _registry.AppendOp(
            aiOutputPath,
            new CrossFadeOp(recordedActual, fadeInStartSec, fadeInDurSec, fadeOutFromEndSec, fadeOutDurSec),
            ".mkv", "CrossFade");

        return new MediaData { Success = true, FilePath = vp, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
    }

        /// <summary>
        /// Renders a virtual plan to outputPath; this and Optimize are the calls that turn the
        /// returned virtual paths into files.
        /// </summary>
        public MediaData MaterializeIntermediate(string virtualPath, string outputPath)
        {
            return _registry.Materialize(virtualPath, outputPath);
        }

        /// <summary>
        /// Hands the plan or file to the registry for the final encode; a null preset or codec
        /// falls back to veryfast and h264.
        /// </summary>
        public MediaData Optimize(
            string inputPath,
            string outputPath,
            int crf = 22,
            string preset = "veryfast",
            bool tryHardwareEncoder = true,
            string codec = "h264",
            bool mute = false)
        {
            return _registry.Optimize(inputPath, outputPath, crf, preset ?? "veryfast", tryHardwareEncoder, codec ?? "h264", mute);
        }

        /// <summary>
        /// Rotates a real file, first by rewriting the rotation flag without re-encoding and
        /// otherwise by re-encoding with transpose; any failure resolves to the unchanged input
        /// path rather than throwing.
        /// </summary>
        public Task<string> ApplyVideoRotationAsync(string inputPath, int rotationDegrees, string outputPath = null, CancellationToken ct = default, bool ignoreExistingOrientation = false)
        {
            // Normalizes any angle to 0 to 359: -90 gives ((-90 % 360) + 360) % 360 = 270, and 450
            // gives 90.
            rotationDegrees = ((rotationDegrees % 360) + 360) % 360;

            // Missing or virtual inputs come back unchanged at once, because ffmpeg needs a real
            // file.
            if (string.IsNullOrEmpty(inputPath) || !System.IO.File.Exists(inputPath))
                return Task.FromResult(inputPath);

            if (string.IsNullOrEmpty(outputPath))
            {
                var dir = System.IO.Path.GetDirectoryName(inputPath) ?? System.IO.Path.GetTempPath();
                var baseName = System.IO.Path.GetFileNameWithoutExtension(inputPath);
                var ext = System.IO.Path.GetExtension(inputPath);
                // Example: /v/clip.mp4 gives /v/clip_rotated.mp4 in the same folder and container.
                outputPath = System.IO.Path.Combine(dir, $"{baseName}_rotated{ext}");
            }
            var outPath = outputPath;

            // Eger kullanici 0 derece secerse ama video eski EXIF rotasyonuna sahipse, ignoreExistingOrientation kontrolune gore -display_rotation:v:0 0 ekle
            if (rotationDegrees == 0)
            {
                // A zero angle only matters when the caller wants stored orientation dropped;
                // otherwise the input is already right.
                return Task.Run(() =>
                {
                    if (!ignoreExistingOrientation) return inputPath; // video zaten dogru (fiziksel) olarak render alinmis, dokunmaya gerek yok

                    bool hasRot = HasRotationMetadata(inputPath);
                    if (!hasRot) return inputPath;

                    // Putting -display_rotation before -i overrides the input's rotation flag with
                    // 0, and stream copy keeps the pixels, so only the flag changes.
                    var argsKeepPixels = new List<string>
                    {
                        "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                        "-display_rotation:v:0", "0",
                        "-i", inputPath,
                        "-c", "copy",
                        outPath,
                    };
                    
                    DescribeRotationMetadata(inputPath);
                    var (ok, err, _) = _ffmpeg.Run(argsKeepPixels);
                    if (!ok)
                    {
                        // Removes any partial output so a failed run leaves no half-written file
                        // behind.
                        try { if (System.IO.File.Exists(outPath)) System.IO.File.Delete(outPath); } catch { }
                        return inputPath;
                    }
                    return outPath;
                }, ct);
            }

            // Döndürme açısına göre ffmpeg transpose parametresi:
            // transpose=1 -> Saat yönünde 90° döndürme
            // transpose=2 -> Saat yönünün tersine 90° döndürme (Saat yönünde 270°)
            // Sağa (90H) döndürme -> transpose=1, Sola (90D) döndürme -> transpose=2

            return Task.Run(() =>
            {
                // Önce metadata-flag üzerinden piksel kopyalamadan dön
                if (TryRotateByMetadata(inputPath, outPath, rotationDegrees, ignoreExistingOrientation, out var metaResult, ct))
                    return metaResult;

                // metadata path başarısız olursa (bkz. TryRotateByMetadata) orijinal piksel transpose'a düş
                var transpose = rotationDegrees switch
                {
                    90 => "transpose=1",
                    180 => "transpose=2,transpose=2",
                    270 => "transpose=2",
                    _ => "null"
                };

                return Task.Run(() =>
                {
                    var args = new List<string>
                    {
                        "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                    };

                    // Clears the source's rotation flag before decoding, so transpose turns the
                    // stored pixels instead of adding to the existing orientation.
                    if (ignoreExistingOrientation)
                    {
                        args.Add("-display_rotation:v:0");
                        args.Add("0");
                    }
                
                    // Re-encodes video as H.264 yuv420p at CRF 22 and copies audio untouched.
                    args.AddRange(new[]
                    {
                        "-i", inputPath,
                        "-vf", transpose,
                        "-c:v", "libx264",
                        "-preset", "veryfast",
                        "-crf", "22",
                        "-pix_fmt", "yuv420p",
                        "-c:a", "copy",
                        outputPath,
                    });

                    DescribeRotationMetadata(inputPath);
                    var (ok, err, _) = _ffmpeg.Run(args);
                    if (!ok)
                    {
                        try { if (System.IO.File.Exists(outputPath)) System.IO.File.Delete(outputPath); } catch { }
                        return inputPath;
                    }
                    return outputPath;
                }, ct);
            }, ct);
        }

        /// <summary>
        /// Returns true only when ffprobe shows a display matrix that is not the identity; empty,
        /// virtual or missing paths, probe failures and timeouts all give false.
        /// </summary>
        public bool HasOrientationMetadata(string localPath)
        {
            if (string.IsNullOrEmpty(localPath) || IsVirtualPath(localPath) || !File.Exists(localPath))
                return false;
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = _ffprobe.ExecutablePath,
                    ArgumentList = { "-v", "error", "-select_streams", "v:0",
                        "-show_entries", "stream_side_data=displaymatrix",
                        "-of", "default=noprint_wrappers=1:nokey=1",
                        localPath },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using var proc = System.Diagnostics.Process.Start(psi);
                if (proc == null) return false;
                // Stderr is read asynchronously while stdout is read to the end, so neither pipe
                // can fill up and stall ffprobe.
                var stderrTask = proc.StandardError.ReadToEndAsync();
                var stdout = proc.StandardOutput.ReadToEnd();
                stderrTask.GetAwaiter().GetResult();
                // Both reads have reached end of stream by here, so the five-second wait mostly
                // covers the exit itself.
                if (!proc.WaitForExit(5000))
                {
                    try { proc.Kill(); } catch { }
                    return false;
                }
                // Each matrix row is printed after a colon, so the values after each colon are
                // collected row by row into one flat list in reading order.
                var matrixValues = new List<long>();
                foreach (var l in stdout.Split('\n'))
                {
                    var ci = l.IndexOf(':');
                    if (ci < 0) continue;
                    foreach (var x in l.Substring(ci + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        if (long.TryParse(x.Trim(), out var v)) matrixValues.Add(v);
                }
                // Indices 0, 1, 3 and 4 are the 2x2 rotation and scale part of the 3x3 matrix, so
                // at least five values are needed.
                if (matrixValues.Count < 5) return false;
                // Values are 16.16 fixed point, so 65536 means 1.0; a 90 degree rotation has a =
                // 0, which fails the identity test and gives true.
                var (a, b, d, e) = (matrixValues[0], matrixValues[1], matrixValues[3], matrixValues[4]);
                // Identity: a=65536 (1.0), b=0, d=0, e=65536 (1.0)
                return !(a == 65536 && b == 0 && d == 0 && e == 65536);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Re-encodes a real file so its display orientation is written into the pixels, which
        /// relies on ffmpeg rotating frames on decode by default; audio becomes AAC 192k.
        /// </summary>
        public MediaData BakeOrientation(string inputPath, string outputPath)
        {
            if (string.IsNullOrEmpty(inputPath) || !System.IO.File.Exists(inputPath))
                return new MediaData { Success = false, Message = "BakeOrientation: input not found" };
            // CRF 18 — yüksek kalite, orijinale yakın boyut
            var args = new List<string>
            {
                "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                "-i", inputPath,
                "-vf", "format=yuv420p",
                "-c:v", "libx264", "-preset", "veryfast", "-crf", "18",
                "-c:a", "aac", "-b:a", "192k",
                "-movflags", "+faststart",
                outputPath,
            };

            var (ok, err, _) = _ffmpeg.Run(args);
            if (!ok)
            {
                try { if (System.IO.File.Exists(outputPath)) System.IO.File.Delete(outputPath); } catch { }
                // Cleans up any partial output and returns ffmpeg's error text in the message.
                return new MediaData { Success = false, Message = "BakeOrientation failed: " + err };
            }
            return new MediaData { Success = true, FilePath = outputPath, Type = UserDataLibrary.Core.Models.Dto.MediaType.Video };
        }

        // Yatay çevirmeyi piksel filtresi kullanmadan, mevcut rotasyonu koruyarak
        // doğrudan metadata olarak yazıyoruz.
        private bool TryFlipByMetadata(string inputPath, string outPath)
        {
            var ext = System.IO.Path.GetExtension(inputPath)?.ToLowerInvariant() ?? "";
            if (ext != ".mp4" && ext != ".mov" && ext != ".m4v") return false;

            var sideData = ProbeRotationSideData(inputPath);
            if (sideData == null) return false;

            // A file with no rotation side data keeps 0, so the rewritten flag then holds only the
            // flip.
            int rotationDeg = 0;
            foreach (var line in sideData.Split('\n'))
                if (int.TryParse(line.Trim(), out var v)) { rotationDeg = v; break; }

            // Rewrites the existing rotation together with a horizontal-flip flag and copies the
            // streams, so no frame is decoded.
            var args = new List<string>
            {
                "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                "-display_rotation:v:0", rotationDeg.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "-display_hflip:v:0",
                "-i", inputPath,
                "-c", "copy",
                outPath,
            };
            var (ok, _, _) = _ffmpeg.Run(args);
            if (!ok)
            {
                try { if (System.IO.File.Exists(outPath)) System.IO.File.Delete(outPath); } catch { }
                return false;
            }
            return true;
        }
        // Rotasyon metadata-flag üzerinden tersine fix (ör. -90 = sağa 90), kareler çözülmeden orijinal piks kopyalanır.
        // Piksel transpose yoluna yalnızca mov/mp4 dışı formatlarda veya bu yol başarısız olunca düşülür.
        private bool TryRotateByMetadata(string inputPath, string outPath, int rotationDegrees, bool ignoreExistingOrientation, out Task<string> result, CancellationToken ct)
        {
            result = Task.FromResult(inputPath);
            var ext = System.IO.Path.GetExtension(inputPath)?.ToLowerInvariant() ?? "";
            
            // Sadece MP4 ve MOV konteynerleri matrix rotasyonunu güvenli destekler
            if (ext != ".mp4" && ext != ".mov" && ext != ".m4v") return false;

            var currentMetaDeg = 0;
            // When existing orientation is ignored the probe is skipped and the current angle is
            // taken as 0.
            if (!ignoreExistingOrientation)
            {
                var sideData = ProbeRotationSideData(inputPath);
                // A failed probe gives up on the metadata route rather than guessing the current
                // angle.
                if (sideData == null) return false;
                foreach (var line in sideData.Split('\n'))
                    if (int.TryParse(line.Trim(), out var v)) { currentMetaDeg = v; break; }
            }
            
            // Yeni hedef mutlak derece
            int newMetaDeg = (((currentMetaDeg - rotationDegrees) % 360) + 360) % 360;
            // -180 ile +180 arasına normalize et
            if (newMetaDeg > 180) newMetaDeg -= 360;

            var args = new List<string>
            {
                "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                "-display_rotation:v:0", newMetaDeg.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "-i", inputPath,
                "-c", "copy",
                outPath,
            };

            DescribeRotationMetadata(inputPath);
            var (ok, _, _) = _ffmpeg.Run(args);
            if (!ok)
            {
                try { if (System.IO.File.Exists(outPath)) System.IO.File.Delete(outPath); } catch { }
                return false;
            }
            result = Task.FromResult(outPath);
            return true;
        }

        /// <summary>
        /// Makes a _hflip copy of a real file beside it, trying the metadata flip first and
        /// re-encoding with hflip only if that fails; failures return the input path.
        /// </summary>
        public Task<string> FlipHorizontalAsync(string inputPath, string outputPath = null, CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(inputPath) || !System.IO.File.Exists(inputPath))
                return Task.FromResult(inputPath);

            if (string.IsNullOrEmpty(outputPath))
            {
                var dir = System.IO.Path.GetDirectoryName(inputPath) ?? System.IO.Path.GetTempPath();
                var baseName = System.IO.Path.GetFileNameWithoutExtension(inputPath);
                var ext = System.IO.Path.GetExtension(inputPath);
                outputPath = System.IO.Path.Combine(dir, $"{baseName}_hflip{ext}");
            }

            return Task.Run(() =>
            {
                // Once metadata-flag yolu: piksel flip icin yeniden encode
                // calistirmaktansa anlik cozulur
                if (TryFlipByMetadata(inputPath, outputPath))
                    return outputPath;

                // Fallback: piksel hflip
                var args = new List<string>
                {
                    "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                    "-i", inputPath,
                    "-vf", "hflip",
                    "-c:v", "libx264",
                    "-preset", "veryfast",
                    "-crf", "22",
                    "-pix_fmt", "yuv420p",
                    "-c:a", "copy",
                    outputPath,
                };
                var (ok, err, _) = _ffmpeg.Run(args);
                // On failure the input path is returned, so callers can tell failure by comparing
                // the two paths.
                if (!ok) return inputPath;
                return outputPath;
            }, ct);
        }

        /// <summary>
        /// Returns the first video stream's width and height as displayed, or null whenever either
        /// ffprobe call fails or the size is not positive.
        /// </summary>
        private (int w, int h)? ProbeDisplaySize(string path)
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = _ffprobe.ExecutablePath,
                };
                psi.ArgumentList.Add("-v");
                psi.ArgumentList.Add("error");
                psi.ArgumentList.Add("-select_streams");
                psi.ArgumentList.Add("v:0");
                psi.ArgumentList.Add("-show_entries");
                psi.ArgumentList.Add("stream=width,height");
                psi.ArgumentList.Add("-of");
                psi.ArgumentList.Add("csv=p=0");
                psi.ArgumentList.Add(path);               
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;

                var sbOut = new System.Text.StringBuilder();
                using var proc = System.Diagnostics.Process.Start(psi);
                if (proc == null) return null;
                proc.OutputDataReceived += (_, e) => { if (e.Data != null) sbOut.AppendLine(e.Data); };
                proc.ErrorDataReceived += (_, __) => { };
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                if (!proc.WaitForExit(5000))
                {
                    try { proc.Kill(entireProcessTree: true); } catch { }
                    return null;
                }
                proc.WaitForExit();

                if (proc.ExitCode != 0) return null;
                // The csv=p=0 format prints one line such as 1920,1080, and only the first line is
                // used.
                var parts = sbOut.ToString().Split('\n')[0].Trim().Split(',');
                if (parts.Length < 2 || !int.TryParse(parts[0], out var w) || !int.TryParse(parts[1], out var h) || w <= 0 || h <= 0)
                    return null;
                // ffprobe reports the coded frame size; with a 90/270 rotation flag the
                // displayed size is swapped, so crop coordinates are in the final orientation.
                var sideData = ProbeRotationSideData(path);
                // A failed rotation probe nulls the whole result, because the orientation of the
                // size would then be unknown.
                if (sideData == null) return null;
                foreach (var line in sideData.Split('\n'))
                {
                    if (int.TryParse(line.Trim(), out var rot))
                    {
                        // Example: a coded 1920x1080 with rotation -90 has |-90| % 180 = 90, so
                        // 1080x1920 is returned; 180 leaves the size as is.
                        if (Math.Abs(rot) % 180 == 90) (w, h) = (h, w);
                        break;
                    }
                }
                return (w, h);
            }
            catch { return null; }
        }

        /// <summary>
        /// Crops a real file with a rectangle that the callback computes from the displayed size,
        /// re-encoding to a _crop copy; every rejection or failure gives back the input path.
        /// </summary>
        public Task<string> ApplyVideoCropAsync(string inputPath, Func<int, int, (int X, int Y, int Width, int Height)> cropForDisplaySize, string outputPath = null, CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(inputPath) || !System.IO.File.Exists(inputPath))
                return Task.FromResult(inputPath);

            if (string.IsNullOrEmpty(outputPath))
            {
                var dir = System.IO.Path.GetDirectoryName(inputPath) ?? System.IO.Path.GetTempPath();
                var baseName = System.IO.Path.GetFileNameWithoutExtension(inputPath);
                var ext = System.IO.Path.GetExtension(inputPath);
                outputPath = System.IO.Path.Combine(dir, $"{baseName}_crop{ext}");
            }
            // Writing onto the input itself is refused, since ffmpeg would overwrite the file it
            // is still reading.
            if (string.Equals(System.IO.Path.GetFullPath(outputPath), System.IO.Path.GetFullPath(inputPath), StringComparison.OrdinalIgnoreCase))
                return Task.FromResult(inputPath);

            return Task.Run(() =>
            {
                var size = ProbeDisplaySize(inputPath);
                if (size == null) return inputPath;
                var (dispW, dispH) = size.Value;

                int cropX, cropY, cropW, cropH;
                try
                {
                    (cropX, cropY, cropW, cropH) = cropForDisplaySize(dispW, dispH);
                }
                catch (Exception)
                {
                    return inputPath;
                }

                // The rectangle must lie inside the frame and every value must be even, which
                // keeps it on the 2x2 chroma grid of yuv420p. Example: 10,20,640,360 passes, while
                // any odd value sets bit 0 of the OR and is rejected.
                if (cropW <= 0 || cropH <= 0 || cropX < 0 || cropY < 0 || cropX + cropW > dispW || cropY + cropH > dispH || ((cropX | cropY | cropW | cropH) & 1) != 0)
                    return inputPath;

                var args = new List<string>
                {
                    "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                    "-i", inputPath,
                    "-vf", $"crop={cropW}:{cropH}:{cropX}:{cropY}",
                    "-c:v", "libx264",
                    "-preset", "veryfast",
                    "-crf", "22",
                    "-pix_fmt", "yuv420p",
                    "-c:a", "copy",
                    outputPath,
                };
                DescribeRotationMetadata(inputPath);
                var (ok, err, _) = _ffmpeg.Run(args);
                if (!ok)
                {
                    try { if (System.IO.File.Exists(outputPath)) System.IO.File.Delete(outputPath); } catch { }
                    return inputPath;
                }
                return outputPath;
            }, ct);
        }

        /// <summary>
        /// Keys out a colour from a real image or video file with ffmpeg's colorkey filter and
        /// writes a _chroma copy beside the input.
        /// </summary>
        public MediaData ApplyChromaKey(string inputPath, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70)
        {
            if (string.IsNullOrEmpty(inputPath) || !File.Exists(inputPath))
                return new MediaData { Success = false, Message = "input not found" };

            var ext = Path.GetExtension(inputPath)?.ToLowerInvariant() ?? "";
            // Only these five extensions count as images; every other extension goes to the video
            // branch.
            var isImage = ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp" || ext == ".webp";

            if (isImage)
            {
                // Image output is always PNG, so the keyed pixels can carry alpha.
                var outPath = Path.Combine(Path.GetDirectoryName(inputPath) ?? "", Path.GetFileNameWithoutExtension(inputPath) + "_chroma.png");
                var key = (chromaKeyColor ?? "#00FF00").TrimStart('#');
                // The 0 to 255 threshold maps to colorkey's 0 to 1 similarity: 70 / 255 =
                // 0.2745098, printed as 0.27451; values above 255 clamp to 1 and negatives to 0.
                // The trailing 0.1 is the blend amount.
                var similarity = Math.Clamp(chromaKeyThreshold / 255.0, 0, 1).ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
                var argsImg = new List<string>
                {
                    "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                    "-i", inputPath,
                    "-vf", $"format=rgba,colorkey=0x{key}:{similarity}:0.1",
                    "-frames:v", "1",
                    outPath,
                };
                var (ok, err, _) = _ffmpeg.Run(argsImg);
                if (!ok) return new MediaData { Success = false, Message = "ffmpeg chromakey failed: " + err };
                // Image results also carry the file's bytes; a read failure is returned as a
                // failure with the exception message.
                try { return new MediaData { Success = true, FilePath = outPath, Data = File.ReadAllBytes(outPath) }; }
                catch (Exception ex) { return new MediaData { Success = false, Message = ex.Message }; }
            }
            else
            {
                // Video output is always an .mp4 beside the input, whatever the input container,
                // with the audio copied. Its frames are rgba PNG so the keyed-out pixels stay
                // transparent.
                var outPath = Path.Combine(Path.GetDirectoryName(inputPath) ?? "", Path.GetFileNameWithoutExtension(inputPath) + "_chroma.mp4");
                var key = (chromaKeyColor ?? "#00FF00").TrimStart('#');
                var similarity = Math.Clamp(chromaKeyThreshold / 255.0, 0, 1).ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
                var argsVid = new List<string>
                {
                    "-y", "-hide_banner", "-loglevel", "error", "-nostdin",
                    "-i", inputPath,
                    "-vf", $"colorkey=0x{key}:{similarity}:0.1,format=rgba",
                    "-c:v", "png",
                    "-c:a", "copy",
                    outPath,
                };
                var (ok, err, _) = _ffmpeg.Run(argsVid);
                if (!ok) return new MediaData { Success = false, Message = "ffmpeg chromakey failed: " + err };
                // Unlike the image branch, no bytes and no media type are set on the video result.
                return new MediaData { Success = true, FilePath = outPath };
            }
        }
        /// <summary>
        /// Decodes a live MPEG-TS stream with ffmpeg into MJPEG at 10 fps on stdout, splits that
        /// byte stream into single JPEG frames and passes each one, with its size, to the callback
        /// until cancellation or end of stream.
        /// </summary>
        public Task ReadStreamFramesAsync(string url, Action<byte[], int, int> onJpegFrame, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = _ffmpeg.FfmpegPath,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                // -vf "fps=10" sürekli 30 fps akışın CPU'da scale+JPEG-encode edilmesini önler.
                foreach (var arg in new[]
                {
                    "-hide_banner", "-loglevel", "error", "-nostdin",
                    "-fflags", "nobuffer", "-flags", "low_delay",
                    "-probesize", "5000000", "-analyzeduration", "5000000",
                    "-f", "mpegts", "-i", url,
                    "-vf", "fps=10,format=yuvj420p", "-q:v", "5", "-an",
                    "-f", "image2pipe", "-vcodec", "mjpeg", "pipe:1",
                })
                    psi.ArgumentList.Add(arg);

                using var proc = System.Diagnostics.Process.Start(psi);
                // A process that failed to start just ends the task with no frames.
                if (proc == null) return;

                try
                {
                    using var reader = new System.IO.BinaryReader(proc.StandardOutput.BaseStream);
                    using var mem = new System.IO.MemoryStream();
                    // Tracks whether bytes are being collected inside a JPEG, between a start
                    // marker and an end marker.
                    bool inJpeg = false;
                    // Cancellation is checked before every byte, and the finally block then kills
                    // ffmpeg.
                    while (!ct.IsCancellationRequested)
                    {
                        int b = reader.BaseStream.ReadByte();
                        if (b < 0) break;
                        // Outside a frame, bytes are thrown away until an FF D8 pair marks a new
                        // frame start.
                        if (!inJpeg)
                        {
                            // SOI: FF D8 — start of JPEG
                            if (b == 0xFF)
                            {
                                int next = reader.BaseStream.ReadByte();
                                if (next < 0) break;
                                if (next == 0xD8)
                                {
                                    inJpeg = true;
                                    // Reuses one buffer, cleared for each frame, and writes the
                                    // marker that was just read as the frame's first two bytes.
                                    mem.Seek(0, System.IO.SeekOrigin.Begin);
                                    mem.SetLength(0);
                                    mem.WriteByte(0xFF);
                                    mem.WriteByte(0xD8);
                                }
                            }
                        }
                        else
                        {
                            mem.WriteByte((byte)b);
                            // EOI: FF D9 — end of JPEG
                            if (b == 0xFF)
                            {
                                // Inside a frame, the byte after each FF is read and stored at
                                // once, so stuffed FF 00 pairs are kept and only FF D9 ends the
                                // frame.
                                int next = reader.BaseStream.ReadByte();
                                if (next < 0) break;
                                mem.WriteByte((byte)next);
                                if (next == 0xD9)
                                {
                                    // ToArray copies the frame, so the callback keeps its bytes
                                    // after the buffer is cleared for the next frame.
                                    var jpegBytes = mem.ToArray();
                                    inJpeg = false;
                                    try
                                    {
                                        using var skData = SkiaSharp.SKData.CreateCopy(jpegBytes);
                                        // The frame is decoded only to learn its size; an
                                        // undecodable frame is still passed on, with width and
                                        // height 0.
                                        using var skImage = SkiaSharp.SKImage.FromEncodedData(skData);
                                        var w = skImage?.Width ?? 0;
                                        var h = skImage?.Height ?? 0;                                      
                                        // Exceptions thrown by the callback are swallowed, so one
                                        // bad frame does not end the stream.
                                        onJpegFrame?.Invoke(jpegBytes, w, h);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                catch { }
                finally { try { if (!proc.HasExited) proc.Kill(entireProcessTree: true); } catch { } }
            }, ct);
        }
        
        /// <summary>
        /// Lists the font families SkiaSharp's default font manager reports, without blanks and
        /// sorted case-insensitively; any failure gives an empty list.
        /// </summary>
        public List<string> GetSupportedFonts()
        {
            try
            {
                var families = SKFontManager.Default.FontFamilies;
                return families.Where(f => !string.IsNullOrWhiteSpace(f)).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch
            {
                return new List<string>();
            }
        }
    }
}
