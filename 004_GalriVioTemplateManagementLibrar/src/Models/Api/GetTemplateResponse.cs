/*
 * Response carrying one TemplateDto; only SuccessResponse or the caller sets Template, so failure
 * responses leave it null.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class GetTemplateResponse : TemplateResponse
{
    public GetTemplateResponse() : base() { }
    /// <summary>
    /// Always overwrites Message with the code's DisplayName, whatever the base constructor set.
    /// </summary>
    public GetTemplateResponse(TemplateResultCode resultCode, bool success) : base(resultCode, success) 
    {
        Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Takes resultCode before success, the reverse of the TemplateResponse constructor it forwards
    /// to.
    /// </summary>
    public GetTemplateResponse(
          TemplateResultCode resultCode,
          bool success,
          HttpStatusCode statusCode, 
          DateTime dtStart,
          string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }
    
    public TemplateDto? Template { get; set; }
 

    /// <summary>
    /// Template is assigned in the initializer after construction, so the constructors never see
    /// it.
    /// </summary>
    public static GetTemplateResponse SuccessResponse(TemplateDto template, DateTime dtStart)
    {
        return new GetTemplateResponse(
            TemplateResultCode.Success,
            true,
            HttpStatusCode.OK,
            dtStart
        ){
            Template = template
        };
    }
    
    
    
    
    
}
