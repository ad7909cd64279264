/*
 * Declares the video-processing contract, layered on the media and file processor interfaces. It
 * covers frame reads and extraction, imports from resources, the cloud or downloaded bytes,
 * overlays, speed and rewind edits, audio mixing, encoding and geometry transforms. Most members
 * return MediaData or a nullable output path and are left to implementers. Three members carry
 * default bodies: GenerateVideoInformationFromFile reads a file, deletes it and delegates to
 * GenerateVideoInformation; GifFromPhotos forwards to ImageSequenceToVideo; ApplyVideoCropAsync
 * throws until overridden.
 */
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using SkiaSharp;

namespace GalriVio.Client.VideoProcessorLibrary.Interfaces;

/// <summary>Video işlemleri için servis arayüzü.</summary>
public interface IVideoProcessorService : IMediaProcessorService, IFileProcessorService
{
    /// <summary>
    /// The new modifier hides the same-named Repository inherited from a base interface and exposes
    /// it as the concrete VideoFileRepository, so callers holding this interface need no cast.
    /// </summary>
    new VideoFileRepository Repository { get; }

    /// <summary>
    /// Returns a nullable SKImage, so callers must handle a missing frame; frameIndex is a long to
    /// match VideoLocalEntity.TotalFrames.
    /// </summary>
    SKImage? GetFrameAtIndex(VideoLocalEntity videoEntity, long frameIndex);

    Task<IReadOnlyList<string>> ExtractFramesAsync(string inputPath, int frameCount, string outputDirectory, int maxWidth = 0, int maxHeight = 0, CancellationToken ct = default);

    Task<ImportVideoResult?> ImportFromResources(string filename);

    ImportVideoResult GenerateVideoInformation(byte[] data, VideoLocalEntity videoLocalEntity);

    /// <summary>Dosyayı okuyup siler ve <see cref="GenerateVideoInformation"/> ile bilgileri üretir.</summary>
    public ImportVideoResult GenerateVideoInformationFromFile(string downloadedFilePath, VideoLocalEntity videoLocalEntity)
    {
        // The whole file is read into memory first, because the next step removes it from disk and
        // GenerateVideoInformation then works only on the byte array.
        var data = FileHelper.ReadAllBytes(downloadedFilePath);
        try
        {
            // Deletion is best-effort: any exception is swallowed so an undeletable download never
            // blocks the import, which can leave the file behind on disk.
            FileHelper.Delete(downloadedFilePath);
        }
        catch
        {
            // Silinemeyen dosya yok sayılır
        }
        return GenerateVideoInformation(data, videoLocalEntity);
    }

    MediaData OverlayVideoOnImage(string mainPath, VideoLocalEntity overlayVideo, string outputPath,int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, int templateWidth = 0, int templateHeight = 0, bool chromaKeyEnabled = false, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70, string? colorFilter = null);

    MediaData BoomerangFromVideo(string mainPath, string outputPath);

    /// <summary>Görsel dizisinden video üretir.</summary>
    MediaData ImageSequenceToVideo(List<string> imagePaths, string outputPath, int totalSeconds = 5, int loopRepeatCount = 3);

    /// <summary>
    /// Kept only for existing callers; it passes every argument straight through, with newGifPath
    /// becoming the outputPath of ImageSequenceToVideo, so the result is whatever that method
    /// produces.
    /// </summary>
    [Obsolete("Use ImageSequenceToVideo. The method is no longer GIF-specific.")]
    public MediaData GifFromPhotos(List<string> imagePaths, string newGifPath, int totalSeconds = 5, int loopRepeatCount = 3) =>
        ImageSequenceToVideo(imagePaths, newGifPath, totalSeconds, loopRepeatCount);

    /// <summary>Kareleri verilen FPS ile videoya dönüştürür.</summary>
    MediaData ImageSequenceToVideoAtFrameRate(IReadOnlyList<string> framePaths, string outputPath, double framesPerSecond = 30.0);

