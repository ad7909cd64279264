/*
 * RetrieveMyLeads provider settings, made of the Sid and Key strings.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.RetrieveMyLeads;

public class RetrieveMyLeadsApiInfo
{
    public string? Sid { get; set; }
    public string? Key { get; set; }
}
