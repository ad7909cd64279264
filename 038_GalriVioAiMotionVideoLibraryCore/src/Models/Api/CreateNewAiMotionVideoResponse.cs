/*
 * Create-endpoint response that carries the resulting model alongside the shared result code,
 * status and message. It uses the same constructor pattern as the other AI motion responses: the
 * code's display name fills an empty Message. SuccessResponse pairs the Success code and OK status
 * with the returned model.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class CreateNewAiMotionVideoResponse : AiMotionVideoResponse
    {
        public CreateNewAiMotionVideoResponse()
        {
        }

        public CreateNewAiMotionVideoResponse(AiMotionVideoResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // Reassigns Message to the display name after the base constructor has already filled
            // it, so no custom text survives this overload.
            Message = resultCode.DisplayName();
        }
            
        public CreateNewAiMotionVideoResponse(AiMotionVideoResultCode resultCode, bool success, HttpStatusCode statusCode,DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
        }
        
        /// <summary>
        /// Stays null on failure paths; it is set only by SuccessResponse or by an explicit
        /// assignment.
        /// </summary>
        public AiMotionVideoDtoModel? AiMotionVideo { get; set; } = null;

       

        public static CreateNewAiMotionVideoResponse SuccessResponse(AiMotionVideoDtoModel aiMotionVideo
            ,DateTime dtStart)
        {
            return new CreateNewAiMotionVideoResponse(AiMotionVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
            {
                AiMotionVideo = aiMotionVideo
            };
        }
    }
}
