/*
 * Manages the local video library, turning raw bytes, app package resources, local files or cloud
 * ids into stored video records and handing every editing and render operation to the render
 * service. Imports share one path: GenerateVideoInformation hashes the bytes, returns an existing
 * record for a duplicate, writes a uniquely named copy into the repository's storage folder, fills
 * size and stream details from ffprobe, makes a cover picture from frame 0 and inserts the record.
 * Cloud pulls go through a one-slot semaphore so that concurrent requests for the same id see each
 * other's inserts. Frame extraction runs ffmpeg into temporary or caller-given files, and the
 * render methods pass their arguments through unchanged.
 */
using System.Globalization;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Interfaces.Pipeline;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services;

/// <summary>
/// Video işlemleri: kayıtlar VideoFileRepository'de tutulur, video bilgisi ffprobe ile okunur,
/// kare çıkarma ffmpeg ile yapılır; render işlemleri IVideoRenderService'e devredilir.
/// </summary>
public class VideoProcessorService : IVideoProcessorService
{
    /// <summary>
    /// Extensions are lower case with the leading dot; the list is static and shared, so
    /// GetSupportedFormatList hands out a copy rather than the list itself.
    /// </summary>
    private static readonly List<string> SupportedFormats = [".mp4", ".mov", ".avi", ".wmv", ".webm", ".mkv"];

    private readonly ILogger<VideoProcessorService> _logger;
    private readonly VideoFileRepository _videoFileRepository;
    private readonly IVideoRenderService _render;
    private readonly IFfprobeService _ffprobe;
    private readonly IFfmpegRunner _ffmpeg;
    private readonly IFileResourceService _fileResourceService;
    private readonly ImageProcessorLocalService _imageService;
    /// <summary>
    /// One slot only, so ImportFromCloudByCloudIdAsync runs its lookup-then-insert for one caller
    /// at a time; no other method takes it.
    /// </summary>
    private readonly SemaphoreSlim _semaphorePullVideo = new(1, 1);

    public VideoProcessorService(
        ILogger<VideoProcessorService> logger,
        VideoFileRepository videoFileRepository,
        IVideoRenderService render,
        IFfprobeService ffprobe,
        IFfmpegRunner ffmpeg,
        IFileResourceService fileResourceService,
        ImageProcessorLocalService imageService)
    {
        _logger = logger;
        _videoFileRepository = videoFileRepository;
        _render = render;
        _ffprobe = ffprobe;
        _ffmpeg = ffmpeg;
        _fileResourceService = fileResourceService;
        _imageService = imageService;
    }

    /// <summary>
    /// Exposes the same repository instance the service reads and writes, so callers see the
    /// records its imports insert.
    /// </summary>
    public VideoFileRepository Repository => _videoFileRepository;

    // ── Dosya türleri ─────────────────────────────────────────────────────────

    public FileType GetFileType() => FileType.Video;

    public MediaType GetMediaType() => MediaType.Video;

    /// <summary>
    /// ToList makes a new list each call, so a caller that edits the result leaves SupportedFormats
    /// unchanged.
    /// </summary>
    public List<string> GetSupportedFormatList() => SupportedFormats.ToList();

    /// <summary>
    /// A match means some listed extension contains the given text, ignoring case: ".MP4" matches
    /// ".mp4", and a fragment such as "mp" also matches ".mp4". Null, empty or blank input is
    /// rejected before the lookup.
    /// </summary>
    public bool IsSupportedFormat(string extension) =>
        !string.IsNullOrWhiteSpace(extension)
        && SupportedFormats.Exists(x => x.Contains(extension, StringComparison.OrdinalIgnoreCase));

    public FileType? GetFileTypeByExtention(string extension) =>
        IsSupportedFormat(extension) ? FileType.Video : FileType.Unknown;

    public MediaType GetMediaTypeByExtention(string extension) =>
        IsSupportedFormat(extension) ? MediaType.Video : MediaType.Unknown;

    public List<string> GetSupportedFonts() => _render.GetSupportedFonts();

    // ── Kayıtlar ──────────────────────────────────────────────────────────────

    public FileLocalEntity? GetFile(int localId) => _videoFileRepository.GetById(localId);

