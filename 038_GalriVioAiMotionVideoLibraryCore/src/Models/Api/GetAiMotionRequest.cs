/*
 * Identifies one motion by cloud id, together with the caller's current server version.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class GetAiMotionRequest
    {
        public string CloudId { get; set; } = null!;

        public long CurrentServerVersion { get; set; }
    }
}
