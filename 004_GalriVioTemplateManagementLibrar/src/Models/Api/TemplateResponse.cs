/*
 * Base API result that adds a TemplateResultCode to ApiResponse. When no message is given, it uses
 * the code's DisplayName as Message.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class TemplateResponse : ApiResponse
{
    public TemplateResponse() : base(){}
    
    /// <summary>
    /// Argument order here is success, then resultCode; the subclasses take resultCode first and
    /// swap the two when calling this constructor.
    /// </summary>
    public TemplateResponse(bool success, TemplateResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }
    
    /// <summary>
    /// Starts from BadRequest and the current UTC time, switching to OK only when success is true;
    /// for example, TemplateResponse(TemplateResultCode.NotAuthorized) yields Success false with
    /// BadRequest.
    /// </summary>
    public TemplateResponse
    (
          TemplateResultCode resultCode,
          bool success = false
    ) 
          : base(success, HttpStatusCode.BadRequest, DateTime.UtcNow, "")
    {
        Success = success;
        ResultCode = resultCode;
        
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
        
        if (success)
        {
            StatusCode = HttpStatusCode.OK;
        }
    }
    public TemplateResultCode ResultCode { get; set; }
    
}
