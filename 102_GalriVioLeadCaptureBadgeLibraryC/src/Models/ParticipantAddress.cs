/*
 * Postal address of a participant, shared by its work and home addresses; each part may be null.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models;

public class ParticipantAddress
{
    public string? Address1 { get; set; }
    public string? Address2 { get; set; }
    public string? Address3 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Zip { get; set; }
    public string? Country { get; set; }
    public string? CountryCode { get; set; }
}
