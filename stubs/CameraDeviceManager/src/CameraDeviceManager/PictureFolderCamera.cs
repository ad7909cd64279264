// Part of the camera vendors' device manager stand-in (no public counterpart): the picture-folder DSLR.
//
// Setting: the environment variable STUB_DSLR_FOLDER names a folder on this machine. When it is set and the
// folder holds picture files (.jpg .jpeg .png .bmp .gif .webp), a scan connects one camera, "Picture folder
// DSLR (<folder name>)", whose live-view frames and shots are those pictures as JPEG (others than JPEG are
// encoded with SkiaSharp), one after the other in file-name order (then from the first again). A shot is
// announced through PhotoCaptured as IMG_nnnn.JPG and TransferFile hands its bytes over, as the SDK does. Its
// settings hold the values they are set to. It records no movies. Unset, or with no pictures, there is none.
using System.Security.Cryptography;
using System.Text;
using BaseCameraDevice.Classes;
using SkiaSharp;

namespace CameraDeviceManager;

internal sealed class PictureFolderCamera : BaseCameraDevice.BaseCameraDevice
{
    internal const string SettingName = "STUB_DSLR_FOLDER";

    private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" };

    private readonly object _gate = new();
    private int _next;
    private int _shots;
    private bool _liveView;

    private PictureFolderCamera(string folder)
    {
        Folder = folder;
        DeviceName = "Picture folder DSLR (" + Path.GetFileName(folder) + ")";
        Manufacturer = "Picture folder";
        SerialNumber = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(folder)))[..12];
        IsConnected = true;
        Mode = Setting("Mode", "M", "P", "Av", "Tv", "M");
        IsoNumber = Setting("Iso", "100", "100", "200", "400", "800", "1600");
        ShutterSpeed = Setting("ShutterSpeed", "1/125", "1/30", "1/60", "1/125", "1/250");
        FNumber = Setting("Aperture", "5.6", "4.0", "5.6", "8.0");
        WhiteBalance = Setting("WhiteBalance", "Auto", "Auto", "Daylight", "Cloudy", "Tungsten");
        ExposureCompensation = Setting("ExposureCompensation", "0", "-1", "0", "+1");
        FocusMode = Setting("FocusMode", "AF-S", "AF-S", "MF");
        CompressionSetting = Setting("ImageQuality", "JPEG Fine", "JPEG Fine");
        ExposureMeteringMode = Setting("MeteringMode", "Evaluative", "Evaluative");
    }

    internal string Folder { get; }

    /// <summary>
    /// The camera the setting names now: <paramref name="connected"/> when it is that folder's camera, a new
    /// one for another folder, null when there is none.
    /// </summary>
    internal static PictureFolderCamera? Find(PictureFolderCamera? connected)
    {
        string? setting = Environment.GetEnvironmentVariable(SettingName);
        if (string.IsNullOrWhiteSpace(setting)) return null;
        string folder = Path.GetFullPath(setting.Trim());
        if (PicturesIn(folder).Count == 0) return null;
        return connected is not null && connected.Folder == folder ? connected : new PictureFolderCamera(folder);
    }

    internal void Disconnect() => IsConnected = false;

    public override void StartLiveView() => _liveView = IsConnected ? true : throw NotConnected();

    public override void StopLiveView() => _liveView = false;

    public override byte[]? GetLiveViewImage() => _liveView ? NextPictureAsJpeg() : null;

    public override void CapturePhoto()
    {
        if (!IsConnected) throw NotConnected();
        byte[] jpeg = NextPictureAsJpeg();
        int number = Interlocked.Increment(ref _shots);
        OnPhotoCaptured(new PhotoCapturedEventArgs { FileName = $"IMG_{number:0000}.JPG", Handle = jpeg });
    }

    /// <summary>The handle is the shot's JPEG, as CapturePhoto announced it.</summary>
    public override void TransferFile(object? handle, string path)
    {
        if (handle is not byte[] jpeg) throw new DeviceException("The camera has no such file.", 0x2009);
        File.WriteAllBytes(path, jpeg);
    }

    public override void StartRecordMovie() => throw new DeviceException("The picture-folder camera records no movies.", 0x2005);

    public override void StopRecordMovie() => throw new DeviceException("The picture-folder camera records no movies.", 0x2005);

    private static PropertyValue<long> Setting(string name, string value, params string[] values)
    {
        var setting = new PropertyValue<long> { Name = name, Value = value, IsEnabled = true };
        foreach (var v in values) setting.Values.Add(v);
        return setting;
    }

    private static IReadOnlyList<string> PicturesIn(string folder) =>
        Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder)
                .Where(f => PictureExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList()
            : Array.Empty<string>();

    /// <summary>
    /// The next picture as JPEG bytes. Pictures that cannot be decoded are skipped; with none left, the camera
    /// is gone (it reports itself not connected).
    /// </summary>
    private byte[] NextPictureAsJpeg()
    {
        IReadOnlyList<string> pictures = PicturesIn(Folder);
        for (int tries = 0; tries < pictures.Count; tries++)
        {
            string file;
            lock (_gate)
            {
                file = pictures[_next % pictures.Count];
                _next = (_next + 1) % pictures.Count;
            }
            if (Path.GetExtension(file).ToLowerInvariant() is ".jpg" or ".jpeg")
                return File.ReadAllBytes(file);
            using SKBitmap? decoded = SKBitmap.Decode(file);
            using SKData? jpeg = decoded?.Encode(SKEncodedImageFormat.Jpeg, 90);
            if (jpeg is not null) return jpeg.ToArray();
        }
        IsConnected = false;
        throw NotConnected();
    }
}
