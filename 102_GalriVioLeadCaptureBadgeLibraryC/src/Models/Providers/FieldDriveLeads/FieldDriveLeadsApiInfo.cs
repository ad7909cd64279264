/*
 * FieldDriveLeads provider settings, made of a single token.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.FieldDriveLeads;

public class FieldDriveLeadsApiInfo
{
    public string? Token { get; set; }
}
