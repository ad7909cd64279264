namespace GalriVio.Client.PrintLibrary.Interfaces;

/// <summary>
/// Lists the PixCut devices the platform can reach and opens a connection to one of them.
/// </summary>
public interface IPixCutDeviceProvider
{
    IReadOnlyList<PixCutDeviceDescriptor> Enumerate();

    IPixCutTransport Open(string deviceId);
}
