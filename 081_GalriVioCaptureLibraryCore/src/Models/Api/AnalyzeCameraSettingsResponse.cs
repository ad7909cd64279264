/*
 * Wraps the outcome of a camera settings analysis in the shared ApiResponse shape, adding a
 * capture result code, per-setting suggestions and overall reasoning. Both code-taking
 * constructors fill Message from the code's DisplayName, and SuccessResponse builds the usual OK
 * result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class AnalyzeCameraSettingsResponse: ApiResponse
{
    public AnalyzeCameraSettingsResponse()
    {
    }

    /// <summary>
    /// Sets only Success, ResultCode and Message; status code and start time are not set here.
    /// </summary>
    public AnalyzeCameraSettingsResponse(CaptureResultCode resultCode, bool success)
    {
        Success = success;
        ResultCode = resultCode;
        Message = resultCode.DisplayName();
    }

    public AnalyzeCameraSettingsResponse(CaptureResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // An explicit message passed to the base constructor is kept; the code's display name is
        // used only when Message is still null or empty.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }
    
    public CaptureResultCode ResultCode { get; set; }
    
    /// <summary>
    /// Suggestions for camera settings keyed by setting name
    /// </summary>
    public Dictionary<string, CameraSettingSuggestion> Suggestions { get; set; }
    
    public string OverallReasoning { get; set; }
    
    public static AnalyzeCameraSettingsResponse SuccessResponse(
        Dictionary<string, CameraSettingSuggestion> suggestions,
        string overallReasoning,
        DateTime dtStart)
    {
        return new AnalyzeCameraSettingsResponse(
            CaptureResultCode.Success,
            true,
            HttpStatusCode.OK,
            dtStart,
            "")
        {
            Suggestions = suggestions,
            OverallReasoning = overallReasoning
        };
    }
}
