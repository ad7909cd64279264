namespace GalriVio.Client.NotificationLibrary.Constants;

/// <summary>Notification priority constants — well-known values for the Priority column.</summary>
public static class NotificationPriority
{
    public const string Normal = "Normal";
    /// <summary>
    /// IsHighPriority ignores case, so any casing of this value counts as high.
    /// </summary>
    public const string High = "High";
}
