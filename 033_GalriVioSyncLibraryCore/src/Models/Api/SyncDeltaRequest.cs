using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.SyncLibrary.Core.Models.Api;

/// <summary>
/// ExceptIds starts as an empty list rather than null, so readers need no null check.
/// </summary>
public class SyncDeltaRequest
{
    // The client's local row versions, used to skip unchanged rows.
    public List<EntityVersionCheckModel> ExceptIds { get; set; } = new();
}
