/*
 * Reports a device sync outcome in the shared ApiResponse shape, returning the device with a
 * capture result code; SuccessResponse marks it OK and successful.
 */
using System;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class CaptureDeviceSyncResponse : ApiResponse
{
    public CaptureDeviceSyncResponse()
    {
    }

    /// <summary>
    /// Sets Success, ResultCode and Message without a status code or start time; Message is always
    /// the code's display name here.
    /// </summary>
    public CaptureDeviceSyncResponse(CaptureResultCode resultCode, bool success)
    {
        Success = success;
        ResultCode = resultCode;
        Message = resultCode.DisplayName();
    }

    public CaptureDeviceSyncResponse(CaptureResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // Keeps a passed message; otherwise Message becomes the code's display name, as happens
        // when SuccessResponse passes an empty string.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    public CaptureDeviceDtoModel Device { get; set; } = null!;
    public CaptureResultCode ResultCode { get; set; }

    public static CaptureDeviceSyncResponse SuccessResponse(
        CaptureDeviceDtoModel device,
        DateTime dtStart)
    {
        return new CaptureDeviceSyncResponse(
            CaptureResultCode.Success,
            true,
            HttpStatusCode.OK,
            dtStart,
            "")
        {
            Device = device,
        };
    }
}
