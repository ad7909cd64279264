/*
 * Request for the caller's own galleries, skipping the entries listed in ExceptIds.
 */
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetOwnFaceSwapGalleriesRequest
    {
        public List<EntityVersionCheckModel> ExceptIds { get; set; }= new();
    }
}
