/*
 * Response to restoring a default gallery: it returns the gallery along with its targets and the
 * target–gallery links. Only the full constructor exists, and the base supplies the message from
 * the result code when it is empty.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class RestoreDefaultGalleryResponse : FaceSwapResponse
    {
        public RestoreDefaultGalleryResponse() : base()
        {
        }

        public RestoreDefaultGalleryResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "") 
            : base(success, resultCode, httpStatusCode, dtStart, message)
        {
        }

        public FaceSwapGalleryDtoModel Gallery { get; set; }
        /// <summary>
        /// Both lists start empty, so a failure response that never sets them serializes empty
        /// lists, not nulls; SuccessResponse replaces them with whatever lists are passed, null
        /// included.
        /// </summary>
        public List<FaceSwapTargetDtoModel> Targets { get; set; } = new();
        public List<FaceSwapTargetGalleryJunctionDto> Junctions { get; set; } = new();

        public static RestoreDefaultGalleryResponse SuccessResponse(FaceSwapGalleryDtoModel gallery, 
            List<FaceSwapTargetDtoModel> targets, 
            List<FaceSwapTargetGalleryJunctionDto> junctions, 
            DateTime dtStart)
        {
            return new RestoreDefaultGalleryResponse(FaceSwapResultCode.Success
                , true
                , HttpStatusCode.OK
                , dtStart
                , "")
            { Gallery = gallery, Targets = targets, Junctions = junctions };
        }
    }
}
