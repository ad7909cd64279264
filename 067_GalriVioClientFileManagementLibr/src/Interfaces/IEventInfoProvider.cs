/*
 * Contract for mapping a local integer id to the event's cloud identifier string.
 */
namespace GalriVio.Client.FileManagementLibrary.Interfaces;

public interface IEventInfoProvider
{
    string GetEventClouId(int localId);
}
