/*
 * Cvent provider settings, where ApiKind names which Cvent API the key and secret are for.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.Cvent;

public class BadgeCventApiInfo
{
    public CventApiKind ApiKind { get; set; }
    public string? ApiKey { get; set; }
    public string? ApiSecret { get; set; }
    public string? EventId { get; set; }
    public string? ExhibitorId { get; set; }
}
