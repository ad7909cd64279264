using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Models.Api;

/// <summary>
/// Items holds only ids the caller may see. A missing key means there is no server figure, not zero
/// spend.
/// </summary>
public class GetEventCreditSpendResponse : UserDataResponse
{
    /// <summary>
    /// Keyed by cloud event id; combined contributions by the event's whole team
    /// (owner + operators under the event-owner's subscription).
    /// </summary>
    public Dictionary<string, EventCreditSpendDto> Items { get; set; } = new();

    public GetEventCreditSpendResponse()
    {
    }

    public GetEventCreditSpendResponse(UserDataResultCode resultCode, bool success, HttpStatusCode httpStatusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, httpStatusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    public GetEventCreditSpendResponse(bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "")
        : base(success, httpStatusCode, dtStart, message)
    {
    }
}

/// <summary>
/// Example: Consumed 12 and Refunded 15 give Net 0, not -3, because the server clamps it.
/// </summary>
public class EventCreditSpendDto
{
    /// <summary>
    /// Sum of contributor CreditsConsumed on the profile's own wallet legs.
    /// </summary>
    public int Consumed { get; set; }

    /// <summary>
    /// Sum of contributor credits returned via follow_through refunds (positive value).
    /// </summary>
    public int Refunded { get; set; }

    /// <summary>
    /// Consumed - Refunded. Clamped at >= 0 server-side.
    /// </summary>
    public int Net { get; set; }
}
