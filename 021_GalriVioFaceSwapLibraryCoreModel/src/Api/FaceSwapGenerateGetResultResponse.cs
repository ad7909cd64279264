/*
 * Response for fetching a face swap generation result: it wraps the result DTO in the shared
 * response fields. Failures can use the short form, which gets a BadRequest status from the base
 * and a message taken from the result code. They can also use the full form, which keeps a
 * caller's message when one is given.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class FaceSwapGenerateGetResultResponse : FaceSwapResponse
    {
        public FaceSwapGenerateGetResultResponse() : base()
        {

        }

        public FaceSwapGenerateGetResultResponse(FaceSwapResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // Always overwrites Message with the code's display name, so any text set by the base
            // is discarded.
            Message = resultCode.DisplayName();
        }

        public FaceSwapGenerateGetResultResponse(FaceSwapResultCode resultCode
            , bool success
            , HttpStatusCode statusCode
            , DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
                Message = resultCode.DisplayName();
        }

        public FaceSwapGenerateResultDto FaceSwapResult { get; set; }

        /// <summary>
        /// Success form: code Success, status OK, and the Success display name as the message.
        /// </summary>
        public static FaceSwapGenerateGetResultResponse SuccessResponse(FaceSwapGenerateResultDto result
            , DateTime dtStart)
        {
            return new FaceSwapGenerateGetResultResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { FaceSwapResult = result };
        }
    }
}
