/*
 * Request body carrying a single template–event junction DTO, which may be null.
 */
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class TemplateConnectEventRequest
{
    public TemplateEventJunctionDto? Junc { get; set; }
}
