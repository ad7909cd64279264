namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models;

/// <summary>
/// One demographic answer of a participant; Key or Description may be empty.
/// </summary>
public class Demographic
{
    public string? Key { get; set; }
    public string? Description { get; set; }
    public string? Value { get; set; }
}
