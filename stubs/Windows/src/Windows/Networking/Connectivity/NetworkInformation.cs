// Stands in for Windows.Networking.Connectivity.NetworkInformation of the Windows SDK projection. The
// stand-in host has no Windows connection profiles: GetInternetConnectionProfile gives null, as on
// Windows with no internet connection profile.
namespace Windows.Networking.Connectivity;

public static class NetworkInformation
{
    public static ConnectionProfile? GetInternetConnectionProfile() => null;
}
