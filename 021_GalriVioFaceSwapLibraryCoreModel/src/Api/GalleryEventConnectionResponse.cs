/*
 * Response for linking a gallery to an event: it returns the link DTO with the shared result
 * fields. The short constructor takes its status from the base, BadRequest unless success is true,
 * and always uses the code's display name as the message. The full constructor falls back to that
 * name only for an empty message.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GalleryEventConnectionResponse : FaceSwapResponse
    {
        public GalleryEventConnectionResponse() : base()
        {
        }

        public GalleryEventConnectionResponse(FaceSwapResultCode resultCode, bool success) 
            : base(resultCode, success)
        {
            // Overwrites Message, so this form never carries custom text.
            Message = resultCode.DisplayName();
        }

        public GalleryEventConnectionResponse(FaceSwapResultCode resultCode
            , bool success
            , HttpStatusCode statusCode
            , DateTime dtStart, string message = "")
            : base(success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
                Message = resultCode.DisplayName();
        }

        public FaceSwapGalleryEventJunctionDto GalleryEvent { get; set; }

        /// <summary>
        /// Success form with code Success and status OK; the passed link becomes GalleryEvent.
        /// </summary>
        public static GalleryEventConnectionResponse SuccessResponse(FaceSwapGalleryEventJunctionDto faceSwapGalleryEventJunctionDto
            , DateTime dtStart)
        {
            return new GalleryEventConnectionResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { GalleryEvent = faceSwapGalleryEventJunctionDto };
        }
    }
}
