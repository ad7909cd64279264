using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Event;

/// <summary>
/// Answer to save-event and get-event calls. The version and update time come apart from the event.
/// </summary>
public class SaveEventResponse : UserDataResponse
{
    public EventDtoModel? Event { get; set; }

    public long ServerVersion { get; set; }

    public DateTime ServerUpdatedAtUtc { get; set; }

    public List<SyncConflict> Conflicts { get; set; } = new();
}
