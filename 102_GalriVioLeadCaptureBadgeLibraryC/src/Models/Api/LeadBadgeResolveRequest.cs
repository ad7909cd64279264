namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Api;

/// <summary>
/// A scanned badge barcode to resolve with the event's configured provider.
/// </summary>
public class LeadBadgeResolveRequest
{
    public string EventCloudId { get; set; }

    public string Barcode { get; set; }
}
