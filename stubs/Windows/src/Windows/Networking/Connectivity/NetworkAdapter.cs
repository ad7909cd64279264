// Stands in for Windows.Networking.Connectivity.NetworkAdapter of the Windows SDK projection: a
// network adapter. The stand-in host hands none out (it has no Wi-Fi adapter).
using Windows.Foundation;

namespace Windows.Networking.Connectivity;

public sealed class NetworkAdapter
{
    private NetworkAdapter()
    {
    }

    public Guid NetworkAdapterId { get; }

    public IAsyncOperation<ConnectionProfile?> GetConnectedProfileAsync() =>
        TaskAsyncOperation<ConnectionProfile?>.FromResult(null);
}
