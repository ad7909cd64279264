namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.Cvent;

/// <summary>
/// Which Cvent API the credentials belong to.
/// </summary>
public enum CventApiKind
{
    Onsite,
    PlatformOAuth2
}
