using System.Net;
using GalriVio.SyncLibrary.Core.Enums;

namespace GalriVio.SyncLibrary.Core.Models.Api;

public class SyncDeleteResponse : SyncResponse
{
    /// <summary>
    /// Parameterless constructor for deserialization; properties are filled in afterwards.
    /// </summary>
    public SyncDeleteResponse()
    {
    }

    /// <summary>
    /// An empty message is replaced by the result code's display name.
    /// </summary>
    public SyncDeleteResponse(SyncResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }

    public string? CloudId { get; set; }

    // Set when the delete is refused because other records still use this one. Null otherwise.
    public string? BlockingCloudId { get; set; }
}
