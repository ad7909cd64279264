/*
 * Response for creating a face swap target: it adds the created target to the shared
 * FaceSwapResponse fields. SuccessResponse builds the success form, and the base constructor fills
 * an empty message with the result code's display name.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class CreateNewFaceSwapTargetResponse : FaceSwapResponse
    {
        public CreateNewFaceSwapTargetResponse() : base()
        {
        }

        public CreateNewFaceSwapTargetResponse(FaceSwapResultCode resultCode
            , bool success
            , HttpStatusCode httpStatusCode
            , DateTime dtStart
            , string message = "") : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        public FaceSwapTargetDtoModel FaceSwapTarget { get; set; }

        /// <summary>
        /// Success form with code Success and status OK; the empty message becomes the display name
        /// of Success.
        /// </summary>
        public static CreateNewFaceSwapTargetResponse SuccessResponse(FaceSwapTargetDtoModel target, DateTime dtStart)
        {
            return new CreateNewFaceSwapTargetResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { FaceSwapTarget = target };
        }
    }
}
