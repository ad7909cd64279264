/*
 * Response returning one gallery DTO, along with the server's version number and update time. Only
 * the full constructor is offered; the base fills an empty message from the result code.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetFaceSwapGalleryResponse : FaceSwapResponse
    {
        public GetFaceSwapGalleryResponse() : base()
        {
        }

        public GetFaceSwapGalleryResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "") 
            : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        /// <summary>
        /// SuccessResponse does not set these, so they stay 0 and DateTime.MinValue unless the
        /// caller assigns them.
        /// </summary>
        public long ServerVersion { get; set; }
        public DateTime ServerUpdatedAtUtc { get; set; }

        public FaceSwapGalleryDtoModel FaceSwapGallery { get; set; }

        public static GetFaceSwapGalleryResponse SuccessResponse(FaceSwapGalleryDtoModel gallery, DateTime dtStart)
        {
            return new GetFaceSwapGalleryResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { FaceSwapGallery = gallery };
        }
    }
}
