/*
 * Empty marker message type with no data; only its type carries meaning.
 */
namespace GalriVio.Client.InAppLibrary.Messages
{
    public sealed class TriggerDashboardMessage { }
}
