// Stands in for Windows.Networking.Connectivity.WlanConnectionProfileDetails of the Windows SDK
// projection: the Wi-Fi details of a connection.
namespace Windows.Networking.Connectivity;

public sealed class WlanConnectionProfileDetails
{
    private WlanConnectionProfileDetails()
    {
    }

    public string GetConnectedSsid() => string.Empty;
}
