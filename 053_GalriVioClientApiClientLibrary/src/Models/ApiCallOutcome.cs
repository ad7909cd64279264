using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.Client.ApiClientLibrary.Models;

/// <summary>
/// Central outcome envelope returned by every generated API call.
/// </summary>
/// <remarks>
/// The response is always set — either the parsed one or a synthesized failure response — and
/// <see cref="FailureKind"/> explains what happened. The same shape is returned for success and
/// every failure, so the caller decides how to surface it.
/// </remarks>
/// <typeparam name="TResponse">The expected success response type (e.g. <c>SupportSubmitResponse</c>).</typeparam>
public sealed class ApiCallOutcome<TResponse> where TResponse : ApiResponse
{
    /// <summary>The parsed response — or a synthesized one when the call failed.</summary>
    public required TResponse Response { get; init; }

    /// <summary>Why the call failed (<see cref="FailureKind.None"/> on success).</summary>
    public FailureKind FailureKind { get; init; } = FailureKind.None;

    /// <summary>True when the server was reachable.</summary>
    public bool ReachedServer => FailureKind is FailureKind.None or FailureKind.MaintenanceMode or FailureKind.ServerError or FailureKind.ServerRejected;
}
