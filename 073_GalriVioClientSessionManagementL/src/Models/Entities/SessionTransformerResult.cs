/*
 * One keyed transformer output within a session, with local and cloud ids and its source capture.
 * Order gives its position in the session's list.
 */
using GalriVio.SessionManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;

public class SessionTransformerResult
{
    public string Key { get; set; } = string.Empty;
    public int LocalId { get; set; } = -1;
    public string CloudId { get; set; } = string.Empty;
    public int? SourceCaptureLocalId { get; set; }
    public string? SourceCaptureCloudId { get; set; }
    public int Order { get; set; }

    /// <summary>
    /// Only Key, CloudId, SourceCaptureCloudId and Order go into the DTO; LocalId and
    /// SourceCaptureLocalId stay local.
    /// </summary>
    public TransformerResultDtoModel ToDtoModel() => new()
    {
        Key = Key, CloudId = CloudId, SourceCaptureCloudId = SourceCaptureCloudId, Order = Order
    };
}