    /// <summary>
    /// Returns only the found record; the repository's Success flag and message are dropped, so a
    /// failed lookup and a missing record both come back as whatever ResponseObject holds.
    /// </summary>
    public FileLocalEntity? GetFileByCloudId(string cloudId) => _videoFileRepository.GetByCloudId(cloudId).ResponseObject;

    public MediaLocalEntity GetMedia(int localId) => _videoFileRepository.GetById(localId);

    public RepositoryResponse<MediaLocalEntity> GetByCloudId(string cloudId)
    {
        // The repository answer is rewrapped as a response of the base media type, keeping its
        // Success flag and record but not its message.
        var response = _videoFileRepository.GetByCloudId(cloudId);
        return new RepositoryResponse<MediaLocalEntity>(response.Success)
        {
            ResponseObject = response.ResponseObject,
        };
    }

    public RepositoryResponse<MediaLocalEntity> GetByLocalId(int locaId)
    {
        var video = _videoFileRepository.GetById(locaId);
        // Success yalnızca kaydın bulunduğunu gösterir.
        return new RepositoryResponse<MediaLocalEntity>(video is not null)
        {
            ResponseObject = video,
        };
    }

    // ── İçe aktarma ───────────────────────────────────────────────────────────

    public ImportFileResult ImportFileFromLocalPath(string fullPath)
    {
        try
        {
            // The whole file is read into memory before hashing; a missing or unreadable path
            // throws here and comes back as a failed result carrying the exception text.
            var data = File.ReadAllBytes(fullPath);
            var entity = new VideoLocalEntity
            {
                FileName = Path.GetFileName(fullPath),
                FileExtension = Path.GetExtension(fullPath),
                OriginalPath = fullPath,
            };
            // OriginalPath keeps the source path, while GenerateVideoInformation stores its own
            // copy under a new name, so the source file is never moved or changed.
            var result = GenerateVideoInformation(data, entity);
            return new ImportFileResult { Success = result.Success, Message = result.Message, File = result.Video };
        }
        catch (Exception ex)
        {
            return new ImportFileResult { Success = false, Message = ex.Message };
        }
    }

    public ImportMediaResult ImportMediaFromData(byte[] data)
    {
        // An empty entity means the stored file gets the default ".mp4" extension and its
        // generated file name, since no name or extension is known.
        var result = GenerateVideoInformation(data, new VideoLocalEntity());
        return new ImportMediaResult(result.Success) { Message = result.Message, Media = result.Video };
    }

    /// <summary>
    /// Paket kaynaklarından (önce doğrudan, sonra "Raw/" altında) bir videoyu okuyup içe aktarır.
    /// </summary>
    public async Task<ImportVideoResult?> ImportFromResources(string filename)
    {
        if (string.IsNullOrEmpty(filename))
            return new ImportVideoResult(false) { Message = "Filename is empty" };

        try
        {
            Stream? stream;
            // A failure on the direct name is swallowed so the "Raw/" lookup still runs; a throw
            // from that second lookup falls to the outer catch instead.
            try { stream = await _fileResourceService.GetStreamFromPackageFile(filename); } catch { stream = null; }
            stream ??= await _fileResourceService.GetStreamFromPackageFile("Raw/" + filename);
            if (stream is null)
                return new ImportVideoResult(false) { Message = "File not found in package: " + filename };

            using var memory = new MemoryStream();
            // The package stream is disposed as soon as its bytes are copied, before the slower
            // import starts.
            await using (stream)
            {
                await stream.CopyToAsync(memory);
            }
            var entity = new VideoLocalEntity
            {
                FileName = Path.GetFileName(filename),
                FileExtension = Path.GetExtension(filename),
                OriginalPath = filename,
            };
            // ToArray copies the buffered bytes, which are then hashed, written to storage and
            // probed.
            return GenerateVideoInformation(memory.ToArray(), entity);
        }
        catch (Exception ex)
        {
            return new ImportVideoResult(false) { Message = ex.Message };
        }
    }

