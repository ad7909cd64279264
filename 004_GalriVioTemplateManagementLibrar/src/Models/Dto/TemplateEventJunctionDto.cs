/*
 * Links one template to one event by their cloud ids, on top of the JunctionDtoBase fields.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Dto
{
    public class TemplateEventJunctionDto : JunctionDtoBase
    {
        public string EventCloudId { get; set; }
        public string TemplateCloudId { get; set; }
    }
}
