namespace GalriVio.Client.NotificationLibrary.Constants;

/// <summary>Notification action type constants — well-known values for the ActionType column.</summary>
public static class NotificationActionType
{
    /// <summary>
    /// PascalCase, unlike the lowercase kind and severity values, so keep the casing exact.
    /// </summary>
    public const string None = "None";
    public const string ExternalUrl = "ExternalUrl";
    public const string InAppRoute = "InAppRoute";
}
