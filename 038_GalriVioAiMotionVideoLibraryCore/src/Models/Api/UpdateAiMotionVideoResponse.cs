/*
 * Update response that, besides the shared result fields, reports the server's version, its update
 * time, any sync conflicts and the updated model. SuccessResponse fills only the model, so the
 * version and time stay at their defaults unless assigned afterward. Conflicts starts as an empty
 * list rather than null.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class UpdateAiMotionVideoResponse : AiMotionVideoResponse
    {
        public UpdateAiMotionVideoResponse()
        {
        }

        public UpdateAiMotionVideoResponse(AiMotionVideoResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // Overwrites Message with the display name, so a custom message cannot pass through
            // this overload.
            Message = resultCode.DisplayName();
        }
            
        public UpdateAiMotionVideoResponse(AiMotionVideoResultCode resultCode, bool success, HttpStatusCode statusCode,DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
        }

        /// <summary>
        /// Remains 0 unless set explicitly, including on the SuccessResponse path.
        /// </summary>
        public long ServerVersion { get; set; }

        /// <summary>
        /// Remains DateTime.MinValue unless assigned.
        /// </summary>
        public DateTime ServerUpdatedAtUtc { get; set; }

        /// <summary>
        /// Initialised empty, so it can be iterated without a null check unless it is replaced with
        /// null.
        /// </summary>
        public List<SyncConflict> Conflicts { get; set; } = new();

        public AiMotionVideoDtoModel? AiMotionVideo { get; set; } = null;
 
        /// <summary>
        /// Attaches the updated model to a Success/OK response; ServerVersion, ServerUpdatedAtUtc
        /// and Conflicts must be set by the caller if needed.
        /// </summary>
        public static UpdateAiMotionVideoResponse SuccessResponse(AiMotionVideoDtoModel aiMotionVideo
            ,DateTime dtStart)
        {
            return new UpdateAiMotionVideoResponse(AiMotionVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
            {
                AiMotionVideo = aiMotionVideo
            };
        }
    }
}
