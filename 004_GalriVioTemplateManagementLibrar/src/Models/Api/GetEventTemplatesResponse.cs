/*
 * Response carrying the template-event junction records for one event, built on TemplateResponse.
 * Both constructors fall back to the result code's display name for Message, and SuccessResponse
 * wraps a list with Success and HTTP 200.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class GetEventTemplatesResponse : TemplateResponse
{
    public GetEventTemplatesResponse()
    { }

    public GetEventTemplatesResponse(TemplateResultCode resultCode, bool success)
        : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    public GetEventTemplatesResponse(TemplateResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        // Runs after the base constructor, so a non-empty Message set there is kept.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    /// <summary>
    /// Null unless set; SuccessResponse assigns the caller's list reference directly.
    /// </summary>
    public List<TemplateEventJunctionDto> EventTemplates { get; set; }

    public static GetEventTemplatesResponse SuccessResponse(
        List<TemplateEventJunctionDto> eventTemplates,
        DateTime dtStart)
    {
        return new GetEventTemplatesResponse(TemplateResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            EventTemplates = eventTemplates
        };
    }
}
