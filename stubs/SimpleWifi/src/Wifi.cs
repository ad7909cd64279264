// Stands in for SimpleWifi.Wifi: the machine's Wi-Fi adapters and the access points they see. No Wi-Fi adapter
// is present behind the stand-in, so it sees no access point.
namespace SimpleWifi;

public class Wifi
{
    public List<AccessPoint> GetAccessPoints()
    {
        return new List<AccessPoint>();
    }
}
