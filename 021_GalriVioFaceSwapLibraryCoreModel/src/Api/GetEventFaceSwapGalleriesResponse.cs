/*
 * Response listing gallery–event links in FaceSwapEventGalleryJuncs. It has only the full
 * constructor; the base fills an empty message with the result code's display name.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetEventFaceSwapGalleriesResponse : FaceSwapResponse
    {
        public GetEventFaceSwapGalleriesResponse() : base()
        {
        }

        public GetEventFaceSwapGalleriesResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "") 
            : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        public List<FaceSwapGalleryEventJunctionDto> FaceSwapEventGalleryJuncs  { get; set; }
        /// <summary>
        /// Wraps the list as given with code Success and status OK; a null list stays null.
        /// </summary>
        public static GetEventFaceSwapGalleriesResponse SuccessResponse(List<FaceSwapGalleryEventJunctionDto> juncs, DateTime dtStart)
        {
            return new GetEventFaceSwapGalleriesResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { FaceSwapEventGalleryJuncs = juncs };
        }
    }
}