    /// <summary>
    /// Baytları depolama klasörüne yazar, ffprobe ile bilgileri doldurur ve kaydı ekler. Aynı
    /// içerik (hash + boyut) zaten kayıtlıysa mevcut kayıt döner.
    /// </summary>
    public ImportVideoResult GenerateVideoInformation(byte[] data, VideoLocalEntity videoLocalEntity)
    {
        if (data is null || data.Length == 0)
            return new ImportVideoResult(false) { Message = "Video data is empty" };

        try
        {
            // The SHA-256 hash together with the byte count is the duplicate key, so two different
            // files must match in both to be treated as one.
            var checkSum = FileHelper.GetSHA256Hash(data);
            // A pulled record is stored already, with the server's hash: only a new import can be a copy.
            if (videoLocalEntity.LocalId == 0 && _videoFileRepository.CheckExist(checkSum, data.Length) is { } existing)
                return new ImportVideoResult(true, existing) { Message = "Video already exists in the repository." };

            // A missing extension defaults to ".mp4" for the stored file name and for the record;
            // a given extension is kept as written, including its case.
            var extension = string.IsNullOrWhiteSpace(videoLocalEntity.FileExtension) ? ".mp4" : videoLocalEntity.FileExtension!;
            Directory.CreateDirectory(_videoFileRepository.LocalStoragePath);
            // A fresh GUID in "N" form (32 hex digits, no dashes) names the stored copy, so
            // imports with the same original name never overwrite each other.
            var localPath = Path.Combine(_videoFileRepository.LocalStoragePath, Guid.NewGuid().ToString("N") + extension);
            File.WriteAllBytes(localPath, data);

            videoLocalEntity.LocalPath = localPath;
            videoLocalEntity.FileExtension = extension;
            // Only fills a name when none was given; for byte imports the name becomes the GUID
            // file name, for example "3f2a…c1.mp4".
            videoLocalEntity.FileName ??= Path.GetFileName(localPath);
            videoLocalEntity.FileBytesSize = data.Length;
            videoLocalEntity.LocalOriginalFileSizeBytes = data.Length;
            videoLocalEntity.LocalSha256Hash = checkSum;
            videoLocalEntity.FileType = FileType.Video;
            // Probe failures are logged and swallowed inside FillFromProbe, so a file ffprobe
            // cannot read is still imported with zero size and duration values.
            FillFromProbe(videoLocalEntity, localPath);
            // Must run after LocalPath is set, because the frame grab reads the stored copy; a
            // missing frame leaves the cover unset without failing the import.
            SetCoverImage(videoLocalEntity);

            var insert = _videoFileRepository.Insert(videoLocalEntity);
            if (!insert.Success)
            {
                // A rejected insert removes the copy just written, so storage keeps no file
                // without a record; a cover image already imported for it is not removed here.
                TryDelete(localPath);
                return new ImportVideoResult(false) { Message = insert.Message };
            }
            // Falls back to the entity passed in when the repository returns no object, so a
            // successful result always carries a video.
            return new ImportVideoResult(true, insert.ResponseObject ?? videoLocalEntity) { Message = "Video imported successfully." };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GenerateVideoInformation failed");
            return new ImportVideoResult(false) { Message = ex.Message };
        }
    }

    /// <summary>
    /// CloudId için yerel kaydı döndürür; yoksa indirilmek üzere bekleyen bir kayıt oluşturur.
    /// </summary>
    public async Task<ImportVideoResult?> ImportFromCloudByCloudIdAsync(string resImageCloudId, bool highPriority = false)
    {
        // The tenant is read before waiting on the semaphore, so the record is inserted for the
        // tenant active when the call was made, even if it changes while this call waits.
        string tenant = _videoFileRepository.CurrentTenant;
        await _semaphorePullVideo.WaitAsync();
        try
        {
            var getDb = _videoFileRepository.GetByCloudId(resImageCloudId);
            // Any existing record counts as success, downloaded or not; a null response or a
            // failed lookup falls through to creating a new record.
            if (getDb?.Success == true && getDb.ResponseObject is { } dbVideo)
            {
                // Öncelik yalnızca henüz indirilmemiş kayıtlar için yükseltilir.
                if (highPriority && !dbVideo.HighPriority && string.IsNullOrEmpty(dbVideo.LocalPath))
                {
                    dbVideo.HighPriority = true;
                    // The second argument to Update is passed as true; the returned response is
                    // not checked, and the existing record is returned either way.
                    _videoFileRepository.Update(dbVideo, true);
                }
                return new ImportVideoResult(true, dbVideo) { Message = "Video imported successfully from cloud." };
            }

            // A placeholder with only the cloud id and RemoteOnly status: no local file, size or
            // probe data until the video is downloaded.
            var videoInfo = new VideoLocalEntity
            {
                CloudId = resImageCloudId,
                CurrentSyncStatus = SyncStatus.RemoteOnly,
                HighPriority = highPriority,
            };
            var insertResult = _videoFileRepository.Insert(videoInfo, tenant);
            // The repository's "tenant-mismatch" message is passed on word for word so callers can
            // test for it; any other failure carries the repository's own message.
            if (!insertResult.Success && insertResult.Message == "tenant-mismatch")
                return new ImportVideoResult(false) { Message = "tenant-mismatch" };
            return insertResult.Success && insertResult.ResponseObject is not null
                ? new ImportVideoResult(true, insertResult.ResponseObject) { Message = "Video imported successfully from cloud." }
                : new ImportVideoResult(false) { Message = insertResult.Message };
        }
        catch (Exception ex)
        {
            // Exceptions become a failed result, and the finally block still frees the semaphore,
            // so one failure cannot block later pulls.
            return new ImportVideoResult(false) { Message = ex.Message };
        }
        finally
        {
            _semaphorePullVideo.Release();
        }
    }

