// Stands in for SimpleWifi.AccessPoint: one Wi-Fi network an adapter sees. The stand-in Wifi makes one only for the
// GoPro stand-in's network.
namespace SimpleWifi;

public class AccessPoint
{
    internal AccessPoint(string name, bool isConnected)
    {
        Name = name;
        IsConnected = isConnected;
    }

    /// <summary>The network's SSID.</summary>
    public string Name { get; }

    public bool IsConnected { get; }
}
