/*
 * Same shape as the editor request: version-check entries to exclude, defaulting to empty.
 */
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class GetOwnAiMotionRequest
    {
        public List<EntityVersionCheckModel> ExceptIds { get; set; } = new();
    }
}
