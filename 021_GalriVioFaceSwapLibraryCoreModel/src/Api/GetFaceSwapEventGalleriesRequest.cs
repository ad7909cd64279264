/*
 * Request that asks for the galleries linked to one event, by its cloud id.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetFaceSwapEventGalleriesRequest
    {
        public string EventCloudId { get; set; }
    }
}
