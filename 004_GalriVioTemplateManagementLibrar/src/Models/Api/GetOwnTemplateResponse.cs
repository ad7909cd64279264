/*
 * Response listing a caller's templates together with the AppIds excluded from them. It is built
 * either through its constructors or through the SuccessResponse factory.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class GetOwnTemplateResponse : TemplateResponse
{
    public GetOwnTemplateResponse() : base() { }
    /// <summary>
    /// Unlike the fuller constructor, this one always replaces Message with the code's DisplayName.
    /// </summary>
    public GetOwnTemplateResponse(TemplateResultCode resultCode, bool success) : base(resultCode, success) 
    {
        Message = resultCode.DisplayName();
    }

    public GetOwnTemplateResponse(
          TemplateResultCode resultCode,
          bool success,
          HttpStatusCode statusCode, 
          DateTime dtStart,
          string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        // Repeats the base fallback, so a message passed in is kept and only an empty one is
        // replaced.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }
    
    public List<TemplateDto>? Templates { get; set; }
    
    /// <summary>
    /// Şablonlardan (ve/veya ilgili olaylardan) haric tutulan AppId'ler.
    /// Liste bos ise tum APP ID kisitlamasi yok (ALL_APP_LICENSE).
    /// </summary>
    public List<string> NotAllowedForAppIds { get; set; }
    
        
    /// <summary>
    /// Fixes Success, true and OK and passes an empty message, leaving the DisplayName fallback to
    /// fill Message; NotAllowedForAppIds is not set here and stays null.
    /// </summary>
    public static GetOwnTemplateResponse SuccessResponse(List<TemplateDto> templates, DateTime dtStart)
    {
        return new GetOwnTemplateResponse(
            TemplateResultCode.Success,
            true,
            HttpStatusCode.OK,
            dtStart
        ){
            Templates = templates
        };
    }
    
}
