/*
 * Extends UserDataResponse with an Events list that starts empty, not null.
 */
using GalriVio.UserDataLibrary.Core.Models.Api;

namespace GalriVio.UserDataLibrary.Core.Models.Event;

public class GetOwnEventResponse : UserDataResponse
{
    public List<OwnEventItem> Events { get; set; } = new();
}
