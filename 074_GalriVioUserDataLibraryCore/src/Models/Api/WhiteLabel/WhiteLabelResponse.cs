/*
 * Response for white-label settings, with the entity's server version, its last server update time
 * and any sync conflicts. SuccessResponse fills all three entity fields, sets the Success code and
 * HTTP 200, and leaves Conflicts empty. The two result-code constructors differ in how StatusCode
 * is chosen.
 */
using System.Collections.Generic;
using System.Net;
using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.WhiteLabel;

public class WhiteLabelResponse : UserDataResponse
{
    public WhiteLabelingDtoModel WhiteLabel { get; set; }

    /// <summary>
    /// Server's ServerVersion of this entity.
    /// </summary>
    public long ServerVersion { get; set; }
    
    /// <summary>
    /// When the entity was last changed on the server (UTC).
    /// </summary>
    public DateTime ServerUpdatedAtUtc { get; set; }

    /// <summary>
    /// Initialized to an empty list, so a response without conflicts serializes an empty list
    /// rather than null.
    /// </summary>
    public List<SyncConflict> Conflicts { get; set; } = new List<SyncConflict>();

    public WhiteLabelResponse()
    {
    }
    
    /// <summary>
    /// StatusCode depends on the result code alone: Success gives 200, and every other code gives
    /// 400 even when success is true.
    /// </summary>
    public WhiteLabelResponse(bool success,UserDataResultCode resultCode) : base(success)
    {
        ResultCode = resultCode;
        
        if (ResultCode == UserDataResultCode.Success)
            StatusCode = HttpStatusCode.OK;
        else
            StatusCode = HttpStatusCode.BadRequest;
    }
    
    public WhiteLabelResponse(bool success,UserDataResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    public static WhiteLabelResponse SuccessResponse(WhiteLabelingDtoModel whiteLabel, DateTime serverUpdatedAtUtc, long serverVersion, DateTime dtStart)
    {
        return new WhiteLabelResponse(true, UserDataResultCode.Success, HttpStatusCode.OK, dtStart)
        {
            WhiteLabel = whiteLabel,
            ServerVersion = serverVersion,
            ServerUpdatedAtUtc = serverUpdatedAtUtc
        };
    }
}
