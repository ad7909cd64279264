/*
 * Response for creating a gallery: it returns the gallery DTO alongside the shared result code,
 * status and message. Each constructor that takes a result code leaves Message with text. The
 * short form always uses the code's display name, and the full form uses it only when no message
 * is passed.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class CreateNewGalleryResponse : FaceSwapResponse
    {
        public CreateNewGalleryResponse() : base()
        {
        }

        public CreateNewGalleryResponse(FaceSwapResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            // The base short constructor passes an empty message, and this line then replaces
            // Message outright, so this form never carries custom text.
            Message = resultCode.DisplayName();
        }

        public CreateNewGalleryResponse(FaceSwapResultCode resultCode
            , bool success
            , HttpStatusCode statusCode
            , DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
                Message = resultCode.DisplayName();
        }

        public FaceSwapGalleryDtoModel Gallery { get; set; }

        /// <summary>
        /// Success form with code Success and status OK; Gallery is set through the object
        /// initializer after construction.
        /// </summary>
        public static CreateNewGalleryResponse SuccessResponse(FaceSwapGalleryDtoModel Gallery
            , DateTime dtStart)
        {
            return new CreateNewGalleryResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { Gallery = Gallery };
        }
    }
}
