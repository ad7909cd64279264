/*
 * Request carrying a target–gallery link and an update time to go with it.
 */
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class TargetGalleryConnectionRequest
    {
        public FaceSwapTargetGalleryJunctionDto TargetGallery { get; set; }
        public DateTime UpdatedTime { get; set; }
    }
}
