// Part of the Windows SDK stand-in (no public counterpart): the GoPro camera the host's Bluetooth reports.
//
// Setting: while the environment variable STUB_GOPRO_FOLDER (the GoPro stand-in's folder, see stubs/GoPro) is set,
// the host has a Bluetooth LE adapter whose radio is on, and a scan for LE association endpoints finds one camera,
// "GoPro <folder name>". Unset, the host has no Bluetooth.
using Windows.Devices.Enumeration;

namespace Windows.Devices.Bluetooth;

internal static class GoProStandInDevice
{
    internal const string SettingName = "STUB_GOPRO_FOLDER";

    /// <summary>The camera as a Bluetooth LE association endpoint, or null when the setting is unset.</summary>
    internal static DeviceInformation? Current
    {
        get
        {
            string? folder = Environment.GetEnvironmentVariable(SettingName)?.Trim();
            if (string.IsNullOrEmpty(folder)) return null;
            string name = "GoPro " + Path.GetFileName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar));
            return new DeviceInformation("BluetoothLE#BluetoothLE-gopro-stand-in:" + name, name, DeviceInformationKind.AssociationEndpoint,
                new Dictionary<string, object> { ["System.Devices.Aep.Bluetooth.Le.IsConnectable"] = true, ["System.Devices.Aep.IsConnected"] = false });
        }
    }
}
