/*
 * Request that looks up a stored generation result by the result entity's cloud id.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class FaceSwapGenerateGetResultRequest
    {
        public string ResultEntityCloudId { get; set; }
    }
}
