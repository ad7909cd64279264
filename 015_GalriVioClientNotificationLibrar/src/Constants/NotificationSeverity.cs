namespace GalriVio.Client.NotificationLibrary.Constants;

/// <summary>Notification severity constants — well-known values for the Severity column.</summary>
public static class NotificationSeverity
{
    /// <summary>
    /// Info is the default for AddLocalAsync and for new local entities.
    /// </summary>
    public const string Info = "info";
    public const string Success = "success";
    public const string Warning = "warning";
    public const string Error = "error";
}
