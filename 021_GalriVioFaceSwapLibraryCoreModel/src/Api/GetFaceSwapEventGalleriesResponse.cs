/*
 * Response listing gallery–event links in EventGalleryJuncs. It has only the full constructor, so
 * callers always pass a status and a start time; an empty message becomes the result code's
 * display name in the base.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetFaceSwapEventGalleriesResponse : FaceSwapResponse
    {
        public GetFaceSwapEventGalleriesResponse() : base()
        {
        }

        public GetFaceSwapEventGalleriesResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "") 
            : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        public List<FaceSwapGalleryEventJunctionDto> EventGalleryJuncs  { get; set; }
        /// <summary>
        /// Success form with code Success and status OK; the list is stored as passed.
        /// </summary>
        public static GetFaceSwapEventGalleriesResponse SuccessResponse(List<FaceSwapGalleryEventJunctionDto> juncs, DateTime dtStart)
        {
            return new GetFaceSwapEventGalleriesResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { EventGalleryJuncs = juncs };
        }
    }
}
