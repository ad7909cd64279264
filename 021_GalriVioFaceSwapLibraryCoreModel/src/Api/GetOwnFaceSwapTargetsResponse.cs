/*
 * Response listing the caller's face swap targets. It offers only the full constructor; the base
 * fills an empty message from the result code.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetOwnFaceSwapTargetsResponse : FaceSwapResponse
    {
        public GetOwnFaceSwapTargetsResponse() : base()
        {
        }

        public GetOwnFaceSwapTargetsResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "") 
            : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        public List<FaceSwapTargetDtoModel> FaceSwapTargets { get; set; }
        /// <summary>
        /// Success form with code Success and status OK; the target list is stored as passed.
        /// </summary>
        public static GetOwnFaceSwapTargetsResponse SuccessResponse(List<FaceSwapTargetDtoModel> targets, DateTime dtStart)
        {
            return new GetOwnFaceSwapTargetsResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { FaceSwapTargets = targets };
        }
    }
}
