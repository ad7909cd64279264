/*
 * Carries the cloud id of the record a sync delete targets.
 */
namespace GalriVio.SyncLibrary.Core.Models.Api;

public class SyncDeleteRequest
{
    public string CloudId { get; set; } = null!;
}
