/*
 * Drives a Wi-Fi-connected action camera over plain HTTP GETs: keep-alive, shutter start and stop,
 * photo/video mode switching, live-preview stream control and downloading the newest media file.
 * All calls share one static HttpClient, replaceable through SetHttpClient, and two base
 * addresses, one for the newer camera API and one for the older control API. Network and HTTP
 * failures do not reach the caller; they become false or a failed DownloadResult, and mode changes
 * and transfers are also reported as telemetry events. Downloading the newest file runs media
 * listing, then folder and file selection, then a streamed copy to disk.
 */
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services;
using GalriVio.Client.CaptureLibrary.Services;
using Newtonsoft.Json;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers
{
    internal static class GoProHttpHelper
    {
        private const int PresetGroupVideo = 1000;
        private const int PresetGroupPhoto = 1001;

        /// <summary>
        /// A new Uri is built on each access from the result of GoProAddress.Http.
        /// </summary>
        private static Uri BaseUri => new(GoProAddress.Http("http://10.5.5.9:8080/"));   // keep_alive, shutter, presets, media
        private static Uri StreamControlUri => new(GoProAddress.Http("http://10.5.5.9/gp/gpControl/")); // mode, stream (live preview)
        /// <summary>
        /// Requests on the default client give up after five seconds, which the callers turn into a
        /// false result.
        /// </summary>
        private static readonly HttpClient DefaultHttp = new() { Timeout = TimeSpan.FromSeconds(5) };
        private static HttpClient _http = DefaultHttp;

        /// <summary>
        /// Passing null restores the default client; the choice affects every later call from all
        /// callers.
        /// </summary>
        internal static void SetHttpClient(HttpClient client) => _http = client ?? DefaultHttp;
        private static HttpClient Http => _http;

        /// <summary>Quick GET on `/gopro/camera/keep_alive`; true when the camera answers with success.</summary>
        public static async Task<bool> IsGoProWifiReachableAsync(CancellationToken ct = default)
        {
            // Cancellation, timeout and connection errors all land in the catch and read as
            // unreachable.
            try
            {
                using var response = await Http.GetAsync(new Uri(BaseUri, "gopro/camera/keep_alive"), ct);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only the HTTP status is checked; the response body is ignored.
        /// </summary>
        public static async Task<bool> ShutterStartAsync(CancellationToken ct = default)
        {
            try
            {
                using var response = await Http.GetAsync(new Uri(BaseUri, "gopro/camera/shutter/start"), ct);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        public static async Task<bool> ShutterStopAsync(CancellationToken ct = default)
        {
            try
            {
                using var response = await Http.GetAsync(new Uri(BaseUri, "gopro/camera/shutter/stop"), ct);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Preset-group jump first: 1000 = Video, 1001 = Photo.
        /// Falls back to the legacy `command/mode` (0 = Video, 1,0 = Photo) for firmware that predates `set_group`.
        /// </summary>
        public static async Task<bool> ChangeModeAsync(bool isVideo, CancellationToken ct = default)
        {
            // Example: isVideo false tries set_group?id=1001 first and, if that fails for any
            // reason, command/mode?p=1,0 on the control address.
            int group = isVideo ? PresetGroupVideo : PresetGroupPhoto;
            if (await TrySendModeAsync("set_group", new Uri(BaseUri, $"gopro/camera/presets/set_group?id={group}"), isVideo, ct))
                return true;

            string command = isVideo ? "command/mode?p=0" : "command/mode?p=1,0";
            return await TrySendModeAsync("legacy", new Uri(StreamControlUri, command), isVideo, ct);
        }

        /// <summary>
        /// Sends one mode request and records a mode-change event tagged with the mode and route;
        /// the outcome is ok, http_ plus the status code such as http_404, or the exception type
        /// name.
        /// </summary>
        private static async Task<bool> TrySendModeAsync(string via, Uri uri, bool isVideo, CancellationToken ct)
        {
            string mode = isVideo ? "Video" : "Photo";
            try
            {
                using var response = await Http.GetAsync(uri, ct);
                bool ok = response.IsSuccessStatusCode;
                GoProTelemetry.Event("gopro_mode_change",
                    ("mode", mode), ("via", via), ("outcome", ok ? "ok" : $"http_{(int)response.StatusCode}"));
                return ok;
            }
            catch (Exception ex)
            {
                GoProTelemetry.Event("gopro_mode_change",
                    ("mode", mode), ("via", via), ("outcome", ex.GetType().Name));
                return false;
            }
        }

        // GoPro 8-char folder rule (e.g. 100GOPRO) — tells camera folders apart from other folders under DCIM.
        public static bool IsGoProFolder(string name)
            => name is { Length: 8 } && char.IsDigit(name[0]) && char.IsDigit(name[1]) && char.IsDigit(name[2])
                && name.EndsWith("GOPRO", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Newest downloadable camera file as (directory, fileName), read from `media/list`.
        /// Camera folders are searched first, then in descending name order; within a folder the last entry of
        /// the file array wins. <paramref name="accept"/> is an optional name filter (e.g. `.jpg`-only for photos).
        /// Returns null when no file matches or the camera is unreachable.
        /// </summary>
        public static async Task<(string Directory, string FileName)?> GetLastMediaFileAsync(
            CancellationToken ct = default, Func<string, bool>? accept = null)
        {
            try
            {
                // A non-success status throws here and, like malformed JSON, ends in the
                // unreachable outcome.
                using var resp = await Http.GetAsync(new Uri(BaseUri, "gopro/media/list"), ct);
                resp.EnsureSuccessStatusCode();
                // Unknown JSON fields are ignored, so only the folder and file names matter for
                // binding.
                var list = JsonConvert.DeserializeObject<MediaList>(await resp.Content.ReadAsStringAsync(ct),
                    new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore });
                // A null body or an empty media array reports no_media.
                if (list?.media == null || list.media.Length == 0)
                {
                    ReportTransfer("no_media");
                    return null;
                }
                // Real camera folders first, then reverse-alphabetical so the highest-numbered folder is searched first.
                foreach (var dir in list.media.Where(m => m?.fs != null && m.fs.Length > 0)
                    .OrderByDescending(m => IsGoProFolder(m.d) ? 1 : 0)
                    .ThenByDescending(m => m.d, StringComparer.OrdinalIgnoreCase))
                {
                    // Array tail first; the first name that passes <paramref name="accept"/> wins.
                    for (int i = dir.fs.Length - 1; i >= 0; i--)
                    {
                        // Null entries and empty names are skipped, so a folder whose names all
                        // fail moves the search to the next folder; e.g. folders 100GOPRO,
                        // 101GOPRO and MISC are searched as 101GOPRO, 100GOPRO, MISC.
                        string? name = dir.fs[i]?.n;
                        if (!string.IsNullOrEmpty(name) && (accept == null || accept(name)))
                            return (dir.d, name);
                    }
                }
                // Reached when folders exist but no name qualified; the outcome tells an
                // unfiltered search apart from one whose filter rejected everything.
                ReportTransfer(accept == null ? "no_media" : "no_media_of_kind");
                return null;
            }
            catch
            {
                ReportTransfer("unreachable");
                return null;
            }
        }

        /// <summary>
        /// Suffix checks ignore case, so CLIP.MP4 and clip.mov both count; a null name throws.
        /// </summary>
        public static bool IsVideoFileName(string name)
            => name.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".mov", StringComparison.OrdinalIgnoreCase);

        public static bool IsPhotoFileName(string name)
            => name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// kb_transferred is whole kibibytes by integer division, e.g. 1536 bytes gives 1 and
        /// anything under 1024 gives 0.
        /// </summary>
        private static void ReportTransfer(string outcome, long bytes = 0, long elapsedMs = 0)
            => GoProTelemetry.Event("gopro_video_transfer",
                ("outcome", outcome), ("kb_transferred", bytes / 1024), ("elapsed_ms", elapsedMs));

        /// <summary>
        /// Streams <c>GET http://10.5.5.9:8080/videos/DCIM/{directory}/{fileName}</c> into <paramref name="targetPath"/>;
        /// deletes the file if the response turned out to be empty.
        /// </summary>
        public static async Task<DownloadResult> DownloadMediaAsync(string directory, string fileName, string targetPath,
            CancellationToken ct = default)
        {
            // Each download emits started plus exactly one final outcome: ok, empty, cancelled or
            // error.
            ReportTransfer("started");
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var downloadUri = new Uri(BaseUri, $"videos/DCIM/{directory}/{fileName}");
                // The target folder is created first so the file can be created inside it.
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
                // ResponseHeadersRead lets the body stream to disk in 81920-byte chunks instead of
                // being buffered whole in memory.
                using var response = await Http.GetAsync(downloadUri, HttpCompletionOption.ResponseHeadersRead, ct);
                response.EnsureSuccessStatusCode();

                await using var source = await response.Content.ReadAsStreamAsync(ct);
                await using var fileStream = GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Create(targetPath);
                await source.CopyToAsync(fileStream, 81920, ct);

                var downloadedFile = new FileInfo(targetPath);
                // A zero-length result is deleted and reported as empty instead of being returned
                // as a success.
                if (downloadedFile.Length <= 0)
                {
                    GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Delete(targetPath);
                    ReportTransfer("empty", 0, sw.ElapsedMilliseconds);
                    return new DownloadResult(false, null);
                }

                ReportTransfer("ok", downloadedFile.Length, sw.ElapsedMilliseconds);
                return new DownloadResult(true, targetPath);
            }
            catch (Exception ex)
            {
                // OperationCanceledException and its subclasses, which include HttpClient
                // timeouts, are labelled cancelled; everything else is labelled error, and both
                // return a failed result.
                ReportTransfer(ex is OperationCanceledException ? "cancelled" : "error", 0, sw.ElapsedMilliseconds);
                return new DownloadResult(false, null);
            }
        }

        /// <summary>
        /// Resolves the newest camera file via <see cref="GetLastMediaFileAsync"/> and downloads exactly that one
        /// into <paramref name="targetPath"/>.
        /// </summary>
        public static async Task<DownloadResult> DownloadLastMediaAsync(string targetPath, CancellationToken ct = default,
            Func<string, bool>? accept = null)
        {
            // The filter is forwarded, so passing IsPhotoFileName downloads the newest photo
            // rather than a newer video.
            var last = await GetLastMediaFileAsync(ct, accept);
            if (last is null)
                return new DownloadResult(false, null);

            return await DownloadMediaAsync(last.Value.Directory, last.Value.FileName, targetPath, ct);
        }

        /// <summary>
        /// (Re)starts the camera's live-preview stream with the `gpStream` restart command.
        /// </summary>
        public static async Task<bool> StartStreamAsync(CancellationToken ct = default)
        {
            try
            {
                // Uses the control address, not the base one, like the legacy mode command.
                var uri = new Uri(StreamControlUri, "execute?p1=gpStream&c1=restart");
                using var response = await Http.GetAsync(uri, ct);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors StartStreamAsync with the stop command; failures return false.
        /// </summary>
        public static async Task<bool> StopStreamAsync(CancellationToken ct = default)
        {
            try
            {
                var uri = new Uri(StreamControlUri, "execute?p1=gpStream&c1=stop");
                using var response = await Http.GetAsync(uri, ct);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Property names match the JSON keys of the media list: d is a folder name, fs its files
        /// and n a file name, as read by GetLastMediaFileAsync.
        /// </summary>
        [Serializable]
        public class MediaList
        {
            public string? id { get; set; }
            public Media[] media { get; set; } = Array.Empty<Media>();
        }

        [Serializable]
        public class Media
        {
            public string d { get; set; } = "";
            public MediaFile[] fs { get; set; } = Array.Empty<MediaFile>();
        }

        [Serializable]
        public class MediaFile
        {
            public string? n { get; set; }
            public string? cre { get; set; }
            public string? mod { get; set; }
            public string? glrv { get; set; }
            public string? ls { get; set; }
            public string? s { get; set; }
        }

        /// <summary>
        /// FilePath is set only when Success is true; every failure path returns null.
        /// </summary>
        public sealed record DownloadResult(bool Success, string? FilePath);
    }
}
