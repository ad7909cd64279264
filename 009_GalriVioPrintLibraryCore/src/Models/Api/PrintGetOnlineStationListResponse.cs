/*
 * Response listing online print stations, built the same way as the job response. It extends
 * ApiResponse, and PrinterDevices is an empty list rather than null when no devices are supplied.
 */
using GalriVio.AuthLibrary.Core.Models;
using Newtonsoft.Json;
using GalriVio.PrintLibrary.Core.Constants;
using GalriVio.BaseClassLibrary.Core.Responses;
using System.Net;
using GalriVio.PrintLibrary.Core.Models.Dto;

namespace GalriVio.PrintLibrary.Core.Models.Api;

public class PrintGetOnlineStationListResponse : ApiResponse
{
    public List<PrintStationDeviceDtoModel> PrinterDevices { get; set; }
    public PrintResultCode ResultCode { get; set; }

    public PrintGetOnlineStationListResponse()
    {
        PrinterDevices = new();
    }

    public PrintGetOnlineStationListResponse(
        bool success,
        PrintResultCode resultCode,
        HttpStatusCode statusCode,
        DateTime dtStart,
        string message = "",
        List<PrintStationDeviceDtoModel>? printerDevices = null) : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // With a null printerDevices argument this stays an empty list, so enumerating it never
        // throws.
        PrinterDevices = printerDevices ?? new();
    }

    /// <summary>
    /// The success result always has code Success, HTTP 200 and the message "Success".
    /// </summary>
    public static PrintGetOnlineStationListResponse SuccessResponse(List<PrintStationDeviceDtoModel> printerDevices, DateTime dtStart)
    {
        return new PrintGetOnlineStationListResponse(
            true,
            PrintResultCode.Success,
            HttpStatusCode.OK,
            dtStart,
            PrintResultCode.Success.ToString(),
            printerDevices);
    }
}
