/*
 * Request for target–gallery links that belong to the listed gallery cloud ids.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetOwnFaceSwapTargetGalleryJuncsRequest
    {
        public List<string> GalleryCloudIds { get; set; }= new();
    }
}
