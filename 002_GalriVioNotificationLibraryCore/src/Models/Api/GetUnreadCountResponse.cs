/*
 * Response carrying only an unread notification count on top of ApiResponse; the second
 * constructor passes its status fields straight to the base.
 */
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Net;

namespace GalriVio.NotificationLibrary.Core.Models.Api;

public class GetUnreadCountResponse : ApiResponse
{
    public int UnreadCount { get; set; }

    public GetUnreadCountResponse()
    {
    }

    public GetUnreadCountResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
    }
}
