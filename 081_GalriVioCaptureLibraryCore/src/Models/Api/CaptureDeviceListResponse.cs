/*
 * Returns a list of capture devices along with a capture result code in the shared ApiResponse
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class CaptureDeviceListResponse : ApiResponse
{
    public CaptureDeviceListResponse()
    {
    }

    public CaptureDeviceListResponse(CaptureResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // Falls back to the code's display name only when no message survived the base
        // constructor.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }
    
    public CaptureResultCode ResultCode { get; set; }
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<CaptureDeviceDtoModel> Devices { get; set; } = new List<CaptureDeviceDtoModel>();
}
