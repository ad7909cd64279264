/*
 * Response for the notification list that adds an unread count and a page of items to the
 * ApiResponse base.
 */
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Net;

namespace GalriVio.NotificationLibrary.Core.Models.Api;

public class GetNotificationsListResponse : ApiResponse
{
    public int UnreadCount { get; set; }
    /// <summary>
    /// Starts as an empty list, so a freshly built response has no null Items.
    /// </summary>
    public List<NotificationDto> Items { get; set; } = [];

    public GetNotificationsListResponse()
    {
    }

    public GetNotificationsListResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
    }
}
