/*
 * Carries the request and response for reading one session: the request sends a cloud id and the
 * version the caller holds, and the response carries the session with a result code. Each
 * constructor that sets a code also fills Message from that code's display name, and
 * SuccessResponse builds an OK, successful response around one session.
 */
using System;
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;

namespace GalriVio.SessionManagementLibrary.Core.Models.Api;

/// <summary>Fetch a single <see cref="SessionResultDtoModel"/> by cloud id, skipping the wire payload when the caller already holds the current version.</summary>
public class GetSessionResultRequest
{
    public string CloudId              { get; set; }
    public long   CurrentServerVersion { get; set; }
}

public class GetSessionResultResponse : ApiResponse
{
    public GetSessionResultResponse() { }

    /// <summary>
    /// Skips the base constructor's status code and start time, and always replaces Message with
    /// the code's display name.
    /// </summary>
    public GetSessionResultResponse(SessionResultCode resultCode, bool success)
    {
        Success    = success;
        ResultCode = resultCode;
        Message    = resultCode.DisplayName();
    }

    public GetSessionResultResponse(SessionResultCode resultCode, bool success,
                                    HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // An explicit message passed to the base constructor wins; the display name is only a
        // fallback when it is null or empty.
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    public SessionResultDtoModel Session      { get; set; }
    public SessionResultCode     ResultCode   { get; set; }

    public static GetSessionResultResponse SuccessResponse(SessionResultDtoModel session, DateTime dtStart)
        => new(SessionResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            Session = session
        };
}
