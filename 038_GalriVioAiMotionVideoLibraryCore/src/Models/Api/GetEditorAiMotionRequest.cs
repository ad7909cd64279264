/*
 * Holds version-check entries to exclude, defaulting to an empty list.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class GetEditorAiMotionRequest
    {
        public List<GalriVio.UserDataLibrary.Core.Models.EntityVersionCheckModel> ExceptIds { get; set; } = new();
    }
}
