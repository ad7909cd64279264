/*
 * Response for generating a print result, carrying the result and a PrintResultCode on top of
 * ApiResponse. When Message is empty, both constructors fill it with the DisplayName of a result
 * code. The second constructor defaults to a failure with BadRequest and the current UTC time.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.PrintLibrary.Core.Models.Dto;

namespace GalriVio.PrintLibrary.Core.Models.Api;

public class PrintResultGenerateApiResponse : ApiResponse
{
    public PrintResultDtoModel? Result { get; set; }
    public PrintResultCode ResultCode { get; set; }
    
    public PrintResultGenerateApiResponse() : base()
    {
        
    }
    
    public PrintResultGenerateApiResponse(bool success, PrintResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "", PrintResultDtoModel? result = null) : base(
        success, statusCode, dtStart, message)
    {
        Result = result;
        ResultCode = resultCode;

        // The result's own code wins over the resultCode argument. For example, resultCode Success
        // with a result whose ResultCode is PrinterIsOffline gives the PrinterIsOffline display
        // name.
        if(string.IsNullOrEmpty(Message))
            Message = (result?.ResultCode ?? resultCode).DisplayName();
    }
    
    /// <summary>
    /// Passing success true upgrades StatusCode from BadRequest to OK further down.
    /// </summary>
    public PrintResultGenerateApiResponse(PrintResultCode resultCode, bool success = false) : base(success, HttpStatusCode.BadRequest, DateTime.UtcNow, "")
    {
        Success = success;
        ResultCode = resultCode;
        
        if(string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
        
        if(success)
            StatusCode = HttpStatusCode.OK;
    }
    
    /// <summary>
    /// ResultCode comes from the result itself, and the empty message makes the constructor fall
    /// back to that code's display name.
    /// </summary>
    public static PrintResultGenerateApiResponse SuccessResponse(PrintResultDtoModel result, DateTime dtStart)
    {
        return new PrintResultGenerateApiResponse(
            true,
            result.ResultCode,
            HttpStatusCode.OK,
            dtStart,
            "",
            result);
    }
}
