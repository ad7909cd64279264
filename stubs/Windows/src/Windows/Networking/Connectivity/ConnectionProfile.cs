// Stands in for Windows.Networking.Connectivity.ConnectionProfile of the Windows SDK projection: a
// network connection. The stand-in host has no Windows connection profiles, so none is handed out.
namespace Windows.Networking.Connectivity;

public sealed class ConnectionProfile
{
    private ConnectionProfile()
    {
    }

    public string ProfileName { get; } = string.Empty;

    public WlanConnectionProfileDetails? WlanConnectionProfileDetails => null;
}
