/*
 * Request body that carries the cloud id of the image for a new face swap target.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class CreateNewFaceSwapTargetRequest
    {
        public string ImageCloudId { get; set; }
    }
}
