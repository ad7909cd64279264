// Stands in for SimpleWifi.AccessPoint: one Wi-Fi network an adapter sees. The stand-in Wifi finds none, so none
// is ever made.
namespace SimpleWifi;

public class AccessPoint
{
    internal AccessPoint()
    {
    }

    /// <summary>The network's SSID.</summary>
    public string Name { get; } = "";

    public bool IsConnected { get; }
}
