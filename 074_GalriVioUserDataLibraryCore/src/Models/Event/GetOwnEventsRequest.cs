namespace GalriVio.UserDataLibrary.Core.Models.Event;

public class GetOwnEventsRequest
{
    // How many events to list at most.
    public int Count { get; set; }
}
