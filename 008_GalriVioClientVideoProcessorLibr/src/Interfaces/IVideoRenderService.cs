/*
 * Each editing step takes input paths plus geometry, timing or styling arguments, writes to an
 * output path and usually returns MediaData. IsVirtualPath, PathExists and MaterializeIntermediate
 * let callers handle paths that name a plan rather than a file. The async members cover rotation,
 * flipping, cropping and reading frames from a stream URL.
 */
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.VideoProcessorLibrary.Interfaces;

public interface IVideoRenderService
{
    // ── Görsel/video üzerine katman ────────────────────────────────────────────
    MediaData OverlayVideoOnImage(string mainPath, VideoLocalEntity overlayVideo, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, int templateWidth = 0, int templateHeight = 0, bool chromaKeyEnabled = false, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70, string? colorFilter = null);
    MediaData BoomerangFromVideo(string mainPath, string outputPath);
    /// <summary>
    /// By default this produces a 5-second video with a loop repeat count of 3. The frame-rate
    /// variant below takes an explicit rate instead, 30 fps by default.
    /// </summary>
    MediaData ImageSequenceToVideo(List<string> imagePaths, string outputPath, int totalSeconds = 5, int loopRepeatCount = 3);
    MediaData ImageSequenceToVideoAtFrameRate(IReadOnlyList<string> framePaths, string outputPath, double framesPerSecond = 30.0);
    /// <summary>
    /// Unlike the image-based overlays, this one takes no template size. Its chroma-key defaults,
    /// #00FF00 with threshold 70, match OverlayVideoOnImage and ApplyChromaKey.
    /// </summary>
    MediaData OverlayVideoOnVideo(string mainPath, string overlayPath, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, bool chromaKeyEnabled = false, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70, string? colorFilter = null);

    MediaData OverlayImageOnVideo(string inputPath, string watermarkImagePath, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, int templateWidth = 0, int templateHeight = 0);

    /// <summary>Video üzerine düz renk dolgu uygular.</summary>
    MediaData OverlayColor(string inputPath, string outputPath, string overlayHex, int destX, int destY, int destWidth, int destHeight);

    MediaData OverlayText(string inputPath, string outputPath, string text, int destX, int destY, int destWidth, int destHeight, string fontFamily, double fontSize, FontWeightType selectedFontWeightType, string textForegroundColor, TextAlignType selectedTextAlignType);
    /// <summary>
    /// This handles a single start-to-end region. The caller supplies the full video length, as it
    /// also does for ChangeSegmentSpeeds and RewindSegmentVideo.
    /// </summary>
    MediaData ChangeSegmentSpeed(string inputPath, string outputPath, double startSeconds, double endSeconds, double videoLengthSeconds, double speedFactor);

    /// <summary>
    /// Birden fazla bölgeye ayrı ayrı hız ve/veya ters oynatma uygular.
    /// </summary>
    MediaData ChangeSegmentSpeeds(string inputPath, string outputPath, IReadOnlyList<SpeedSegment> speedSegments, double videoLengthSeconds);

    MediaData RewindSegmentVideo(string inputPath, string outputPath, double forwardUntilSeconds, double rewindToSeconds, double videoLengthSeconds);
    MediaData ResizeIfNeeded(string inputPath, string outputPath, int maxWidth, int maxHeight);

    /// <summary>
    /// Videonun yalnızca ilk <paramref name="maxDurationSec"/> saniyesini çıkartır.
    /// </summary>
    MediaData TrimToMaxDuration(string inputPath, string outputPath, double maxDurationSec);

    /// <summary>
    /// Videoyu <paramref name="targetDurationSec"/> saniyeye kadar döndürür;
    /// kısaysa tekrar eder.
    /// </summary>
    MediaData LoopToDuration(string inputPath, string outputPath, double targetDurationSec);
    /// <summary>
    /// The parameters follow IRenderPlanRegistry.Optimize. The defaults here are CRF 22, the
    /// veryfast preset, a hardware encoder attempt, h264, and audio kept.
    /// </summary>
    MediaData Optimize(string inputPath, string outputPath, int crf = 22, string preset = "veryfast", bool tryHardwareEncoder = true, string codec = "h264", bool mute = false);
    MediaData MaterializeIntermediate(string virtualPath, string outputPath);

    /// <summary>Yolun sanal (plan) bir yol olup olmadığını döndürür.</summary>
    bool IsVirtualPath(string path);

    /// <summary>Yolun diskte (ya da tanımlı bir plan olarak) var olup olmadığını döndürür.</summary>
    bool PathExists(string path);
    bool HasAudioTrack(string path);
    bool TryDropAudioOps(string path);
    MediaData MixAudio(string inputPath, IReadOnlyList<string> audioPaths, string outputPath);
    MediaData AddMusic(string inputPath, string musicFilePath, string outputPath);
    MediaData CrossFadeInOut(string aiOutputPath, string recordedInputPath, string outputPath, double fadeInStartSec, double fadeInDurSec, double fadeOutFromEndSec, double fadeOutDurSec);
    /// <summary>
    /// Unlike the other edits that return MediaData, this one takes no output path parameter.
    /// </summary>
    MediaData ApplyChromaKey(string inputPath, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70);
    /// <summary>
    /// Each JPEG frame reaches the callback as a byte array and two integers, and the read can be
    /// cancelled through ct.
    /// </summary>
    Task ReadStreamFramesAsync(string url, Action<byte[], int, int> onJpegFrame, CancellationToken ct);
    /// <summary>
    /// These async edits return a string instead of MediaData and accept an optional output path
    /// and a cancellation token.
    /// </summary>
    Task<string> ApplyVideoRotationAsync(string inputPath, int rotationDegrees, string? outputPath = null, CancellationToken ct = default, bool ignoreExistingOrientation = false);
    Task<string> FlipHorizontalAsync(string inputPath, string? outputPath = null, CancellationToken ct = default);
    /// <summary>
    /// The default body throws NotSupportedException naming the implementing type, so an
    /// implementation that does not override it rejects crop requests. The delegate maps two
    /// integers to an X, Y, Width, Height rectangle.
    /// </summary>
    Task<string> ApplyVideoCropAsync(
        string inputPath,
        Func<int, int, (int X, int Y, int Width, int Height)> cropForDisplaySize,
        string? outputPath = null,
        CancellationToken ct = default) =>
        throw new NotSupportedException($"{GetType().Name}: ApplyVideoCropAsync desteklenmiyor");
    List<string> GetSupportedFonts();
}
