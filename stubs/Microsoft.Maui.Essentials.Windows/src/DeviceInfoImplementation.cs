// Stands in for MAUI Essentials' Windows DeviceInfo: this machine's name, operating system and firmware-reported maker and model.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Essentials.Windows;

sealed class DeviceInfoImplementation : IDeviceInfo
{
    /// <summary>
    /// Read from Linux firmware files, so empty where those files are absent; MAUI's Windows
    /// DeviceInfo asks the system instead.
    /// </summary>
    public string Model { get; } = ReadDmi("product_name");
    public string Manufacturer { get; } = ReadDmi("sys_vendor");
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;

    static string ReadDmi(string field)
    {
        var path = Path.Combine("/sys/class/dmi/id", field);
        try
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
        catch (IOException) { return string.Empty; }
        catch (UnauthorizedAccessException) { return string.Empty; }
    }
}
