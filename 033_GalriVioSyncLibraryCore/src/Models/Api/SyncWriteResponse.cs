using System.Net;
using GalriVio.SyncLibrary.Core.Enums;

namespace GalriVio.SyncLibrary.Core.Models.Api;

/// <summary>
/// Item, ServerUpdatedAtUtc, ExistingCloudId and FieldGroup stay null unless set. ServerVersion
/// defaults to 0 and Conflicts to an empty list.
/// </summary>
public class SyncWriteResponse<TDto> : SyncResponse
{
    public SyncWriteResponse()
    {
    }

    public SyncWriteResponse(SyncResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }

    // The stored row as the server holds it after the write.
    public TDto? Item { get; set; }

    // The stored row's version.
    public long ServerVersion { get; set; }

    // The stamp the server set, for the client's local LastModified.
    public DateTime? ServerUpdatedAtUtc { get; set; }

    // RecordDeleted: the cloud id of the stored tombstone.
    // DuplicateKey: the cloud id of the live record that has the key.
    public string? ExistingCloudId { get; set; }

    // RecordDeleted: the group whose edit reached the tombstone; null when the whole record is affected.
    public string? FieldGroup { get; set; }

    // Row-level failures.
    public List<SyncConflict> Conflicts { get; set; } = new();
}
