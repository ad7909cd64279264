/*
 * Runs a small HTTP/1.1 server on the loopback interface that serves locally stored images, video
 * covers, videos and registered temp files to a Blazor web view, and builds the URLs that point at
 * it. The constructor binds a port chosen by the OS once, then starts four accept loops and a
 * background health monitor. Later restarts rebind that same port, so URLs already handed out keep
 * working. Each accepted socket takes a slot from a fixed semaphore. HandleClient parses the
 * request and checks the per-process access key, ResolvePath maps the route to a file through the
 * media processor services, and StreamFile sends it with byte-range support. Alongside the server
 * the class offers data-URL conversion, JS blob URLs for videos, and thin wrappers over cloud
 * import and local lookups.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using Microsoft.Maui.Controls;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.JSInterop;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;

public class BlazorMediaHelperService : IDisposable
{
    private readonly FileTypeMauiMapper _fileTypeMauiMapper;
    /// <summary>
    /// Replaced on each restart; the accept loops capture the listener they were started with
    /// rather than reading this field.
    /// </summary>
    private TcpListener? _listener;

    // Idle keep-alive connections are held BETWEEN requests, not inside one — so this
    // only bounds how long a stopped <audio>/<video> element's socket lingers, so released
    // streams stop pinning the small fixed handler pool during rapid scrubbing/switching.
    private const int KeepAliveIdleMs = 5000;
    // Live connections right now (each holds a handler slot).
    private int _activeConnections;
    // Highest simultaneous connection count observed this process — the number to size against.
    private int _peakConnections;
    // Fixed handler ceiling.
    private const int MaxConcurrentHandlers = 24;
    /// <summary>
    /// Set under _restartLock so only one RestartListener runs at a time; the health loop and the
    /// app-resume probe skip their work while it is true.
    /// </summary>
    private volatile bool _restarting;
    private readonly object _restartLock = new();

    /// <summary>
    /// Cancelled and replaced on restart. Accept loops capture its token when they start, and
    /// HandleClient links each idle read to it, so a Cancel both stops accepting and ends idle
    /// keep-alive waits.
    /// </summary>
    private CancellationTokenSource _cts = new();
    // Registered non-DB temp files (e.g. a cropped frame) served via /file/{key}.
    private readonly Dictionary<string, (string Path, string Mime)> _registeredFiles = new();
    /// <summary>
    /// Maps a video local id to the blob URL created for it in JS; entries are revoked and dropped
    /// by ClearCache, which also runs on every login-status change.
    /// </summary>
    private readonly Dictionary<int, string> _videoBlobUrlCache = new();
    /// <summary>
    /// The first IJSRuntime passed to GetVideoBlobUrlAsync, kept so ClearCache can revoke blob URLs
    /// later; while it is null, ClearCache only empties the map.
    /// </summary>
    private IJSRuntime? _jsForCleanup;

    // Limits simultaneous handler work to the pool size — keeps a mass-page burst from
    // saturating the machine while other contended services (login, sync) are running.
    private readonly SemaphoreSlim _handlerGate = new(MaxConcurrentHandlers, MaxConcurrentHandlers);

    /// <summary>
    /// Points at the most recently constructed instance; Dispose leaves it set.
    /// </summary>
    public static BlazorMediaHelperService? Instance { get; private set; }
    /// <summary>
    /// Chosen by the OS on the first bind and not changed afterwards; every generated URL embeds
    /// it.
    /// </summary>
    public int Port { get; private set; }

    /// <summary>
    /// Read by the health loop and the restart paths on other threads; once it is set, no restart
    /// is attempted.
    /// </summary>
    private volatile bool _disposed;
    /// <summary>
    /// The monitor probes every 12 s. A probe that cannot connect, send and read one byte within
    /// 2.5 s counts as a failure and triggers a restart.
    /// </summary>
    private const int HealthCheckIntervalMs = 12000;
    private const int HealthProbeTimeoutMs = 2500;

    /// <summary>
    /// May be null; CacheBustToken then always uses the anon prefix.
    /// </summary>
    private readonly IAuthReadOnly _auth;
    // Per-process key appended to every served URL; requests without it are refused.
    private readonly string _accessKey = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Instance and the login handler are set before the first bind. The health loop starts only
    /// after Port is known, because its probe connects to Port. A bind failure in
    /// StartListenerInternal throws out of the constructor.
    /// </summary>
    public BlazorMediaHelperService(FileTypeMauiMapper fileTypeMauiMapper, IAuthReadOnly auth)
    {
        _fileTypeMauiMapper = fileTypeMauiMapper;
        _auth = auth;
        Instance = this;
        if (auth != null)
            auth.LoginStatusChanged += AuthService_LoginStatusChanged;
        StartListenerInternal(initialBind: true);
        _ = Task.Run(HealthMonitorLoop);
    }

    // Per-user cache-bust token appended in GetMediaSrc*: the same coordinator port
    // survives sign-out/in, so a plain 127.0.0.1 URL made WebView2 serve the PREVIOUS
    // user's cached bytes from the same media-local id. Token = current UserId
    // (sanitized), or "anon" before sign-in, followed by the per-process access key.
    private string CacheBustToken => ((_auth?.UserId is { Length: > 0 } uid)
        ? uid.Replace("-", "")
        : "anon") + "&k=" + _accessKey;

    /// <summary>
    /// Any login or logout revokes every blob URL handed out so far, and the next request creates a
    /// new one; the loggedIn flag itself is not used.
    /// </summary>
    private void AuthService_LoginStatusChanged(object? sender, bool loggedIn) => ClearCache();

    // Media-server diagnostics are hidden from release logs — enable with DEBUG or DEVICELOG.
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("DEVICELOG")]
    private static void MediaSrvLog(string message) => System.Diagnostics.Trace.WriteLine(message);

    /// <summary>
    /// With initialBind true it binds port 0 so the OS picks a free port, which is then recorded.
    /// With false it rebinds the saved Port. Start throws if that port is still taken, and
    /// RestartListener's retry loop catches this.
    /// </summary>
    private void StartListenerInternal(bool initialBind)
    {
        var listener = new TcpListener(IPAddress.Loopback, initialBind ? 0 : Port);
        try { listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true); } catch { }
        listener.Start();
        // Port is only written on the initial bind; restarts must land on the same port, or URLs
        // issued earlier would point at nothing.
        if (initialBind) Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _listener = listener;
        // The token is read once before the loops start, so these loops stop when this particular
        // source is cancelled, even after _cts has been replaced.
        var token = _cts.Token;
        // Multiple accept loops so handshakes are never head-of-line blocked and a wedged
        // accept can be covered by a sibling loop.
        for (int i = 0; i < 4; i++)
            _ = Task.Run(() => ListenLoop(listener, token));
    }

    // Restarts the accept loops on a fresh socket bound to the current port. If the OS
    // hasn't released the old socket yet, retry briefly so a transient failure can't
    // leave us dead.
    public void RestartListener(string reason)
    {
        // The check and set happen under the lock so two callers (health loop, accept error, app
        // resume) cannot both restart; the second caller simply returns.
        lock (_restartLock)
        {
            if (_restarting || _disposed) return;
            _restarting = true;
        }
        try
        {
            // Cancelling first wakes the accept loops and idle keep-alive reads. Stop then
            // releases the port so it can be bound again.
            try { _cts.Cancel(); } catch { }
            try { _listener?.Stop(); } catch { }
            // A cancelled source cannot be reused, so the new loops and any later idle reads get a
            // fresh one.
            _cts = new CancellationTokenSource();
            // Each failed attempt waits briefly before re-binding.
            for (int attempt = 0; attempt < 12; attempt++)
            {
                try
                {
                    // There are 12 attempts, 150 ms apart, which gives the OS about 1.8 s to free
                    // the old socket. If every attempt fails the method returns with no listener
                    // running, and the next health check tries again.
                    StartListenerInternal(initialBind: false);
                    return;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(150);
            }
        }
        finally { _restarting = false; }
    }

    // Called on app resume — catches the case where the listener died while the app
    // was backgrounded (nothing to call RestartListener until a player actually fails).
    public void OnAppResumed()
    {
        // Returns at once and probes on the thread pool, so the resume path is not held up by the
        // probe timeout of up to 2.5 s.
        if (_disposed || _restarting) return;
        _ = Task.Run(async () =>
        {
            // _restarting is checked again after the probe, because a health check may have begun
            // a restart while this probe was waiting.
            if (!await IsListenerHealthyAsync() && !_restarting)
                RestartListener("app-resume");
        });
    }

    /// <summary>
    /// Runs until Dispose and waits before probing, so the first probe happens 12 s after
    /// construction; a round is skipped while a restart is under way.
    /// </summary>
    private async Task HealthMonitorLoop()
    {
        while (!_disposed)
        {
            // The delay takes no token, so after Dispose the loop exits at its next wake-up, up to
            // 12 s later.
            try { await Task.Delay(HealthCheckIntervalMs); } catch { }
            if (_disposed) break;
            if (_restarting) continue;
            if (!await IsListenerHealthyAsync() && !_restarting)
                RestartListener("health-check");
        }
    }

    // Raw HTTP GET to the reserved /health/0 route (HandleClient answers it with 204),
    // sent over a plain TcpClient. The timeout tolerates the app-resume window where
    // accepts are momentarily slow.
    private async Task<bool> IsListenerHealthyAsync()
    {
        try
        {
            using var probe = new TcpClient();
            using var cts = new CancellationTokenSource(HealthProbeTimeoutMs);
            // One token bounds connect, write and read together to 2.5 s in total.
            await probe.ConnectAsync(IPAddress.Loopback, Port, cts.Token);
            var ns = probe.GetStream();
            const string req = "GET /health/0 HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n";
            await ns.WriteAsync(Encoding.ASCII.GetBytes(req), cts.Token);
            // Any response byte proves liveness.
            var buf = new byte[16];
            var n = await ns.ReadAsync(buf, cts.Token);
            // A read of 0 bytes means the peer closed without answering, so it counts as
            // unhealthy; any exception, the timeout included, also gives false.
            return n > 0;
        }
        catch
        {
            return false;
        }
    }

    public RepositoryResponse<MediaLocalEntity>? GetEntity(string? mediaData)
    {
        if (string.IsNullOrEmpty(mediaData)) return null;

        try
        {
            var uri = new Uri(mediaData);
            var parts = uri.AbsolutePath.Trim('/').Split('/');
            if (parts.Length != 2)
                return null;

            var route = parts[0];
            if (!int.TryParse(parts[1], out var localId))
                return null;

            var mediaType = route switch
            {
                "img" or "imgfull" => MediaType.Image,
                "vid" or "cover" or "coverfull" => MediaType.Video,
                _ => MediaType.Unknown
            };

            if (mediaType == MediaType.Unknown)
                return null;

            // cover and coverfull map to Video, so they return the video entity rather than its
            // cover image.
            return _fileTypeMauiMapper.GetMediaProcessorService(mediaType)?.GetByLocalId(localId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Only Image produces a URL. Every other media type, and any id of 0 or below, gives an empty
    /// string; videos need GetVideoStreamUrl or GetVideoCoverSrc.
    /// </summary>
    public string GetMediaSrc(int mediaLocalId, MediaType mediaType)
    {
        if (mediaLocalId <= 0)
            return string.Empty;

        return mediaType switch
        {
            MediaType.Image => $"http://127.0.0.1:{Port}/img/{mediaLocalId}?v={CacheBustToken}",
            _ => string.Empty
        };
    }

    /// <summary>
    /// FileType counterpart of the MediaType overload above, with the same rules.
    /// </summary>
    public string GetMediaSrc(int mediaLocalId, FileType mediaType)
    {
        if (mediaLocalId <= 0)
            return string.Empty;

        return mediaType switch
        {
            FileType.Image => $"http://127.0.0.1:{Port}/img/{mediaLocalId}?v={CacheBustToken}",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Original goes to /imgfull, which serves the entity's LocalPath. Any other variant value goes
    /// to /img, which ResolvePath answers with the Thumb variant, or with LocalPath when there is
    /// no thumb.
    /// </summary>
    public string GetMediaSrc(int mediaLocalId, FileType mediaType, ImageVariantType variantType)
    {
        if (mediaLocalId <= 0)
            return string.Empty;

        if (mediaType != FileType.Image)
            return string.Empty;

        var route = variantType == ImageVariantType.Original ? "imgfull" : "img";
        return $"http://127.0.0.1:{Port}/{route}/{mediaLocalId}?v={CacheBustToken}";
    }

    /// <summary>
    /// MediaType counterpart of the FileType overload above, with the same route choice.
    /// </summary>
    public string GetMediaSrc(int mediaLocalId, MediaType mediaType, ImageVariantType variantType)
    {
        if (mediaLocalId <= 0)
            return string.Empty;

        if (mediaType != MediaType.Image)
            return string.Empty;

        var route = variantType == ImageVariantType.Original ? "imgfull" : "img";
        return $"http://127.0.0.1:{Port}/{route}/{mediaLocalId}?v={CacheBustToken}";
    }

    public string GetMediaSrcFullSize(int mediaLocalId)
    {
        if (mediaLocalId <= 0)
            return string.Empty;
        return $"http://127.0.0.1:{Port}/imgfull/{mediaLocalId}?v={CacheBustToken}";
    }

    public string GetMediaSrcSmall(int mediaLocalId)
    {
        if (mediaLocalId <= 0)
            return string.Empty;
        return $"http://127.0.0.1:{Port}/img/{mediaLocalId}?v={CacheBustToken}";
    }

    /// <summary>
    /// /cover serves the Thumb variant of the video's cover image; /coverfull serves the cover
    /// image's own LocalPath.
    /// </summary>
    public string GetVideoCoverSrc(int mediaLocalId)
    {
        if (mediaLocalId <= 0)
            return string.Empty;
        return $"http://127.0.0.1:{Port}/cover/{mediaLocalId}?v={CacheBustToken}";
    }

    public string GetVideoCoverSrcFullSize(int mediaLocalId)
    {
        if (mediaLocalId <= 0)
            return string.Empty;
        return $"http://127.0.0.1:{Port}/coverfull/{mediaLocalId}?v={CacheBustToken}";
    }

    // Resolves a cloud id to a coordinator URL: a locally known image gives its
    // full-size URL, a locally known video its cover.
    public string GetPreviewThumbnailSrcByCloudId(string cloudId)
    {
        if (string.IsNullOrEmpty(cloudId)) return string.Empty;

        var imgService = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Image);
        var imgResponse = imgService?.GetByCloudId(cloudId);
        // Images are tried first, so a cloud id known to both services resolves to the image's
        // full-size URL.
        if (imgResponse?.Success == true && imgResponse.ResponseObject is { LocalId: > 0 } local)
            return GetMediaSrcFullSize(local.LocalId);

        var vidService = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Video);
        var vidResponse = vidService?.GetByCloudId(cloudId);
        if (vidResponse?.Success == true && vidResponse.ResponseObject is { LocalId: > 0 } video)
            return GetVideoCoverSrc(video.LocalId);

        return string.Empty;
    }

    /// <summary>
    /// /vid is the only route HandleClient keeps alive, so a player can send further Range requests
    /// on the same socket.
    /// </summary>
    public string GetVideoStreamUrl(int mediaLocalId)
    {
        if (mediaLocalId <= 0) return string.Empty;
        return $"http://127.0.0.1:{Port}/vid/{mediaLocalId}?v={CacheBustToken}";
    }

    /// <summary>
    /// File sources become data URLs read from disk, URI sources pass through as their string, and
    /// stream sources are read fully and labelled image/png. Null or any other source type gives an
    /// empty string.
    /// </summary>
    public async Task<string> ConvertImageSourceToDataUrlAsync(ImageSource? source)
    {
        if (source is null)
            return string.Empty;

        if (source is FileImageSource fileImageSource)
            return ConvertFilePathToDataUrl(fileImageSource.File);

        if (source is UriImageSource uriImageSource)
            return uriImageSource.Uri?.ToString() ?? string.Empty;

        if (source is StreamImageSource streamImageSource)
        {
            try
            {
                // Any failure opening or copying the stream gives an empty string instead of
                // throwing.
                await using var stream = await streamImageSource.Stream(CancellationToken.None);
                if (stream is null)
                    return string.Empty;

                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Reads the whole file into memory; the MIME type comes from the extension alone.
    /// </summary>
    public string ConvertFilePathToDataUrl(string? filePath)
    {
        return ToBase64DataUrl(filePath);
    }

    // Nothing is cached per id — media is served from disk on each request.
    public void Invalidate(int mediaLocalId, MediaType mediaType)
    {
    }

    /// <summary>
    /// Revocation calls are fire-and-forget with failures ignored. The map is cleared either way,
    /// so the next GetVideoBlobUrlAsync call builds a new blob.
    /// </summary>
    public void ClearCache()
    {
        if (_jsForCleanup != null)
            foreach (var url in _videoBlobUrlCache.Values)
                try { _ = _jsForCleanup.InvokeVoidAsync("AiAssetsUtils.revokeBlobUrl", url); } catch { }
        _videoBlobUrlCache.Clear();
    }

    /// <summary>
    /// Reads the whole video into memory and passes it to JS to create a blob URL, which is cached
    /// per local id until ClearCache. A missing entity or file gives an empty string and caches
    /// nothing, so a later call tries again.
    /// </summary>
    public async Task<string> GetVideoBlobUrlAsync(IJSRuntime js, int mediaLocalId)
    {
        if (mediaLocalId <= 0)
            return string.Empty;

        // Only the first runtime is kept; later ones are used to create blobs but not to revoke
        // them.
        _jsForCleanup ??= js;

        if (_videoBlobUrlCache.TryGetValue(mediaLocalId, out var cached))
            return cached;

        var repoResponse = _fileTypeMauiMapper.GetMediaProcessorService(FileType.Video).GetByLocalId(mediaLocalId);
        var videoLocal = repoResponse.Success ? repoResponse.ResponseObject as VideoLocalEntity : null;
        var localPath = videoLocal?.LocalPath;

        if (string.IsNullOrEmpty(localPath) || !FileHelper.Exists(localPath))
            return string.Empty;

        var bytes = await FileHelper.ReadAllBytesAsync(localPath, CancellationToken.None);
        var extension = Path.GetExtension(localPath).ToLowerInvariant();
        // Any extension other than .webm is declared as video/mp4.
        var declaredMime = extension switch
        {
            ".mp4" => "video/mp4",
            ".webm" => "video/webm",
            _ => "video/mp4"
        };
        var url = await js.InvokeAsync<string>("AiAssetsUtils.createBlobUrl", bytes, declaredMime);
        _videoBlobUrlCache[mediaLocalId] = url;
        return url;
    }

    /// <summary>
    /// Inlines an image or a video file as a data URL. For images, a non-Original variant falls
    /// back to LocalPath when that variant has no entry. Other file types leave the path null and
    /// get an empty string.
    /// </summary>
    private string LoadMediaAsDataUrl(int mediaLocalId, FileType mediaType, ImageVariantType variantType)
    {
        var repoResponse = _fileTypeMauiMapper.GetMediaProcessorService(mediaType).GetByLocalId(mediaLocalId);
        string? localPath = null;

        switch (mediaType)
        {
            case FileType.Image:
                var imageEntity = repoResponse.Success ? repoResponse.ResponseObject as ImageLocalEntity : null;
                if (imageEntity is null)
                    return string.Empty;

                if (variantType == ImageVariantType.Original)
                    localPath = imageEntity.LocalPath;
                else
                    localPath = imageEntity.GetVariant(variantType)?.LocalPath ?? imageEntity.LocalPath;

                break;

            case FileType.Video:
                var videoEntity = repoResponse.Success ? repoResponse.ResponseObject as VideoLocalEntity : null;
                localPath = videoEntity?.LocalPath;
                break;
        }

        return ToBase64DataUrl(localPath);
    }

    /// <summary>
    /// Two lookups: the video supplies CoverImageLocalId, which is then looked up as an image, and
    /// its Thumb variant (or its LocalPath) is inlined.
    /// </summary>
    private string LoadVideoThumbnailAsDataUrl(int videoLocalId)
    {
        var videoRepo = _fileTypeMauiMapper.GetMediaProcessorService(FileType.Video).GetByLocalId(videoLocalId);
        var video = videoRepo.Success ? videoRepo.ResponseObject as VideoLocalEntity : null;

        if (video is null)
            return string.Empty;

        var imageRepo = _fileTypeMauiMapper.GetMediaProcessorService(FileType.Image).GetByLocalId(video.CoverImageLocalId);
        var image = imageRepo.Success ? imageRepo.ResponseObject as ImageLocalEntity : null;

        if (image is null)
            return string.Empty;

        var thumbPath = image.GetVariant(ImageVariantType.Thumb)?.LocalPath ?? image.LocalPath;
        return ToBase64DataUrl(thumbPath);
    }

    /// <summary>
    /// The extension is lower-cased before matching, so photo.JPG becomes
    /// data:image/jpeg;base64,...; unknown extensions are labelled application/octet-stream. A
    /// missing or nonexistent path gives an empty string.
    /// </summary>
    private string ToBase64DataUrl(string? localPath)
    {
        if (string.IsNullOrEmpty(localPath) || !FileHelper.Exists(localPath))
            return string.Empty;

        var extension = Path.GetExtension(localPath).ToLowerInvariant();

        var mimeType = extension switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".bmp" => "image/bmp",
            ".mp4" => "video/mp4",
            ".webm" => "video/webm",
            _ => "application/octet-stream"
        };

        var bytes = FileHelper.ReadAllBytes(localPath);
        return $"data:{mimeType};base64,{Convert.ToBase64String(bytes)}";
    }

    /// <summary>
    /// The MIME type comes from the bytes themselves, not from a file name; null or empty input
    /// gives an empty string.
    /// </summary>
    private string ToBase64DataUrl(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
            return string.Empty;

        var mimeType = DetectImageMimeType(bytes);
        return $"data:{mimeType};base64,{Convert.ToBase64String(bytes)}";
    }

    // Detects the actual image format via SkiaSharp codec sniffing rather than
    // hard-coding jpeg — this path serves any image bytes regardless of format.
    private static string DetectImageMimeType(byte[] bytes)
    {
        // SKCodec.Create returns null for data it cannot decode, and any exception is caught, so
        // undecodable input ends up as application/octet-stream.
        try
        {
            using var ms = new MemoryStream(bytes);
            using var codec = SkiaSharp.SKCodec.Create(ms);
            if (codec == null)
                return "application/octet-stream";

            return codec.EncodedFormat switch
            {
                SkiaSharp.SKEncodedImageFormat.Jpeg => "image/jpeg",
                SkiaSharp.SKEncodedImageFormat.Png => "image/png",
                SkiaSharp.SKEncodedImageFormat.Gif => "image/gif",
                SkiaSharp.SKEncodedImageFormat.Webp => "image/webp",
                SkiaSharp.SKEncodedImageFormat.Bmp => "image/bmp",
                SkiaSharp.SKEncodedImageFormat.Ico => "image/x-icon",
                SkiaSharp.SKEncodedImageFormat.Heif => "image/heif",
                SkiaSharp.SKEncodedImageFormat.Avif => "image/avif",
                SkiaSharp.SKEncodedImageFormat.Wbmp => "image/vnd.wap.wbmp",
                SkiaSharp.SKEncodedImageFormat.Dng => "image/x-adobe-dng",
                SkiaSharp.SKEncodedImageFormat.Astc => "image/astc",
                SkiaSharp.SKEncodedImageFormat.Ktx => "image/ktx",
                SkiaSharp.SKEncodedImageFormat.Pkm => "image/x-pkm",
                _ => "application/octet-stream"
            };
        }
        catch
        {
            return "application/octet-stream";
        }
    }

    /// <summary>
    /// The extension picks the media type and thus the processor. A type with no processor gives a
    /// failed result with a message instead of throwing.
    /// </summary>
    public ImportFileResult ImportEntityFromPath(string filePath)
    {
        var extension = Path.GetExtension(filePath);
        var mediaType = _fileTypeMauiMapper.GetMediaTypeByExtention(extension);
        var fileProcessorService = _fileTypeMauiMapper.GetMediaProcessorService(mediaType);

        if (fileProcessorService is null)
            return new ImportFileResult { Success = false, Message = "Unsupported file type: " + extension };

        return fileProcessorService.ImportFileFromLocalPath(filePath);
    }

    /// <summary>
    /// Everything after the first comma is decoded, so the header part such as
    /// data:image/png;base64 is dropped without being read. No comma gives null, and invalid base64
    /// makes Convert.FromBase64String throw.
    /// </summary>
    public byte[]? ExtractBase64Bytes(string dataUri)
    {
        var commaIndex = dataUri.IndexOf(",");
        if (commaIndex < 0)
            return null;

        return Convert.FromBase64String(dataUri.Substring(commaIndex + 1));
    }

    /// <summary>
    /// Non-positive ids, a missing service, a failed lookup and an entity without a CloudId all
    /// give an empty string; the ?? means null is never returned.
    /// </summary>
    public string? GetVideoCloudId(int localId)
    {
        if (localId <= 0)
            return string.Empty;

        var repoResponse = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Video)?.GetByLocalId(localId);
        return repoResponse?.ResponseObject?.CloudId ?? string.Empty;
    }

    /// <summary>
    /// Cheap video availability check — a DB lookup only, no file read.
    /// </summary>
    public bool IsVideoLocallyAvailable(int localId)
    {
        if (localId <= 0)
            return false;
        // Only the success of the lookup decides the answer; the file on disk is not checked.
        var repoResponse = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Video)?.GetByLocalId(localId);
        return repoResponse?.Success == true;
    }

    /// <summary>
    /// Returns the new local id, or -1 for an empty cloud id, a missing processor or a failed
    /// import; highPriority is passed straight to the processor.
    /// </summary>
    public async Task<int> ImportImageFromCloudAsync(string cloudId, bool highPriority = false)
    {
        if (string.IsNullOrEmpty(cloudId))
            return -1;

        var processor = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Image);
        if (processor is null)
            return -1;

        var result = await processor.ImportFromCloudByCloudIdAsync(cloudId, highPriority);
        return result.Success && result.ResponseObject != null ? result.ResponseObject.LocalId : -1;
    }

    /// <summary>
    /// Downloaded here means the entity has a non-empty LocalPath; the file itself is not checked.
    /// </summary>
    public bool IsImageDownloaded(int localId)
    {
        if (localId <= 0)
            return false;

        var repoResponse = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Image)?.GetByLocalId(localId);
        return !string.IsNullOrEmpty(repoResponse?.ResponseObject?.LocalPath);
    }

    /// <summary>
    /// Same contract as ImportImageFromCloudAsync, without a priority flag.
    /// </summary>
    public async Task<int> ImportVideoFromCloudAsync(string cloudId)
    {
        if (string.IsNullOrEmpty(cloudId)) return -1;

        var processor = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Video);
        if (processor is null) return -1;

        var result = await processor.ImportFromCloudByCloudIdAsync(cloudId);
        return result.Success && result.ResponseObject != null ? result.ResponseObject.LocalId : -1;
    }

    /// <summary>
    /// Registering a key again replaces its path and MIME. The URL carries TickCount as v, so each
    /// registration yields a fresh URL, plus the access key that HandleClient requires. Nothing in
    /// this class removes entries.
    /// </summary>
    public string RegisterFile(string key, string localPath, string mime)
    {
        _registeredFiles[key] = (localPath, mime);
        return $"http://127.0.0.1:{Port}/file/{key}?v={Environment.TickCount}&k={_accessKey}";
    }

    /// <summary>
    /// A slot is taken before accepting, so with all 24 in use no new connection is accepted until
    /// one finishes. The slot is released when the handler task ends, or at once if the accept
    /// itself fails.
    /// </summary>
    private async Task ListenLoop(TcpListener listener, CancellationToken token)
    {
        int consecutiveErrors = 0;

        while (!token.IsCancellationRequested)
        {
            try
            {
                await _handlerGate.WaitAsync(token);

                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(token); }
                catch { _handlerGate.Release(); throw; }

                consecutiveErrors = 0;
                // Handling runs on its own task so this loop goes straight back to accepting.
                _ = Task.Run(async () =>
                {
                    try { await HandleClient(client); }
                    finally { _handlerGate.Release(); }
                });
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                // Only back-to-back errors count, since any successful accept resets the count.
                // Two failures and then a success leave the loop running; three in a row hand off
                // to RestartListener and end this loop, and its sibling loops end when the restart
                // cancels their token.
                consecutiveErrors++;
                // After 3 back-to-back accept failures the OS has likely wedged accept —
                // tear down and recreate the listener rather than loop on the dead socket.
                if (consecutiveErrors >= 3)
                {
                    _ = Task.Run(() => RestartListener($"accept-error:{ex.GetType().Name}"));
                    break;
                }

                // Pauses 200 ms between failed accepts; a cancellation during the pause ends the
                // loop.
                try { await Task.Delay(200, token); } catch { break; }
            }
        }
    }

    /// <summary>
    /// Serves one or more requests on one socket. It reads headers up to a blank line or about 16
    /// KB, parses the request line, answers health without a key, then checks the key and serves
    /// the route. Video and registered-file responses keep the socket for the next request, while
    /// errors and other responses end it. All exceptions are swallowed.
    /// </summary>
    private async Task HandleClient(TcpClient client)
    {
        // Count this connection for its whole life — every exit path must reach the
        // finally decrement.
        var openConnections = Interlocked.Increment(ref _activeConnections);
        if (openConnections > _peakConnections) _peakConnections = openConnections;
        try
        {
        // 128KB send buffer so writes don't stall when the reader briefly can't drain
        // as fast as the file is read.
        client.SendBufferSize = 131072;
        client.NoDelay = true;

        using (client)
        {
            var netStream = client.GetStream();
            var buf = new byte[8192];

            while (client.Connected)
            {
                // Each request starts with an empty buffer and an empty request string.
                var reqStream = new MemoryStream();
                string request = "";
                bool firstRead = true;

                do
                {
                    int read;
                    // Only the first read of a request has the 5 s idle limit; later reads of a
                    // partly received header wait without a timeout.
                    if (firstRead)
                    {
                        // Idle timeout ONLY between requests — bound to _cts so server Cancel()/
                        // Dispose unwedges the read instead of parking the handler slot forever
                        // (the exact failure mode this timeout exists to prevent).
                        using var idleCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
                        idleCts.CancelAfter(KeepAliveIdleMs);
                        try { read = await netStream.ReadAsync(buf.AsMemory(0, buf.Length), idleCts.Token); }
                        catch (OperationCanceledException) { return; }
                        firstRead = false;
                    }
                    else
                    {
                        read = await netStream.ReadAsync(buf.AsMemory(0, buf.Length));
                    }
                    // A zero-byte read means the client closed; whatever text was gathered is
                    // still checked below, and an empty request ends the loop.
                    if (read == 0) break;
                    reqStream.Write(buf, 0, read);
                    // The whole buffer is decoded again each round, so the terminator check sees a
                    // header blank line that was split across reads.
                    request = Encoding.ASCII.GetString(reqStream.ToArray());
                }
                // Stops at a CRLF or bare LF blank line. With full 8 KB reads and no blank line,
                // it stops after the third read, at 24576 characters, the first total above 16384.
                while (!request.Contains("\r\n\r\n")
                       && !request.Contains("\n\n")
                       && request.Length <= 16384); // bound header memory from misbehaving clients

                if (string.IsNullOrWhiteSpace(request))
                    break;

                // Only the method and target from the request line are used here; the other
                // headers are read later only for Range.
                var firstLine = request.Split('\n')[0].Trim();
                var requestParts = firstLine.Split(' ');
                if (requestParts.Length < 2)
                {
                    await SendError(netStream, 400);
                    return;
                }

                // The CORS preflight is answered without a key check and keeps the socket open for
                // the real request.
                if (requestParts[0] == "OPTIONS")
                {
                    const string preflightResponse =
                        "HTTP/1.1 204 No Content\r\nAccess-Control-Allow-Origin: *\r\nAccess-Control-Allow-Methods: GET\r\nAccess-Control-Allow-Headers: Range\r\nConnection: keep-alive\r\n\r\n";
                    await netStream.WriteAsync(Encoding.ASCII.GetBytes(preflightResponse));
                    continue;
                }

                // The query is cut off before unescaping, and outer slashes are trimmed, so
                // /img/42?v=... gives img/42; anything other than exactly two segments is a 404.
                var path = Uri.UnescapeDataString(requestParts[1].Split('?')[0]).Trim('/');

                var parts = path.Split('/');
                if (parts.Length != 2)
                {
                    await SendError(netStream, 404);
                    return;
                }

                // Health is handled before the access-key check because the probe sends no query
                // string.
                if (parts[0] == "health")
                {
                    const string noContent = "HTTP/1.1 204 No Content\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                    await netStream.WriteAsync(Encoding.ASCII.GetBytes(noContent));
                    return;
                }

                // The key is checked on the raw target, query included.
                if (!HasAccessKey(requestParts[1]))
                {
                    await SendError(netStream, 403);
                    return;
                }

                // Registered files continue the loop, and their response says keep-alive because
                // StreamFile defaults to it.
                if (parts[0] == "file")
                {
                    var key = parts[1];
                    if (!_registeredFiles.TryGetValue(key, out var fileReg))
                    {
                        await SendError(netStream, 404);
                        return;
                    }
                    await StreamFile(netStream, fileReg.Path, fileReg.Mime, request);
                    continue;
                }

                if (!int.TryParse(parts[1], out var localId))
                {
                    await SendError(netStream, 404);
                    return;
                }

                // Unknown routes also come back with a null path and end up as a 404 below.
                var (localPath, mime) = ResolvePath(parts[0], localId);

                if (localPath == null || !FileHelper.Exists(localPath))
                {
                    await SendError(netStream, 404);
                    return;
                }

                // Video streams are sent with keep-alive so players can issue further range
                // requests on the same connection. Everything else closes after one response.
                var keepAlive = parts[0] == "vid";
                await StreamFile(netStream, localPath, mime, request, keepAlive);
                // Fall out of the keep-alive loop for non-video responses so the socket
                // closes cleanly after one response rather than hanging on the idle read.
                if (!keepAlive) break;
            }
        }
        }
        catch
        {
            return;  // client disconnects are expected
        }
        finally
        {
            // Runs on every exit path, including early returns and exceptions, so the live count
            // stays accurate.
            Interlocked.Decrement(ref _activeConnections);
        }
    }

    /// <summary>
    /// Matches k=&lt;key&gt; as one whole &amp;-separated query parameter, compared as sent without
    /// URL-decoding. For key abc, ?v=anon&amp;k=abc passes, while ?k=abcd, or a key placed only in
    /// the path, fails.
    /// </summary>
    private bool HasAccessKey(string target)
    {
        var q = target.IndexOf('?');
        if (q < 0) return false;
        return Array.IndexOf(target[(q + 1)..].Split('&'), "k=" + _accessKey) >= 0;
    }

    /// <summary>
    /// Writes the headers, then the chosen byte range in 32 KB chunks. bytes=a-b gives a..b,
    /// bytes=a- runs to the end, and bytes=-n gives the last n bytes. The end is capped at the last
    /// byte, so on a 1000-byte file bytes=900-2000 becomes 900-999 with Content-Length 100.
    /// </summary>
    private static async Task StreamFile(NetworkStream netStream, string filePath, string mime, string request, bool keepAlive = true)
    {
        if (!FileHelper.Exists(filePath))
        {
            await SendError(netStream, 404);
            return;
        }

        using var fileStream = FileHelper.OpenRead(filePath);

        var fileLength = fileStream.Length;
        long rangeStart = 0, rangeEnd = fileLength - 1;
        bool isRangeRequest = false;

        // Only the first Range header is honoured.
        foreach (var line in request.Split('\n'))
        {
            if (!line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase)) continue;

            var rangeValue = line[6..].Trim();
            // A Range header in any unit other than bytes stops the search, and the whole file is
            // sent with 200.
            if (!rangeValue.StartsWith("bytes=")) break;

            var rangeParams = rangeValue[6..].Split('-');
            var startParsed = long.TryParse(rangeParams[0], out var parsedStart);
            long parsedEnd = 0;
            var hasEnd = rangeParams.Length > 1 && !string.IsNullOrEmpty(rangeParams[1])
                         && long.TryParse(rangeParams[1], out parsedEnd);

            // Complete range specifications (both start and end provided)
            if (startParsed && hasEnd)
            {
                rangeStart = parsedStart;
                rangeEnd = parsedEnd;
            }
            // Partial request: range start only, seek to this byte
            else if (startParsed)
            {
                rangeStart = parsedStart;
            }
            // Suffix range: serve the trailing N bytes.
            else if (hasEnd)
            {
                // On a 1000-byte file, bytes=-300 gives 700-999; a suffix longer than the file
                // starts at 0.
                rangeStart = Math.Max(0, fileLength - parsedEnd);
                rangeEnd = fileLength - 1;
            }

            if (rangeEnd >= fileLength) rangeEnd = fileLength - 1;
            // A start past the end is pulled back to it, so bytes=5000- on a 1000-byte file
            // becomes 999-999, a one-byte 206.
            if (rangeStart > rangeEnd) rangeStart = rangeEnd;

            isRangeRequest = true;
            break;
        }

        var contentLength = rangeEnd - rangeStart + 1;
        var headers = new System.Text.StringBuilder(256);
        headers.Append(isRangeRequest ? "HTTP/1.1 206 Partial Content\r\n" : "HTTP/1.1 200 OK\r\n");
        if (isRangeRequest)
            headers.Append($"Content-Range: bytes {rangeStart}-{rangeEnd}/{fileLength}\r\n");
        headers.Append($"Content-Type: {mime}\r\n");
        headers.Append($"Content-Length: {contentLength}\r\n");
        headers.Append("Accept-Ranges: bytes\r\n");
        headers.Append("Access-Control-Allow-Origin: *\r\n");
        // Responses may be cached for a day; the per-user v token and the key in the URL keep each
        // user's entries apart.
        headers.Append("Cache-Control: public, max-age=86400\r\n");
        headers.Append(keepAlive
                           ? "Connection: keep-alive\r\n\r\n"
                           : "Connection: close\r\n\r\n");

        await netStream.WriteAsync(Encoding.ASCII.GetBytes(headers.ToString()));

        fileStream.Seek(rangeStart, SeekOrigin.Begin);

        var sendBuf = new byte[32768];
        var remaining = contentLength;
        while (remaining > 0)
        {
            // Each read is capped at the bytes still owed, so the body never exceeds the announced
            // Content-Length; a file that comes up short ends the loop early.
            var bytesRead = await fileStream.ReadAsync(sendBuf.AsMemory(0, (int)Math.Min(sendBuf.Length, remaining)));
            if (bytesRead == 0) break;
            await netStream.WriteAsync(sendBuf.AsMemory(0, bytesRead));
            remaining -= bytesRead;
        }
    }

    /// <summary>
    /// Thumb routes (img, cover) prefer the Thumb variant and fall back to LocalPath, while the
    /// full routes serve LocalPath. cover and coverfull first look up the video, then its
    /// CoverImageLocalId as an image. Unknown routes and any exception during lookup give a null
    /// path.
    /// </summary>
    private (string? path, string mime) ResolvePath(string route, int localId)
    {
        try
        {
            if (route == "img")
            {
                var imgRepo = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Image).GetByLocalId(localId);
                var img = imgRepo.Success ? imgRepo.ResponseObject as ImageLocalEntity : null;
                if (img == null) return (null, string.Empty);
                var displayPath = img.GetVariant(ImageVariantType.Thumb)?.LocalPath ?? img.LocalPath;
                return (displayPath, ServerImageMime(displayPath));
            }

            if (route == "imgfull")
            {
                var imgRepo = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Image).GetByLocalId(localId);
                var img = imgRepo.Success ? imgRepo.ResponseObject as ImageLocalEntity : null;
                if (img == null) return (null, string.Empty);
                return (img.LocalPath, ServerImageMime(img.LocalPath));
            }

            if (route == "vid")
            {
                var vidRepo = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Video).GetByLocalId(localId);
                var vid = vidRepo.Success ? vidRepo.ResponseObject as VideoLocalEntity : null;
                if (vid == null || string.IsNullOrEmpty(vid.LocalPath)) return (null, string.Empty);
                // Only .webm is labelled video/webm; every other extension is served as video/mp4.
                var mime = Path.GetExtension(vid.LocalPath).ToLowerInvariant() == ".webm" ? "video/webm" : "video/mp4";
                return (vid.LocalPath, mime);
            }

            if (route == "cover")
            {
                var vidRepo = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Video).GetByLocalId(localId);
                var vid = vidRepo.Success ? vidRepo.ResponseObject as VideoLocalEntity : null;
                if (vid == null) return (null, string.Empty);
                var imgRepo = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Image).GetByLocalId(vid.CoverImageLocalId);
                var img = imgRepo.Success ? imgRepo.ResponseObject as ImageLocalEntity : null;
                if (img == null) return (null, string.Empty);
                var coverPath = img.GetVariant(ImageVariantType.Thumb)?.LocalPath ?? img.LocalPath;
                return (coverPath, ServerImageMime(coverPath));
            }

            if (route == "coverfull")
            {
                var vidRepo = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Video).GetByLocalId(localId);
                var vid = vidRepo.Success ? vidRepo.ResponseObject as VideoLocalEntity : null;
                if (vid == null) return (null, string.Empty);
                var imgRepo = _fileTypeMauiMapper.GetMediaProcessorService(MediaType.Image).GetByLocalId(vid.CoverImageLocalId);
                var img = imgRepo.Success ? imgRepo.ResponseObject as ImageLocalEntity : null;
                if (img == null) return (null, string.Empty);
                return (img.LocalPath, ServerImageMime(img.LocalPath));
            }
        }
        catch
        {
        }

        return (null, string.Empty);
    }

    /// <summary>
    /// Missing or unknown extensions default to image/jpeg; unlike ToBase64DataUrl, gif and bmp
    /// have no entry of their own here.
    /// </summary>
    private static string ServerImageMime(string path) => Path.GetExtension(path ?? "").ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".webp" => "image/webp",
        _ => "image/jpeg",
    };

    /// <summary>
    /// Every error uses the reason text Error and Connection: close; each caller returns right
    /// after, so the socket is then disposed.
    /// </summary>
    private static async Task SendError(NetworkStream stream, int code)
    {
        var resp = $"HTTP/1.1 {code} Error\r\nContent-Length: 0\r\nAccess-Control-Allow-Origin: *\r\nConnection: close\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(resp));
    }

    /// <summary>
    /// Cancels accepts and idle reads, stops the listener and disposes the handler gate; setting
    /// _disposed ends the health loop at its next wake-up and blocks further restarts.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        try { _cts.Cancel(); } catch { }
        try { _listener?.Stop(); } catch { }
        try { _handlerGate.Dispose(); } catch { }
    }
}
