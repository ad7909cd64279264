using GalriVio.Client.NotificationLibrary.Constants;
using GalriVio.Client.NotificationLibrary.Models;

namespace GalriVio.Client.NotificationLibrary.Interfaces;

/// <summary>
/// Central service for the in-app notification system.
/// Notifications are first-class entries — persisted locally and synced with the server.
/// Local notifications may also be sent when the backend is unreachable.
/// </summary>
public interface INotificationService
{
    IReadOnlyList<NotificationDescriptor> Notifications { get; }
    int UnreadCount { get; }

    event EventHandler NotificationsChanged;

    /// <summary>
    /// Creates a notification with no server id, so it can be added while the backend is
    /// unreachable; severity defaults to info.
    /// </summary>
    Task<NotificationDescriptor> AddLocalAsync(
        string kind,
        string title,
        string body,
        string severity = NotificationSeverity.Info,
        string iconKey = "",
        string deepLinkUri = "",
        string metadataJson = "",
        DateTime? issuedAtUtc = null);

    /// <summary>
    /// The incoming descriptor carries the server-assigned ServerId, which local-only notifications
    /// leave empty.
    /// </summary>
    Task<NotificationDescriptor> UpsertFromServerAsync(NotificationDescriptor incoming);

    Task<bool> MarkAsReadAsync(int localId);
    Task<int> MarkAllAsReadAsync();
    Task<bool> DismissAsync(int localId);

    Task RefreshAsync();
    Task LoadFromServerAsync(CancellationToken cancellationToken = default);
    Task RefreshUnreadCountAsync(CancellationToken cancellationToken = default);
}
