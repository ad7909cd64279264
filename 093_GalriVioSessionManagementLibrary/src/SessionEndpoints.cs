namespace GalriVio.SessionManagementLibrary.Core;

/// <summary>
/// URL paths of the session-management surface as exposed by the API gateway.
/// Stable wire contract — renaming is a breaking change for already-shipped clients
/// (notably the manager's v3-1 path) so paths should append, never
/// replace, when behaviour grows.
/// </summary>
public static class SessionEndpoints
{
    /// <summary>
    /// Upsert a session by its <c>CloudId</c>. Body: <see cref="Models.Api.ProcessSessionResultRequest"/>.
    /// Name is historical — this endpoint also updates existing sessions.
    /// </summary>
    public const string CreateSession = "/session/createsession";

    /// <summary>
    /// Field-delta update for a session. Body: <see cref="Models.Api.ProcessSessionResultRequest"/> with
    /// per-field dirty flags. Allows partial writes from cloned sessions or
    /// telemetry updates without overwriting unrelated columns.
    /// </summary>
    public const string UpdateSession = "/session/updatesession";

    /// <summary>
    /// Fetch a single session by cloud id. Body: <see cref="Models.Api.GetSessionResultRequest"/>.
    /// Response is the full <see cref="Models.Dto.SessionResultDtoModel"/> with child rows
    /// (capture file cloud ids, payment results, lead-form results…) inflated.
    /// </summary>
    public const string GetSession = "/session/getsession";

    /// <summary>
    /// Page every session for a given event. Body:
    /// <see cref="Models.Api.GetEventSessionsRequest"/>. Authenticated callers may narrow to a single
    /// owning account via the route's <c>UserId</c> parameter; admins omit it to receive
    /// every account's sessions per event they manage.
    /// </summary>
    public const string GetEventSessions = "/session/geteventsessions";

    /// <summary>
    /// Cursor-paged change feed for an event's sessions (incremental, bounded sync). Body:
    /// <see cref="Models.Api.GetEventSessionsSinceRequest"/>; response advances via the opaque
    /// <c>NextCursor</c>. Replaces the unbounded <c>/session/geteventsessions</c> reconcile for
    /// the manager and microsite collections views.
    /// </summary>
    public const string GetEventSessionsSince = "/session/eventsessions/since";
}
