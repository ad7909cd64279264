/*
 * Relative notification API paths that share the me/notifications prefix and are written without a
 * leading slash.
 */
namespace GalriVio.NotificationLibrary.Core;

public static class NotificationEndpoints
{
    public const string List = "me/notifications/list";
    public const string UnreadCount = "me/notifications/unread-count";
    public const string Read = "me/notifications/read";
    public const string Dismiss = "me/notifications/dismiss";
    public const string Opened = "me/notifications/opened";
}
