/*
 * Request body carrying the gallery–event link to create or remove.
 */
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GalleryEventConnectionRequest
    {
        public FaceSwapGalleryEventJunctionDto GalleryEvent { get; set; }
    }
}
