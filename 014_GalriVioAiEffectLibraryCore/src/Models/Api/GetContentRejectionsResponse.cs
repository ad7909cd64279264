/*
 * Response that lists, for each effect, its content-rejection count and the time of the last
 * rejection, plus the day window covered. Unlike its siblings, it has no short constructor taking
 * only a code and a success flag. Its list starts empty rather than null.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Extensions;
using System.Net;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectContentRejectionSummary
{
    public string EffectCloudId { get; set; } = "";
    public int ContentRejectedCount { get; set; }
    /// <summary>
    /// Holds default(DateTime) when never assigned.
    /// </summary>
    public DateTime LastContentRejectedAtUtc { get; set; }
}

public class GetContentRejectionsResponse : AiEffectResponse
{
    public List<AiEffectContentRejectionSummary> Effects { get; set; } = new();

    public GetContentRejectionsResponse()
    {
    }

    public GetContentRejectionsResponse(AiEffectResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Set only by SuccessResponse; it is zero on any other path.
    /// </summary>
    public int Days { get; set; }

    /// <summary>
    /// Example: SuccessResponse(7, list, start) yields Success true, status OK, Days 7 and Effects
    /// set to list.
    /// </summary>
    public static GetContentRejectionsResponse SuccessResponse(int days, List<AiEffectContentRejectionSummary> effects, DateTime dtStart)
    {
        return new GetContentRejectionsResponse(AiEffectResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            Days = days,
            Effects = effects
        };
    }
}
