namespace GalriVio.NotificationLibrary.Core.Models.Api;

/// <summary>
/// One serialized notification row.
/// </summary>
public class NotificationDto
{
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Kinds travel as strings with text defaults, so unknown values deserialize without error.
    /// </summary>
    public string IconType { get; set; } = "Info";
    public string Priority { get; set; } = "Normal";
    public string Title { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public string ActionType { get; set; } = "None";
    /// <summary>
    /// No constant list restricts this, unlike ActionRoute.
    /// </summary>
    public string? ActionUrl { get; set; }
    /// <summary>
    /// Stable identifier for an in-app destination.
    /// Allowed values are exposed as constants in <see cref="NotificationActionRoutes"/>.
    /// Null = no in-app navigation.
    /// </summary>
    public string? ActionRoute { get; set; }
    /// <summary>
    /// Not nullable, so a missing value leaves DateTime.MinValue.
    /// </summary>
    public DateTime VisibleSinceUtc { get; set; }
    public DateTime? PinnedUntilUtc { get; set; }
    public DateTime? ReadAtUtc { get; set; }
    public DateTime? DismissedAtUtc { get; set; }
}
