/*
 * Result of linking a template to an event; on success it returns a TemplateEventJunctionDto in
 * Junc.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class TemplateConnectEventResponse : TemplateResponse
{
    public TemplateConnectEventResponse() : base() { }
    /// <summary>
    /// Replaces any Message from the base with the code's DisplayName.
    /// </summary>
    public TemplateConnectEventResponse(TemplateResultCode resultCode, bool success) : base(resultCode, success) 
    {
        Message = resultCode.DisplayName();
    }

    public TemplateConnectEventResponse(
          TemplateResultCode resultCode,
          bool success,
          HttpStatusCode statusCode, 
          DateTime dtStart,
          string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        // Only an empty message is replaced, so custom error text passed by the caller survives.
        if (string.IsNullOrEmpty(Message)) 
        {
            Message = resultCode.DisplayName();
        }
    }
    
    /// <summary>
    /// Null unless set, because none of the constructors assign it.
    /// </summary>
    public TemplateEventJunctionDto? Junc { get; set; }

    // ________________________________
    // Resullt Methods
    public static TemplateConnectEventResponse SuccessResponse(TemplateEventJunctionDto junc, DateTime dtStart)
    {
        // Builds a Success, OK response timed from dtStart and attaches junc.
        return new TemplateConnectEventResponse(
            TemplateResultCode.Success,
            true,
            HttpStatusCode.OK,
            dtStart
        ){
            Junc = junc
        };
    }
    
}
