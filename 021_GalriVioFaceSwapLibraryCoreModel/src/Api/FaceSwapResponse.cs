using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.FaceSwapLibrary.Core.Enums;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class FaceSwapResponse : ApiResponse
    {
        public FaceSwapResponse() : base()
        {
        }

        /// <summary>
        /// Full constructor: status and start time come from the caller, and a blank message is
        /// replaced by the result code's display name.
        /// </summary>
        public FaceSwapResponse(bool success
            , FaceSwapResultCode resultCode
            , HttpStatusCode statusCode
            , DateTime dtStart
            , string message = "")
            : base(success, statusCode, dtStart, message)
        {
            ResultCode = resultCode;
            
            if (string.IsNullOrEmpty(Message))
                Message = resultCode.DisplayName();
        }

        /// <summary>
        /// Constructor for simple error responses with result code and success status only
        /// Useful for quick failure responses where detailed timing isn't needed
        /// </summary>
        /// <param name="resultCode">The FaceSwap result code</param>
        /// <param name="success">Whether the operation was successful (default: false)</param>
        public FaceSwapResponse(FaceSwapResultCode resultCode, bool success = false)
            : base(success, HttpStatusCode.BadRequest, DateTime.UtcNow, "")
        {
            // The base always receives 400 and DateTime.UtcNow, so the start time is the moment of
            // construction. Success is assigned again here, and the status changes to 200 only
            // when success is true.
            Success = success;
            ResultCode = resultCode;
            
            if (string.IsNullOrEmpty(Message))
                Message = resultCode.DisplayName();
            
            // Set status code based on success
            if (success)
                StatusCode = HttpStatusCode.OK;
        }

        /// <summary>
        /// Result code mapped in the FaceSwap enum
        /// </summary>
        public FaceSwapResultCode ResultCode { get; set; }
    }
}
