// Stands in for SimpleWifi.Wifi: the machine's Wi-Fi adapters and the access points they see. No Wi-Fi adapter
// is present behind the stand-in, so it sees no access point, with one exception: while the GoPro stand-in's
// setting STUB_GOPRO_FOLDER is set, the machine is on that camera's network, "GoPro <folder name>" (the program
// reaches the camera itself at GALRIVIO_GOPRO_ADDRESS).
namespace SimpleWifi;

public class Wifi
{
    public List<AccessPoint> GetAccessPoints()
    {
        string? goPro = Environment.GetEnvironmentVariable("STUB_GOPRO_FOLDER")?.Trim();
        if (string.IsNullOrEmpty(goPro))
            return new List<AccessPoint>();
        return new List<AccessPoint> { new("GoPro " + Path.GetFileName(Path.GetFullPath(goPro).TrimEnd(Path.DirectorySeparatorChar)), true) };
    }
}
