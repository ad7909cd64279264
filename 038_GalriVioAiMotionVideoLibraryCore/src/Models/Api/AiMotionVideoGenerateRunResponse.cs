/*
 * Adds an optional generate result to the shared AI motion response. Its constructors chain to the
 * base ones, which fill Message from the result code's display name when no message is given.
 * SuccessResponse is the one path that pairs the Success code and OK status with a payload.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class AiMotionVideoGenerateRunResponse : AiMotionVideoResponse
    {
        public AiMotionVideoGenerateResultDto? GenerateResult { get; set; }
        
        public AiMotionVideoGenerateRunResponse()
        {
        }

        public AiMotionVideoGenerateRunResponse(AiMotionVideoResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // The base constructor passed an empty message and so already set this same display
            // name; any later Message change has to happen after construction.
            Message = resultCode.DisplayName();
        }
            
        public AiMotionVideoGenerateRunResponse(AiMotionVideoResultCode resultCode, bool success, HttpStatusCode statusCode,DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            // A non-empty message argument is kept as given; only an empty one falls back to the
            // display name.
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
        }

        /// <summary>
        /// GenerateResult is assigned by the initializer after the constructor runs, so Message and
        /// StatusCode are already set from Success and OK.
        /// </summary>
        public static AiMotionVideoGenerateRunResponse SuccessResponse(AiMotionVideoGenerateResultDto generateResult
            ,DateTime dtStart)
        {
            return new AiMotionVideoGenerateRunResponse(AiMotionVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
            {
                GenerateResult = generateResult
            };
        }
        
    }
}
