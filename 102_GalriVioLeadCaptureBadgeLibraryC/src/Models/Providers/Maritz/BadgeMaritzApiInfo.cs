/*
 * Maritz provider settings: an API key, ActCode and BadgeId.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.Maritz;

public class BadgeMaritzApiInfo
{
    public string? ApiKey { get; set; }
    public string? ActCode { get; set; }
    public string? BadgeId { get; set; }
}
