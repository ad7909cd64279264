using System;
using System.Collections.Generic;
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.SessionManagementLibrary.Core.Models.Api;

/// <summary>Fetch every session for an event as full inflated <see cref="SessionResultDtoModel"/> objects (not HATEOAS stubs); optionally skip ids the caller already has.</summary>
public class GetEventSessionsRequest
{
    public string                       EventCloudId { get; set; }
    /// <summary>
    /// Defaults to an empty list, so a request without exclusions asks for every session of the
    /// event.
    /// </summary>
    public List<EntityVersionCheckModel> ExceptIds    { get; set; } = new();
}

public class GetEventSessionsResponse : ApiResponse
{
    public GetEventSessionsResponse() { }

    /// <summary>
    /// This overload skips the base constructor, so only Success, ResultCode and Message are set.
    /// Status code and timing keep their defaults.
    /// </summary>
    public GetEventSessionsResponse(SessionResultCode resultCode, bool success)
    {
        Success    = success;
        ResultCode = resultCode;
        Message    = resultCode.DisplayName();
    }

    public GetEventSessionsResponse(SessionResultCode resultCode, bool success,
                                    HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // A caller-supplied message wins. The code's display name only fills an empty one.
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    /// <summary>Full session payload, one row per session in the event. Never null on success.</summary>
    public List<SessionResultDtoModel> Sessions { get; set; }

    /// <summary>Cloud ids the caller must drop locally — sessions soft-deleted since the last sync.</summary>
    public List<string> DeletedSessionCloudIds { get; set; }

    public SessionResultCode ResultCode { get; set; }

    public static GetEventSessionsResponse SuccessResponse(
        List<SessionResultDtoModel> sessions, List<string> deletedSessionCloudIds, DateTime dtStart)
        => new(SessionResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            Sessions            = sessions,
            DeletedSessionCloudIds = deletedSessionCloudIds
        };
}
