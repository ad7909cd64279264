// Part of the Windows SDK stand-in (no public counterpart): the picture-folder webcam.
//
// Setting: the environment variable STUB_WEBCAM_FOLDER names a folder on this machine. When it is
// set and the folder holds picture files (.jpg .jpeg .png .bmp .gif .webp), the host has one
// video-capture device, "Picture folder webcam (<folder name>)", whose frames are those pictures,
// decoded with SkiaSharp, one after the other in file-name order (then from the first again), at
// FramesPerSecond. Every frame has the size of the first picture (others are scaled to it). When the
// variable is unset, or the folder is missing or holds no pictures, the host has no camera.
using SkiaSharp;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;

namespace Windows.Media.Capture;

internal sealed class PictureFolderWebcam
{
    internal const string SettingName = "STUB_WEBCAM_FOLDER";
    internal const uint FramesPerSecond = 15;

    private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" };
    private static readonly object CacheGate = new();
    private static PictureFolderWebcam? _cached;

    private readonly object _gate = new();
    private int _next;

    private PictureFolderWebcam(string folder, int width, int height)
    {
        Folder = folder;
        Width = width;
        Height = height;
        Device = new DeviceInformation("picture-folder-webcam:" + folder,
            "Picture folder webcam (" + Path.GetFileName(folder) + ")", DeviceInformationKind.DeviceInterface);
    }

    internal string Folder { get; }

    internal int Width { get; }

    internal int Height { get; }

    internal DeviceInformation Device { get; }

    /// <summary>The webcam the setting names now, or null when there is none.</summary>
    internal static PictureFolderWebcam? Current
    {
        get
        {
            string? setting = Environment.GetEnvironmentVariable(SettingName);
            if (string.IsNullOrWhiteSpace(setting)) return null;
            string folder = Path.GetFullPath(setting.Trim());
            lock (CacheGate)
            {
                if (_cached is not null && _cached.Folder == folder && _cached.Pictures().Count > 0) return _cached;
                _cached = null;
                if (!Directory.Exists(folder)) return null;
                foreach (string first in PicturesIn(folder))
                {
                    using SKCodec? codec = SKCodec.Create(first);
                    if (codec is null) continue;
                    _cached = new PictureFolderWebcam(folder, codec.Info.Width, codec.Info.Height);
                    return _cached;
                }
                return null;
            }
        }
    }

    internal IReadOnlyList<string> Pictures() => Directory.Exists(Folder) ? PicturesIn(Folder) : Array.Empty<string>();

    private static IReadOnlyList<string> PicturesIn(string folder) =>
        Directory.EnumerateFiles(folder)
            .Where(f => PictureExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
            .OrderBy(f => f, StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// The next picture as a Bgra8 premultiplied frame of the webcam's size. Pictures that cannot be
    /// decoded are skipped; with none decodable left, the camera is gone (IOException).
    /// </summary>
    internal SoftwareBitmap NextFrame()
    {
        IReadOnlyList<string> pictures = Pictures();
        for (int tries = 0; tries < pictures.Count; tries++)
        {
            string file;
            lock (_gate)
            {
                file = pictures[_next % pictures.Count];
                _next = (_next + 1) % pictures.Count;
            }
            using SKBitmap? decoded = SKBitmap.Decode(file);
            if (decoded is null) continue;
            if (decoded.Width == Width && decoded.Height == Height)
                return SoftwareBitmap.FromSkia(decoded, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            using SKBitmap? scaled = decoded.Resize(new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Premul),
                new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            if (scaled is null) continue;
            return SoftwareBitmap.FromSkia(scaled, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
        }
        throw new IOException($"The picture folder '{Folder}' holds no picture that can be decoded.");
    }
}
