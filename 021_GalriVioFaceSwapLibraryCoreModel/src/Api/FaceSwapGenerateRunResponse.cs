/*
 * Response to a face swap run: it carries the generated result DTO on top of the shared result
 * code, HTTP status and message. The short constructor suits quick failures: the base sets
 * BadRequest unless success is true. The full constructor takes an explicit status and start time.
 * Both end with a non-empty Message drawn from the result code when no text is given.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class FaceSwapGenerateRunResponse : FaceSwapResponse
    {
        public FaceSwapGenerateRunResponse() : base()
        {
        }

        public FaceSwapGenerateRunResponse(FaceSwapResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // Replaces Message unconditionally, so this form always shows the result code's
            // display name.
            Message = resultCode.DisplayName();
        }

        public FaceSwapGenerateRunResponse(FaceSwapResultCode resultCode
            , bool success
            , HttpStatusCode statusCode
            , DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            // Keeps a caller's message; only an empty or null one falls back to the code's display
            // name.
            if (string.IsNullOrEmpty(Message))
                Message = resultCode.DisplayName();
        }

        /// <summary>
        /// Generated image result created from a successful run
        /// </summary>
        public FaceSwapGenerateResultDto GenerateResult { get; set; }
        /// <summary>
        /// Builds the OK response after a run; GenerateResult is assigned in the initializer once
        /// the constructors have run.
        /// </summary>
        public static FaceSwapGenerateRunResponse SuccessResponse(FaceSwapGenerateResultDto generateResult
            , DateTime dtStart)
        {
            return new FaceSwapGenerateRunResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { GenerateResult = generateResult };
        }
    }
}
