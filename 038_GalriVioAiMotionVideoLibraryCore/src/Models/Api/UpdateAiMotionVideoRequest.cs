/*
 * Update request carrying the edited model, the server version the client expects, and an optional
 * change set.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class UpdateAiMotionVideoRequest
    {
        public AiMotionVideoDtoModel AiMotionVideoDtoModel { get; set; } = null!;

        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        public long ExpectedServerVersion { get; set; }

        public SyncChangeSet? Changes { get; set; }
    }
}