    async Task<RepositoryResponse<MediaLocalEntity>> FileManagementLibrary.Interfaces.IMediaProcessorService.ImportFromCloudByCloudIdAsync(
        string cloudId, bool highPriority, bool guestWaiting)
    {
        // guestWaiting has no separate handling here; it only raises the request to high priority,
        // just as highPriority does.
        var import = await ImportFromCloudByCloudIdAsync(cloudId, highPriority || guestWaiting);
        return new RepositoryResponse<MediaLocalEntity>(import?.Success == true)
        {
            ResponseObject = import?.Video,
        };
    }

    /// <summary>
    /// Yoldaki videoyu kaydetmeden okur (LocalOnly geçici varlık).
    /// </summary>
    public TransientVideoEntity CreateTransientVideoEntity(string localPath)
    {
        // The entity is never inserted, so it has no local id and nothing is written to storage;
        // only the given path is read.
        var entity = new TransientVideoEntity
        {
            LocalPath = localPath,
            FileName = Path.GetFileName(localPath),
            FileExtension = Path.GetExtension(localPath),
            FileType = FileType.Video,
        };
        // Virtual paths and missing files skip the size and probe steps, leaving width, height,
        // duration and frame count at their defaults.
        if (!_render.IsVirtualPath(localPath) && File.Exists(localPath))
        {
            entity.FileBytesSize = new FileInfo(localPath).Length;
            FillFromProbe(entity, localPath);
        }
        return entity;
    }

