/*
 * CompuLead provider settings for an event: an event uid and a token.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.CompuLead;

public class BadgeCompuLeadApiInfo
{
    /// <summary>
    /// Digits only.
    /// </summary>
    public string? EventUid { get; set; }
    public string? Token { get; set; }
}
