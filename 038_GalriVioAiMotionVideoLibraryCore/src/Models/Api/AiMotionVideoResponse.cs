/*
 * Base response for the AI motion endpoints, extending ApiResponse with a result code. Both
 * constructors fill Message from the code's display name when no message is supplied. Every
 * derived response chains to one of them.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class AiMotionVideoResponse : ApiResponse
    {
        public AiMotionVideoResponse()
        {
        }

        public AiMotionVideoResponse(bool success, AiMotionVideoResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message="")
        : base(success, statusCode, dtStart, message)
        {
            ResultCode = resultCode;
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }
            
        }
        /// <summary>
        /// Starts as BadRequest with the current UTC time and an empty message, then raises
        /// StatusCode to OK only when success is true. For example, (NotAuthorized) yields Success
        /// false and BadRequest.
        /// </summary>
        public AiMotionVideoResponse(AiMotionVideoResultCode resultCode, bool success = false)
            :base(success, HttpStatusCode.BadRequest, DateTime.UtcNow,"")
        {
            Success = success;
            ResultCode = resultCode;
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName();
            }

            if (success)
            {
                StatusCode =HttpStatusCode.OK;
            }
        }
        

        /// <summary>
        /// With the parameterless constructor this stays at value 0, LicenseIsValid.
        /// </summary>
        public AiMotionVideoResultCode ResultCode { get; set; }

    }
    
    
}
