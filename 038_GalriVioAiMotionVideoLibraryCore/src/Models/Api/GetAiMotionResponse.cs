/*
 * Single-item fetch response that returns one motion DTO in Motion on success. Like the other
 * responses, it falls back to the result code's display name whenever the message is empty.
 * Failure constructors leave Motion null.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class GetAiMotionResponse : AiMotionVideoResponse
    {
        public GetAiMotionResponse()
        {
        }

        public GetAiMotionResponse(AiMotionVideoResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // This overload always ends with the display name as Message, whatever the base set.
            Message = resultCode.DisplayName();
        }
            
        public GetAiMotionResponse(AiMotionVideoResultCode resultCode, bool success, HttpStatusCode statusCode,DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
        }

        /// <summary>
        /// Null unless SuccessResponse or the caller assigns it; readers should check it before
        /// use.
        /// </summary>
        public AiMotionVideoDtoModel? Motion { get; set; }

        /// <summary>
        /// Builds a Success/OK response stamped with dtStart and attaches the DTO afterward through
        /// an initializer.
        /// </summary>
        public static GetAiMotionResponse SuccessResponse(AiMotionVideoDtoModel dto
            ,DateTime dtStart)
        {
            return new GetAiMotionResponse(AiMotionVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
            {
                Motion = dto
            };
        }
        
    }
}
