/*
 * Request and response types for fetching online print jobs, optionally for one named printer. The
 * response extends ApiResponse with the job list and a PrintResultCode, and both constructors
 * leave PrintJobs non-null.
 */
using GalriVio.AuthLibrary.Core.Models;
using Newtonsoft.Json;
using GalriVio.PrintLibrary.Core.Constants;
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Net;
using GalriVio.PrintLibrary.Core.Models.Dto;

namespace GalriVio.PrintLibrary.Core.Models.Api;

public class PrintGetOnlineJobRequest
{
    public string? PrinterName { get; set; }
}

public class PrintGetOnlineJobResponse : ApiResponse
{
    public List<PrintResultDtoModel> PrintJobs { get; set; }
    public PrintResultCode ResultCode { get; set; }

    public PrintGetOnlineJobResponse()
    {
        PrintJobs = new();
    }

    public PrintGetOnlineJobResponse(
        bool success,
        PrintResultCode resultCode,
        HttpStatusCode statusCode,
        DateTime dtStart,
        string message = "",
        List<PrintResultDtoModel>? printJobs = null) : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // A null printJobs argument becomes an empty list, so readers can enumerate PrintJobs
        // without a null check.
        PrintJobs = printJobs ?? new();
    }

    /// <summary>
    /// Builds a success result with HTTP 200 and the message "Success", which is the enum name
    /// returned by ToString.
    /// </summary>
    public static PrintGetOnlineJobResponse SuccessResponse(List<PrintResultDtoModel> printJobs, DateTime dtStart)
    {
        return new PrintGetOnlineJobResponse(
            true,
            PrintResultCode.Success,
            HttpStatusCode.OK,
            dtStart,
            PrintResultCode.Success.ToString(),
            printJobs);
    }
}
