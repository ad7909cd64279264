/*
 * Request naming a default gallery by DefaultId and the gallery cloud id it applies to.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class RestoreDefaultGalleryRequest
    {
        public string DefaultId { get; set; }
        public string GalleryCloudId { get; set; }
    }
}
