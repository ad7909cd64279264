namespace GalriVio.LeadCaptureBadgeLibrary.Core.Constants;

/// <summary>
/// Client setting keys of badge scanning.
/// </summary>
public static class LeadBadgeClientSettingsKeys
{
}
