using System;
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Collections.Generic;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.SessionManagementLibrary.Core.Models.Api;

/// <summary>
/// Upload a session result with optimistic concurrency. The caller supplies the
/// version it last observed; the server refuses the write (409) if the stored
/// version has moved. On 409, call /session/getsession to pick up the current
/// state and retry.
/// </summary>
public class ProcessSessionResultRequest
{
    /// <summary>
    /// The session to persist. Carries the caller's view of any media it
    /// references; the server merges <see cref="Changes"/> on top.
    /// </summary>
    public SessionResultDtoModel Session { get; set; }

    /// <summary>
    /// The <see cref="GalriVio.UserDataLibrary.Core.Interfaces.IVersionControlDtoModel.VersionNumber"/>
    /// the caller last observed for this session. Must match the most recent
    /// value the caller saw: <c>0</c> for newly-created sessions or the version
    /// from a <c>/session/getsession</c> call on every subsequent update.
    /// </summary>
    public long ExpectedServerVersion { get; set; }

    /// <summary>
    /// Null unless the caller sends a field delta. When present, the server merges it over Session.
    /// </summary>
    public SyncChangeSet Changes { get; set; } = null;
}

/// <summary>
/// Returns the stored session, the new version stamp and any sync conflicts.
/// </summary>
public class ProcessSessionResultResponse : ApiResponse
{
    /// <summary>
    /// Initialized empty, so a response with no conflicts carries an empty list, not null.
    /// </summary>
    public List<SyncConflict> Conflicts { get; set; } = [];

    public ProcessSessionResultResponse() { }

    /// <summary>
    /// Bypasses the base constructor, leaving status code and timing at their defaults.
    /// </summary>
    public ProcessSessionResultResponse(SessionResultCode resultCode, bool success)
    {
        Success    = success;
        ResultCode = resultCode;
        Message    = resultCode.DisplayName();
    }

    public ProcessSessionResultResponse(SessionResultCode resultCode, bool success,
                                        HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    public SessionResultDtoModel Session { get; set; }

    public SessionResultCode ResultCode { get; set; }

    /// <summary>
    /// Optimistic-concurrency counter returned by the server after a successful
    /// update. The caller must echo this on the next
    /// <see cref="ProcessSessionResultRequest.ExpectedServerVersion"/> so the
    /// following write is rejected if another writer has intervened. Defaults
    /// to <c>0</c> on failure responses and on most projections that don't
    /// load a row from the store.
    /// </summary>
    public long ServerVersion { get; set; }

    /// <summary>
    /// UTC timestamp the server applied to the row's <c>UpdatedAtUtc</c>
    /// column for this write. Echoed so offline callers can align their local
    /// copy without a follow-up GET.
    /// </summary>
    public DateTime ServerUpdatedAtUtc { get; set; }

    /// <summary>
    /// ServerVersion and ServerUpdatedAtUtc are not set here and stay 0 and default until assigned.
    /// The caller echoes ServerVersion as its next ExpectedServerVersion.
    /// </summary>
    public static ProcessSessionResultResponse SuccessResponse(SessionResultDtoModel session, DateTime dtStart)
        => new(SessionResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            Session = session
        };
}
