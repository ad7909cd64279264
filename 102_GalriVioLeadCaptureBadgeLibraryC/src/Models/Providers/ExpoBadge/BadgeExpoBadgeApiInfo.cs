/*
 * ExpoBadge provider settings: a token and an event uid.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.ExpoBadge;

public class BadgeExpoBadgeApiInfo
{
    public string? Token { get; set; }
    public string? EventUid { get; set; }
}
