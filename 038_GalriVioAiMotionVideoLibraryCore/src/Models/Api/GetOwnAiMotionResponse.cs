/*
 * Response for listing the caller's own motions, carrying a list of model DTOs. Constructors
 * mirror the other AI motion responses, so an empty message becomes the result code's display
 * name. SuccessResponse pairs the Success code and OK status with the list.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class GetOwnAiMotionResponse : AiMotionVideoResponse
    {
        public GetOwnAiMotionResponse()
        {
        }

        public GetOwnAiMotionResponse(AiMotionVideoResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // Replaces Message with the display name unconditionally, leaving no room for custom
            // text in this overload.
            Message = resultCode.DisplayName();
        }
            
        public GetOwnAiMotionResponse(AiMotionVideoResultCode resultCode, bool success, HttpStatusCode statusCode,DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
        }

        /// <summary>
        /// Null on failure paths; on success it holds whatever list was passed in, possibly empty.
        /// </summary>
        public List<AiMotionVideoDtoModel>? Motions { get; set; }

        /// <summary>
        /// The list is attached after construction, so status and message are already final.
        /// </summary>
        public static GetOwnAiMotionResponse SuccessResponse(List<AiMotionVideoDtoModel> dto
            ,DateTime dtStart)
        {
            return new GetOwnAiMotionResponse(AiMotionVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
            {
                Motions = dto
            };
        }
        
    }
}
