// Stands in for a GoPro camera as the GoPro part reaches it over the camera's Wi-Fi (090 GoProController and
// GoProKeepAliveService, 031 GoProHttpHelper and GoProProviderBase): its HTTP API, which answers at 10.5.5.9 on
// port 80 (/gp/gpControl: mode, shutter, status, preview stream) and port 8080 (OpenGoPro: keep-alive, shutter,
// preset groups, media list and download). Both sets of paths are served on the one loopback port; the program
// sends them there when GALRIVIO_GOPRO_ADDRESS names it.
//
// The camera's lens sees the pictures (.jpg, .jpeg) at the top of its folder, in name order, then from the first
// again. A shutter press in photo mode writes the next of them to the card, <folder>/DCIM/100GOPRO/GOPRnnnn.JPG.
// In video mode the shutter starts and stops recording (status 10, encoding), and no movie is written: the
// stand-in records no video. The preview stream is accepted and never sent.
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace GoPro;

/// <summary>The stand-in camera: <see cref="Create"/> builds it, the program's Main or a test starts it.</summary>
public static class GoProStandIn
{
    /// <summary>The setting that names the camera's folder; the host's Bluetooth and Wi-Fi report the camera while it is set.</summary>
    public const string FolderSetting = "STUB_GOPRO_FOLDER";

    /// <summary>
    /// Builds the camera's server for <paramref name="url"/> (a loopback address; port 0 takes a free one, read
    /// back from <c>app.Urls</c> once started), its pictures and card in <paramref name="folder"/>.
    /// </summary>
    public static WebApplication Create(string url, string folder)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var camera = new Camera(folder);

        // Port 80: the legacy gpControl API.
        app.MapGet("/gp/gpControl/command/mode", (string p) => camera.SetMode(video: p == "0"));
        app.MapGet("/gp/gpControl/command/shutter", (string p) => camera.Shutter(p == "1"));
        app.MapGet("/gp/gpControl/execute", () => Results.Json(new JsonObject()));
        app.MapGet("/gp/gpControl/status", () => camera.Status());

        // Port 8080: OpenGoPro.
        app.MapGet("/gopro/camera/keep_alive", () => Results.Json(new JsonObject()));
        app.MapGet("/gopro/camera/shutter/start", () => camera.Shutter(true));
        app.MapGet("/gopro/camera/shutter/stop", () => camera.Shutter(false));
        app.MapGet("/gopro/camera/presets/set_group", (int id) => id is 1000 or 1001
            ? camera.SetMode(video: id == 1000)
            : Results.BadRequest(new JsonObject { ["error"] = "unknown preset group" }));
        app.MapGet("/gopro/media/list", () => camera.MediaList());
        app.MapGet("/videos/DCIM/{directory}/{file}", (string directory, string file) => camera.Download(directory, file));
        return app;
    }

    private sealed class Camera(string folder)
    {
        private const string CardFolder = "100GOPRO";
        private readonly object _gate = new();
        private readonly string _folder = Path.GetFullPath(folder);
        private bool _video;
        private bool _recording;
        private int _next;

        private string Dcim => Path.Combine(_folder, "DCIM");

        public IResult SetMode(bool video)
        {
            lock (_gate)
            {
                if (_recording) return Results.Conflict(new JsonObject { ["error"] = "busy recording" });
                _video = video;
            }
            return Results.Json(new JsonObject());
        }

        public IResult Shutter(bool on)
        {
            lock (_gate)
            {
                if (_video)
                {
                    _recording = on;
                    return Results.Json(new JsonObject());
                }
                if (!on) return Results.Json(new JsonObject());
                var seen = Directory.Exists(_folder)
                    ? Directory.EnumerateFiles(_folder).Where(f => Path.GetExtension(f).ToLowerInvariant() is ".jpg" or ".jpeg")
                        .OrderBy(f => f, StringComparer.Ordinal).ToList()
                    : [];
                if (seen.Count == 0) return Results.Problem("The camera's folder holds no .jpg picture.", statusCode: 500);
                var card = Directory.CreateDirectory(Path.Combine(Dcim, CardFolder)).FullName;
                int number = Directory.EnumerateFiles(card, "GOPR*.JPG")
                    .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f)[4..], out var n) ? n : 0)
                    .DefaultIfEmpty(0).Max() + 1;
                File.Copy(seen[_next++ % seen.Count], Path.Combine(card, $"GOPR{number:0000}.JPG"));
                return Results.Json(new JsonObject());
            }
        }

        /// <summary>The status registers the code reads: 8 busy, 10 encoding.</summary>
        public IResult Status()
        {
            lock (_gate)
                return Results.Json(new JsonObject { ["status"] = new JsonObject { ["8"] = 0, ["10"] = _recording ? 1 : 0 } });
        }

        public IResult MediaList()
        {
            var media = new JsonArray();
            if (Directory.Exists(Dcim))
            {
                foreach (var directory in Directory.EnumerateDirectories(Dcim).OrderBy(d => d, StringComparer.Ordinal))
                {
                    var files = new JsonArray();
                    foreach (var file in Directory.EnumerateFiles(directory).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var info = new FileInfo(file);
                        string written = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
                        files.Add(new JsonObject { ["n"] = info.Name, ["cre"] = written, ["mod"] = written, ["s"] = info.Length.ToString(CultureInfo.InvariantCulture) });
                    }
                    media.Add(new JsonObject { ["d"] = Path.GetFileName(directory), ["fs"] = files });
                }
            }
            return Results.Json(new JsonObject { ["id"] = "1", ["media"] = media });
        }

        public IResult Download(string directory, string file)
        {
            var path = Path.GetFullPath(Path.Combine(Dcim, directory, file));
            return path.StartsWith(Dcim + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(path)
                ? Results.File(path, "application/octet-stream")
                : Results.NotFound();
        }
    }
}
