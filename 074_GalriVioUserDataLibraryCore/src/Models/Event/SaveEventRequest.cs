using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Event;

public class SaveEventRequest
{
    public EventDtoModel Event { get; set; }

    /// <summary>
    /// The server version this edit was based on.
    /// </summary>
    public long ExpectedServerVersion { get; set; }

    public SyncChangeSet? Changes { get; set; }
}
