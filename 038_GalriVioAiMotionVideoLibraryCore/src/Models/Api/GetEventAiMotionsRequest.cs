/*
 * Carries one event cloud id, declared non-null but starting null.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class GetEventAiMotionsRequest
    {
        public string EventCloudId { get; set; } = null!;
    }
}
