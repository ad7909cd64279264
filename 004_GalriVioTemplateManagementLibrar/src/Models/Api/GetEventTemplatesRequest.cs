/*
 * Request naming, by EventCloudId, the event whose template links are wanted.
 */
namespace GalriVio.TemplateManagementLibrary.Core.Models.Api
{
    public class GetEventTemplatesRequest
    {
        public string EventCloudId { get; set; }
    }
}
