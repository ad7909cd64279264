/*
 * Response listing the caller's galleries as DTOs. It has only the full constructor; an empty
 * message becomes the result code's display name in the base.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetOwnFaceSwapGalleriesResponse : FaceSwapResponse
    {
        public GetOwnFaceSwapGalleriesResponse() : base()
        {
        }

        public GetOwnFaceSwapGalleriesResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "") 
            : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        public List<FaceSwapGalleryDtoModel> FaceSwapGalleries { get; set; }
        /// <summary>
        /// Success form with code Success and status OK; the gallery list is stored as given, null
        /// included.
        /// </summary>
        public static GetOwnFaceSwapGalleriesResponse SuccessResponse(List<FaceSwapGalleryDtoModel> galleries, DateTime dtStart)
        {
            return new GetOwnFaceSwapGalleriesResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { FaceSwapGalleries = galleries };
        }
    }
}
