/*
 * Request for the caller's own targets, skipping those whose cloud ids are listed.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetOwnFaceSwapTargetsRequest
    {
        public List<string> ExceptCloudIds { get; set; } = new();
    }
}
