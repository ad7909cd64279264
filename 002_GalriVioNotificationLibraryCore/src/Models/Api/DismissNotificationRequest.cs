/*
 * Carries one notification id to dismiss; the id defaults to empty, not null.
 */
namespace GalriVio.NotificationLibrary.Core.Models.Api;

public class DismissNotificationRequest
{
    public string NotificationId { get; set; } = string.Empty;
}