    // ── Kareler ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Verilen sıradaki kareyi ffmpeg ile PNG olarak çıkarıp çözer; başarısızsa null.
    /// </summary>
    public SKImage? GetFrameAtIndex(VideoLocalEntity videoEntity, long frameIndex)
    {
        if (string.IsNullOrEmpty(videoEntity.LocalPath))
            return null;

        // Each call writes to its own GUID-named temporary PNG, so parallel grabs never share a
        // file; finally deletes it whether decoding worked or not.
        var output = Path.Combine(Path.GetTempPath(), $"frame_{Guid.NewGuid():N}.png");
        try
        {
            // The select filter keeps only the frame whose number n equals frameIndex, with the
            // comma escaped for ffmpeg's filter syntax; ffmpeg still decodes from the start up to
            // that frame. Index 0 gives the first frame.
            var (ok, _, _) = _ffmpeg.Run(
            [
                "-y", "-i", videoEntity.LocalPath!,
                "-vf", $"select=eq(n\\,{frameIndex.ToString(CultureInfo.InvariantCulture)})",
                "-vframes", "1", output
            ]);
            if (!ok || !File.Exists(output))
                return null;
            // The caller owns the returned SKImage and must dispose it, as SetCoverImage does with
            // its using declaration.
            return SKImage.FromEncodedData(File.ReadAllBytes(output));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "GetFrameAtIndex failed");
            return null;
        }
        finally
        {
            TryDelete(output);
        }
    }

    /// <summary>
    /// Süreye eşit aralıklarla dağılmış frameCount kareyi JPEG olarak outputDirectory'ye yazar;
    /// maxWidth/maxHeight verilirse kareler oranı korunarak küçültülür.
    /// </summary>
    public Task<IReadOnlyList<string>> ExtractFramesAsync(string inputPath, int frameCount, string outputDirectory, int maxWidth = 0, int maxHeight = 0, CancellationToken ct = default)
    {
        // The ffmpeg calls run one after another on a thread-pool thread; the token can cancel
        // before the task starts and between frames, but not a frame already in progress.
        return Task.Run<IReadOnlyList<string>>(() =>
        {
            var frames = new List<string>();
            if (frameCount <= 0)
                return frames;

            Directory.CreateDirectory(outputDirectory);
            // A zero or negative duration sends every grab to 0 seconds, so all frames show the
            // start of the video.
            var duration = _ffprobe.Probe(inputPath).DurationSec;
            string? scale = null;
            if (maxWidth > 0 || maxHeight > 0)
            {
                // -2 tells ffmpeg's scale filter to derive that side from the aspect ratio,
                // rounded to an even number. With both limits set the frame is shrunk to fit
                // inside the box: 1920x1080 into 640x640 gives 640x360.
                var w = maxWidth > 0 ? maxWidth : -2;
                var h = maxHeight > 0 ? maxHeight : -2;
                scale = maxWidth > 0 && maxHeight > 0
                    ? $"scale={w}:{h}:force_original_aspect_ratio=decrease"
                    : $"scale={w}:{h}";
            }

            for (var i = 0; i < frameCount; i++)
            {
                ct.ThrowIfCancellationRequested();
                // Each frame is taken from the middle of its equal share of the duration: 10 s
                // with 4 frames gives 1.25, 3.75, 6.25 and 8.75 s.
                var t = duration > 0 ? duration * (i + 0.5) / frameCount : 0;
                // Files are named by index (frame_0000.jpg, frame_0001.jpg, …); with "-y" any
                // earlier files of the same name are overwritten.
                var output = Path.Combine(outputDirectory, $"frame_{i:D4}.jpg");
                // Putting "-ss" before "-i" makes ffmpeg seek the input before decoding; the time
                // is written with up to three decimals and a dot separator, whatever the current
                // culture.
                var args = new List<string> { "-y", "-ss", t.ToString("0.###", CultureInfo.InvariantCulture), "-i", inputPath, "-frames:v", "1" };
                if (scale is not null)
                {
                    args.Add("-vf");
                    args.Add(scale);
                }
                args.Add(output);
                var (ok, _, _) = _ffmpeg.Run(args);
                // A failed grab is skipped without an error, so the list can be shorter than
                // frameCount and its indices can have gaps.
                if (ok && File.Exists(output))
                    frames.Add(output);
            }
            return frames;
        }, ct);
    }

    // ── Render işlemleri (IVideoRenderService) ────────────────────────────────

    public MediaData OverlayVideoOnImage(string mainPath, VideoLocalEntity overlayVideo, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, int templateWidth = 0, int templateHeight = 0, bool chromaKeyEnabled = false, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70, string? colorFilter = null)
        => _render.OverlayVideoOnImage(mainPath, overlayVideo, outputPath, destX, destY, destWidth, destHeight, mode, templateWidth, templateHeight, chromaKeyEnabled, chromaKeyColor, chromaKeyThreshold, colorFilter);

    /// <summary>
    /// Like the other render methods below, it passes its arguments unchanged to the render service
    /// and returns that service's result.
    /// </summary>
    public MediaData BoomerangFromVideo(string mainPath, string outputPath) => _render.BoomerangFromVideo(mainPath, outputPath);

    public MediaData ImageSequenceToVideo(List<string> imagePaths, string outputPath, int totalSeconds = 5, int loopRepeatCount = 3)
        => _render.ImageSequenceToVideo(imagePaths, outputPath, totalSeconds, loopRepeatCount);

    public MediaData ImageSequenceToVideoAtFrameRate(IReadOnlyList<string> framePaths, string outputPath, double framesPerSecond = 30.0)
        => _render.ImageSequenceToVideoAtFrameRate(framePaths, outputPath, framesPerSecond);

    public MediaData OverlayVideoOnVideo(string mainPath, string overlayPath, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, bool chromaKeyEnabled = false, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70, string? colorFilter = null)
        => _render.OverlayVideoOnVideo(mainPath, overlayPath, outputPath, destX, destY, destWidth, destHeight, mode, chromaKeyEnabled, chromaKeyColor, chromaKeyThreshold, colorFilter);

    public MediaData OverlayImageOnVideo(string inputPath, string watermarkImagePath, string outputPath, int destX, int destY, int destWidth, int destHeight, MediaDisplayMode mode, int templateWidth = 0, int templateHeight = 0)
        => _render.OverlayImageOnVideo(inputPath, watermarkImagePath, outputPath, destX, destY, destWidth, destHeight, mode, templateWidth, templateHeight);

    public MediaData OverlayColor(string inputPath, string outputPath, string overlayHex, int destX, int destY, int destWidth, int destHeight)
        => _render.OverlayColor(inputPath, outputPath, overlayHex, destX, destY, destWidth, destHeight);

    public MediaData OverlayText(string inputPath, string outputPath, string text, int destX, int destY, int destWidth, int destHeight, string fontFamily, double fontSize, FontWeightType selectedFontWeightType, string textForegroundColor, TextAlignType selectedTextAlignType)
        => _render.OverlayText(inputPath, outputPath, text, destX, destY, destWidth, destHeight, fontFamily, fontSize, selectedFontWeightType, textForegroundColor, selectedTextAlignType);

    public MediaData ChangeSegmentSpeed(string inputPath, string outputPath, double startSeconds, double endSeconds, double videoLengthSeconds, double speedFactor)
        => _render.ChangeSegmentSpeed(inputPath, outputPath, startSeconds, endSeconds, videoLengthSeconds, speedFactor);

    public MediaData ChangeSegmentSpeeds(string inputPath, string outputPath, IReadOnlyList<SpeedSegment> speedSegments, double videoLengthSeconds)
        => _render.ChangeSegmentSpeeds(inputPath, outputPath, speedSegments, videoLengthSeconds);

    public MediaData RewindSegmentVideo(string inputPath, string outputPath, double forwardUntilSeconds, double rewindToSeconds, double videoLengthSeconds)
        => _render.RewindSegmentVideo(inputPath, outputPath, forwardUntilSeconds, rewindToSeconds, videoLengthSeconds);

    public MediaData ResizeIfNeeded(string inputPath, string outputPath, int maxWidth, int maxHeight)
        => _render.ResizeIfNeeded(inputPath, outputPath, maxWidth, maxHeight);

    public MediaData TrimToMaxDuration(string inputPath, string outputPath, double maxDurationSec)
        => _render.TrimToMaxDuration(inputPath, outputPath, maxDurationSec);

    public MediaData LoopToDuration(string inputPath, string outputPath, double targetDurationSec)
        => _render.LoopToDuration(inputPath, outputPath, targetDurationSec);

    public MediaData Optimize(string inputPath, string outputPath, int crf = 22, string preset = "veryfast", bool tryHardwareEncoder = true, string codec = "h264", bool mute = false)
        => _render.Optimize(inputPath, outputPath, crf, preset, tryHardwareEncoder, codec, mute);

    /// <summary>
    /// Turns a virtual path from the render service into a real file at outputPath; FFmpeg-based
    /// helpers here such as CreateTransientVideoEntity skip virtual paths.
    /// </summary>
    public MediaData MaterializeIntermediate(string virtualPath, string outputPath) => _render.MaterializeIntermediate(virtualPath, outputPath);

    public bool IsVirtualPath(string path) => _render.IsVirtualPath(path);

    public bool PathExists(string path) => _render.PathExists(path);

    public bool HasAudioTrack(string path) => _render.HasAudioTrack(path);

    public bool TryDropAudioOps(string path) => _render.TryDropAudioOps(path);

    public MediaData MixAudio(string inputPath, IReadOnlyList<string> audioPaths, string outputPath) => _render.MixAudio(inputPath, audioPaths, outputPath);

    public MediaData AddMusic(string inputPath, string musicFilePath, string outputPath) => _render.AddMusic(inputPath, musicFilePath, outputPath);

    public MediaData CrossFadeInOut(string aiOutputPath, string recordedInputPath, string outputPath, double fadeInStartSec, double fadeInDurSec, double fadeOutFromEndSec, double fadeOutDurSec)
        => _render.CrossFadeInOut(aiOutputPath, recordedInputPath, outputPath, fadeInStartSec, fadeInDurSec, fadeOutFromEndSec, fadeOutDurSec);

    public MediaData ApplyChromaKey(string inputPath, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 70)
        => _render.ApplyChromaKey(inputPath, chromaKeyColor, chromaKeyThreshold);

    public Task ReadStreamFramesAsync(string url, Action<byte[], int, int> onJpegFrame, CancellationToken ct)
        => _render.ReadStreamFramesAsync(url, onJpegFrame, ct);

    /// <summary>
    /// Bu arayüzün kırpma geri çağrısı (w, h, cropX, cropY), render servisininki (X, Y, Width,
    /// Height) sırasıyla döner; değerler sıraya göre aktarılır.
    /// </summary>
    public async Task<string?> ApplyVideoCropAsync(string inputPath, Func<int, int, (int w, int h, int cropX, int cropY)> cropForDisplaySize, string? outputPath = null, CancellationToken ct = default)
        => await _render.ApplyVideoCropAsync(inputPath, (dw, dh) =>
        {
            // The caller's tuple (w, h, cropX, cropY) is reordered to (cropX, cropY, w, h) for the
            // render service; passing it through unchanged would swap sizes and offsets.
            var c = cropForDisplaySize(dw, dh);
            return (c.cropX, c.cropY, c.w, c.h);
        }, outputPath, ct);

    public async Task<string?> ApplyVideoRotationAsync(string inputPath, int rotationDegrees, string? outputPath = null, CancellationToken ct = default, bool ignoreExistingOrientation = false)
        => await _render.ApplyVideoRotationAsync(inputPath, rotationDegrees, outputPath, ct, ignoreExistingOrientation);

    public async Task<string?> FlipHorizontalAsync(string inputPath, string? outputPath = null, CancellationToken ct = default)
        => await _render.FlipHorizontalAsync(inputPath, outputPath, ct);

    // ── Yardımcılar ───────────────────────────────────────────────────────────

    private void FillFromProbe(VideoLocalEntity entity, string path)
    {
        try
        {
            // Width and height come from DisplayDims, and negative values are clamped to 0 before
            // the cast to uint, which would otherwise wrap to a huge number.
            var info = _ffprobe.Probe(path);
            var (width, height) = info.DisplayDims;
            entity.Width = (uint)Math.Max(0, width);
            entity.Height = (uint)Math.Max(0, height);
            entity.Duration = TimeSpan.FromSeconds(Math.Max(0, info.DurationSec));
            entity.FrameRate = info.Fps;
            // Frame count is duration times frame rate, rounded: 10.0 s at 29.97 fps gives 299.7,
            // stored as 300.
            entity.TotalFrames = (long)Math.Round(info.DurationSec * info.Fps);
            entity.VideoCodec = info.VideoCodec;
            // The audio codec is kept only when the probe reports an audio stream; otherwise it is
            // cleared to null.
            entity.AudioCodec = info.HasAudio ? info.AudioCodec : null;
        }
        catch (Exception ex)
        {
            // A failure leaves any fields already set by this probe in place and the rest
            // unchanged; the caller goes on with the import.
            _logger.LogWarning(ex, "ffprobe failed for {Path}", path);
        }
    }

    /// <summary>
    /// The video's cover picture, its first frame imported through the image service: the session, the
    /// gallery and the media server show the video by it. Without a frame the cover stays -1.
    /// </summary>
    private void SetCoverImage(VideoLocalEntity entity)
    {
        // Reads the stored copy, so LocalPath must already be set; a probe or ffmpeg failure only
        // means no cover.
        using var frame = GetFrameAtIndex(entity, 0);
        if (frame is null)
            return;
        // The frame is saved as its own image record through the image service, and only that
        // record's local id is kept on the video.
        var cover = _imageService.ImportFromSKImage(frame);
        if (cover?.Success != true || cover.Image is null)
            return;
        entity.CoverImageLocalId = cover.Image.LocalId;
        entity.CoverImageFrameTime = TimeSpan.Zero;
        // The video's handler is subscribed to the cover image's sync status changes; the
        // subscription is never removed here.
        cover.Image.SyncStatusUpdated += entity.CoverImageSyncStatusUpdated;
    }

    /// <summary>
    /// Any error, such as a file still in use, is ignored, so cleanup never turns a finished
    /// operation into a failure.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // Silinemeyen geçici dosya yok sayılır
        }
    }
}
