/*
 * Carries white-label settings, the server version the client expects, and an optional sync change
 * set.
 */
using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.WhiteLabel;

public class PutWhiteLabelingRequest
{
    public WhiteLabelingDtoModel? Settings { get; set; }
    
    public long ExpectedServerVersion { get; set; }
    public SyncChangeSet? Changes { get; set; }
}
