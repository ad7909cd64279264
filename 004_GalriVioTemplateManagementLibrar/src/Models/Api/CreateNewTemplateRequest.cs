/*
 * Request body for creating a template; it carries a single TemplateDto.
 */
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api
{
    public class CreateNewTemplateRequest
    {
        public TemplateDto TemplateDtoModel { get; set; }
    }
}