    /// <summary>
    /// Unlike OverlayVideoOnImage, this takes the overlay as a path rather than a VideoLocalEntity
    /// and has no template width or height.
    /// </summary>
    MediaData OverlayVideoOnVideo(string mainPath, string overlayPath, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, bool chromaKeyEnabled = false, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70, string? colorFilter = null);

    MediaData OverlayImageOnVideo(string inputPath, string watermarkImagePath, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, int templateWidth = 0, int templateHeight = 0);

    MediaData OverlayColor(string inputPath, string outputPath, string overlayHex, int destX, int destY, int destWidth, int destHeight);

    MediaData OverlayText(string inputPath, string outputPath, string text, int destX, int destY, int destWidth, int destHeight, string fontFamily, double fontSize, FontWeightType selectedFontWeightType, string textForegroundColor, TextAlignType selectedTextAlignType);

    MediaData ChangeSegmentSpeed(string inputPath, string outputPath, double startSeconds, double endSeconds, double videoLengthSeconds, double speedFactor);

    MediaData ChangeSegmentSpeeds(string inputPath, string outputPath, IReadOnlyList<Models.SpeedSegment> speedSegments, double videoLengthSeconds);

    MediaData RewindSegmentVideo(string inputPath, string outputPath, double forwardUntilSeconds, double rewindToSeconds, double videoLengthSeconds);

    MediaData ResizeIfNeeded(string inputPath, string outputPath, int maxWidth, int maxHeight);

    MediaData TrimToMaxDuration(string inputPath, string outputPath, double maxDurationSec);

    MediaData LoopToDuration(string inputPath, string outputPath, double targetDurationSec);

    MediaData Optimize(string inputPath, string outputPath, int crf = 22, string preset = "veryfast", bool tryHardwareEncoder = true, string codec = "h264", bool mute = false);

    MediaData MaterializeIntermediate(string virtualPath, string outputPath);

    TransientVideoEntity CreateTransientVideoEntity(string localPath);

    bool IsVirtualPath(string path);

    bool PathExists(string path);

    bool HasAudioTrack(string path);

    bool TryDropAudioOps(string path);

    /// <summary>Birden fazla ses dosyasını videoya karıştırır.</summary>
    MediaData MixAudio(string inputPath, IReadOnlyList<string> audioPaths, string outputPath);

    MediaData AddMusic(string inputPath, string musicFilePath, string outputPath);

    /// <summary>
    /// The timing parameters mirror the fields of CrossFadeOp, whose RecordedInputPath corresponds
    /// to recordedInputPath here.
    /// </summary>
    MediaData CrossFadeInOut(string aiOutputPath, string recordedInputPath, string outputPath,
        double fadeInStartSec, double fadeInDurSec,
        double fadeOutFromEndSec, double fadeOutDurSec);
    /// <summary>
    /// Unlike most operations here it takes no output path; the defaults #00FF00 and 70 match the
    /// chroma key defaults of both video overlay methods.
    /// </summary>
    MediaData ApplyChromaKey(string inputPath, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70);

    Task<ImportVideoResult?> ImportFromCloudByCloudIdAsync(string resImageCloudId, bool highPriority = false);

    Task ReadStreamFramesAsync(string url, Action<byte[], int, int> onJpegFrame, CancellationToken ct);

    /// <summary>
    /// The default body throws NotSupportedException naming the runtime type via GetType().Name, so
    /// only implementers that override it support cropping; the callback maps two ints to a target
    /// width, height and crop offset.
    /// </summary>
    Task<string?> ApplyVideoCropAsync(string inputPath, Func<int, int, (int w, int h, int cropX, int cropY)> cropForDisplaySize, string? outputPath = null, CancellationToken ct = default) => throw new NotSupportedException($"{GetType().Name}: ApplyVideoCropAsync desteklenmiyor");

public Task<string?> ApplyVideoRotationAsync(string inputPath, int rotationDegrees, string? outputPath = null, CancellationToken ct = default, bool ignoreExistingOrientation = false);

    Task<string?> FlipHorizontalAsync(string inputPath, string? outputPath = null, CancellationToken ct = default);
}
