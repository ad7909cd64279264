using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.SessionManagementLibrary.Core.Models.Api;

/// <summary>
/// Cursor-paged, change-feed style read of an event's sessions
/// (<c>/session/eventsessions/since</c>). Replaces the id-diff reconcile of
/// <c>GetEventSessionsResponse</c>, which transferred the entire event and grew unboundedly.
/// </summary>
public class GetEventSessionsSinceRequest
{
    /// <summary>Event whose sessions are returned.</summary>
    public string EventCloudId { get; set; } = string.Empty;

    /// <summary>Exclusive lower bound (opaque token or last session CloudId). Null/empty = from the start.</summary>
    public string Cursor { get; set; }

    /// <summary>Maximum sessions to return this page (server clamps to a sane [1, 200] band).</summary>
    public int PageSize { get; set; } = 50;

    /// <summary>
    /// First-run hydration hint: when <c>true</c> and <see cref="Cursor"/> is empty &amp; unset the
    /// server skips history and starts at "now" (a fresh device must NOT download every past
    /// capture; the cover grid pulls history page-by-page instead). Subsequent pages pass the
    /// returned <c>NextCursor</c> normally.
    /// </summary>
    public bool StartFromNow { get; set; }
    
    /// <summary>
    /// Manager catch-up hydration hint: when <c>true</c> and <see cref="Cursor"/> is empty, the
    /// server walks oldest-&gt;newest but skips sessions with no captured media (e.g. numbers
    /// entered and leads submitted onward that never produced a photo/video). The cursor then
    /// advances over those rowless sessions for free, so every returned session carries
    /// CaptureResultCloudIds.Count &gt; 0. Mirrors the collections view's
    /// GetPhotoAvailableEventSessions.
    /// </summary>
    public bool PhotoOnly { get; set; }
}

/// <summary>
/// One page of the feed. The caller passes NextCursor back as the next Cursor while HasMore is
/// true, and drops local copies listed in RemovedSessionCloudIds. Covers join to Sessions through
/// SessionCloudId.
/// </summary>
public class GetEventSessionsSinceResponse : ApiResponse
{
    /// <summary>
    /// Leaves Sessions, Covers and RemovedSessionCloudIds null, unlike the request's initialized
    /// fields, so readers check them for null.
    /// </summary>
    public GetEventSessionsSinceResponse() { }

    /// <summary>
    /// The only overload that sets ResultCode. It always goes through the base, so status code and
    /// start time are recorded with it.
    /// </summary>
    public GetEventSessionsSinceResponse(SessionResultCode resultCode, bool success,
                                         HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // A message passed in takes precedence. The result code's display name is only the
        // fallback for an empty one.
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Typed outcome carried beside the HTTP status, so a client can tell SessionNotFound from
    /// Unauthorized without parsing Message.
    /// </summary>
    public SessionResultCode ResultCode { get; set; }

    /// <summary>This page's sessions (inflated). Order stable per <see cref="NextCursor"/> advancement.</summary>
    public List<SessionResultDtoModel> Sessions { get; set; }

    /// <summary>
    /// Image covers for the returned sessions (legacy <c>TropoCapture.Covers</c> /
    /// <c>CloudLibCovers</c>): one entry per session whose original capture is still available,
    /// carrying the AI cover image when one suited the guest's compose classes, else the
    /// original. The grid consumes THIS rollup instead of reading
    /// <see cref="SessionResultDtoModel.ResultMedias"/> per session.
    /// </summary>
    public List<SessionCoverModel> Covers { get; set; }

    /// <summary>
    /// Sessions that disappeared from this event's list, so the caller can drop its local
    /// copies. Only emitted on incremental pages (not the <c>StartFromNow</c> hydration page,
    /// where "now" is deliberately empty and removal signals would toggle cell placeholders).
    /// Empty on the server's legacy full-list fallback page, which the caller sweeps itself.
    /// </summary>
    public List<string> RemovedSessionCloudIds { get; set; }

    /// <summary>Cursor for the next page; null once the feed is drained (<see cref="HasMore"/> false).</summary>
    public string NextCursor { get; set; }

    /// <summary>True when another page is immediately available.</summary>
    public bool HasMore { get; set; }
}

/// <summary>
/// Lightweight "what the grid needs" view of a guest session: its cover image
/// (legacy <c>TropoCapture.CaptureCover</c>) plus the slots, instead of the
/// caller reading the full <see cref="SessionResultDtoModel"/>. The server
/// derives these from the session's media metadata; the manager does not
/// implement the AI-vs-original cover rule itself, so mixed and legacy events
/// behave the same on every client.
/// </summary>
public class SessionCoverModel
{
    /// <summary>Session CloudId (the stable cross-client join key with the cached session rows).</summary>
    public string SessionCloudId { get; set; } = string.Empty;

    /// <summary>Authenticated streaming URL of the cover image.</summary>
    public string StreamUrl { get; set; } = string.Empty;

    /// <summary>Cloud id of the cover media (the original capture when no AI cover qualified).</summary>
    public string ImageCloudId { get; set; }

    /// <summary>Pixel width of the cover (0 when unknown) — drives the tile aspect, no decode needed.</summary>
    public uint Width { get; set; }

    /// <summary>Pixel height of the cover (0 when unknown).</summary>
    public uint Height { get; set; }
}
