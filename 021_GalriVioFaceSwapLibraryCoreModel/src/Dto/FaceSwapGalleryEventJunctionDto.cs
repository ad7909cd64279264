/*
 * Link DTO tying a gallery cloud id to an event cloud id, on top of the shared JunctionDtoBase.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.FaceSwapLibrary.Core.Models.Dto
{
    public class FaceSwapGalleryEventJunctionDto : JunctionDtoBase
    {
        public string GalleryCloudId { get; set; }
        public string EventCloudId { get; set; }
    }
}
