using System.Net;
using GalriVio.SyncLibrary.Core.Enums;

namespace GalriVio.SyncLibrary.Core.Models.Api;

/// <summary>
/// The lists start empty, so even a failure response carries empty lists, not null.
/// </summary>
public class SyncDeltaResponse<TDto> : SyncResponse
{
    public SyncDeltaResponse()
    {
    }

    public SyncDeltaResponse(SyncResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }

    // Rows the caller can see.
    public List<TDto> Items { get; set; } = new();

    // Tombstones the caller can see.
    public List<string> DeletedIds { get; set; } = new();

    // Rows the caller no longer has access to. The client removes these locally.
    public List<string> AccessRemovedIds { get; set; } = new();

    /// <summary>
    /// Always Success with HTTP 200, and the message falls back to the Success display name. The
    /// three lists are assigned as passed, not copied.
    /// </summary>
    public static SyncDeltaResponse<TDto> SuccessResponse(List<TDto> items, List<string> deletedIds,
        List<string> accessRemovedIds, DateTime dtStart) =>
        new(SyncResultCode.Success, HttpStatusCode.OK, dtStart)
        {
            Items = items,
            DeletedIds = deletedIds,
            AccessRemovedIds = accessRemovedIds
        };
}
