/*
 * Response listing target–gallery link DTOs in FaceSwapTargetGalleryJuncs. Only the full
 * constructor exists, and the base turns an empty message into the result code's display name.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetOwnFaceSwapTargetGalleryJuncsResponse : FaceSwapResponse
    {
        public GetOwnFaceSwapTargetGalleryJuncsResponse() : base()
        {
        }

        public GetOwnFaceSwapTargetGalleryJuncsResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "") 
            : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        public List<FaceSwapTargetGalleryJunctionDto> FaceSwapTargetGalleryJuncs { get; set; }
        /// <summary>
        /// Success form with code Success and status OK, storing the list as passed.
        /// </summary>
        public static GetOwnFaceSwapTargetGalleryJuncsResponse SuccessResponse(List<FaceSwapTargetGalleryJunctionDto> juncs, DateTime dtStart)
        {
            return new GetOwnFaceSwapTargetGalleryJuncsResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { FaceSwapTargetGalleryJuncs = juncs };
        }
    }
}
