/*
 * EventCitadel provider settings: an event uid and a token.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.EventCitadel;

public class BadgeEventCitadelApiInfo
{
    public string? EventUid { get; set; }
    public string? Token { get; set; }
}
