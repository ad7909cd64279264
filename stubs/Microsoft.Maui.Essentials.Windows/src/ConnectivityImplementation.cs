// Stands in for MAUI Essentials' Windows Connectivity: read from this machine's network interfaces.
using System.Net.NetworkInformation;
using Microsoft.Maui.Networking;

namespace Microsoft.Maui.Essentials.Windows;

sealed class ConnectivityImplementation : IConnectivity
{
    EventHandler<ConnectivityChangedEventArgs>? connectivityChanged;

    /// <summary>
    /// Internet whenever any non-loopback interface is up, with no check that anything can be
    /// reached; MAUI's Windows Connectivity reads the connection profile and can also give Local or
    /// ConstrainedInternet.
    /// </summary>
    public NetworkAccess NetworkAccess => UpInterfaces().Any() ? NetworkAccess.Internet : NetworkAccess.None;

    public IEnumerable<ConnectionProfile> ConnectionProfiles => UpInterfaces()
        .Select(n => n.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
            NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT
                or NetworkInterfaceType.FastEthernetFx or NetworkInterfaceType.Ethernet3Megabit => ConnectionProfile.Ethernet,
            NetworkInterfaceType.Wman or NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,
            _ => ConnectionProfile.Unknown,
        })
        .Distinct()
        .ToList();

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
    {
        add
        {
            if (connectivityChanged is null)
                NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            connectivityChanged += value;
        }
        remove
        {
            connectivityChanged -= value;
            if (connectivityChanged is null)
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        }
    }

    void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e) =>
        connectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));

    static IEnumerable<NetworkInterface> UpInterfaces() => NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
}
