namespace GalriVio.UserDataLibrary.Core.Models.Event;

public class GetEventRequest
{
    public string CloudId { get; set; }

    /// <summary>
    /// The server version the client holds.
    /// </summary>
    public long ExpectedServerVersion { get; set; }

    public bool ForceSendSettings { get; set; }
}
