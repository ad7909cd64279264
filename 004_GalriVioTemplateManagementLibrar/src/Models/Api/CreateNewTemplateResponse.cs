/*
 * Response for template creation: it adds the created TemplateDto to TemplateResponse and fills
 * Message from the result code when no text is left. SuccessResponse covers the OK case.
 */
namespace GalriVio.TemplateManagementLibrary.Core.Models.Api
{
    using GalriVio.BaseClassLibrary.Core.Extensions;
    using GalriVio.TemplateManagementLibrary.Core.Enums;
    using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
    using System;
    using System.Net;

    public class CreateNewTemplateResponse : TemplateResponse
    {
        public CreateNewTemplateResponse()
        {
        }

        public CreateNewTemplateResponse(TemplateResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // Overwrites any Message the base constructor set, unlike the five-argument overload,
            // which keeps a non-empty one.
            Message = resultCode.DisplayName();
        }

        public CreateNewTemplateResponse(TemplateResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            // Runs after the base constructor, so the display name fills in only when Message is
            // still null or empty.
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
        }


        public TemplateDto Template { get; set; }

        public static CreateNewTemplateResponse SuccessResponse(TemplateDto template, DateTime dtStart)
        {
            return new CreateNewTemplateResponse(TemplateResultCode.Success, true, HttpStatusCode.OK, dtStart, "")
            {
                Template = template
            };
        }


    }
}
