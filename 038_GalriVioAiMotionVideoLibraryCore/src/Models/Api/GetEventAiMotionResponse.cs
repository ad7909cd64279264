/*
 * Event-level response that returns the event's junction DTOs as a list. It follows the shared
 * pattern: constructors map the result code to a display-name message when none is supplied, and
 * SuccessResponse attaches the list to a Success/OK response.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class GetEventAiMotionResponse : AiMotionVideoResponse
    {
        public GetEventAiMotionResponse()
        {
        }

        public GetEventAiMotionResponse(AiMotionVideoResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // Overwrites Message with the display name, matching what the base already set from
            // its empty message.
            Message = resultCode.DisplayName();
        }
            
        public GetEventAiMotionResponse(AiMotionVideoResultCode resultCode, bool success, HttpStatusCode statusCode,DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
        }

        /// <summary>
        /// Null on failure; an empty list passed to SuccessResponse is still a success, with zero
        /// entries.
        /// </summary>
        public List<AiMotionVideoEventJunctionDto>? Junc { get; set; }

        /// <summary>
        /// The list is stored as given and not copied here.
        /// </summary>
        public static GetEventAiMotionResponse SuccessResponse(List<AiMotionVideoEventJunctionDto> dtos
            ,DateTime dtStart)
        {
            return new GetEventAiMotionResponse(AiMotionVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
            {
                Junc = dtos
            };
        }
        
    }
}
