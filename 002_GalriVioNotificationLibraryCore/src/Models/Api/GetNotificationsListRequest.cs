/*
 * Options for listing notifications; IncludeRead stays false unless the caller sets it.
 */
namespace GalriVio.NotificationLibrary.Core.Models.Api;

public class GetNotificationsListRequest
{
    public bool IncludeRead { get; set; }
}
